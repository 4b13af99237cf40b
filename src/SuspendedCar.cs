/*
 * A car hanging from a swing arm, simulated as a damped pendulum that rolls around the track
 * direction. Each reposition step derives the swing point's velocity from its previous position.
 * After a short warm-up, the change in that velocity plus gravity becomes a sideways force. The
 * step then integrates angular acceleration into velocity and angle, clamps the angle, and stores
 * it in swingAngle, which repositionInWorld interpolates onto swingAxis. The simulation state is
 * saved only in multiplayer context.
 */
using System;
using UnityEngine;

public class SuspendedCar : Car, IResetCar {
    public float maxSwingAngle = 90;
    public float angularFriction = 0.2f;
    public float armLength = 1.1f;
    public float swingStrength = 1f;
    public Transform swingAxis;

    [NonSerialized]
    [Serialized]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private float currentAngleInRad;

    [Serialized]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private RenderingValue<float> swingAngle = new RenderingValue<float>();

    [NonSerialized]
    [Serialized]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private float angularVelocity;

    [NonSerialized]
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

    public override void repositionInWorld() {
        base.repositionInWorld();

        if (train == null)
            return;

        float angle = swingAngle.LerpAngle(getAnimationInterpolationFactor());

        Vector3 eulerAngles = renderedRotation.eulerAngles;
        // Keeps the car's rendered rotation and replaces only the z roll with the swing angle.
        eulerAngles.z = angle;
        swingAxis.eulerAngles = eulerAngles;

        // Axis repositioning happens here, and only for visible cars, because
        // repositionAxisDuringCarRepositioningStep returns false.
        if (meshRenderer.isVisible)
            onRepositionAxis(Time.deltaTime, renderedTrackPosition, renderedBackTrackPosition);
    }

    public override void onBeforeResetTrain() {
        base.onBeforeResetTrain();

        // Zeroes every piece of simulation state, so a reset train starts hanging still and must
        // warm up again.
        this.currentAngleInRad = 0;
        this.angularVelocity = 0;
        this.previousSwingPointPosition = new Vector3();
        this.previousCarVelocityVector = new Vector3();
        this.warmUpFrames = 0;
        this.warmedUp = false;
    }

    public void reset() {
        // Clears only the rendered angle and leaves the physics state alone.
        swingAngle.Set(0f);
    }

    public override void reposition(float deltaTime, float position, int lane, Car previousCar) {
        base.reposition(deltaTime, position, lane, previousCar);

        if (isPreview)
            return;
        
        // warmUpFrames increments at the end of each step, so warmedUp first becomes true on the
        // fourth step after a reset. Until then the stored previous position and velocity are
        // still the zeroed start values.
        if (warmUpFrames > 2)
            this.warmedUp = true;

        // get current velocity vector          
        Vector3 currentCarVelocity = track.getTangentPoint(train.velocity > 0
            ? currentTrackPosition
            : currentBackTrackPosition);

        // get swing point world position
        Vector3 swingPointWorldPosition = currentFrontWorldPosition + currentFrontNormal * armLength;

        // dampen velocity
        float angularFriction = this.angularFriction;

        // The segment index is the truncated track position. In a station, friction of 0.99 damps
        // the swing quickly.
        if (track.trackSegments[(int) currentTrackPosition] is Station) {
            angularFriction = 0.99f;
        }

        // calculate current swing point velocity vector
        Vector3 currentSwingPointVelocityVector = (swingPointWorldPosition - previousSwingPointPosition) / deltaTime * 3;

        // calculate force factor
        float forceFactor = 0;

        if (warmedUp) {
            // The change between last step's swing-point velocity and this step's, divided by
            // deltaTime, approximates acceleration. Gravity is then removed from y.
            Vector3 relativeVelocityVector =
                (previousCarVelocityVector - currentSwingPointVelocityVector) / deltaTime;
            relativeVelocityVector.y -= track.TrackedRide.gravity;

            // Projects onto the cross product of normal and tangent, which is the sideways
            // direction, normalized by gravity and scaled by swingStrength.
            forceFactor = Vector3.Dot(relativeVelocityVector,
                              Vector3.Cross(currentFrontNormal, currentCarVelocity)) /
                          track.TrackedRide.gravity * swingStrength;
        }

        // calculate angular acceleration
        float angularAcceleration =
            -1 * track.TrackedRide.gravity * Mathf.Sin(currentAngleInRad) / armLength;

        if (warmedUp) {
            angularAcceleration -= forceFactor;
        }

        // integrate angular acceleration into angular velocity
        this.angularVelocity -= this.angularVelocity * angularFriction * deltaTime;
        // Friction is applied before acceleration and removes angularFriction * deltaTime of the
        // velocity; with the station's 0.99 at a deltaTime of 0.02, about 2% is removed.
        this.angularVelocity += angularAcceleration * deltaTime;

        // integrate angular velocity into angle
        currentAngleInRad += angularVelocity * deltaTime;

        // clamp angle
        if (maxSwingAngle > 0) {
            // Past the limit the velocity is zeroed, so the car stops at the limit instead of
            // bouncing back. A maxSwingAngle of 90 allows ±1.5708 rad; a value of 0 or less turns
            // the clamp off.
            if (Mathf.Abs(currentAngleInRad) > maxSwingAngle * Mathf.Deg2Rad) {
                angularVelocity = 0;
            }

            currentAngleInRad =
                Mathf.Clamp(currentAngleInRad, -maxSwingAngle * Mathf.Deg2Rad, maxSwingAngle * Mathf.Deg2Rad);
        }

        // apply angle
        swingAngle.Set(currentAngleInRad * Mathf.Rad2Deg);

        // update instance variables
        previousSwingPointPosition = swingPointWorldPosition;
        // Stores the swing point's velocity, which the next step uses as its previous velocity.
        previousCarVelocityVector = currentSwingPointVelocityVector;
        warmUpFrames++;
    }

    public override bool isReadyForLettingGuestsInAndOut() {
        // Guests move in or out only once the swing has nearly stopped: the angular velocity is at
        // most 0.1 rad/s and the angle is under 1 degree.
        return base.isReadyForLettingGuestsInAndOut() && Mathf.Abs(angularVelocity) <= 0.1f &&
               Mathf.Abs(currentAngleInRad) * Mathf.Rad2Deg < 1;
    }

    protected override bool repositionAxisDuringCarRepositioningStep() {
        return false;
    }
}
