/*
 * Models a bobsled car that hangs below its track point and banks sideways like a pendulum, and
 * derails the whole train when it swings too far. reposition integrates the banking angle from
 * gravity and from the sideways acceleration of a swing point below the car. It holds the car
 * upright on lift, station and brake segments and clamps the swing to maxSwingAngle. The result is
 * kept in bankingAngle, which repositionInWorld applies as the car's z rotation before lowering
 * the car by armLength. During warm-up the angle follows the track instead of the simulation.
 */
using ProtoBuf;
using UnityEngine;

public class BobsledCar : Car {

	private const float trackTubeDerailAngle = 75f;

    public float maxSwingAngle = 90.0f;
    public float angularFriction = 0.2f;
    public float swingStrength = 1f;
    private float armLength = 0.455f;

    [Serialized]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private float currentAngleInRad;

    [Serialized]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private float angularVelocity;

    [Serialized]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private Vector3 previousSwingPointPosition;

    [Serialized]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private Vector3 previousCarVelocityVector;
    
    [Serialized]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private int warmUpFrames;
    
    [Serialized]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private bool warmedUp;

    [Serialized]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private Car.RenderingValue<float> bankingAngle = new Car.RenderingValue<float>();
    
    public override void repositionInWorld() {
		base.repositionInWorld();
		if (this.train != null) {
			float angle = this.bankingAngle.Lerp(this.getAnimationInterpolationFactor());
			Vector3 eulerAngles = this.renderedRotation.eulerAngles;
			eulerAngles.z = angle;
			base.transform.eulerAngles = eulerAngles;
		}
		// Applied even without a train; it lowers the rendered car by armLength along its own up
		// axis.
		base.transform.position += -base.transform.up * this.armLength;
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

    public override void reposition(float deltaTime, float position, int lane, Car previousCar) {
        base.reposition(deltaTime, position, lane, previousCar);
        // Forces are applied only from the third step after reset, once previousSwingPointPosition
        // and previousCarVelocityVector hold real samples instead of the zero vectors set in
        // onBeforeResetTrain.
        if (this.warmUpFrames >= 2) {
            this.warmedUp = true;
        }
        Vector3 down = Vector3.down;
        Vector3 tangent = track.getTangentPoint(this.currentTrackPosition);
        // The swing point is taken along world down, not along the track normal, so the pendulum
        // is measured against gravity.
        Vector3 swingPoint = this.currentFrontWorldPosition + down * this.armLength;
        float friction = this.angularFriction;
        var currentTrackSegment = track.trackSegments[(int)currentTrackPosition];
        bool isRestrained = currentTrackSegment.isLifthill || currentTrackSegment is Station || currentTrackSegment.isBrake();
        if (isRestrained) {
            friction = 0.99f;
        }
        // All forces here are scaled by half the ride's gravity rather than by the full value.
        float halfGravity = track.TrackedRide.gravity / 2f;
        Vector3 swingPointVelocity = (swingPoint - previousSwingPointPosition) / deltaTime * 3f;
        float sidewaysForce = 0f;
        float verticalForce = 0f;
        if (warmedUp) {
            Vector3 acceleration = (previousCarVelocityVector - swingPointVelocity) / deltaTime;
            acceleration.y -= halfGravity;
            sidewaysForce = Vector3.Dot(acceleration, Vector3.Cross(down, tangent)) / halfGravity * swingStrength;
            // Vertical component of one third of the acceleration, in units of halfGravity; the
            // lead car derails when it falls below -1.
            verticalForce = Vector3.Dot(acceleration / 3f, down) / halfGravity;
        }
        float angularAcceleration = -1f * halfGravity * Mathf.Sin(currentAngleInRad) / armLength;
        if (warmedUp) {
            angularAcceleration -= sidewaysForce;
        }
        angularVelocity -= angularVelocity * friction * deltaTime;
        angularVelocity += angularAcceleration * deltaTime;
        currentAngleInRad += angularVelocity * deltaTime;
        // Restrained segments stop the swing and ease the angle toward 0. At deltaTime 0.02 the
        // factor is 0.1, which removes a tenth of the angle per step.
        if (isRestrained) {
            angularVelocity = 0f;
            currentAngleInRad = Mathf.Lerp(currentAngleInRad, 0f, deltaTime * 5f);
        }
        if (Mathf.Abs(currentAngleInRad) > maxSwingAngle * Mathf.Deg2Rad) {
            angularVelocity = 0f;
        }
        // With the default maxSwingAngle of 90, the angle stays within ±π/2 rad. The velocity was
        // zeroed just above, so it does not keep pushing against the limit.
        currentAngleInRad = Mathf.Clamp(currentAngleInRad, -maxSwingAngle * Mathf.Deg2Rad, maxSwingAngle * Mathf.Deg2Rad);
        bankingAngle.Set(currentAngleInRad * Mathf.Rad2Deg);
        // The level normal lies perpendicular to the tangent in its vertical plane; a tangent of
        // (0,0,1) gives (0,-1,0). trackAngle is the angle from it to the track normal, signed by
        // which way the normal leans about the tangent.
        Vector3 levelNormal = Vector3.Cross(tangent, Vector3.Cross(Vector3.down, tangent));
        float trackAngle = Vector3.Angle(currentFrontNormal, levelNormal) * Mathf.Sign(Vector3.Dot(Vector3.Cross(levelNormal, currentFrontNormal), tangent));
        if (!warmedUp) {
            // Before warm-up the car matches the track angle and verticalForce is 0, so the derail
            // check below cannot fire.
            currentAngleInRad = trackAngle * Mathf.Deg2Rad;
        }
        // Zero-length steps neither derail nor advance warm-up, and warm-up is also not counted
        // while a game is loading.
        if (deltaTime > 0f) {
            // Derails only when unrestrained and either the lead car's verticalForce drops below
            // -1 or the swing differs from the track angle by more than trackTubeDerailAngle
            // (75°).
            if (!isRestrained && ((carNumber == 0 && verticalForce < -1f) || Mathf.Abs(Mathf.DeltaAngle(currentAngleInRad * Mathf.Rad2Deg, trackAngle)) > trackTubeDerailAngle)) {
                this.train.onDerail(deltaTime, false);
                if (!this.train.isPreview) {
                    // Each car becomes a free physics body moving forward at a third of the train
                    // speed, and the train's car list is emptied afterwards.
                    foreach (var car in train.cars) {
                        var rigidbody = car.GetComponent<Rigidbody>();
                        rigidbody.isKinematic = false;
                        rigidbody.velocity = car.transform.forward * train.velocity * (1f / 3f);
                        car.onDerail();
                    }
                    train.cars.Clear();
                }
            }
            if (!this.gameController.isLoadingGame) {
                warmUpFrames++;
            }
        }
        previousSwingPointPosition = swingPoint;
        previousCarVelocityVector = swingPointVelocity;
    }

    public override bool isReadyForLettingGuestsInAndOut()
    {
        // Compares the raw angle with no wrap-around: it must be within 1° of zero, with angular
        // velocity at most 0.1.
        return base.isReadyForLettingGuestsInAndOut() && Mathf.Abs(angularVelocity) <= 0.1f && Mathf.Abs(currentAngleInRad) * Mathf.Rad2Deg < 1f;
    }
}
