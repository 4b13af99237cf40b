/*
 * Spins a ride car's body about its vertical axis, driven by the sideways g-force of its own
 * motion along the track. reposition derives velocity and acceleration from the front's successive
 * world positions and, after a warm-up, hands lateral g to applyPhysics, which decays
 * angularVelocity, adds to it unless locked, and turns currentSpinRotation. repositionInWorld
 * blends the previous and current spin for drawing. Locked or in a station, the spin is braked
 * onto a resting angle, and guests can move only once it is stopped there.
 */
using System;
using UnityEngine;

public class SpinningCar : Car, IResetCar
{
	public float angularFriction = 0.25f;
	public int angularAcceleration = 60;
	public int symmetrySides = 2;
	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	protected Quaternion previousSpinRotation = Quaternion.identity;
	[Serialized]
	protected Quaternion currentSpinRotation = Quaternion.identity;
	[NonSerialized]
	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public float angularVelocity;
	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private Vector3 previousCarVelocityVector;
	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private Vector3 previousCarPosition;
	[Serialized]
	private bool rotationLocked;
	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private int startRepositionCount;
	protected bool isInStation;
	protected bool isOnLift;

	public override void Initialize()
	{
		base.Initialize();
		// Cars restored from multiplayer data keep their saved start count; for any other start
		// the count begins now, so the warm-up in reposition runs again.
		if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
		{
			startRepositionCount = repositionCount;
		}
	}

	public virtual void reset()
	{
		currentSpinRotation = previousSpinRotation = Quaternion.identity;
		startRepositionCount = repositionCount;
		previousCarVelocityVector = Vector3.zero;
		previousCarPosition = currentFrontWorldPosition;
		angularVelocity = 0f;
	}

	public override void reposition(float deltaTime, float position, int lane, Car previousCar)
	{
		base.reposition(deltaTime, position, lane, previousCar);
		Vector3 carVelocityVector = (currentFrontWorldPosition - previousCarPosition) / deltaTime * 3f;
		previousCarPosition = currentFrontWorldPosition;
		// Waits three repositions after the start count, because the first velocities are measured
		// against a previous position and velocity that may be stale (zero after a fresh start).
		if (repositionCount >= startRepositionCount + 3)
		{
			Vector3 acceleration = (carVelocityVector - previousCarVelocityVector) / deltaTime;
			acceleration.y += track.TrackedRide.gravity;
			Vector3 tangent = track.getTangentPoint(currentTrackPosition);
			// Adding gravity to y gives the felt acceleration. Its part along the side axis
			// (normal × tangent), divided by gravity, is lateral g; for example, 4.9 sideways with
			// gravity 9.81 gives about 0.5.
			float lateralG = Vector3.Dot(acceleration, Vector3.Cross(currentFrontNormal, tangent)) / track.TrackedRide.gravity;
			applyPhysics(deltaTime, currentTrackPosition, currentTrackPosition, tangent, lateralG);
		}
		previousCarVelocityVector = carVelocityVector;
	}

	protected virtual void applyPhysics(float deltaTime, float frontAxisPosition, float backAxisPosition, Vector3 frontTangent, float latG)
	{
		TrackSegment4 trackSegment = track.trackSegments[(int)frontAxisPosition];
		isInStation = trackSegment is Station;
		isOnLift = trackSegment.isLifthill;
		float trueAngularFriction = getTrueAngularFriction();
		// Friction takes a fraction of the speed each step: friction 0.25 with deltaTime 0.02
		// removes 0.5%, and the 0.9 used when locked or in a station removes 1.8%.
		angularVelocity -= angularVelocity * trueAngularFriction * deltaTime;
		if (!rotationLocked)
		{
			angularVelocity += latG * angularAcceleration * deltaTime;
		}
		previousSpinRotation = currentSpinRotation;
		if (rotationLocked || isInStation)
		{
			stopRotation(deltaTime);
			return;
		}
		currentSpinRotation *= (Quaternion)Unity.Mathematics.quaternion.AxisAngle(Vector3.up, angularVelocity * deltaTime * Mathf.Deg2Rad);
	}

	public override void repositionInWorld()
	{
		base.repositionInWorld();
		if (train == null)
		{
			return;
		}
		carRotationAxis.localRotation = Quaternion.Lerp(previousSpinRotation, currentSpinRotation, getAnimationInterpolationFactor());
	}

	protected virtual float getTrueAngularFriction()
	{
		if (rotationLocked || isInStation)
		{
			return 0.9f;
		}
		return angularFriction;
	}

	private void stopRotation(float deltaTime)
	{
		if (isRotationStopped())
		{
			return;
		}
		float restingAngle = calculateRestingAngle();
		float remainingAngle = Mathf.Abs(Mathf.DeltaAngle(currentSpinRotation.eulerAngles.y, restingAngle));
		float stopSpeed = Mathf.Max(20f, Mathf.Abs(angularVelocity));
		stopSpeed = Mathf.Min(remainingAngle, stopSpeed);
		currentSpinRotation *= (Quaternion)Unity.Mathematics.quaternion.AxisAngle(Vector3.up, Mathf.Sign(angularVelocity) * stopSpeed * deltaTime * Mathf.Deg2Rad);
	}

	private bool isInRestingRotation()
	{
		return Mathf.Abs(Mathf.DeltaAngle(currentSpinRotation.eulerAngles.y, calculateRestingAngle())) < 3f;
	}

	/// <summary>
	/// Rounds the angle with MathUtility on a step of 360 / symmetrySides, which is 180° for 2
	/// sides. It rounds up for a positive spin and down otherwise; Mathf.Sign(0) is 1, so a car
	/// with no spin takes the first branch.
	/// </summary>
	private float calculateRestingAngle()
	{
		float currentAngle = currentSpinRotation.eulerAngles.y;
		float sideAngle = 360f / symmetrySides;
		if (Mathf.Sign(angularVelocity) > 0f)
		{
			return MathUtility.ceilToNearest(currentAngle, sideAngle);
		}
		return MathUtility.floorToNearest(currentAngle, sideAngle);
	}

	private bool isRotationStopped()
	{
		return Mathf.Abs(angularVelocity) < 5f && isInRestingRotation();
	}

	public override bool isReadyForLettingGuestsInAndOut()
	{
		return base.isReadyForLettingGuestsInAndOut() && isRotationStopped();
	}

	protected override void onReachedNewTrackSegment(TrackSegment4 trackSegment)
	{
		base.onReachedNewTrackSegment(trackSegment);
		if (trackSegment.isToggleSpinning)
		{
			// Each toggle segment flips the lock, so two in a row cancel out; reaching a station
			// clears it, so the car leaves the station unlocked.
			rotationLocked = !rotationLocked;
		}
		if (trackSegment is Station)
		{
			rotationLocked = false;
		}
	}
}
