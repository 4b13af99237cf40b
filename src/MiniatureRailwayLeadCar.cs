/*
 * Drives the lead locomotive's animation speed and smoke from the train velocity, and hides the
 * smoke for previews and off-screen cars.
 */
using UnityEngine;

public class MiniatureRailwayLeadCar : Car
{
    public ParticleSystem smokeParticles;

    Animator animator;
    int animationParamSpeed = Animator.StringToHash("Speed");

    protected override void Awake()
    {
        base.Awake();

        animator = GetComponent<Animator>();
    }

    RenderingValue<float> absTrainVelocity = new RenderingValue<float>();
    
    public override void repositionInWorld()
    {
        base.repositionInWorld();

        if (isPreview) return;

        if (meshRenderer.isVisible)
        {
            // Animator Speed is the interpolated train velocity divided by 3; for example, 6 gives
            // 2.
            animator.SetFloat(animationParamSpeed, absTrainVelocity.Lerp(getAnimationInterpolationFactor()) / 3);
            smokeParticles.gameObject.SetActive(true);
        }
        else
        {
            smokeParticles.gameObject.SetActive(false);
        }
    }

    public override void reposition(float deltaTime, float position, int lane, Car previousCar)
    {
        base.reposition(deltaTime, position, lane, previousCar);

        if (!isPreview)
        {
            // Recorded per simulation step for per-frame interpolation in repositionInWorld.
            absTrainVelocity.Set(train.velocity);
        }
        else
        {
            smokeParticles.gameObject.SetActive(false);
        }
    }
}
