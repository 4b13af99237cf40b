/*
 * Simulates a car body that swings sideways about an axis on an arm above the track, as a damped
 * pendulum driven by gravity and by the acceleration the car feels. reposition integrates the
 * swing angle each simulation step from finite differences of a swing point's position and stores
 * it in swingAngle. repositionInWorld later reads that value to rotate swingAxis for rendering.
 * onBeforeResetTrain zeroes the physics fields, while reset only zeroes the rendered angle. Guests
 * are let in and out only once the swing has settled near zero.
 */
using System;
using ProtoBuf;
using Unity.Mathematics;
using UnityEngine;

public class AxisCoasterCar : Car, IResetCar {

	public UnityEngine.Transform swingAxis;
	public float angularFriction = 0.2f;
	public float armLength = 1.1f;
	public float swingStrength = 1f;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private float currentAngleInRad;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private float angularVelocity;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	[System.NonSerialized]
	private Vector3 previousSwingPointPosition;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private Vector3 previousCarVelocityVector;

	/// <summary>
	/// Counts simulation steps since reset; once it exceeds 2, warmedUp switches on the measured
	/// forces.
	/// </summary>
	[Serialized]
	[DontSerializeIfValue(0)]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private int warmUpFrames;

	[Serialized]
	[DontSerializeIfValue(false)]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private bool warmedUp;

	private Vector3 initialSwingAxisLocalEulerAngles;
	private Car.RenderingValue<float> swingAngle = new Car.RenderingValue<float>();

	protected override void Awake() {
		base.Awake();
		// Stored in radians because repositionInWorld passes these angles to quaternion.Euler,
		// which takes radians; only z is replaced at render time.
		this.initialSwingAxisLocalEulerAngles = this.swingAxis.localEulerAngles * Mathf.Deg2Rad;
	}

	public override void onBeforeResetTrain() {
		base.onBeforeResetTrain();
		this.currentAngleInRad = 0f;
		this.angularVelocity = 0f;
		this.previousSwingPointPosition = new Vector3();
		this.previousCarVelocityVector = new Vector3();
		this.warmUpFrames = 0;
		this.warmedUp = false;
	}

	public override void repositionInWorld() {
		base.repositionInWorld();
		if (this.train == null) {
			return;
		}
		float angle = this.swingAngle.LerpAngle(this.getAnimationInterpolationFactor());
		Vector3 eulerAngles = this.initialSwingAxisLocalEulerAngles;
		// swingAngle holds degrees (set from currentAngleInRad * Rad2Deg), so it is converted back
		// to radians here.
		eulerAngles.z = angle * Mathf.Deg2Rad;
		this.swingAxis.localRotation = quaternion.Euler(eulerAngles, math.RotationOrder.ZXY);
		if (this.meshRenderer.isVisible) {
			this.onRepositionAxis(Time.deltaTime, this.renderedTrackPosition, this.renderedBackTrackPosition);
		}
	}

	public void reset() {
		this.swingAngle.Set(0f);
	}

	public override void reposition(float deltaTime, float position, int lane, Car previousCar) {
		base.reposition(deltaTime, position, lane, previousCar);
		if (this.isPreview) {
			return;
		}
		// The first three steps after reset run without measured forces, because
		// previousSwingPointPosition starts as the zero vector and the first velocity difference
		// would be taken from the world origin. Since warmUpFrames is incremented at the end, this
		// check first passes on the fourth call.
		if (this.warmUpFrames > 2) {
			this.warmedUp = true;
		}
		Vector3 tangent = this.track.getTangentPoint((this.train.velocity <= 0f) ? this.currentBackTrackPosition : this.currentTrackPosition);
		Vector3 swingPoint = this.currentFrontWorldPosition + this.currentFrontNormal * this.armLength;
		float friction = this.angularFriction;
		// Station segments damp the swing almost completely.
		if (this.track.trackSegments[(int)this.currentTrackPosition] is Station) {
			friction = 0.99f;
		}
		Vector3 swingPointVelocity = (swingPoint - this.previousSwingPointPosition) / deltaTime * 3f;
		float sidewaysForce = 0f;
		float normalForce = 1f;
		if (this.warmedUp) {
			Vector3 acceleration = (this.previousCarVelocityVector - swingPointVelocity) / deltaTime;
			acceleration.y -= this.track.TrackedRide.gravity;
			normalForce = Vector3.Dot(acceleration, -this.currentFrontNormal) / this.track.TrackedRide.gravity;
			sidewaysForce = Vector3.Dot(acceleration, Vector3.Cross(this.currentFrontNormal, tangent)) / this.track.TrackedRide.gravity * this.swingStrength;
		}
		Vector3 forceDirection = Vector3.ProjectOnPlane(-(this.currentFrontNormal * normalForce + Vector3.Cross(this.currentFrontNormal, tangent) * sidewaysForce), tangent);
		float forceAngle = Vector3.SignedAngle(this.currentFrontNormal, forceDirection, tangent);
		// Pendulum equation: angular acceleration = -g·sin(forceAngle + current angle) /
		// armLength. For example, g 9.81, armLength 1.1, angle 0 and forceAngle 30° give about
		// -4.46 rad/s².
		float angularAcceleration = -1f * this.track.TrackedRide.gravity * Mathf.Sin(forceAngle * Mathf.Deg2Rad + this.currentAngleInRad) / this.armLength;
		// Adds a small random kick from the train's random generator, but only while the
		// acceleration is weak and the track normal points exactly up.
		if (Mathf.Abs(angularAcceleration) < 10f && Vector3.Dot(Vector3.up, this.currentFrontNormal) == 1f) {
			angularAcceleration += this.train.randomGenerator.Range(-5f, 5f);
		}
		// Velocity is damped and updated before the angle, so the new velocity moves the angle in
		// the same step. With friction 0.2 and deltaTime 0.02, 0.4% of the velocity is removed per
		// step.
		this.angularVelocity -= this.angularVelocity * friction * deltaTime;
		this.angularVelocity += angularAcceleration * deltaTime;
		this.currentAngleInRad += this.angularVelocity * deltaTime;
		this.swingAngle.Set(this.currentAngleInRad * Mathf.Rad2Deg);
		this.previousSwingPointPosition = swingPoint;
		this.previousCarVelocityVector = swingPointVelocity;
		this.warmUpFrames++;
	}

	public override bool isReadyForLettingGuestsInAndOut() {
		// DeltaAngle wraps, so an angle of 359.5° counts as 0.5° from rest.
		return base.isReadyForLettingGuestsInAndOut() && Mathf.Abs(this.angularVelocity) <= 0.1f && Mathf.Abs(Mathf.DeltaAngle(this.currentAngleInRad * Mathf.Rad2Deg, 0f)) < 1f;
	}

	/// <summary>
	/// repositionInWorld calls onRepositionAxis itself, and only while the mesh is visible.
	/// </summary>
	protected override bool repositionAxisDuringCarRepositioningStep() {
		return false;
	}
}
