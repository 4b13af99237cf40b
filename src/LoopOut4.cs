/*
 * Builds a single curve that drops 3 units while moving half a unit back along the entry
 * horizontal and half a unit along world z. The end handle mirrors the previous segment's first
 * handle, so the track finishes heading back against the horizontal entry direction. The normal
 * follows the curve's bend.
 */
using UnityEngine;

public class LoopOut4 : TrackSegment4
{
	protected override void initiate(TrackSegment4 previousSegment)
	{
		CubicBezier cubicBezier = new CubicBezier();
		cubicBezier.p0 = previousSegment.getEndpoint();
		cubicBezier.p3 = cubicBezier.p0 - previousSegment.getHorizontalDirection(0f) * 0.5f;
		cubicBezier.p3.z += 0.5f;
		cubicBezier.p3.y -= 3f;
		// The start handle runs 1.5 units along the previous segment's exit direction.
		cubicBezier.p1 = cubicBezier.p0 + previousSegment.getDirection() * 1.5f;
		// Reuses the previous segment's start-handle offset, reflected about the start point, at
		// that handle's height. The exit therefore leaves level, matching how the previous segment
		// began.
		cubicBezier.p2 = cubicBezier.p3 + (previousSegment.getStartpoint() - previousSegment.curves[0].p1);
		cubicBezier.p2.y = previousSegment.curves[0].p1.y;
		addCurve(cubicBezier);
	}

	public override Vector3 getNormalPoint(float t)
	{
		if (t < 0.01f)
		{
			return base.getNormalPoint(t);
		}
		// The normal is taken from the bend between the current and slightly earlier tangents, and
		// is left unnormalized.
		Vector3 tangentPoint = getTangentPoint(t);
		Vector3 tangentPoint2 = getTangentPoint(t - 0.01f);
		Vector3 rhs = Vector3.Cross(tangentPoint, -tangentPoint2);
		return Vector3.Cross(tangentPoint, rhs);
	}

	public override bool allowMultipleSupports()
	{
		return false;
	}
}
