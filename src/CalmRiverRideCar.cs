/*
 * Adds a drifting sideways offset and a gentle vertical bob to a spinning river-ride boat.
 * applyPhysics pushes the offset by lateral G times a random factor, keeps it inside the track
 * channel, damps it, and stores the resulting world position in offsetPosition. repositionInWorld
 * interpolates that position for rendering and orients the boat from its interpolated spin
 * rotation.
 */
using UnityEngine;
using UnityEngine.Events;

public class CalmRiverRideCar : SpinningCar
{
    public float radius;

    private RenderingValue<Vector3> offsetPosition = new RenderingValue<Vector3>();

    [Serialized]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private float offsetDistance;

    [Serialized]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private float offsetVelocity;
    
    [Serialized]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private float waveOffsetScale; 
    
    [Serialized]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private float time;

    public override void reset()
    {
        base.reset();
        // Matching previous to current spin stops the render interpolation from sweeping between
        // the old and new rotations after a reset.
        previousSpinRotation = currentSpinRotation;
        offsetPosition.Reset(currentFrontWorldPosition);
        offsetVelocity = 0f;
        offsetDistance = 0f;
    }

    public override void repositionInWorld()
    {
        base.repositionInWorld();
        if (train == null)
        {
            return;
        }
        float animationInterpolationFactor = getAnimationInterpolationFactor();
        Vector3 up = renderedRotation * Vector3.up;
        // The spin direction is flattened onto the plane of the rendered up vector, so the boat
        // yaws without tilting.
        Vector3 forward = Vector3.ProjectOnPlane(Quaternion.Lerp(previousSpinRotation, currentSpinRotation, animationInterpolationFactor) * Vector3.forward, up).normalized;
        carRotationAxis.rotation = Unity.Mathematics.quaternion.LookRotation(forward, up);
        base.transform.position = offsetPosition.Lerp(animationInterpolationFactor);
    }

    protected override void applyPhysics(float deltaTime, float frontAxisPosition, float backAxisPosition, Vector3 frontTangent, float latG)
    {
        base.applyPhysics(deltaTime, frontAxisPosition, backAxisPosition, frontTangent, latG);
        
        if (train == null)
        {
            return;
        }
        time += deltaTime;
        // offsetVelocity changes per second, but on the next line it is added to the distance once
        // per step without deltaTime.
        offsetVelocity += -latG * train.randomGenerator.value * 0.05f * deltaTime;
        offsetDistance += offsetVelocity;
        // Keeps the boat's edge inside the channel; trackWidth 2 and radius 0.4 give ±0.6. Hitting
        // the limit reverses the velocity and keeps 20% of it.
        var maxOffsetDistance = this.track.TrackedRide.meshGenerator.trackWidth / 2f - radius;
        if (offsetDistance > maxOffsetDistance)
        {
            offsetDistance = maxOffsetDistance;
            offsetVelocity = -offsetVelocity * 0.2f;
        }
        else if (offsetDistance < -maxOffsetDistance)
        {
            offsetDistance = -maxOffsetDistance;
            offsetVelocity = -offsetVelocity * 0.2f;
        }
        offsetDistance -= offsetDistance * 0.15f * deltaTime;
        offsetVelocity -= offsetVelocity * 0.8f * deltaTime;
        Vector3 sideways = Vector3.Cross(currentFrontNormal, frontTangent).normalized;
        var frontPosition = currentFrontWorldPosition + sideways * offsetDistance;
        // In multiplayer the wave scale is advanced even for boats that are not visible.
        if (meshRenderer.isVisible || CommandController.Instance.isInMultiplayerMode())
        {
            float targetAmplitudeScale = 1f;
            if (isInStation || isOnLift) {
                targetAmplitudeScale = 0f;
            }
            
            waveOffsetScale = Mathf.Lerp(waveOffsetScale, targetAmplitudeScale, deltaTime / 2f);
            // The bob height ranges from -0.04 to 0, times waveOffsetScale, which eases toward 0
            // in stations and on lifts.
            frontPosition += Vector3.up * ((-0.02f + 0.02f * Mathf.Sin(time + frontPosition.x + frontPosition.y)) * waveOffsetScale);
        }
        offsetPosition.Set(frontPosition);
    }

    /// <summary>
    /// Lift segments use strong spin damping.
    /// </summary>
    protected override float getTrueAngularFriction()
    {
        if (isOnLift)
        {
            return 0.9f;
        }
        return base.getTrueAngularFriction();
    }
}
