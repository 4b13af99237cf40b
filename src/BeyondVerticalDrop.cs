/*
 * Extends the previous segment with one cubic Bezier that runs 1.5 horizontal lengths forward
 * while dropping getRealSize(). It refuses to attach to sloped or banked track.
 */
using UnityEngine;

public class BeyondVerticalDrop: TrackSegment4 {
	protected override void initiate(TrackSegment4 previousSegment) {
		float lengthMultiplicatorHorizontal = previousSegment.getLengthMultiplicatorHorizontal();
		Vector3 horizontalDirection = previousSegment.getHorizontalDirection(0f);
		float totalLength = 1.5f * lengthMultiplicatorHorizontal;
		CubicBezier cubicBezier = new CubicBezier();
		cubicBezier.p0 = previousSegment.getEndpoint().RoundToValidTracksegmentEndpointPosition();
		// Example with multiplicator 1: p3 sits 1.5 ahead of p0 and getRealSize() below it. p1
		// reaches 3 ahead and p2 sits 1.5 straight above p3, so the path overshoots past the end
		// point and curves back while falling, arriving heading straight down.
		cubicBezier.p3 = cubicBezier.p0 + horizontalDirection * totalLength + Vector3.down * getRealSize();
		cubicBezier.p3 = cubicBezier.p3.RoundToValidTracksegmentEndpointPosition();
		cubicBezier.p1 = cubicBezier.p0 + horizontalDirection * 3f * lengthMultiplicatorHorizontal;
		cubicBezier.p2 = cubicBezier.p3 + Vector3.up * 1.5f;
		addCurve(cubicBezier);
	}

	public override bool canBeBanked() {
		return false;
	}

	public override TrackOptionAvailability checkValidBuildOption(TrackSegment4 previousSegment) {
		TrackOptionAvailability availability = default(TrackOptionAvailability);
		if (Mathf.Abs(previousSegment.getDeltaHeight()) > 0.05f) {
			availability.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPES);
		}

		// The previous end normal must lie within one degree of Vector3.down, or the option is
		// marked as banked.
		if (Mathf.Abs(Mathf.DeltaAngle(Vector3.Angle(previousSegment.getNormal(1f), Vector3.down), 0f)) > 1f) {
			availability.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_BANKED);
		}

		return base.checkValidBuildOption(previousSegment).merge(availability);
	}

	protected override int getMinimumSize() {
		return 5;
	}
}
