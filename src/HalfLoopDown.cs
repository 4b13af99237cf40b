/*
 * Builds a downward half loop from two cubic quarter-circle curves. The first quarter runs forward
 * from the previous segment's end and bends down. The second carries on down and turns back, so
 * the track leaves heading opposite to its entry (hence the 180° rotations). An optional sideways
 * offset is split between the two quarters in proportion to their snapped radii. Both outer
 * endpoints are snapped to valid endpoint positions. The normal keeps the entry's up-or-down
 * orientation for the whole segment.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HalfLoopDown : TrackSegment4, ITrackSegmentLoop
{
	/// <summary>
	/// Signed sideways step taken from the segment settings. It is scaled by the ride's
	/// halfLoopHorizontalSize and the horizontal length multiplier, and its sign picks the side the
	/// exit moves to.
	/// </summary>
	[NonSerialized]
	[Serialized]
	protected int offset;

	public HalfLoopSettingsUI segmentSettingsUIGO;

	protected override void initiate(TrackSegment4 previousSegment)
	{
		// size 0 gives a radius of 1 unit, and each size step adds one.
		int radiusUnits = 1 + size;
		float lengthMultiplicatorHorizontal = previousSegment.getLengthMultiplicatorHorizontal();
		Vector3 horizontalDirection = previousSegment.getHorizontalDirection(0f);
		// Horizontal unit vector across the entry direction, so the offset moves the exit sideways
		// without changing its height.
		Vector3 sideShift = (Vector3.Cross(Vector3.up, horizontalDirection).normalized * offset) * track.TrackedRide.halfLoopHorizontalSize;
		// First radius is ceil(radiusUnits/2) units, so the first quarter is tighter; e.g. size 2 gives
		// radiusUnits 3, horizontal 2 and vertical 3 at multiplier 1.
		float firstRadius = Mathf.CeilToInt((float)radiusUnits / 2f) * lengthMultiplicatorHorizontal;
		// Snaps to quarter units; snappedRadiiSum sums both snapped radii so the sideways shift can be split
		// by each quarter's share.
		float firstRadiusSnapped = (float)Mathf.RoundToInt(firstRadius * 4f) / 4f;
		float secondRadius = (float)radiusUnits * lengthMultiplicatorHorizontal;
		float secondRadiusSnapped = (float)Mathf.RoundToInt(secondRadius * 4f) / 4f;
		float snappedRadiiSum = firstRadiusSnapped + secondRadiusSnapped;
		// The first quarter reaches forward by the unsnapped radius but drops by the snapped one,
		// so heights stay on the quarter grid while horizontal reach follows the multiplier
		// exactly.
		CubicBezier quarterCircle = getQuarterCircle(previousSegment.getEndpoint(), horizontalDirection * firstRadius, Vector3.down * firstRadiusSnapped);
		// Snapping the start keeps it joined to the previous segment's snapped endpoint.
		quarterCircle.p0 = quarterCircle.p0.RoundToValidTracksegmentEndpointPosition();
		// Each quarter takes its share of the total offset, so the two ends together shift by
		// exactly sideShift times the multiplier.
		quarterCircle.p3 += (sideShift * lengthMultiplicatorHorizontal) * (firstRadiusSnapped / snappedRadiiSum);
		// The inner handle moves by half of this quarter's share. With size 2 and offset 1, the
		// share is 2/5 of the shift, so p3 moves 0.4 and p2 moves 0.2 of it.
		quarterCircle.p2 += ((sideShift * lengthMultiplicatorHorizontal) * (firstRadiusSnapped / snappedRadiiSum)) * 0.5f;
		// The second quarter starts at the already shifted end of the first, so the two curves
		// stay joined.
		CubicBezier quarterCircle2 = getQuarterCircle(quarterCircle.p3, Vector3.down * secondRadiusSnapped, -horizontalDirection * secondRadius);
		// The second quarter's start handle takes half its 3/5 share, and its end handle and end
		// take the full share. Added to the first quarter's 2/5, the exit ends up exactly one full
		// shift sideways.
		quarterCircle2.p1 += ((sideShift * lengthMultiplicatorHorizontal) * (secondRadiusSnapped / snappedRadiiSum)) * 0.5f;
		quarterCircle2.p3 += (sideShift * lengthMultiplicatorHorizontal) * (secondRadiusSnapped / snappedRadiiSum);
		quarterCircle2.p2 += (sideShift * lengthMultiplicatorHorizontal) * (secondRadiusSnapped / snappedRadiiSum);
		Vector3 unsnappedEnd = quarterCircle2.p3;
		quarterCircle2.p3 = quarterCircle2.p3.RoundToValidTracksegmentEndpointPosition();
		// The end handle moves by the same amount as the snapped end, so the exit tangent p3 - p2
		// keeps its direction after snapping.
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
		// The base normal is read only at t = 0 and reduced to world up or down, so the whole
		// segment keeps the orientation the track had on entry.
		Vector3 normalPoint = base.getNormalPoint(0f);
		normalPoint = ((Vector3.Dot(normalPoint, Vector3.down) <= 0f) ? Vector3.up : Vector3.down);
		Vector3 tangentPoint = getTangentPoint(t);
		Vector3 sideways = Vector3.Cross(getHorizontalDirection(0f), normalPoint).normalized;
		// Crossing the tangent with the loop's sideways axis gives a normal that stays in the loop
		// plane and perpendicular to the track at every t.
		return Vector3.Cross(tangentPoint, sideways).normalized;
	}

	public override TrackOptionAvailability checkValidBuildOption(TrackSegment4 previousSegment)
	{
		TrackOptionAvailability availability = default(TrackOptionAvailability);
		// The previous segment must end level, within a 0.05 height change.
		if (Mathf.Abs(previousSegment.getDeltaHeight()) > 0.05f)
		{
			availability.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPES);
		}
		float entryAngle = Vector3.Angle(previousSegment.getNormal(1f), Vector3.down);
		// Accepted when the previous end normal is within 1° of pointing straight up, or within 1°
		// of straight down if the ride allows pretzel loops. Any other entry banking is rejected.
		if ((!previousSegment.track.TrackedRide.canPretzelLoop || Mathf.Abs(Mathf.DeltaAngle(entryAngle, 0f)) > 1f) && Mathf.Abs(Mathf.DeltaAngle(entryAngle, 180f)) > 1f)
		{
			availability.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_BANKED);
		}
		return base.checkValidBuildOption(previousSegment).merge(availability);
	}

	public override IEnumerable<SegmentSettingsUI> instantiateSettingsUI()
	{
		// Yields the base settings panels first, then a fresh copy of the half-loop settings
		// prefab.
		foreach (SegmentSettingsUI item in base.instantiateSettingsUI())
			yield return item;
		yield return UnityEngine.Object.Instantiate(segmentSettingsUIGO);
	}

	public override void applySpecialSegmentSettings(TrackSegment4.TrackSpecialSegmentSettings trackSpecialSegmentSettings)
	{
		base.applySpecialSegmentSettings(trackSpecialSegmentSettings);
		// Only stores the offset. The geometry uses it the next time initiate runs.
		offset = trackSpecialSegmentSettings.offset;
	}

	public int getOffset()
	{
		return offset;
	}
}
