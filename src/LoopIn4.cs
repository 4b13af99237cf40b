/*
 * Builds a single curve that climbs 3 units while moving half a unit along the entry direction and
 * half a unit along world z. The end handle lies ahead of the end, so the track finishes heading
 * back against the horizontal entry direction. The normal comes from the curve's bend rather than
 * from banking.
 */
using UnityEngine;

public class LoopIn4 : TrackSegment4
{
	protected override void initiate(TrackSegment4 previousSegment)
	{
		CubicBezier cubicBezier = new CubicBezier();
		addCurve(cubicBezier);
		cubicBezier.p0 = previousSegment.getEndpoint();
		cubicBezier.p3 = cubicBezier.p0 + previousSegment.getHorizontalDirection(0f) * 0.5f;
		cubicBezier.p3.z += 0.5f;
		cubicBezier.p3.y += 3f;
		// The start handle runs 2 units along the full entry direction, so the climb begins
		// tangent to the previous track.
		cubicBezier.p1 = cubicBezier.p0 + previousSegment.getDirection() * 2f;
		cubicBezier.p2 = cubicBezier.p3 + previousSegment.getHorizontalDirection(0f) * 1.5f;
	}

	public override Vector3 getNormalPoint(float t)
	{
		if (t < 0.01f)
		{
			return base.getNormalPoint(t);
		}
		// Past the very start, the normal is built from the current and slightly earlier tangents,
		// so it lies in the bending plane. It is not normalized here.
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
