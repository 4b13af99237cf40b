/*
 * Builds a flat horizontal turn of angle degrees as one Bezier, sized by the segment size. The end
 * point lies along a chord computed from a right triangle, and the handles use the circular-arc
 * length formula.
 */
using UnityEngine;
using Unity.Mathematics;

public class Curve4: TrackSegment4, ITracksegmentCurve {
	[System.NonSerialized]
	[Serialized]
	public float angle;

	protected override void initiate(TrackSegment4 previousSegment) {
		CubicBezier cubicBezier = new CubicBezier();
		Vector3 direction = previousSegment.getDirection();
		Vector3 axisDirection = previousSegment.getAxisDirection();
		float sign = Mathf.Sign(angle);
		float segmentSize = size;
		float shortSide = 1f * segmentSize;
		float longSide = 2f * segmentSize + 0.5f;
		float chordLength = Mathf.Sqrt(longSide * longSide + shortSide * shortSide - 2f * shortSide * longSide * Mathf.Cos(Mathf.PI / 2f));
		// For size 1 the legs are 1 and 2.5, the chord is sqrt(7.25) ≈ 2.69 and the chord angle is
		// asin(1 / 2.69) ≈ 21.8 degrees; 57.29578 converts radians to degrees.
		float chordAngle = Mathf.Asin(shortSide * Mathf.Sin(Mathf.PI / 2f) / chordLength) * 57.29578f;
		// When the incoming direction is not aligned with the axis direction, the chord angle is
		// measured from 45 degrees instead.
		if (Vector3.Dot(direction, axisDirection) < 0.8f) {
			chordAngle = 45f - chordAngle;
		}

		chordAngle *= sign;
		float radius = shortSide + longSide;
		// 4/3·tan(angle/4) is the handle ratio for a circular arc; a 90 degree turn at size 1
		// gives 0.552 × 3.5 ≈ 1.93.
		float handleFactor = 4f * Mathf.Tan(Mathf.Abs(angle) * Mathf.Deg2Rad / 4f) / 3f;
		cubicBezier.p0 = previousSegment.getEndpoint().RoundToValidTracksegmentEndpointPosition();
		cubicBezier.p1 = cubicBezier.p0 + direction * (radius * handleFactor);
		cubicBezier.p3 = cubicBezier.p0 + (Quaternion)quaternion.AxisAngle(Vector3.up, chordAngle * Mathf.Deg2Rad) * direction * chordLength;
		cubicBezier.p3 = cubicBezier.p3.RoundToValidTracksegmentEndpointPosition();
		cubicBezier.p2 = cubicBezier.p3 - (Quaternion) quaternion.AxisAngle(Vector3.up, angle * Mathf.Deg2Rad) * direction * (radius * handleFactor);

		addCurve(cubicBezier);
	}

	public override void initiateFromSettings(TrackedRideBuildSegmentCommand.TrackSettings settings, bool isPreview) {
		base.initiateFromSettings(settings, isPreview);
		angle = settings.curveAngle;
	}

	public override int getMaximumSize() {
		return 2;
	}

	public float getCurveAngle() {
		return angle;
	}
}
