/*
 * Builds an upward half loop from two cubic quarter-circle curves. The first quarter runs forward
 * from the previous segment's end and bends upward, using the full radius. The second rises
 * further on half that radius, rounded up, and turns back, so the exit heads opposite to the
 * entry. A sideways offset is spread over both quarters by their snapped radii. The outer
 * endpoints are snapped, and the normal keeps the entry orientation for the whole segment.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HalfLoopUp : TrackSegment4, ITrackSegmentLoop
{
	/// <summary>
	/// Signed sideways step from the segment settings. It is scaled by the ride's
	/// halfLoopHorizontalSize and the horizontal multiplier.
	/// </summary>
	[NonSerialized]
	[Serialized]
	protected int offset;

	public HalfLoopSettingsUI segmentSettingsUIGO;

	protected override void initiate(TrackSegment4 previousSegment)
	{
		// With size 2, loopSize is 3, giving radii of 3 then 2 at multiplier 1.
		int loopSize = 1 + size;
		float lengthMultiplicatorHorizontal = previousSegment.getLengthMultiplicatorHorizontal();
		Vector3 horizontalDirection = previousSegment.getHorizontalDirection(0f);
		// Horizontal unit vector across the entry direction, times the offset and the ride's
		// half-loop step.
		Vector3 sideShift = (Vector3.Cross(Vector3.up, horizontalDirection).normalized * offset) * track.TrackedRide.halfLoopHorizontalSize;
		// Unlike the down version, the first quarter uses the full radius and the second the
		// ceil(loopSize/2) one.
		float firstRadius = (float)loopSize * lengthMultiplicatorHorizontal;
		float firstRadiusSnapped = (float)Mathf.RoundToInt(firstRadius * 4f) / 4f;
		float secondRadius = Mathf.CeilToInt((float)loopSize / 2f) * lengthMultiplicatorHorizontal;
		float secondRadiusSnapped = (float)Mathf.RoundToInt(secondRadius * 4f) / 4f;
		float snappedRadiiSum = firstRadiusSnapped + secondRadiusSnapped;
		// The forward reach is unsnapped, while the rise uses the quarter-snapped radius.
		CubicBezier quarterCircle = getQuarterCircle(previousSegment.getEndpoint(), horizontalDirection * firstRadius, Vector3.up * firstRadiusSnapped);
		// Snapped so the start matches the previous segment's endpoint grid.
		quarterCircle.p0 = quarterCircle.p0.RoundToValidTracksegmentEndpointPosition();
		// With radii 3 and 2, this quarter takes 3/5 of the shift and its end handle takes half of
		// that.
		quarterCircle.p3 += (sideShift * lengthMultiplicatorHorizontal) * (firstRadiusSnapped / snappedRadiiSum);
		quarterCircle.p2 += ((sideShift * lengthMultiplicatorHorizontal) * (firstRadiusSnapped / snappedRadiiSum)) * 0.5f;
		// The second quarter starts where the shifted first one ends, rises by its snapped radius
		// and then turns back.
		CubicBezier quarterCircle2 = getQuarterCircle(quarterCircle.p3, Vector3.up * secondRadiusSnapped, -horizontalDirection * secondRadius);
		// The remaining 2/5 goes to this quarter, so the exit sits a full shift sideways.
		quarterCircle2.p1 += ((sideShift * lengthMultiplicatorHorizontal) * (secondRadiusSnapped / snappedRadiiSum)) * 0.5f;
		quarterCircle2.p3 += (sideShift * lengthMultiplicatorHorizontal) * (secondRadiusSnapped / snappedRadiiSum);
		quarterCircle2.p2 += (sideShift * lengthMultiplicatorHorizontal) * (secondRadiusSnapped / snappedRadiiSum);
		Vector3 unsnappedEnd = quarterCircle2.p3;
		quarterCircle2.p3 = quarterCircle2.p3.RoundToValidTracksegmentEndpointPosition();
		// The end handle follows the snap correction, so the exit direction is unchanged.
		quarterCircle2.p2 += quarterCircle2.p3 - unsnappedEnd;
		addCurve(quarterCircle);
		addCurve(quarterCircle2);
	}

	public override float getAdditionalStartRotationForUI()
	{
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
		Vector3 corner = cubicBezier.p0 + firstDirection;
		cubicBezier.p1 = cubicBezier.p0 + (corner - cubicBezier.p0) * 0.55191505f;
		cubicBezier.p3 = corner + secondDirection;
		cubicBezier.p2 = cubicBezier.p3 - (cubicBezier.p3 - corner) * 0.55191505f;
		return cubicBezier;
	}

	public override Vector3 getNormalPoint(float t)
	{
		// Only the sign of the base normal at t = 0 matters, and it is turned into world up or
		// down.
		Vector3 normalPoint = base.getNormalPoint(0f);
		normalPoint = ((Vector3.Dot(normalPoint, Vector3.down) <= 0f) ? Vector3.up : Vector3.down);
		Vector3 tangentPoint = getTangentPoint(t);
		Vector3 binormal = Vector3.Cross(getHorizontalDirection(0f), normalPoint).normalized;
		// The normal lies in the loop plane and stays perpendicular to the tangent along the whole
		// curve.
		return Vector3.Cross(tangentPoint, binormal).normalized;
	}

	public override TrackOptionAvailability checkValidBuildOption(TrackSegment4 previousSegment)
	{
		TrackOptionAvailability availability = default(TrackOptionAvailability);
		// The previous segment must end level, within a 0.05 height change.
		if (Mathf.Abs(previousSegment.getDeltaHeight()) > 0.05f)
		{
			availability.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPES);
		}
		float angleToDown = Vector3.Angle(previousSegment.getNormal(1f), Vector3.down);
		// Accepted when the previous end normal is within 1° of straight down, or within 1° of
		// straight up if the ride allows pretzel loops.
		if (Mathf.Abs(Mathf.DeltaAngle(angleToDown, 0f)) > 1f && (!previousSegment.track.TrackedRide.canPretzelLoop || Mathf.Abs(Mathf.DeltaAngle(angleToDown, 180f)) > 1f))
		{
			availability.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_BANKED);
		}
		return base.checkValidBuildOption(previousSegment).merge(availability);
	}

	public override IEnumerable<SegmentSettingsUI> instantiateSettingsUI()
	{
		// Base settings panels come first, then a copy of the half-loop settings prefab.
		foreach (SegmentSettingsUI item in base.instantiateSettingsUI())
			yield return item;
		yield return UnityEngine.Object.Instantiate(segmentSettingsUIGO);
	}

	public override void applySpecialSegmentSettings(TrackSegment4.TrackSpecialSegmentSettings trackSpecialSegmentSettings)
	{
		base.applySpecialSegmentSettings(trackSpecialSegmentSettings);
		// The stored offset takes effect on the next initiate.
		offset = trackSpecialSegmentSettings.offset;
	}

	public int getOffset()
	{
		return offset;
	}
}
