/*
 * Base class for a person's behaviours. It holds the owning person and a timer that waits out an
 * animation and fires one animation event partway through. onInstantiate binds the person first,
 * onChangeToThisBehaviour runs Initialize, tick counts the timers down, and
 * onChangeAwayFromThisBehaviour clears rotation lerping and informs the long-term plan. The
 * virtual queries supply defaults for subclasses to override: not interruptible, not idle, a
 * minimum walking speed of 0.25 and a generic description.
 */
using UnityEngine;

public abstract class PersonBehaviour : SerializedRawObject {
    protected GameController gameController {
        get { return GameController.Instance; }
    }

    protected Person person;

    private string __referenceName;

    /// <summary>
    /// All four timer fields are saved only in multiplayer and skipped when zero. A positive
    /// waitingForAnimationDuration means a wait is in progress.
    /// </summary>
    [Serialized, DontSerializeIfValue(0.0f), OnlySerializeIn(SerializationContext.Context.Multiplayer)] private float waitingForAnimationDuration = 0.0f;
    [Serialized, DontSerializeIfValue(0), OnlySerializeIn(SerializationContext.Context.Multiplayer)] private int waitingForAnimation = 0;

    [Serialized, DontSerializeIfValue(0.0f), OnlySerializeIn(SerializationContext.Context.Multiplayer)] private float triggerAnimationEventDuration = 0.0f;
    [Serialized, DontSerializeIfValue(0), OnlySerializeIn(SerializationContext.Context.Multiplayer)] private int triggerAnimationEvent = 0;

    public virtual void onInstantiate(Person person) {
        this.__referenceName = this.GetType().ToString();
        this.person = person;
    }

    public virtual void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized, SerializationContext serializationContext) {
        Initialize(isDeserialized, serializationContext);
    }

    public virtual void onChangeAwayFromThisBehaviour() {
        person.needsLerpRotation = false;
        person.longTermPlan?.onChangeAwayFromBehaviour(this);
    }

    protected void waitForAnimation(int animationHash, float fallback = 1.0f) {
        waitingForAnimation = animationHash;
        waitingForAnimationDuration = ScriptableSingleton<AssetManager>.Instance.peepBakedDurations.getDuration(animationHash, fallback);
    }
    
    /// <summary>
    /// Call this after waitForAnimation. The event counts down in tick only while the wait duration
    /// is positive, so an event time past the end of the animation never fires.
    /// </summary>
    protected void setAnimationEvent(int animationEventHash, float fallback = 0.5f) {
        triggerAnimationEventDuration = ScriptableSingleton<AssetManager>.Instance.peepBakedDurations.getEventTime(animationEventHash, fallback);
        triggerAnimationEvent = animationEventHash;
    }

    protected bool isWaitingForAnimation() {
        return waitingForAnimationDuration > 0.0f;
    }

    public virtual void tick(float deltaTime) {
        if (waitingForAnimationDuration > 0.0f) {
            // Example: with 0.3 left and a deltaTime of 0.5, the wait is clamped to 0 instead of
            // going negative.
            waitingForAnimationDuration = Mathf.Max(waitingForAnimationDuration - deltaTime, 0.0f);
            if (triggerAnimationEvent != 0) {
                triggerAnimationEventDuration -= deltaTime;
                if (triggerAnimationEventDuration <= 0.0f) {
                    int animationHash = triggerAnimationEvent;
                    // The hash is cleared before the callback, so the event fires once and a
                    // handler may set a new event.
                    triggerAnimationEvent = 0;
                    onAnimationEvent(animationHash);
                }
            }
        }
    }
    
    public virtual void tickMainThread(float deltaTime) {
    }

    protected virtual void onAnimationEvent(int animationEventHash) {
    }
    
    /// <summary>
    /// A multiplayer restore keeps the saved hashes; any other start clears them.
    /// </summary>
    protected virtual void Initialize(bool isDeserialized, SerializationContext serializationContext) {
        if (isDeserialized && serializationContext.isContext(SerializationContext.Context.Multiplayer))
            return;
        
        waitingForAnimation = 0;
        triggerAnimationEvent = 0;
    }

    public virtual bool canBeInterrupted() {
        return false;
    }

    public virtual bool isIdleBehaviour() {
        return false;
    }

    public virtual bool canPoseArms() {
        return true;
    }
    
    public virtual bool canUseBakedAnimations() {
        return true;
    }

    public virtual float getMinWalkingSpeed() {
        return 0.25f;
    }

    public virtual int getTickInterval() {
        // Visible persons, and every person in multiplayer, use an interval of 6; all others use
        // 25.
        return person.isVisible || CommandController.Instance.isInMultiplayerMode() ? 6 : 25;
    }

    public override string getReferenceName() {
        return __referenceName;
    }

    public virtual string getDescription() {
        return I18N.GetString("Doing something");
    }

    public virtual string getGeneralBehaviourDescription() {
        return getDescription();
    }

    public virtual PersonStatus getStatus() {
        return new PersonStatus(getDescription());
    }

    public virtual void drawGizmos() {
    }

    public delegate void OnEventHandler();
}
