/*
 * Runs a guest's stay in an attraction queue, and decides through onReachNewBlock and
 * calculateInterest whether a guest joins one. The behaviour tree loops: pick the next block, then
 * walk to it while the queue is not blocked, or fall back to an idle action when it is. The
 * blocked and unblocked handlers share queueIsBlocked and wokeUpNextGuest, so a guest that starts
 * moving again calls stopIdle on the guest right behind it once. tick fails the behaviour if the
 * guest leaves this station's paths or walks away from the entrance, and makes the guest complain
 * or give up as the wait nears or passes a computed maximum. Initialize registers the guest with
 * the StationController, and onChangeAwayFromThisBehaviour unregisters it and records the time
 * waited.
 */
using UnityEngine;

//Each attraction has its own queueing system. This is called when a guest arrives at a queueing/standing point.
//It will have the first in the queue left keep moving, until one guest reaches the next stop.
//This guest will be notified by the actual attractionq ueue that it has reached a free spot and start moving.
//When a crowd is created, the first in crowd will be added to the actual queue and the last one will stop.
//Then the first person in the crowd will be notified by the actual attraction queue and also start moving.
public class QueueingBehaviour : TreeBehaviour, OnReachNewBlockListener, WalkToInterestCalculator {

    /// <summary>
    /// A value of -1 means no reading yet; tick only compares distances when this is 0 or more.
    /// </summary>
    [Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)] private int previousDistanceToEntrance = -1;
    /// <summary>
    /// Park time when queueing began, set only on a fresh start; the waiting time is
    /// ParkInfo.ParkTime minus this value.
    /// </summary>
    [Serialized] private int startedQueueingAt;
    /// <summary>
    /// Seconds until the next idle-animation and complaint check. It only counts down once the wait
    /// passes 75% of maxQueueingTime, and is reset to a random value between 8 and 20.
    /// </summary>
    [Serialized] private float idleCooldown;

    /// <summary>
    /// Station whose queue the guest is in. Initialize fails the behaviour when it is null, and
    /// onReachNewBlock assigns it just before switching to this behaviour.
    /// </summary>
    [SerializedReference] public StationController StationController;

    [Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)] private bool hasComplainedAboutWaitingTime;
    /// <summary>
    /// Initialize sets -1, which forces tick to compute the value on its next non-idle tick.
    /// </summary>
    [Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)] private float maxQueueingTime;
    /// <summary>
    /// Station modification ID seen when maxQueueingTime was last computed; a different ID means
    /// people left the queue since then.
    /// </summary>
    [Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)] private uint maxQueueingTimeLastQueueRemovalModificationID;
    /// <summary>
    /// Time spent blocked; once it passes 1.5 seconds, tick sets isIdle.
    /// </summary>
    [Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)] private float idleTimer;
    /// <summary>
    /// While true, getTickInterval returns 150 instead of 6 and tick skips the distance and
    /// max-time updates.
    /// </summary>
    [Serialized]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    public bool isIdle {
        get;
        private set;
    }
    [Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)] private bool queueIsBlocked;
    /// <summary>
    /// Ensures the guest behind is woken at most once per block/unblock cycle; onQueueBlocked
    /// clears it again.
    /// </summary>
    [Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)] private bool wokeUpNextGuest;

    /// <summary>
    /// Block the guest stands on. Its OnKilled event is subscribed so that removing the block ends
    /// idling.
    /// </summary>
    [SerializedReference, OnlySerializeIn(SerializationContext.Context.Multiplayer)] private Block standingOnBlock;

    protected override BehaviourTree.Node setupTree() {
        // When IsQueueBlockedCondition succeeds, the Inverter fails. That fails the Parallel, so
        // the Selector runs IdleAction instead of walking. The condition finds the station through
        // the "stationController" key that Initialize writes to dataContext.
        return new BehaviourTree.Loop(
            new BehaviourTree.Sequence(
                new DecideNextWalkToBlockAction("block").setFailIfNoBlockFound(true),
                new TurnBlockIntoWalkToPositionAction("block", "position"),
                new BehaviourTree.Selector(
                    new BehaviourTree.Parallel(BehaviourTree.Parallel.Fail.IfOneNodeFails, BehaviourTree.Parallel.Succeed.IfAllNodesSucceed,
                        new BehaviourTree.Inverter( new IsQueueBlockedCondition("stationController", this) 
                            .withSuccessHandler(onQueueBlocked) 
                            .withFailedHandler(onQueueUnblocked)
                        ),
                        new WalkToPositionAction("position", 1f / 3f, false).setAvoidPeople(false)
                    ),
                    new IdleAction(this)
                )
            )
        );
    }

    /// <summary>
    /// Runs each time the condition reports a blocked queue. Clearing wokeUpNextGuest lets the next
    /// unblock wake the follower again.
    /// </summary>
    private void onQueueBlocked() {
        queueIsBlocked = true;
        wokeUpNextGuest = false;
    }
    /// <summary>
    /// Wakes the follower before stopIdle clears this guest's own blocked state.
    /// </summary>
    private void onQueueUnblocked() {
        if(!wokeUpNextGuest) {
            wakeupNextQueueingGuest();
        }

        stopIdle();
    }

    public void stopIdle() {
        queueIsBlocked = false;
        isIdle = false;
        idleTimer = 0;
    }

    /// <summary>
    /// Wakes only the guest directly behind, at this guest's queue index plus one. wokeUpNextGuest
    /// is set before the bounds check, so a last-in-line guest also counts as having woken someone.
    /// For example, at index 2 of 3 queueing people, 2 + 1 &gt;= 3, so nothing else happens.
    /// </summary>
    private void wakeupNextQueueingGuest() {
        if(StationController == null) {
            return;
        }

        wokeUpNextGuest = true;

        int positionInQueue = StationController.getPositionInQueue(person);
        if(positionInQueue + 1 >= StationController.queueingPeople.Count) {
            return;
        }
        // A follower whose current behaviour is not QueueingBehaviour is left untouched.
        QueueingBehaviour nextQueueingBehaviour = StationController.queueingPeople[positionInQueue + 1].currentBehaviour as QueueingBehaviour;
        if(nextQueueingBehaviour != null) {
            nextQueueingBehaviour.stopIdle();
        }
    }

    protected override void Initialize(bool isDeserialized, SerializationContext serializationContext) {
        base.Initialize(isDeserialized, serializationContext);

        // A missing station fails the behaviour before the guest is added to any queue.
        if (StationController == null) {
            this.onFailed();
            return;
        }
        StationController.addQueueingGuest((Guest)person);

        // Deserialized guests keep their saved start time and cooldown so waiting time carries
        // across a load.
        if (!isDeserialized) {
            this.startedQueueingAt = ParkInfo.ParkTime;
            this.idleCooldown = RandomGenerator.Instance().Range(8, 20);
        }

        // These fields are serialized only in multiplayer, so they are derived again for a fresh
        // start or a non-multiplayer load.
        if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer)) {
            //We use the distance to the entrance to compare it with the one in previous ticks.
            //This is needed to prevent the guest from getting stuck in an endless loop of back and forwards
            PathToAttraction pta = person.currentBlock as PathToAttraction;
            if(SerializedMonoBehaviour.exists(person.currentBlock) && pta != null) {
                this.previousDistanceToEntrance = pta.distanceToEntrance;
            }

            this.maxQueueingTime = -1;
            // IsQueueBlockedCondition in the tree reads the station from this key.
            dataContext.set("stationController", StationController);
            this.hasComplainedAboutWaitingTime = false;
        }

        // Restores the OnKilled handler for a standingOnBlock that is already set, for example one
        // restored from saved data.
        if(SerializedMonoBehaviour.exists(standingOnBlock)) {
            standingOnBlock.OnKilled += onStandingOnBlockKilled;
        }
    }

    public override void onChangeAwayFromThisBehaviour() {
        base.onChangeAwayFromThisBehaviour();

        // The follower is woken before this guest is removed, because wakeupNextQueueingGuest
        // looks up this guest's own position in the queue.
        if (this.StationController != null) {
            wakeupNextQueueingGuest();
            this.StationController.removeQueueingGuest((Guest)person);
            this.StationController.addWaitingTime(ParkInfo.ParkTime - this.startedQueueingAt);
        }

        if(this.standingOnBlock != null) {
            standingOnBlock.OnKilled -= onStandingOnBlockKilled;
            standingOnBlock = null;
        }

        isIdle = false;
        idleTimer = 0;
        queueIsBlocked = false;
        // The animator is touched through ExecuteOnMainThread, which queues the trigger reset
        // rather than applying it here.
        ExecuteOnMainThread.add<ActionResetAnimatorTrigger>().set(person.animator, Person.animationParamTriggerIdleAnimation);
    }

    public override void tick(float deltaTime) {
        // Idle time only accumulates while the tree reports a blocked queue; stopIdle resets it.
        if(queueIsBlocked) {
            idleTimer += deltaTime;
            if (idleTimer > 1.5f) {
                isIdle = true;
            }
        }
        
        // Fails when the guest is off an attraction path, when the station or attraction is gone
        // or closed, or when the current path belongs to a different station.
        if(!(person.currentBlock is PathToAttraction) || StationController == null || !StationController.getAttraction().exists() || !StationController.getAttraction().isOpened() || ((person.currentBlock as PathToAttraction).getStationController() != StationController)) {
            this.onFailed();
            return;
        }

        if (!isIdle) {
            //We use the distance to the entrance to compare it with the one in previous ticks.
            //This is needed to prevent the guest from getting stuck in an endless loop of back and forwards
            int currentDistance = ((PathToAttraction)person.currentBlock).distanceToEntrance;
            // Only moving farther from the entrance fails the behaviour; staying level or getting
            // closer is accepted. For example, previous 5 and current 6 fails, while current 4 is
            // stored.
            if(this.previousDistanceToEntrance >= 0 && currentDistance > this.previousDistanceToEntrance) {
                this.onFailed();
                return;
            }
            this.previousDistanceToEntrance = currentDistance;

            // Recalculating the max queueing time is expensive, so it is throttled to every 10 ticks.
            if ((StationController.queueRemovalModificationID != maxQueueingTimeLastQueueRemovalModificationID && (person.tickCount + person.logicFrameOffset) % 10 == 0) || maxQueueingTime < 0) {
                // Runs when the ID changed and the guest's tick slot is a multiple of 10, or when
                // no value exists yet (-1).
                this.maxQueueingTime = StationController.getAttraction().calculateMaxQueueingTime(person as Guest, StationController);
                this.maxQueueingTimeLastQueueRemovalModificationID = StationController.queueRemovalModificationID;
            }
        }

        int waitingTime = ParkInfo.ParkTime - this.startedQueueingAt;
        // For example, with maxQueueingTime 600, the cooldown starts counting down after 450 of
        // waiting.
        if (waitingTime > this.maxQueueingTime * 0.75f) {
            idleCooldown -= deltaTime;
            if(idleCooldown <= 0) {
                idleCooldown = RandomGenerator.Instance().Range(8, 20);
                // The idle animation plays only between 75% and 100% of the maximum, and only for
                // an idle, visible guest.
                if (isIdle && waitingTime < maxQueueingTime && person.isVisible) {
                    ExecuteOnMainThread.add<ActionSetAnimatorTrigger>().set(person.animator, Person.animationParamTriggerIdleAnimation);
                }


                // Past the maximum the guest gives up: it turns around, gives the attraction a
                // rating of 0, logs a LeftQueueExperience and counts a rejection.
                if (waitingTime > this.maxQueueingTime) {
                    person.think(new Thought(I18N.GetString("I'm not going to wait any longer to get on {0}!", StationController.getAttraction().getCustomizedColorizedName()), Thought.Emotion.ANGRY, (SerializedMonoBehaviour)StationController.getAttraction()));
                    person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                    this.StationController.getAttraction().receiveRating(0f);
                    person.experienceLog.addExperience(
                        new LeftQueueExperience(person.interpolatedPosition, StationController, waitingTime));
                    this.StationController.getAttraction().onGuestReject();
                } else if(!hasComplainedAboutWaitingTime) {
                    person.think(new Thought(I18N.GetString("I hope {0} will be worth the long queue time!", StationController.getAttraction().getCustomizedColorizedName()), Thought.Emotion.SAD, (SerializedMonoBehaviour)StationController.getAttraction()));
                    this.hasComplainedAboutWaitingTime = true;
                }
            }
        }

        // Moves the OnKilled subscription from the old block to the new one whenever the guest
        // changes block.
        if(person.currentBlock != standingOnBlock) {
            if(standingOnBlock != null) {
                standingOnBlock.OnKilled -= onStandingOnBlockKilled;
            }
            standingOnBlock = person.currentBlock;
            if(standingOnBlock != null) {
                standingOnBlock.OnKilled += onStandingOnBlockKilled;
            }
        }

        // The tree only runs after all checks pass; the early returns above skip it.
        base.tick(deltaTime);
    }

    /// <summary>
    /// Clears the reference so onChangeAwayFromThisBehaviour does not unsubscribe from a removed
    /// block.
    /// </summary>
    private void onStandingOnBlockKilled(SerializedMonoBehaviour smb) {
        stopIdle();
        standingOnBlock = null;
    }

    /// <summary>
    /// Only attraction paths score. Queue blocks count only at their end and when not full. A guest
    /// already queueing gets 1 so it keeps following the path. Otherwise the attraction's interest
    /// is used, cut by 25% each for hunger and thirst above 0.75; for example, 0.8 with both high
    /// gives 0.8 × 0.75 × 0.75 = 0.45.
    /// </summary>
    public float calculateInterest(Block block, Person person) {
        if(!(block is PathToAttraction)) {
            return 0;
        }

        if(block is Queue) {
            Queue q = (block as Queue);
            if(!q.isEndOfQueue || q.isFull()) {
                return 0;
            }
        }


        if (person.currentBehaviour is QueueingBehaviour) {
            return 1;
        }

        StationController sc = (block as PathToAttraction).getStationController();
        if (sc == null) {
            return 0;
        }
        Attraction attraction = sc.getAttraction();
        if (!attraction.exists()) {
            return 0; //should not happen
        }
        if (!attraction.queueCanBeEntered()) {
            return 0;
        }
        if (person.hasCooldownOn(attraction)) {
            return 0;
        }
        if (person is Guest && (person as Guest).wantsToLeave) {
            return 0;
        }

        float rating = attraction.gaugeInterest(person);
        if(person.Hunger > 0.75f) {
            rating *= 0.75f;
        }
        if(person.Thirst > 0.75f) {
            rating *= 0.75f;
        }
        return rating;
    }

    /// <summary>
    /// Triggers only on the step from a non-attraction block onto an attraction path, and for a
    /// Queue only at its end, so moving within a queue does not re-run the entry checks.
    /// </summary>
    public bool enforceTriggerOnReachNewBlock(Person person) {
        if (person.currentBehaviour is QueueingBehaviour) {
            return false;
        }
        if (person.currentBlock is PathToAttraction) {
            if (person.previousBlock is PathToAttraction) {
                return false;
            }
            if (person.currentBlock is Queue && !(person.currentBlock as Queue).isEndOfQueue) {
                return false;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Runs the entry checks in order. Most rejections turn the guest around and set a cooldown on
    /// the attraction, and only some also count a rejection.
    /// </summary>
    public void onReachNewBlock(Person person) {
        if (enforceTriggerOnReachNewBlock(person)) {
            StationController sc = (person.currentBlock as PathToAttraction).getStationController();
            if (sc == null) {
                return;
            }
            Attraction attraction = sc.getAttraction();
            if (!attraction.exists()) {
                return; //should not happen
            }

            // Queue or Corridor full!
            Queue currentQueue = person.currentBlock as Queue;
            // A Queue uses its own isFull. Any other attraction path counts as full with more than
            // 2 people on it.
            if ((currentQueue.exists() && currentQueue.isFull()) || (!currentQueue.exists() && person.currentBlock.PeopleOnBlock > 2)) {
                person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                person.setCooldownOn(attraction, 60);
                attraction.onGuestReject();
                return;
            }
            //There's no point in waiting if the intensity rating of the attraction is not within a acceptable range.
            if (attraction.calculateIntensityBracketMatch(person) < 0.4f) {
                // A guest below its minimum intensity always turns away, with a 600-second
                // cooldown.
                if (attraction.getIntensityRating() < person.MinIntensity) {
                    person.think(new Thought(I18N.GetString("I want to go on something a bit more intense than {0}...", attraction.getCustomizedColorizedName()), 
                        Thought.Emotion.NEUTRAL, attraction));
                    person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                    person.setCooldownOn(attraction, 600);
                    return;
                }
                else if (attraction.getIntensityRating() > person.MaxIntensity) {
                    // A guest whose MaxIntensity is above 0.75 ignores the too-intense check when
                    // Range(0, 6) returns 0.
                    bool thoughtByDefault = true;
                    if(person.MaxIntensity > 0.75f) {
                        if (RandomGenerator.Instance().Range(0, 6) == 0) {
                            thoughtByDefault = false;
                        }
                    }
                    if (thoughtByDefault) {
                        person.think(new Thought(I18N.GetString("{0} looks too intense for me!", attraction.getCustomizedColorizedName()), Thought.Emotion.NEUTRAL,
                            (SerializedMonoBehaviour)attraction));
                        person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                        person.setCooldownOn(attraction, 600);
                        return;
                    }
                }
            }

            // t is the park time since the last crash divided by 1800. The chance to refuse is
            // Lerp(0.85, 0, t), which Mathf.Lerp clamps. For example, 900 after a crash gives t =
            // 0.5 and a 0.425 chance; from 1800 on, only low safety refuses.
            if (attraction.getSafety() < 0.2f || RandomGenerator.Instance().value < Mathf.Lerp(0.85f, 0, (float)(ParkInfo.ParkTime - attraction.lastCrashTime) / (7200f / 4)) ) { //if less than 20% safe, won't go on a ride; after a crash getting increasingly likely to go on
                person.think(new Thought(I18N.GetString("I'm not going to risk my life on {0}!", attraction.getCustomizedColorizedName()), Thought.Emotion.ANGRY,
                            (SerializedMonoBehaviour)attraction));
                person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                person.setCooldownOn(attraction, 300);
                attraction.onGuestReject();
                return;
            }
            if (attraction.isBroken()) {
                person.think(new Thought(I18N.GetString("Too bad {0} is broken...", attraction.getCustomizedColorizedName()), Thought.Emotion.SAD,
                    (SerializedMonoBehaviour)attraction));
                person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                person.setCooldownOn(attraction, 180);
                attraction.onGuestReject();
                return;
            }
            // Refuses only if the guest is already quite nauseous and the ride would add more than
            // 0.17 nausea.
            if (person.Nausea > 0.66f && person.getNauseaProducedFromNauseaRating(attraction.getNauseaRating()) > 0.17f) {
                person.think(new Thought(I18N.GetString("I'm not going on {0} now, I'm sick already!", attraction.getCustomizedColorizedName()), Thought.Emotion.SICK,
                    (SerializedMonoBehaviour)attraction));
                person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                person.setCooldownOn(attraction, 120);
                return;
            }

            Guest guest = person as Guest;
            if(GameController.Instance.park.weatherController.IsRaining) {
                // The guest stays if the roll is at most the larger of 0.125 (0.2 with an
                // umbrella) and the ride's rain protection. With protection 0.5, about half of
                // guests turn away.
                if(RandomGenerator.Instance().value > Mathf.Max(0.125f + (guest.ownsUmbrella ? 0.075f : 0f), attraction.getRainProtection())) {
                    person.think(new Thought(I18N.GetString("I'm not going on {0} while it's raining!", attraction.getCustomizedColorizedName()), Thought.Emotion.NEUTRAL,
                        (SerializedMonoBehaviour)attraction));
                    person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                    person.setCooldownOn(attraction, 120);
                    return;
                }
            }

            // A voucher skips both price checks. These two rejections only add a thought here and
            // return without changing behaviour.
            if (!person.getVoucherFor(attraction).exists()) {
                if (person.calculatePriceStatisfaction(attraction.entranceFee, attraction.calculateValueFor(person)) < 0.2f) {
                    person.addNotPayingThatMuchThought(attraction);
                    return;
                }
                if (attraction.entranceFee > person.Money) {
                    person.addCantAffordThought(attraction);
                    return;
                }
            }
            // Checked again at the end so the guest does not start queueing for a queue that can
            // no longer be entered.
            if(!attraction.queueCanBeEntered()) {
                person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                person.setCooldownOn(attraction, 60);
                return;
            }
            this.StationController = sc;
            person.instantlyChangeBehaviour<QueueingBehaviour>();
        }
    }
    
    public override float getMinWalkingSpeed() {
        // Queueing guests walk 1.75 times faster than the base minimum.
        return base.getMinWalkingSpeed() * 1.75f;
    }

    public override int getTickInterval() {
        //This is only done once every 6 ticks to reduce the load on tons of guests.
        //Since there are no important changes happening when you switch from one queue to the other,
        //this doesn't need to be done very frequently.
        if(isIdle) {
            // Idle guests tick every 150 ticks, since they stand still until stopIdle is called.
            return 150;
        } else {
            return 6;
        }
    }

    public override string getDescription() {
        return I18N.GetString("Queueing for {0} since {1}", StationController.getAttraction().getCustomizedColorizedName(),
            TextUtility.formatTime(ParkInfo.ParkTime - this.startedQueueingAt));
    }

    public override string getGeneralBehaviourDescription() {
        return I18N.GetString("Queueing for {0}", StationController.getAttraction().getCustomizedColorizedName());
    }

    /// <summary>
    /// Gizmo sphere is red for idle guests and green otherwise.
    /// </summary>
    public override void drawGizmos() {
        base.drawGizmos();
        if (isIdle) {
            Gizmos.color = Color.red;
        } else {
            Gizmos.color = Color.green;
        }
        Gizmos.DrawSphere(person.interpolatedPosition, 0.15f);
    }
}
