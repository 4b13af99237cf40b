/*
 * Lets a person sit on a free seat of a path to rest. onReachNewBlock rolls against the resting
 * interest and, if the path offers a free seat, reserves it and switches here. tick walks to a
 * point just in front of the seat, sits the person down, lowers nausea and counts down a random
 * sit timer of 10 to 45. A resting employee annoys the guests on the same bin and level each time
 * a 1-unit timer runs out. Leaving stands the person up, stops the head look on the main thread
 * and drops the seat and seating.
 */
using System;
using UnityEngine;

public class RestingBehaviour : PersonBehaviour, OnReachNewBlockListener {
    [SerializedReference] private Seating seating;
    private Seat __restOnSeat;
    /// <summary>
    /// Setting a non-null seat calls reserve on it; assigning null only drops the reference.
    /// </summary>
    [SerializedReference] private Seat RestOnSeat {
        get { return __restOnSeat; }
        set {
            __restOnSeat = value;
            if (__restOnSeat != null)
                __restOnSeat.reserve();
        }
    }

    public override void tick(float deltaTime) {
        base.tick(deltaTime);

        // Any sign that the seat or its seating is gone or vandalized ends the rest, and the
        // person roams.
        if (RestOnSeat == null || !SerializedMonoBehaviour.exists(seating) || seating.hasBeenVandalized || RestOnSeat.cachedTransform == null || RestOnSeat.cachedTransform.hasBeenKilled) {
            person.instantlyChangeBehaviour<RoamingBehaviour>();
            return;
        }

        if (person.SittingOn == null) {
            // The target is 0.17 along the seat's forward axis, so the person stands in front of
            // the seat before sitting.
            if (!person.walkedToOnCurrentBlock(RestOnSeat.cachedTransform.position + RestOnSeat.cachedTransform.forward * 0.17f))
                return;

            person.experienceLog.addExperience(new RestedExperience(person.interpolatedPosition));
            person.sitDownOn(RestOnSeat);
            // startHeadLook starts a Unity coroutine, so it is queued for the main thread.
            ExecuteOnMainThread.add(startHeadLook);
        }

        // Example: 0.0025641026 is 1/390, so 390 time units of sitting lower nausea by about 1.
        person.Nausea += deltaTime * -0.0025641026f;

        var restingInterest = person.calculateRestingInterest();

        // The sit timer runs only once tiredness is at or below 0 and resting interest is below 1;
        // until then the rest goes on.
        if (restingInterest < 1f && person.Tiredness <= 0)
            remainingSitTimer -= deltaTime;

        if (person is Employee) {
            annoyGuestsTimer -= deltaTime;
            if (annoyGuestsTimer < 0) {
                annoyGuestsTimer = 1;
                var personsOnBin = GameController.Instance.park.getPersonsFromBin(Mathf.FloorToInt(person.currentPosition.x), Mathf.FloorToInt(person.currentPosition.z));
                for (var i = personsOnBin.Count - 1; i >= 0; i--) {
                    var guest = personsOnBin.Values[i] as Guest;
                    // Each guest within half a terrain step of height and not on cooldown thinks a
                    // sad thought, loses 10% of immersion and is then on cooldown for 300. For
                    // example, immersion 50 drops to 45.
                    if (SerializedMonoBehaviour.exists(guest) && Mathf.Abs(guest.currentPosition.y - person.currentPosition.y) < LandPatch.TERRAIN_STEP_HEIGHT / 2f && !guest.hasCooldownOn(Person.Cooldown.COOLDOWN_ANNOYED_BY_RESTING_EMPLOYEE)) {
                        guest.think(new Thought(I18N.GetString("Does this park not have staff rooms for their employees?"), Thought.Emotion.SAD, gameController.park));
                        guest.Immersion -= guest.Immersion * 0.10f;
                        guest.setCooldownOn(Person.Cooldown.COOLDOWN_ANNOYED_BY_RESTING_EMPLOYEE, 300);
                    }
                }
            }
        }

        // The rest ends when the timer has run out or resting holds no further interest.
        if (remainingSitTimer < 0 || restingInterest <= 0)
            person.instantlyChangeBehaviour<RoamingBehaviour>();
    }
    
    UnityEngine.Coroutine startHeadLookCoroutine;

    private void startHeadLook() {
        if (startHeadLookCoroutine == null && SerializedMonoBehaviour.exists(person)) {
            startHeadLookCoroutine = person.StartCoroutine(startHeadLookWhenSitting());
        }
    }

    private void stopHeadLook() {
        if (SerializedMonoBehaviour.exists(person)) {
            if (startHeadLookCoroutine != null) {
                person.StopCoroutine(startHeadLookCoroutine);
                startHeadLookCoroutine = null;
            }

            person.stopHeadLook();
        }
    }

    private System.Collections.IEnumerator startHeadLookWhenSitting() {
        // Sitting types below 2 get no head look; otherwise the coroutine polls once a second
        // until the sit state is active.
        if (person.animator.GetFloat(Person.animationParamSittingType) < 2)
            yield break;

        while (person.animator.GetCurrentAnimatorStateInfo(0).nameHash != Person.animationSit)
            yield return new WaitForSeconds(1f);

        person.startHeadLook();
    }
    
    public override void onChangeAwayFromThisBehaviour() {
        base.onChangeAwayFromThisBehaviour();
        ExecuteOnMainThread.add(stopHeadLook);
        person.standUp(false);

        RestOnSeat = null;
        seating = null;
    }

    public void onReachNewBlock(Person person) {
        // avoid strange behaviour on terrain gates
        if ((person.currentBlock is Path) == false)
            return;

        if (!((Path) person.currentBlock).canRestOn())
            return;

        // Example: with an interest of 0.3, the rest starts only when the random value falls below
        // 0.3.
        if (RandomGenerator.Instance().value < person.calculateRestingInterest()) {
            Seat seat = ((Path) person.currentBlock).getFreeSeat(out Seating _seating);
            if (seat != null) {
                RestOnSeat = seat;
                seating = _seating;
                person.instantlyChangeBehaviour<RestingBehaviour>();
            }
        }
    }

    [Serialized]
    private float remainingSitTimer;
    [Serialized, DontSerializeIfValue(0.0f)]
    private float annoyGuestsTimer;

    protected override void Initialize(bool isDeserialized, SerializationContext serializationContext) {
        base.Initialize(isDeserialized, serializationContext);

        if (person.SittingOn != null) {
            person.setRotation(person.SittingOn.cachedTransform.rotation);
            // Restoring a seated person places them so that the butt bone sits on the seat, raised
            // 0.04008 along the seat's up axis.
            person.transform.localPosition = -person.butt.transform.localPosition + person.SittingOn.transform.up * 0.04008f;

            ExecuteOnMainThread.add(startHeadLook);
        }

        // A fresh rest draws a new sit time, while a restore keeps the saved timers.
        if (!isDeserialized) {
            remainingSitTimer = RandomGenerator.Instance().Range(10f, 45f);
            annoyGuestsTimer = 1;
        }

        // For saves with a version below 53, the seating is looked up from the seat's parent
        // hierarchy.
        if (isDeserialized && serializationContext.header.savegameVersion < 53
            && RestOnSeat != null) {
            seating = RestOnSeat.transform.GetComponentInParent<Seating>();
        }
    }

    public override bool canBeInterrupted() {
        return isIdleBehaviour();
    }

    public override bool isIdleBehaviour() {
        // The person counts as idle, and so as interruptible, while tiredness is below one third.
        return person.Tiredness < 1f / 3f;
    }

    public override int getTickInterval() {
        // A seated person ticks at an interval of 50 instead of the usual 6 or 25.
        if (person.SittingOn != null)
            return 50;

        return base.getTickInterval();
    }

    public override string getDescription() {
        return I18N.GetString("Taking a rest");
    }
}
