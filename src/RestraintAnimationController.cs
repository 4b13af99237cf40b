/*
 * Drives restraints through an Animator. Opening and closing fire triggers, completion is detected
 * by the layer-0 state being Opened or Closed, and snapping plays those end states directly.
 * Transition lengths come from baked clip durations rather than a fixed time. Awake records the
 * local pose of selected seat transforms, and that exact pose is restored when guests get in or
 * out, replacing the base class's snap to opened.
 */
using UnityEngine;

public class RestraintAnimationController : RestraintController {
    /// <summary>
    /// Full-path state hashes are compared on layer 0; the bare names are trigger parameters.
    /// </summary>
    private static readonly int animationClosed = Animator.StringToHash("Base Layer.Closed");
    private static readonly int animationOpened = Animator.StringToHash("Base Layer.Opened");
    private static readonly int animationClose = Animator.StringToHash("Base Layer.Close");
    private static readonly int animationOpen = Animator.StringToHash("Base Layer.Open");
    private static readonly int animationTriggerClose = Animator.StringToHash("TriggerClose");
    private static readonly int animationTriggerOpen = Animator.StringToHash("TriggerOpen");

    private Animator animator;

    [SerializeField] private BakedDurations bakedAnimationDurations;
    [SerializeField] private Transform[] seatRelevantTransforms;

    private Vector3[] initialLocalPositions;
    private Quaternion[] initialLocalRotations;

    protected override void Awake() {
        base.Awake();
        animator = GetComponent<Animator>();

        initialLocalPositions = new Vector3[seatRelevantTransforms.Length];
        initialLocalRotations = new Quaternion[seatRelevantTransforms.Length];
        for (int i=0; i<seatRelevantTransforms.Length; ++i) {
            initialLocalPositions[i] = seatRelevantTransforms[i].localPosition;
            initialLocalRotations[i] = seatRelevantTransforms[i].localRotation;
        }
    }

    protected override bool reachedClosedState() {
        return animator.IsInState(0, animationClosed);
    }

    protected override bool reachedOpenedState() {
        return animator.IsInState(0, animationOpened);
    }

    protected override void setToClosedPosition() {
        // Clearing the opposite trigger keeps a pending open request from pulling the animator out
        // of the Closed state it is forced into.
        animator.ResetTrigger(animationTriggerOpen);
        animator.Play(animationClosed);
    }

    protected override void setToOpenedPosition() {
        animator.ResetTrigger(animationTriggerClose);
        animator.Play(animationOpened);
    }

    protected override float startClosing() {
        animator.SetTrigger(animationTriggerClose);
        // The returned seconds become the base class's remaining transition time.
        return bakedAnimationDurations.getDuration(animationClose, 1f);
    }

    protected override float startOpening() {
        animator.SetTrigger(animationTriggerOpen);
        return bakedAnimationDurations.getDuration(animationOpen, 1f);
    }

    public override void setPositionsOnLetGuestsInOrOut() {
        for (int i=0; i<seatRelevantTransforms.Length; ++i) {
            seatRelevantTransforms[i].localPosition = initialLocalPositions[i];
            seatRelevantTransforms[i].localRotation = initialLocalRotations[i];
        }
    }
}
