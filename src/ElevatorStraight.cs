/*
 * A straight segment that translates vertically by elevatorHeight, up or down per sideDirection,
 * over duration seconds. When reversing, the direction flips and the endpoint becomes the shifted
 * start point, so trains leave the way they came. The elevator cars' transform follows the
 * translation, and crossed-tile heights cover both positions. Connected ElevatorStraight
 * neighbours regenerate tunnels when this segment is added or removed.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class ElevatorStraight: TranslatingStraight4, ITrackSegmentWithSideDirection {
	public ElevatorStraightSettingsUI segmentSettingsUIGO;

	[Serialized]
	public float elevatorHeight = 4f;
	[System.NonSerialized]
	[Serialized]
	public int sideDirection;
	[System.NonSerialized]
	[Serialized]
	public bool reversing;
	[System.NonSerialized]
	public Transform elevatorCarsTransform;
	[Serialized]
	public float duration {
		get {
			// -1 marks an unset duration; the first read replaces it with the default computed
			// from elevatorHeight.
			if (__duration == -1) {
				__duration = calculateDefaultDuration();
			}

			return Mathf.Min(maxDuration, Mathf.Max(1, __duration));
		}

		set {
			__duration = Mathf.Min(maxDuration, Mathf.Max(1, value));
		}
	} // time in seconds it takes to fully extend the elevator, 1 <= duration <= 10

	float __duration = -1f;

	/// <summary>
	/// Elevator speed in height units per second, used for the default duration.
	/// </summary>
	public const float elevatorDefaultSpeedInUnits = 0.7407408f;

	const float minDuration = 1f;
	const float maxDuration = 10f;

	protected override void repositionTranslatedSegment() {
		base.repositionTranslatedSegment();
		if (elevatorCarsTransform != null) {
			Vector3 pos = elevatorCarsTransform.position;
			// Only the height follows the translation progress; the x and z of the cars stay put.
			pos.y = rotateAndTranslatePoint(isReversing(), baseStartpoint, interpolatedTranslationProgress.getValue()).y;
			pos.y += track.TrackedRide.meshGenerator.trackElevatorCarOffsetY();
			elevatorCarsTransform.position = pos;
		}
	}

	public float calculateDefaultDuration() {
		// Rounded to half seconds: height 4 gives 4 / 0.7407408 = 5.4, doubled 10.8, rounded 11,
		// halved 5.5 seconds.
		return Mathf.Round(elevatorHeight / elevatorDefaultSpeedInUnits * 2f) / 2f;
	}

	public float calculateMinDuration() {
		float additionalDistance = 2f;
		if (sideDirection < 0) {
			additionalDistance = 4f;
		}
		// Downward elevators (negative sideDirection) divide by 4 instead of 2: a 5.5 second
		// default gives 1.375, rounded to 1.5.
		float minDuration = MathUtility.roundToNearest(calculateDefaultDuration() / additionalDistance, 0.5f);
		return Mathf.Max(1f, minDuration);
	}

	protected override float getAnimationDuration() {
		return duration;
	}

	protected override int getMinimumSize() {
		return 2;
	}

	public override int getMaximumSize() {
		return 10;
	}

	public override bool canBeBanked() {
		return false;
	}

	public override bool isReversing() {
		return reversing;
	}

	public override Vector3 getDirection() {
		return base.getDirection() * (isReversing() ? -1 : 1);
	}

	public override Vector3 getEndpoint() {
		if (isReversing()) {
			return getTrackPositionOffset(getStartpoint());
		}

		return base.getEndpoint();
	}

	public override float getPriceMultiplier() {
		return base.getPriceMultiplier() * 2.5f;
	}

	public override float calculateMaintenanceCost() {
		return base.calculateMaintenanceCost() * 3.0f;
	}

	public override float getBrakeDistance(Train train) {
		Car frontCar = train.cars[0];
		Car rearCar = train.cars[train.cars.Count - 1];
		// Uses the larger of the front car's leading offset and the rear car's trailing offset,
		// swapped for a reversed train; the train must have at least one car.
		float offsetFront = train.isReversed ? frontCar.offsetBack : frontCar.offsetFront;
		float offsetRear = train.isReversed ? rearCar.offsetFront : rearCar.offsetBack;
		return Mathf.Max(offsetFront, offsetRear);
	}

	protected override Vector3 getTrackPositionOffset(Vector3 position, float percentage = 1f) {
		// Example: height 4, sideDirection -1 and percentage 0.5 shift the point 2 down.
		return position + Vector3.up * elevatorHeight * (float)sideDirection * percentage;
	}

	protected override Quaternion getTrackRotationOffset(bool reversed, float percentage = 1f) {
		return Quaternion.identity;
	}

	protected override void updateCrossedTiles() {
		base.updateCrossedTiles();
		foreach (CrossedTileInfo crossedTile in _crossedTiles.crossedTilesInfo) {
			// The unshifted range is captured first so both samples are offset from the original
			// min and max.
			float origMin = crossedTile.minY;
			float origMax = crossedTile.maxY;
			crossedTile.sampleY(origMin + elevatorHeight * sideDirection);
			crossedTile.sampleY(origMax + elevatorHeight * sideDirection);
		}
	}

	public void setSideDirection(int sideDirection) {
		this.sideDirection = sideDirection;
	}

	public int getSideDirection() {
		return sideDirection;
	}

	public override IEnumerable<SegmentSettingsUI> instantiateSettingsUI() {
		foreach (SegmentSettingsUI settingUI in base.instantiateSettingsUI()) {
			yield return settingUI;
		}

		yield return Instantiate(segmentSettingsUIGO);
	}

	public override void applySpecialSegmentSettings(TrackSpecialSegmentSettings trackSpecialSegmentSettings) {
		base.applySpecialSegmentSettings(trackSpecialSegmentSettings);
		elevatorHeight = trackSpecialSegmentSettings.elevatorHeight;
		// Assigned through the property, so the value is clamped to 1..10.
		duration = trackSpecialSegmentSettings.duration;
		reversing = trackSpecialSegmentSettings.elevatorReversing;
	}

	public override void onAddedToTrack() {
		base.onAddedToTrack();
		// Neighbours wrap around the track list; with a single segment both neighbour checks skip
		// this segment.
		int index = this.index - 1;
		if (index < 0) {
			index = track.trackSegments.Count - 1;
		}

		if (index != this.index) {
			TrackSegment4 segment = track.trackSegments[index];
			if (segment is ElevatorStraight && segment.isConnectedTo(this)) {
				segment.regenerateTunnels();
			}
		}

		index = (this.index + 1) % track.trackSegments.Count;
		if (index != this.index) {
			var segment = track.trackSegments[index];
			if (segment is ElevatorStraight && isConnectedTo(segment)) {
				segment.regenerateTunnels();
			}
		}
	}

	public override void onRemovedFromTrack() {
		base.onRemovedFromTrack();
		if (track.trackSegments.Count == 0) { return; }
		// this.index is read as the slot of the following neighbour, with bounds checks since that
		// slot may be past the end.
		int index = this.index - 1;
		if (index < 0) {
			index = track.trackSegments.Count - 1;
		}

		if (track.trackSegments.Count > index) {
			TrackSegment4 segment = track.trackSegments[index];
			if (segment is ElevatorStraight && segment.isConnectedTo(this)) {
				segment.regenerateTunnels();
			}
		}

		index = this.index;
		if (track.trackSegments.Count > index) {
			TrackSegment4 segment = track.trackSegments[index];
			if (segment is ElevatorStraight && isConnectedTo(segment)) {
				segment.regenerateTunnels();
			}
		}
	}
}
