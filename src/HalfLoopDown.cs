using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Track piece that drops a half loop: a quarter circle forward and down, then a quarter circle
/// down and back, ending reversed with an optional sideways shift.
/// </summary>
public class HalfLoopDown : TrackSegment4, ITrackSegmentLoop
{
	[NonSerialized]
	[Serialized]
	protected int offset;

	public HalfLoopSettingsUI segmentSettingsUIGO;

	protected override void initiate(TrackSegment4 previousSegment)
	{
		int num = 1 + size;
		float lengthMultiplicatorHorizontal = previousSegment.getLengthMultiplicatorHorizontal();
		Vector3 horizontalDirection = previousSegment.getHorizontalDirection(0f);
		Vector3 a = (Vector3.Cross(Vector3.up, horizontalDirection).normalized * offset) * track.TrackedRide.halfLoopHorizontalSize;
		// First radius is ceil(num/2) units, so the first quarter is tighter; e.g. size 2 gives
		// num 3, horizontal 2 and vertical 3 at multiplier 1.
		float num2 = Mathf.CeilToInt((float)num / 2f) * lengthMultiplicatorHorizontal;
		// Snaps to quarter units; num6 sums both snapped radii so the sideways shift can be split
		// by each quarter's share.
		float num3 = (float)Mathf.RoundToInt(num2 * 4f) / 4f;
		float num4 = (float)num * lengthMultiplicatorHorizontal;
		float num5 = (float)Mathf.RoundToInt(num4 * 4f) / 4f;
		float num6 = num3 + num5;
		CubicBezier quarterCircle = getQuarterCircle(previousSegment.getEndpoint(), horizontalDirection * num2, Vector3.down * num3);
		// Snap the start so the piece joins the grid exactly at the previous endpoint.
		quarterCircle.p0 = quarterCircle.p0.RoundToValidTracksegmentEndpointPosition();
		// Each quarter takes its share of the total offset, so the two ends together shift by
		// exactly a times the multiplier.
		quarterCircle.p3 += (a * lengthMultiplicatorHorizontal) * (num3 / num6);
		quarterCircle.p2 += ((a * lengthMultiplicatorHorizontal) * (num3 / num6)) * 0.5f;
		CubicBezier quarterCircle2 = getQuarterCircle(quarterCircle.p3, Vector3.down * num5, -horizontalDirection * num4);
		quarterCircle2.p1 += ((a * lengthMultiplicatorHorizontal) * (num5 / num6)) * 0.5f;
		quarterCircle2.p3 += (a * lengthMultiplicatorHorizontal) * (num5 / num6);
		quarterCircle2.p2 += (a * lengthMultiplicatorHorizontal) * (num5 / num6);
		// Snapping the end moves it; p2 is shifted by the same delta so the end tangent keeps its
		// direction.
		Vector3 p = quarterCircle2.p3;
		quarterCircle2.p3 = quarterCircle2.p3.RoundToValidTracksegmentEndpointPosition();
		quarterCircle2.p2 += quarterCircle2.p3 - p;
		addCurve(quarterCircle);
		addCurve(quarterCircle2);
	}

	public override float getAdditionalStartRotationForUI()
	{
		// The piece turns the train around, so it adds a half turn.
		return 180f;
	}

	public override float getAdditionalTotalRotation()
	{
		return 180f;
	}

	public override bool canControlBanking()
	{
		return false;
	}

	public override bool allowMultipleSupports()
	{
		return false;
	}

	private CubicBezier getQuarterCircle(Vector3 start, Vector3 firstDirection, Vector3 secondDirection)
	{
		CubicBezier cubicBezier = new CubicBezier();
		cubicBezier.p0 = start;
		Vector3 p = cubicBezier.p0 + firstDirection;
		// 0.55191505 is the handle ratio that makes a cubic Bezier closely follow a quarter
		// circle.
		cubicBezier.p1 = cubicBezier.p0 + (p - cubicBezier.p0) * 0.55191505f;
		cubicBezier.p3 = p + secondDirection;
		cubicBezier.p2 = cubicBezier.p3 - (cubicBezier.p3 - p) * 0.55191505f;
		return cubicBezier;
	}

	public override Vector3 getNormalPoint(float t)
	{
		Vector3 normalPoint = base.getNormalPoint(0f);
		// Reduces the start normal to straight up or down, so an inverted entry keeps the track
		// inverted.
		normalPoint = ((Vector3.Dot(normalPoint, Vector3.down) <= 0f) ? Vector3.up : Vector3.down);
		Vector3 tangentPoint = getTangentPoint(t);
		Vector3 normalized = Vector3.Cross(getHorizontalDirection(0f), normalPoint).normalized;
		return Vector3.Cross(tangentPoint, normalized).normalized;
	}

	public override TrackOptionAvailability checkValidBuildOption(TrackSegment4 previousSegment)
	{
		TrackOptionAvailability a = default(TrackOptionAvailability);
		if (Mathf.Abs(previousSegment.getDeltaHeight()) > 0.05f)
		{
			a.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPES);
		}
		float num = Vector3.Angle(previousSegment.getNormal(1f), Vector3.down);
		// Only an upright entry (normal pointing down at 0°) is allowed, or an inverted one at
		// 180° when the ride can pretzel loop.
		if ((!previousSegment.track.TrackedRide.canPretzelLoop || Mathf.Abs(Mathf.DeltaAngle(num, 0f)) > 1f) && Mathf.Abs(Mathf.DeltaAngle(num, 180f)) > 1f)
		{
			a.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_BANKED);
		}
		return base.checkValidBuildOption(previousSegment).merge(a);
	}

	public override IEnumerable<SegmentSettingsUI> instantiateSettingsUI()
	{
		foreach (SegmentSettingsUI item in base.instantiateSettingsUI())
			yield return item;
		yield return UnityEngine.Object.Instantiate(segmentSettingsUIGO);
	}

	public override void applySpecialSegmentSettings(TrackSegment4.TrackSpecialSegmentSettings trackSpecialSegmentSettings)
	{
		base.applySpecialSegmentSettings(trackSpecialSegmentSettings);
		offset = trackSpecialSegmentSettings.offset;
	}

	public int getOffset()
	{
		return offset;
	}
}
