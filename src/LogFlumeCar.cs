/*
 * Renders a log flume boat's wake, sway and splashes from the train's speed relative to the ride's
 * target velocity. eventStart builds a four-vertex wake quad, a scrolling-texture animator and two
 * outward-facing splash particle systems. On each simulation step, reposition records speed, grows
 * or decays sway, and plays a sound when a splash starts. On each rendered frame,
 * repositionInWorld interpolates those values to rock the boat, reshape the wake along the track
 * and switch particle emission. Both methods return early while the car is off screen.
 */
using Caldavo.Check;
using UnityEngine;

public class LogFlumeCar : Car
{
    public Material wakeMaterial;
    public GameObject splashParticlesGO;
    public CaldavoEvent splashSmallSound;
    public CaldavoEvent splashLargeSound;
    
    const float wakeLength = .6f;
    const float wakeStartWidth = .3f;
    const float wakeEndWidth = .45f;

    const float splashParticlesSideOffset = .15f;

    /// <summary>
    /// Speed a car must exceed to splash: 20 / 3.6, about 5.56.
    /// </summary>
    const float splashThreshold = 20f / 3.6f;

    GameObject wake;
    Mesh wakeMesh;
    Vector3[] wakeMeshVertices;

    ParticleSystem[] splashParticles;

    /// <summary>
    /// Set when a splash starts and cleared once speed falls below twice the target velocity;
    /// reposition plays the sound when it changes from false to true.
    /// </summary>
    bool hitSplashTrehshold = false;

    float previousVelocity;


    /// <summary>
    /// Sway strength from 0 to 1; swayBuffer is the eased value used as the rocking amplitude.
    /// </summary>
    RenderingValue<float> sway = new RenderingValue<float>();
    RenderingValue<float> swayBuffer = new RenderingValue<float>();
    RenderingValue<float> trainAbsVelocity = new RenderingValue<float>();

    LogFlumeWakeAnimator wakeAnimator;
    
    public override void eventStart()
    {
        base.eventStart();

        // Cars flagged dontSerialize get no wake or particles, so later code checks those
        // references for null.
        if(dontSerialize) return;

        wakeMesh = Utility.BuildQuad(1,1,false);
        wakeMesh.MarkDynamic();
        wakeMeshVertices = wakeMesh.vertices;

        // All four vertices start at the origin so the wake stays invisible until
        // repositionInWorld shapes it.
        for (var i = 0; i < wakeMeshVertices.Length; i++)
            wakeMeshVertices[i] = Vector3.zero;

        wakeMesh.vertices = wakeMeshVertices;

        wake = new GameObject("Wake");
        wake.transform.parent = transform;
        wake.transform.localPosition = Vector3.zero;
        wake.transform.localRotation = Quaternion.identity;
        wake.AddComponent<MeshFilter>().sharedMesh = wakeMesh;
        var meshRenderer = wake.AddComponent<MeshRenderer>();
        meshRenderer.sharedMaterial = wakeMaterial;
        meshRenderer.receiveShadows = false;
        meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        meshRenderer.sortingOrder = 100;
        wakeAnimator = wake.AddComponent<LogFlumeWakeAnimator>();

        var splashParticles1 = Object.Instantiate(splashParticlesGO);
        splashParticles1.transform.parent = transform;
        // Each splash emitter sits a sixth of lengthAxis behind the car origin and 0.15 to one
        // side, facing outward.
        splashParticles1.transform.localPosition = transform.InverseTransformPoint(transform.position + -transform.forward * lengthAxis / 6 - transform.right * splashParticlesSideOffset);
        splashParticles1.transform.forward = -transform.right;

        var splashParticles2 = Object.Instantiate(splashParticlesGO);
        splashParticles2.transform.parent = transform;
        splashParticles2.transform.localPosition = transform.InverseTransformPoint(transform.position + -transform.forward * lengthAxis / 6 + transform.right * splashParticlesSideOffset);
        splashParticles2.transform.forward = transform.right;

        splashParticles = new ParticleSystem[]{splashParticles1.GetComponentInChildren<ParticleSystem>(), splashParticles2.GetComponentInChildren<ParticleSystem>()};
        setSplashParticlesEnabled(false);
    }

    void setSplashParticlesEnabled(bool enabled = true)
    {
        // Does nothing when eventStart skipped creating the particles.
        if (splashParticles == null) return;

        foreach (var splashParticle in splashParticles)
        {
            var emission = splashParticle.emission;
            emission.enabled = enabled;
        }
    }

    public override void repositionInWorld()
    {
        base.repositionInWorld();

        if (train == null || !meshRenderer.isVisible) return;

        var averageTargetVelocity = track.TrackedRide.targetVelocity;

        var animationInterpolationFactor = getAnimationInterpolationFactor();
        var currentRenderedVelocity = trainAbsVelocity.Lerp(animationInterpolationFactor);

        if (wakeAnimator != null)
        {
            wakeAnimator.setSpeed(currentRenderedVelocity);
        }

        if (!train.isPositioningForLettingGuestsInOrOut)
        {
            // Rocks about a point half a car length behind the origin, around the car's right
            // axis, by sin(time) × 3 × the eased sway in degrees, only while sway exceeds 0.05 and
            // speed is under three times target.
            if (sway.current > .05f && currentRenderedVelocity < averageTargetVelocity * 3)
            {
                var swayProgress = swayBuffer.Lerp(animationInterpolationFactor);
                
                var axisPos = transform.position - transform.forward * lengthAxis / 2;
                transform.RotateAround(axisPos, transform.right, Mathf.Sin(Time.time) * 3 * swayProgress);
            }
        }

        if (!dontSerialize && wake != null)
        {
            var back = -wake.transform.right;
            var halfBack = back / 2;

            // The width ratio is speed over three times target, capped at 1; length uses the same
            // ratio uncapped. Example: target 2 and speed 3 give ratio 0.5, end width 0.225 and
            // length 0.3.
            var endWidth = (Mathf.Min(1, currentRenderedVelocity / (averageTargetVelocity * 3)) * wakeEndWidth);

            var length = wakeLength * currentRenderedVelocity / (averageTargetVelocity * 3);
                                   
            // Vertices 0 and 1 straddle the car's back; 2 and 3 sit length units back along the
            // track, spread along the track's side direction at its pivot point.
            wakeMeshVertices[0] = wake.transform.InverseTransformPoint(renderedBackWorldPosition + halfBack * wakeStartWidth);
            wakeMeshVertices[1] = wake.transform.InverseTransformPoint(renderedBackWorldPosition - halfBack * wakeStartWidth);
            var wakeT = track.getTForDistance(renderedBackTrackPosition, -length);
            var wakeDerivative = track.getNormalPoint(wakeT);
            var wakePivot = track.TrackedRide.meshGenerator.getTrackPivot(track.getPoint(wakeT), wakeDerivative);
            var wakeTangent = track.getTangentPoint(wakeT);
            var wakeSide = Vector3.Cross(wakeDerivative, wakeTangent).normalized;
            wakeMeshVertices[2] = wake.transform.InverseTransformPoint(wakePivot + wakeSide * endWidth / 2);
            wakeMeshVertices[3] = wake.transform.InverseTransformPoint(wakePivot - wakeSide * endWidth / 2);

            wakeMesh.vertices = wakeMeshVertices;
        }

        // Repeats the splash test so emission follows the same rule, starting from the flag stored
        // by reposition.
        var shouldEmitSplashParticles = hitSplashTrehshold;


        if (trainAbsVelocity.current > splashThreshold && trainAbsVelocity.current < Mathf.Abs(previousVelocity))
        {
            shouldEmitSplashParticles = true;
        }
        else if(trainAbsVelocity.current < averageTargetVelocity * 2)
        {
            shouldEmitSplashParticles = false;
        }

        if (shouldEmitSplashParticles && splashParticles != null)
        {
            // Particle lifetime and speed scale with speed over six times target, capped at 1.
            var startSpeedAndSizeProgress = Mathf.Min(1,trainAbsVelocity.Lerp(animationInterpolationFactor) / (averageTargetVelocity*6));
            foreach (var splashParticle in splashParticles)
            {
                var main = splashParticle.main;
                main.startLifetimeMultiplier = startSpeedAndSizeProgress;
                main.startSpeedMultiplier = startSpeedAndSizeProgress;
            }
        }

        setSplashParticlesEnabled(shouldEmitSplashParticles);
    }

    public override void reposition(float deltaTime, float position, int lane, Car previousCar)
    {
        base.reposition(deltaTime, position, lane, previousCar);

        if (train == null || !meshRenderer.isVisible) return;

        var averageTargetVelocity = track.TrackedRide.targetVelocity;
        
        // Stored once per simulation step so repositionInWorld can interpolate it per frame.
        trainAbsVelocity.Set(Mathf.Abs(train.velocity));

        var sway = this.sway.current;

        // Sway builds only above twice target speed: at target 2 and speed 5 it grows by 0.5 per
        // second until it reaches 1.
        if (trainAbsVelocity.current > averageTargetVelocity * 2)
        {
            sway += trainAbsVelocity.current / (averageTargetVelocity * 5) * deltaTime;
            sway = Mathf.Min(sway, 1);
        }

        // The local copy keeps the old flag so the rising edge below can be detected.
        var hitSplashTrehshold = this.hitSplashTrehshold;
        
        // A splash starts when speed is above the threshold and below the previous step's speed,
        // meaning the boat is slowing; it ends below twice target speed.
        if (trainAbsVelocity.current > splashThreshold && trainAbsVelocity.current < Mathf.Abs(previousVelocity))
        {
            this.hitSplashTrehshold = true;
        } else if (trainAbsVelocity.current < averageTargetVelocity * 2)
        {
            this.hitSplashTrehshold = false;
        }

        if (this.hitSplashTrehshold && !hitSplashTrehshold)
        {
            // Above 5.5 times target speed the large sound plays; otherwise the small one plays.
            if (trainAbsVelocity.current > averageTargetVelocity * 5.5f)
            {
                splashLargeSound.playFlat(transform, false);
            }else
                splashSmallSound.playFlat(transform, false);
        }

        if (sway > .05f && trainAbsVelocity.current < averageTargetVelocity * 3)
        {
            // Once slow, swayBuffer eases toward sway and sway decays by 5% of itself per second.
            swayBuffer.Set(Mathf.SmoothStep(swayBuffer.current, sway, deltaTime));
            sway -= sway * .05f * deltaTime;
        }

        this.sway.Set(sway);

        // Kept signed; the comparisons above take its absolute value.
        previousVelocity = train.velocity;
    }
}
