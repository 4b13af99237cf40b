/*
 * Builds a 180 degree turn from two quarter-circle Beziers, going forward, then sideways, then
 * back, while changing height by deltaHeight. sideDirection picks the turning side, and saves that
 * store an angle value derive it from its sign. The height settings UI is offered only when the
 * ride's everyUpIsLift is false.
 */
using UnityEngine;

public class HalfHelix: TrackSegment4, ITrackSegmentWithSideDirection {
	public HelixSettingsUI segmentSettingsUIGO;

	[Serialized]
	public float deltaHeight { get; protected set; }
	[System.NonSerialized]
	[Serialized]
	public int sideDirection;

	protected override void initiate(TrackSegment4 previousSegment) {
		// Zero is taken as unset and replaced by the ride's default descent.
		if (deltaHeight == 0) {
			deltaHeight = -track.TrackedRide.halfHelixDeltaHeightChange;
		}

		// Radius in horizontal lengths is minHalfHelixSize + size / 2, so odd sizes add half
		// units.
		float totalLength = 1 + (track.TrackedRide.minHalfHelixSize - 1) + size / 2.0f;
		float lengthMultiplactor = previousSegment.getLengthMultiplicatorHorizontal();
		Vector3 horizontalDirection = previousSegment.getHorizontalDirection(0.0f);
		Vector3 sideDir = Vector3.Cross(Vector3.up, horizontalDirection).normalized * (float)sideDirection;
		float totalLengthMult = totalLength * lengthMultiplactor;
		CubicBezier quarterCircle = getQuarterCircle(previousSegment.getEndpoint(), horizontalDirection * totalLengthMult, sideDir * totalLengthMult);
		// Only p0 is snapped; p1 keeps its offset from the unsnapped start.
		quarterCircle.p0 = quarterCircle.p0.RoundToValidTracksegmentEndpointPosition();
		// Handle heights end up at 0, 0, d/4, d/2 on the first quarter and d/2, 3d/4, d, d on the
		// second. The slope is therefore continuous at the joint and level at both ends.
		quarterCircle.p2.y += deltaHeight / 4.0f;
		quarterCircle.p3.y += deltaHeight / 2.0f;
		CubicBezier quarterCircle2 = getQuarterCircle(quarterCircle.p3, sideDir * totalLengthMult, -horizontalDirection * totalLengthMult);
		quarterCircle2.p1.y += deltaHeight / 4.0f;
		quarterCircle2.p2.y += deltaHeight / 2.0f;
		quarterCircle2.p3.y += deltaHeight / 2.0f;
		Vector3 offsetvalues = quarterCircle2.p3;
		quarterCircle2.p3 = quarterCircle2.p3.RoundToValidTracksegmentEndpointPosition();
		// p2 is moved by the same snap offset as p3, keeping the end tangent.
		quarterCircle2.p2 += quarterCircle2.p3 - offsetvalues;
		addCurve(quarterCircle);
		addCurve(quarterCircle2);
	}

	private CubicBezier getQuarterCircle(Vector3 start, Vector3 horizontalDirection, Vector3 orthogonalDirection) {
		CubicBezier cubicBezier = new CubicBezier();
		cubicBezier.p0 = start;
		Vector3 pointAfterFirst = cubicBezier.p0 + horizontalDirection;
		cubicBezier.p1 = cubicBezier.p0 + (pointAfterFirst - cubicBezier.p0) * 0.55191505f;
		cubicBezier.p3 = pointAfterFirst + orthogonalDirection;
		cubicBezier.p2 = cubicBezier.p3 - (cubicBezier.p3 - pointAfterFirst) * 0.55191505f;
		return cubicBezier;
	}

	public override TrackOptionAvailability checkValidBuildOption(TrackSegment4 previousSegment) {
		TrackOptionAvailability availability = default(TrackOptionAvailability);
		if (Mathf.Abs(previousSegment.getDeltaHeight()) > 0.05f) {
			availability.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPES);
		}

		if(previousSegment.isSplashdown) {
			// A splashdown predecessor blocks this segment without giving a reason.
			availability.isAvailable = false;
		}

		return base.checkValidBuildOption(previousSegment).merge(availability);
	}

	public override System.Collections.Generic.IEnumerable<SegmentSettingsUI> instantiateSettingsUI() {
		foreach (SegmentSettingsUI settingUI in base.instantiateSettingsUI()) {
			yield return settingUI;
		}

		if (!track.TrackedRide.everyUpIsLift) {
            yield return Instantiate(segmentSettingsUIGO);
        }
    }

	public override void applySpecialSegmentSettings(TrackSpecialSegmentSettings trackSpecialSegmentSettings) {
		base.applySpecialSegmentSettings(trackSpecialSegmentSettings);
		deltaHeight = trackSpecialSegmentSettings.deltaHeight;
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
