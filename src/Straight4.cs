using UnityEngine;

/// <summary>
/// Builds a straight track piece from the previous segment's end as a cubic Bezier whose control
/// points sit at one third and two thirds of the way from start to end.
/// </summary>
public class Straight4 : TrackSegment4
{
	protected override void initiate(TrackSegment4 previousSegment)
	{
		CubicBezier cubicBezier = new CubicBezier();
		cubicBezier.p0 = previousSegment.getEndpoint().RoundToValidTracksegmentEndpointPosition();
		Vector3 direction = previousSegment.getDirection();
		int realSize = getRealSize();
		// The length is the previous direction times its length multiplier times the real size.
		direction *= previousSegment.getLengthMultiplicator() * (float)realSize;
		cubicBezier.p3 = (cubicBezier.p0 + direction).RoundToValidTracksegmentEndpointPosition();
		// Even control points make a straight line; for example, p0 (0,0,0) and p3 (3,0,0) give p1
		// (1,0,0) and p2 (2,0,0).
		cubicBezier.p1 = cubicBezier.p0 + (cubicBezier.p3 - cubicBezier.p0) / 3f;
		cubicBezier.p2 = cubicBezier.p3 - (cubicBezier.p3 - cubicBezier.p0) / 3f;
		addCurve(cubicBezier);
	}
}
