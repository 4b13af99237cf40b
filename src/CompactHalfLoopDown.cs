/*
 * Builds a downward half loop from two quarter-circle Beziers: forward and down by a third of the
 * size, then down and back by the full size. The track ends below and behind its start, facing the
 * opposite way. getNormalPoint keeps normals in the loop's vertical plane.
 */
using UnityEngine;

public class CompactHalfLoopDown: TrackSegment4 {
	protected override void initiate(TrackSegment4 previousSegment) {
		float size = 1 + this.size;
		Vector3 horizontalDirection = previousSegment.getHorizontalDirection(0f);
		float quarterHeight = size / 3f;
		float quarterLength = quarterHeight;
		float totalLength = size;
		// Example: this.size 2 gives size 3 and a first quarter of 1 forward and 1 down.
		// distWithLoseEnd = 12 / 6 = 2, so the end lies 3 below and 2 behind the start.
		float distWithLoseEnd = Mathf.RoundToInt(totalLength * 4f) / 6f;
		CubicBezier quarterCircle = getQuarterCircle(previousSegment.getEndpoint(), horizontalDirection * quarterLength, Vector3.down * quarterHeight);
		CubicBezier quarterCircle2 = getQuarterCircle(quarterCircle.p3, Vector3.down * distWithLoseEnd, -horizontalDirection * totalLength);
		quarterCircle2.p3 = quarterCircle2.p3.RoundToValidTracksegmentEndpointPosition().RoundToEvenEndpointPositionInDirection(horizontalDirection);
		// Matching p2's height to the snapped end makes the curve arrive level.
		quarterCircle2.p2.y = quarterCircle2.p3.y;
		addCurve(quarterCircle);
		addCurve(quarterCircle2);
	}

	public override float getAdditionalStartRotationForUI() {
		return 0f;
	}

	public override float getAdditionalTotalRotation() {
		return 0f;
	}

	public override int getMaximumSize() {
		return 6;
	}

	public override bool canControlBanking() {
		return false;
	}

	public override bool allowMultipleSupports() {
		return false;
	}

	private CubicBezier getQuarterCircle(Vector3 start, Vector3 firstDirection, Vector3 secondDirection) {
		CubicBezier cubicBezier = new CubicBezier();
		cubicBezier.p0 = start;
		Vector3 pointAfterFirst = cubicBezier.p0 + firstDirection;
		// 0.55191505 is the well-known cubic Bezier handle ratio for a quarter circle, applied
		// along both legs meeting at pointAfterFirst.
		cubicBezier.p1 = cubicBezier.p0 + (pointAfterFirst - cubicBezier.p0) * 0.55191505f;
		cubicBezier.p3 = pointAfterFirst + secondDirection;
		cubicBezier.p2 = cubicBezier.p3 - (cubicBezier.p3 - pointAfterFirst) * 0.55191505f;
		return cubicBezier;
	}

	public override Vector3 getNormalPoint(float t) {
		// Only the start normal decides whether the loop is flipped. The result is perpendicular
		// to both the tangent and the loop's horizontal axis, so the track never rolls sideways.
		Vector3 normalPoint = base.getNormalPoint(0f);
		if (Vector3.Dot(normalPoint, Vector3.down) > 0f) {
			normalPoint = Vector3.down;
		}
		else {
			normalPoint = Vector3.up;
		}

		Vector3 tangentPoint = getTangentPoint(t);
		Vector3 axis = Vector3.Cross(getHorizontalDirection(0), normalPoint).normalized;
		return Vector3.Cross(tangentPoint, axis).normalized;
	}

	public override TrackOptionAvailability checkValidBuildOption(TrackSegment4 previousSegment) {
		TrackOptionAvailability availability = default(TrackOptionAvailability);
		if (Mathf.Abs(previousSegment.getDeltaHeight()) > 0.05f) {
			availability.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPES);
		}

		return base.checkValidBuildOption(previousSegment).merge(availability);
	}
}
