/*
 * A translating straight segment that tilts its track a quarter turn over a 5-second animation. It
 * reports its length in odd real sizes of 3 or 5, and keeps its endpoint and pivot consistent with
 * the ride's track offset height. An optional arm transform follows the tilt, and the segment
 * cannot be built after diagonal or banked track.
 */
using UnityEngine;
using Unity.Mathematics;

public class Seesaw : TranslatingStraight4 {
	public Transform tiltArmTransform;

	public override bool acceleratesOnTrainLeave => false;

	public override bool requiresFrictionWheels() {
		return false;
	}

	public override float calculateAdditionalBrakingDistance() {
		return 0;
	}

	protected override int getMinimumSize() {
		return 1;
	}

	public override int getMaximumSize() {
		return 2;
	}

	protected override float getAnimationDuration() {
		return 5;
	}

	public override int getRealSize() {
		// The real size is 1 + 2*size, clamped to 3..5; for example, size 1 gives 3, size 2 gives
		// 5, and size 0 is clamped up to 3.
		return Mathf.Clamp(1 + this.size * 2, 1 + this.getMinimumSize() * 2, 1 + this.getMaximumSize() * 2);
	}

	public override bool canBeBanked() {
		return false;
	}

	public override float getPriceMultiplier() {
		return base.getPriceMultiplier() * 2.5f;
	}

	public override float calculateMaintenanceCost() {
		return base.calculateMaintenanceCost() * 3f;
	}

	public override Vector3 getEndpoint() {
		var endpoint = base.getEndpoint();
		// The endpoint drops by the track offset height and moves forward by the same amount along
		// the end direction.
		float trackOffsetY = this.track.TrackedRide.meshGenerator.trackOffsetY();
		endpoint.y -= trackOffsetY;
		endpoint += this.baseEndDirection * trackOffsetY;

		return endpoint;
	}

	public override Vector3 getPivotPoint() {
		// The pivot is raised by the track offset height.
		return base.getPivotPoint() + Vector3.up * this.track.TrackedRide.meshGenerator.trackOffsetY();
	}

	protected override Vector3 getTrackPositionOffset(Vector3 position, float percentage = 1f) {
		// The position is returned unchanged, so the motion is a pure rotation.
		return position;
	}

	protected override Quaternion getTrackRotationOffset(bool reversed, float percentage = 1f) {
		var normal = this.getStartNormal();
		// The axis is the cross product of the start direction and the normal, taken in local
		// space, and the angle is PI/2, a quarter turn.
		Quaternion targetRotation = quaternion.AxisAngle(this.logicTransform.InverseTransformDirection(Vector3.Cross(this.baseStartDirection, normal)), Mathf.PI / 2);

		// Hermite easing makes the tilt start and end smoothly: at 0 percent it is identity and at
		// 100 percent it is the full quarter turn.
		return Quaternion.Lerp(Quaternion.identity, targetRotation, Mathfx.Hermite(0, 1, percentage));
	}

	protected override void repositionTranslatedSegment() {
		base.repositionTranslatedSegment();

		if (this.tiltArmTransform != null) {
			// The arm looks along the end direction rotated by the current tilt progress, with its
			// up axis opposite the segment's normal at its midpoint.
			this.tiltArmTransform.rotation = quaternion.LookRotation(logicTransform.TransformDirection(getTrackRotationOffset(false, this.interpolatedTranslationProgress.getValue()) * this.logicTransform.InverseTransformDirection(this.baseEndDirection)), -this.getNormal(0.5f));
		}
	}

	public override TrackOptionAvailability checkValidBuildOption(TrackSegment4 previousSegment) {
		TrackOptionAvailability trackOptionAvailability = default;

		// A dot product below 0.8 between the previous segment's horizontal and axis directions
		// means it runs diagonally.
		float dotProduct = Vector3.Dot(previousSegment.getHorizontalDirection(), previousSegment.getAxisDirection());
		if(dotProduct < 0.8f) {
			trackOptionAvailability.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_DIAGONALLY);
		}

		// The base checks are merged with the diagonal check, so a reason from either one blocks
		// building.
		return base.checkValidBuildOption(previousSegment).merge(trackOptionAvailability);
	}
}
