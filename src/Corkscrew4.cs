/*
 * Builds a single Bezier that moves forward and sideways by 0.5 + smallCurveSize lengths each,
 * climbs or descends by smallCurveSize and adds a half roll to deltaRotation. sideDirection
 * mirrors the sideways offset and the roll sign. Saves that store an angle value derive
 * sideDirection from its sign.
 */
using UnityEngine;

public class Corkscrew4: TrackSegment4, ITrackSegmentWithSideDirection {
	[System.NonSerialized]
	[Serialized]
	public int sideDirection;

	protected override void initiate(TrackSegment4 previousSegment) {
		CubicBezier cubicBezier = new CubicBezier();
		Vector3 horizontalDirection = Vector3.Cross(Vector3.up, previousSegment.getDirection()).normalized;
		float addRot = 180f;
		if (sideDirection > 0) {
			horizontalDirection *= -1f;
			addRot *= -1f;
		}

		// With size 1 this equals the ride's minCorkscrewSize.
		float smallCurveSize = track.TrackedRide.minCorkscrewSize - 1 + size;
		cubicBezier.p0 = previousSegment.getEndpoint().RoundToValidTracksegmentEndpointPosition();
		float lengthMultiplactor = previousSegment.getLengthMultiplicatorHorizontal();
		cubicBezier.p3 = cubicBezier.p0 + previousSegment.getHorizontalDirection(0f) * lengthMultiplactor * (0.5f + smallCurveSize) - horizontalDirection * lengthMultiplactor * (0.5f + smallCurveSize);
		cubicBezier.p3 = cubicBezier.p3.RoundToValidTracksegmentEndpointPosition();
		// When the incoming end normal points away from down, the corkscrew descends and rolls by
		// -addRot; otherwise it climbs and rolls by addRot.
		if (Vector3.Dot(previousSegment.getNormal(1f), Vector3.down) < 0f) {
			cubicBezier.p3.y -= smallCurveSize;
			deltaRotation += -addRot;
		}
		else {
			cubicBezier.p3.y += smallCurveSize;
			deltaRotation += addRot;
		}

		cubicBezier.p1 = cubicBezier.p0 + previousSegment.getDirection() * smallCurveSize;
		// p2 lies along the side vector from p3, so the track leaves travelling sideways, 90
		// degrees from its entry direction.
		cubicBezier.p2 = cubicBezier.p3 + horizontalDirection * smallCurveSize;
		addCurve(cubicBezier);
	}

	public override float getAdditionalStartRotationForUI() {
		return 180f;
	}

	public override TrackOptionAvailability checkValidBuildOption(TrackSegment4 previousSegment) {
		TrackOptionAvailability availability = default(TrackOptionAvailability);
		if (Mathf.Abs(previousSegment.getDeltaHeight()) > 0.75f) {
			availability.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_STEEP_SLOPES);
		}

		return base.checkValidBuildOption(previousSegment).merge(availability);
	}

	public void setSideDirection(int sideDirection) {
		this.sideDirection = sideDirection;
	}

	public int getSideDirection() {
		return sideDirection;
	}

	public override void deserialize(SerializationContext context, System.Collections.Generic.Dictionary<string, object> values) {
		base.deserialize(context, values);
		// backwards compatibility for <= v4.6
		if (context.header.savegameVersion < 43 && values.ContainsKey("angle")) {
			sideDirection = (int)Mathf.Sign((float)(double)values["angle"]);
		}
	}
}
