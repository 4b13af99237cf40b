/*
 * Base behaviour for ride restraints that open and close. Awake gathers every descendant whose
 * name starts with transformName and records its neutral local pose; Initialize then binds a
 * shared serialized state object and registers for fixed-update events. isClosed and isOpen both
 * ask and command: when the state differs, they start the transition through the subclass hooks,
 * play a sound and run a coroutine that polls the reached hook each frame. They report success
 * only after eventFixedUpdate has run the remaining time down. Subclasses supply how to start,
 * detect and snap each end pose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class RestraintController : MonoBehaviour, IFixedUpdateEvent, IEventedObject {
    protected const float defaultTranslationTime = 0.9f;

    public CaldavoEvent openSound;
    public CaldavoEvent closeSound;
    public int order;

    public string transformName = "restraint";

    /// <summary>
    /// Null until Initialize; every public query and command below reads it, so Initialize must
    /// come first.
    /// </summary>
    private RestraintControllerState controllerState;
    protected Restraint[] restraints;
    /// <summary>
    /// Holds the running animateOpen or animateClose so a reversed request can stop it.
    /// </summary>
    private Coroutine coroutine;
    public PooledLinkedListNode<IFixedUpdateEvent> fixedUpdateListNode { get; set; }
    private bool objectEventManagerRegistered;

    /// <summary>
    /// The editor reset assigns the default lap-bar up and down sounds.
    /// </summary>
    protected virtual void Reset() {
        openSound = new CaldavoEvent { mObject = ScriptableSingleton<SoundAssetManager>.Instance.rideLapbarUp.mObject };
        closeSound = new CaldavoEvent { mObject = ScriptableSingleton<SoundAssetManager>.Instance.rideLapbarDown.mObject };
    }

    protected virtual void Awake() {
        List<Transform> restraintTransformList = new List<Transform>();
        Utility.recursiveFindTransformsStartingWith(transformName, transform, restraintTransformList);

        restraints = new Restraint[restraintTransformList.Count];

        int i = 0;
        foreach (Transform restraintTransform in restraintTransformList) {
            var restraint = new Restraint();
            restraint.transform = restraintTransform;
            restraint.neutralRotation = restraintTransform.localRotation;
            restraint.neutralPosition = restraintTransform.localPosition;
            restraints[i] = restraint;
            i++;
        }
    }

    public virtual void Initialize(RestraintControllerState controllerState) {
        this.controllerState = controllerState;

        bool waitForEvent = true;
        // A positive remaining time means a saved transition was in progress. It is restarted and
        // the saved time is kept, since the durations returned by startClosing and startOpening
        // are discarded here.
        if (controllerState.remainingTransitionTime > 0f) {
            if (this.controllerState.currentState == RestraintControllerState.State.CLOSED) {
                startClosing();
                waitForEvent = false;
                coroutine = StartCoroutine(animateClose());
            }
            if (this.controllerState.currentState == RestraintControllerState.State.OPEN) {
                startOpening();
                waitForEvent = false;
                coroutine = StartCoroutine(animateOpen());
            }
        } else {
            // With no transition pending, a closed restraint snaps shut, while an open one is left
            // in its current pose.
            if (this.controllerState.currentState == RestraintControllerState.State.CLOSED) {
                setToClosedPosition();
            }
        }

        registerObjectEventManager();
        // Fixed-update ticking is switched off unless a transition is running.
        fixedUpdateListNode.disabled = waitForEvent;
    }

    private void registerObjectEventManager() {
        // The flag keeps the object from being added twice.
        if (!objectEventManagerRegistered) ObjectEventManager.add(this);
        objectEventManagerRegistered = true;
    }

    private void unregisterObjectEventManager() {
        if (objectEventManagerRegistered) ObjectEventManager.remove(this);
        objectEventManagerRegistered = false;
    }

    public void eventFixedUpdate() {
        // Example: with 0.9 seconds left, each tick subtracts deltaTime until the value drops
        // below zero; the node is then disabled so ticking stops.
        controllerState.remainingTransitionTime -= Time.deltaTime;
        if (controllerState.remainingTransitionTime < 0f) {
            fixedUpdateListNode.disabled = true;
        }
    }

    IEnumerator animateClose() {
        // The subclass check runs once per frame; the rotation and translation subclasses also
        // advance their motion inside it.
        while (!reachedClosedState()) { 
            yield return null;
        }
        // Snaps to the exact end pose once the check reports arrival.
        setToClosedPosition();
    }

    IEnumerator animateOpen() {
        while (!reachedOpenedState()) { 
            yield return null;
        }
        setToOpenedPosition();
    }

    public void setClosed() {
        setToClosedPosition();
        controllerState.currentState = RestraintControllerState.State.CLOSED;
        // Minus one marks no transition, so isClosed returns true at once; no sound or animation
        // is used.
        controllerState.remainingTransitionTime = -1f;
    }

    public void setOpened() {
        setToOpenedPosition();
        controllerState.currentState = RestraintControllerState.State.OPEN;
        controllerState.remainingTransitionTime = -1f;
    }

    public bool isClosed() {
        if (controllerState.currentState != RestraintControllerState.State.CLOSED) {
            // A transition in the opposite direction is cut short and the new one is started in
            // its place.
            if (coroutine != null) {
                StopCoroutine(coroutine);
                coroutine = null;
            }
            // Coroutines cannot run on an inactive object, so an inactive restraint snaps shut
            // instead of animating.
            if (gameObject.activeInHierarchy) {
                controllerState.currentState = RestraintControllerState.State.CLOSED;
                closeSound.playFlat(transform);
                controllerState.remainingTransitionTime = startClosing();
                coroutine = StartCoroutine(animateClose());
                fixedUpdateListNode.disabled = false;
            } else {
                setToClosedPosition();
                controllerState.currentState = RestraintControllerState.State.CLOSED;
                controllerState.remainingTransitionTime = -1f;
            }
        }
        // True only once the state is closed and the transition time has run out, so callers poll
        // this until it returns true.
        return controllerState.currentState == RestraintControllerState.State.CLOSED && controllerState.remainingTransitionTime <= 0f;
    }

    public bool isOpen() {
        if (controllerState.currentState != RestraintControllerState.State.OPEN) {
            if (coroutine != null) {
                StopCoroutine(coroutine);
                coroutine = null;
            }
            if (gameObject.activeInHierarchy) {
                controllerState.currentState = RestraintControllerState.State.OPEN;
                openSound.playFlat(transform);
                controllerState.remainingTransitionTime = startOpening();
                coroutine = StartCoroutine(animateOpen());
                fixedUpdateListNode.disabled = false;
            } else {
                setToOpenedPosition();
                controllerState.currentState = RestraintControllerState.State.OPEN;
                controllerState.remainingTransitionTime = -1f;
            }
        }
        return controllerState.currentState == RestraintControllerState.State.OPEN && controllerState.remainingTransitionTime <= 0f;
    }

    /// <summary>
    /// Positive only while a started transition still has time left.
    /// </summary>
    public bool isOpeningOrClosing() {
        return controllerState.remainingTransitionTime > 0f;
    }

    protected abstract float startClosing();

    protected abstract float startOpening();

    protected abstract bool reachedClosedState();

    protected abstract bool reachedOpenedState();

    protected abstract void setToClosedPosition();

    protected abstract void setToOpenedPosition();

    public virtual void setPositionsOnLetGuestsInOrOut() {
        setToOpenedPosition();
    }

    public class RestraintComparerByOrderAscending : IComparer<RestraintController> {
        public int Compare(RestraintController a, RestraintController b) {
            return a.order.CompareTo(b.order);
        }
    }
    public static RestraintComparerByOrderAscending restraintComparerByOrderAscending = new RestraintComparerByOrderAscending();

    /// <summary>
    /// Holds the neutral pose captured in Awake; subclasses offset from it.
    /// </summary>
    protected class Restraint {
        public Quaternion neutralRotation;
        public Vector3 neutralPosition;

        public Transform transform;
    }
}
