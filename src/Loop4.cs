/*
 * Builds a full vertical loop from four cubic quarter curves. The entry half is grown forward from
 * the previous segment's end. The exit half is grown backward from a point further ahead and
 * shifted sideways, then reversed and appended so the track runs continuously. Both halves are
 * pulled inward and downward by stretch factors. The sideways offset is spread so that the two
 * halves meet at the top. The normal follows the loop's bend and blends with the base normal near
 * both ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Loop4 : TrackSegment4, ITrackSegmentWithSideDirection
{
	[NonSerialized]
	[Serialized]
	public int sideDirection;

	protected override void initiate(TrackSegment4 previousSegment)
	{
		float loopSize = getRealSize();
		float horizontalStretch = 1.05f;
		float verticalStretch = 1.3f;
		float lengthMultiplicatorHorizontal = previousSegment.getLengthMultiplicatorHorizontal();
		loopSize *= lengthMultiplicatorHorizontal;
		Vector3 horizontalDirection = previousSegment.getHorizontalDirection(0f);
		Vector3 sideOffset = Vector3.Cross(Vector3.up, horizontalDirection).normalized;
		sideOffset = ((float)sideDirection * sideOffset) * track.TrackedRide.loopHorizontalSize;
		// With loopSize 3 and multiplier 1, the outer quarters have radius 4 and the top quarters
		// 1.5.
		float outerArcSize = loopSize + 1f * lengthMultiplicatorHorizontal;
		CubicBezier quarterCircle = getQuarterCircle(outerArcSize, previousSegment.getEndpoint(), horizontalDirection, Vector3.up);
		quarterCircle.p0 = quarterCircle.p0.RoundToValidTracksegmentEndpointPosition();
		// The first quarter's end is pulled back by 5% and down by 30% of its radius. With radius
		// 4, it ends 3.8 ahead and 2.8 up.
		quarterCircle.p3 -= horizontalDirection * outerArcSize * (horizontalStretch - 1f);
		quarterCircle.p2 -= horizontalDirection * outerArcSize * (horizontalStretch - 1f);
		quarterCircle.p3 -= Vector3.up * outerArcSize * (verticalStretch - 1f);
		quarterCircle.p2 -= Vector3.up * outerArcSize * (verticalStretch - 1f) * 0.5f;
		// Each of the four quarters moves a quarter of the total sideways offset, and its inner
		// handle moves half of that. The entry half rises to 1/2, and the exit half starts at the
		// full offset and comes back to 1/2, so they meet at the top.
		quarterCircle.p3 += sideOffset * lengthMultiplicatorHorizontal * 0.5f * 0.5f;
		quarterCircle.p2 += sideOffset * lengthMultiplicatorHorizontal * 0.5f * 0.25f;
		CubicBezier quarterCircle2 = getQuarterCircle(loopSize / 2f, quarterCircle.p3, Vector3.up, -horizontalDirection);
		quarterCircle2.p3 += horizontalDirection * outerArcSize * (horizontalStretch - 1f);
		quarterCircle2.p2 += horizontalDirection * outerArcSize * (horizontalStretch - 1f);
		quarterCircle2.p3 += sideOffset * lengthMultiplicatorHorizontal * 0.5f * 0.5f;
		quarterCircle2.p2 += sideOffset * lengthMultiplicatorHorizontal * 0.5f * 0.25f;
		// The start handle is realigned with the first quarter's end tangent and keeps its length,
		// so the joint stays smooth after the displacements.
		quarterCircle2.p1 = quarterCircle2.p0 + (quarterCircle.p3 - quarterCircle.p2).normalized * (quarterCircle2.p1 - quarterCircle2.p0).magnitude;
		// The exit half is built backwards from the far end, two units plus loopSize ahead and shifted
		// fully sideways, then reversed below.
		CubicBezier quarterCircle3 = getQuarterCircle(outerArcSize, quarterCircle.p0 + horizontalDirection * (loopSize + 2f * lengthMultiplicatorHorizontal) + sideOffset * lengthMultiplicatorHorizontal, -horizontalDirection, Vector3.up);
		// Snapped because, after reversal, this point becomes the segment's exit.
		quarterCircle3.p0 = quarterCircle3.p0.RoundToValidTracksegmentEndpointPosition();
		quarterCircle3.p3 += horizontalDirection * outerArcSize * (horizontalStretch - 1f);
		quarterCircle3.p2 += horizontalDirection * outerArcSize * (horizontalStretch - 1f);
		quarterCircle3.p3 -= Vector3.up * outerArcSize * (verticalStretch - 1f);
		quarterCircle3.p2 -= Vector3.up * outerArcSize * (verticalStretch - 1f) * 0.5f;
		quarterCircle3.p3 -= sideOffset * lengthMultiplicatorHorizontal * 0.5f * 0.5f;
		quarterCircle3.p2 -= sideOffset * lengthMultiplicatorHorizontal * 0.5f * 0.25f;
		CubicBezier quarterCircle4 = getQuarterCircle(loopSize / 2f, quarterCircle3.p3, Vector3.up, horizontalDirection);
		quarterCircle4.p3 -= horizontalDirection * outerArcSize * (horizontalStretch - 1f);
		quarterCircle4.p2 -= horizontalDirection * outerArcSize * (horizontalStretch - 1f);
		quarterCircle4.p3 -= sideOffset * lengthMultiplicatorHorizontal * 0.5f * 0.5f;
		quarterCircle4.p2 -= sideOffset * lengthMultiplicatorHorizontal * 0.5f * 0.25f;
		// Same smoothing as quarterCircle2, against the third quarter's end tangent.
		quarterCircle4.p1 = quarterCircle4.p0 + (quarterCircle3.p3 - quarterCircle3.p2).normalized * (quarterCircle4.p1 - quarterCircle4.p0).magnitude;
		// Swaps the control points end for end, so both exit quarters run in the train's direction
		// of travel.
		Vector3 oldP3 = quarterCircle3.p3;
		Vector3 oldP2 = quarterCircle3.p2;
		quarterCircle3.p3 = quarterCircle3.p0;
		quarterCircle3.p2 = quarterCircle3.p1;
		quarterCircle3.p0 = oldP3;
		quarterCircle3.p1 = oldP2;
		oldP3 = quarterCircle4.p3;
		oldP2 = quarterCircle4.p2;
		quarterCircle4.p3 = quarterCircle4.p0;
		quarterCircle4.p2 = quarterCircle4.p1;
		quarterCircle4.p0 = oldP3;
		quarterCircle4.p1 = oldP2;
		addCurve(quarterCircle);
		addCurve(quarterCircle2);
		// Order matters: the curves run entry, up to the top, over the top, then down to the exit.
		addCurve(quarterCircle4);
		addCurve(quarterCircle3);
	}

	private CubicBezier getQuarterCircle(float size, Vector3 start, Vector3 direction, Vector3 up)
	{
		CubicBezier cubicBezier = new CubicBezier();
		cubicBezier.p0 = start;
		Vector3 corner = cubicBezier.p0 + direction * size;
		cubicBezier.p1 = cubicBezier.p0 + (corner - cubicBezier.p0) * 0.55191505f;
		cubicBezier.p3 = corner + up * size;
		cubicBezier.p2 = cubicBezier.p3 - (cubicBezier.p3 - corner) * 0.55191505f;
		return cubicBezier;
	}

	public override Vector3 getNormalPoint(float t)
	{
		Vector3 tangentPoint = getTangentPoint(t);
		// The tangent slightly earlier gives the bending plane. The resulting normal lies in that
		// plane and is perpendicular to the tangent.
		Vector3 earlierTangent = getTangentPoint(t - 0.01f);
		Vector3 binormal = Vector3.Cross(tangentPoint, -earlierTangent).normalized;
		Vector3 loopNormal = Vector3.Cross(tangentPoint, binormal).normalized;
		if (t < 0.1f || t > 0.9f)
		{
			// Over the first and last 10% the normal blends from the base normal. For example, at
			// t = 0.05 it is halfway between the two.
			float distanceToEnd = Mathf.Min(t, Mathf.Abs(t - 1f));
			return Vector3.Lerp(base.getNormalPoint(t), loopNormal, distanceToEnd / 0.1f);
		}
		return loopNormal;
	}

	public override bool canBeBanked()
	{
		return false;
	}

	public override TrackOptionAvailability checkValidBuildOption(TrackSegment4 previousSegment)
	{
		TrackOptionAvailability a = default(TrackOptionAvailability);
		if (Mathf.Abs(previousSegment.getDeltaHeight()) > 0.05f)
		{
			a.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPES);
		}
		// Rejects entries whose end normal is more than 0.5° from straight down, without giving a
		// reason.
		if (Vector3.Angle(previousSegment.getNormal(1f), Vector3.down) > 0.5f)
		{
			a.isAvailable = false;
		}
		return base.checkValidBuildOption(previousSegment).merge(a);
	}

	protected override int getMinimumSize()
	{
		return 3;
	}

	public override int getMaximumSize()
	{
		return 7;
	}

	public override bool allowMultipleSupports()
	{
		return false;
	}

	public void setSideDirection(int sideDirection)
	{
		this.sideDirection = sideDirection;
	}

	public int getSideDirection()
	{
		return sideDirection;
	}

	public override bool isInverting(float maxAngle = 90f)
	{
		return true;
	}

	public override void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.deserialize(context, values);
		// Saves from before version 43 stored a "direction" value. It is unboxed as a long and
		// reduced to its sign, -1, 0 or 1.
		if (context.header.savegameVersion < 43 && values.ContainsKey("direction"))
		{
			sideDirection = (int)Mathf.Sign((int)(long)values["direction"]);
		}
	}
}
