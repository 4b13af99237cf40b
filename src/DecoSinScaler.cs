/*
 * Scales the object along axis around unit scale by a sine of time, with a random phase per
 * instance so copies don't pulse in step.
 */
using UnityEngine;

public class DecoSinScaler : DecoAnimator
{
    public Vector3 axis;

    public float cycleDuration;

    private float cycleOffset;

    protected override void onInitialize()
    {
        base.onInitialize();
        cycleOffset = Random.Range(0f, Mathf.PI * 2f);
    }

    protected override void applyAnimation()
    {
        base.transform.localScale = Vector3.one + axis * Mathf.Sin(Time.time / cycleDuration * 2f + cycleOffset);
    }
}
