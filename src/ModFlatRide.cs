/*
 * Runs a flat ride whose motion comes from an Animator. Awake records the local position, scale
 * and rotation of every descendant transform, and these are written back whenever guests get in or
 * out, returning the model to its rest pose. startCycle fires the "Run" trigger. tick then adds
 * elapsed time until it passes the longest clip length plus one second, and only after that may
 * guests leave. Progress is serialized outside blueprints, so Initialize can resume the "Run"
 * state at the saved point.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ModFlatRide : FlatRide
{
    private struct TransformData
    {
        public Transform transform;

        public Vector3 localPosition;
        public Vector3 localScale;
        public Quaternion localRotation;
    }

    private List<TransformData> transformData = new List<TransformData>();

    private Animator animator;
    private float animationDuration;

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float animationTime;

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private bool isAnimating;

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float animationNormalizedTime;

    protected override void Awake()
    {
        base.Awake();

        // Only direct children are passed here, and storeTransformData recurses into them. The
        // ride's own transform is therefore never stored or reset.
        foreach (Transform child in transform)
        {
            this.storeTransformData(child);
        }
    }

    public override void Initialize()
    {
        base.Initialize();

        animator = GetComponent<Animator>();

        foreach (var animationClip in this.animator.runtimeAnimatorController.animationClips)
        {
            // Keeps the longest clip. Example: clips of 4 s and 6.5 s give 6.5, which becomes 7.5
            // after the extra second below.
            animationDuration = Mathf.Max(animationDuration, animationClip.length);
        }

        this.animationDuration += 1;

        // Only a loaded state that was mid-animation resumes; a normalized time of 0 means nothing
        // is replayed.
        if (this.isAnimating && this.animationNormalizedTime > 0)
        {
            this.animator.Play("Run", 0, this.animationNormalizedTime);
        }
    }

    protected override bool startCycle()
    {
        this.animator.SetTrigger("Run");

        this.isAnimating = true;
        this.animationTime = 0;

        return true;
    }

    public override void tick(StationController stationController)
    {
        // If a station controller is given and it is not ACTIVE, the timer pauses; a null
        // controller still lets the ride tick.
        if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
            return;

        if (this.isAnimating)
        {
            AnimatorStateInfo nextAnimatorStateInfo = this.animator.GetCurrentAnimatorStateInfo(0);
            // The normalized time is stored every tick so a save can resume from it in Initialize.
            this.animationNormalizedTime = nextAnimatorStateInfo.normalizedTime;

            this.animationTime += Time.deltaTime;

            // The end of the ride is decided by accumulated frame time, not by the animator's
            // state.
            if (this.animationTime > this.animationDuration)
            {
                this.isAnimating = false;
                this.animationNormalizedTime = 0;
            }
        }
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        return !this.isAnimating;
    }

    public override void setPositionsOnLetGuestsInOrOut()
    {
        base.setPositionsOnLetGuestsInOrOut();

        // The struct copy still holds the Transform reference, so these assignments reach the live
        // objects.
        foreach (var transformData in this.transformData)
        {
            transformData.transform.localPosition = transformData.localPosition;
            transformData.transform.localScale = transformData.localScale;
            transformData.transform.localRotation = transformData.localRotation;
        }
    }

    private void storeTransformData(Transform transform)
    {
        this.transformData.Add(new TransformData
        {
            transform = transform,
            localPosition = transform.localPosition,
            localScale = transform.localScale,
            localRotation = transform.localRotation
        });

        // Depth-first recursion adds each descendant exactly once.
        foreach (Transform child in transform)
        {
            this.storeTransformData(child);
        }
    }
}
