/*
 * Models a park visitor from arrival to departure. Entering the park, leaving it, and rating it
 * all run from onReachedNewBlock, which fires as the guest steps onto each new tile: entrance
 * tiles trigger the fee check and onEnterPark, or wantsToLeavePark and onLeavePark. The same
 * per-tile hook also collects the dirt, decoration and vandalism totals that the rating methods
 * later turn into scores. tick drains needs and counts down vomiting, and triggerLongTermPlan
 * chooses goals in priority order. The tilesWalked counter, the ParkTime stamps and leaveReason
 * are shared state, read by the leave checks and by the rating that is taken on exit.
 */
using System;
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Extends Person with the park visit lifecycle, park ratings, umbrella handling and the crowd
/// voice lines.
/// </summary>
public class Guest : Person
{
    /// <summary>
    /// ENTERING_PARK lasts until onEnterPark runs, and LEFT_PARK is set on rejection at the gate or
    /// when leaving. Only IN_PARK guests are counted by the park and collect path ratings.
    /// </summary>
    public enum VisitingState
    {
        ENTERING_PARK,
        IN_PARK,
        LEFT_PARK
    }

    /// <summary>
    /// Recorded by wantsToLeavePark and onReachedNewBlock. getExperiencesRating reads it (ANGRY and
    /// TRASH force 0), and onLeavePark reads it (CLOSING enables the refund check).
    /// </summary>
    private enum LeaveReason
    {
        NONE,
        TIRED,
        TRASH,
        TIME,
        BANNED,
        CLOSING,
        NOTHING_INTERESTING,
        MONEY,
        ANGRY
    }
    
    public delegate void OnBannedChangedHandler(bool banned);
    
    /// <summary>
    /// Animator state and parameter names are hashed once into static ints, so animator calls such
    /// as SetBool can use the integer id instead of hashing a string each time.
    /// </summary>
    [NonSerialized]
    public static readonly int animationVomit = Animator.StringToHash("Base Layer.Vomit");

    [NonSerialized]
    public static readonly int animationVomitViolent = Animator.StringToHash("Base Layer.VomitViolent");

    [NonSerialized]
    public static readonly int animationEventVomitOnVomit = Animator.StringToHash("Base Layer.Vomit.OnVomit");

    [NonSerialized]
    public static readonly int animationEventVomitViolentOnVomit =
        Animator.StringToHash("Base Layer.VomitViolent.OnVomit");

    [NonSerialized]
    public static readonly int animationTakePhoto = Animator.StringToHash("Base Layer.TakePhoto");

    [NonSerialized]
    public static readonly int animationTagVomitting = Animator.StringToHash("Vomitting");

    [NonSerialized]
    public static readonly int animationParamOwnsMap = Animator.StringToHash("OwnsMap");

    [NonSerialized]
    public static readonly int animationSmash = Animator.StringToHash("Base Layer.Smash");

    [NonSerialized]
    public static readonly int animationEventSmashOnSmashEvent = Animator.StringToHash("Base Layer.Smash.OnSmashEvent");

    [NonSerialized]
    public static readonly int animationActingInnocent = Animator.StringToHash("Base Layer.ActingInnocent");

    [NonSerialized]
    public static readonly int animationParamIsActingInnocent = Animator.StringToHash("IsActingInnocent");

    /// <summary>
    /// Number of ParkTime units after leaving a scenic ride during which triggerLongTermPlan
    /// quadruples the chance of planning.
    /// </summary>
    private const int scenicRideLongTermPlanStartDurationBoost = 60;

    /// <summary>
    /// Base limit for dirtRunningAverage before a disgust thought can fire. It is scaled up to 1.5x
    /// for guests with low Tidiness.
    /// </summary>
    private const float tooMuchDirtThreshold = 2.5f;

    private const float tooMuchVandalismThreshold = 2.5f;

    /// <summary>
    /// Immersion and tile decoScore must both exceed this for the amazing-scenery thought. Near a
    /// photo spot, half of this value is enough.
    /// </summary>
    private const float amazingDecorationThreshold = 0.65f;

    private const float uglyDecorationThreshold = -0.5f;

    /// <summary>
    /// After each voice check, the next one is scheduled a random 10 to 45 seconds of ThreadTime
    /// later.
    /// </summary>
    private const float minVoiceTriggerCooldown = 10f;

    private const float maxVoiceTriggerCooldown = 45f;

    /// <summary>
    /// Incremented on every new block, inside or outside the park. Divided by 7 for cleanliness
    /// groups and by 8 for decoration groups.
    /// </summary>
    [Serialized]
    public int tilesWalked { get; private set; }

    [NonSerialized]
    [Serialized]
    public float dirtEncountered;

    /// <summary>
    /// Sum of path dirt that decays by 0.75 on each clean tile, so it reflects recent dirt rather
    /// than the whole visit.
    /// </summary>
    [Serialized]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private float dirtRunningAverage;

    [NonSerialized]
    [Serialized]
    public float decorationEncountered;

    [Serialized]
    public int guestNumber { get; private set; }

    [SerializedReference]
    public Attraction favoriteAttraction { get; private set; }

    [Serialized]
    public float favoriteAttractionSatisfaction { get; private set; }

    [NonSerialized]
    [Serialized]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    public float vandalismRunningAverage;

    /// <summary>
    /// ParkTime of the last purchase or paid ride. wantsToLeavePark compares it against the current
    /// time to detect boredom.
    /// </summary>
    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Scenario)]
    private int lastMoneySpentTime;

    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Scenario)]
    public float moneySpent { get; private set; }

    /// <summary>
    /// Reset to the current time every tick while Tiredness is below the tired threshold, so
    /// ParkTime minus this value is how long the guest has been tired without a break.
    /// </summary>
    [Serialized]
    private int tiredStartTime;

    /// <summary>
    /// Like tiredStartTime, but reset while Happiness is above the angry threshold. It measures
    /// uninterrupted anger.
    /// </summary>
    [Serialized]
    private int angryStartTime;

    [Serialized]
    private int lastRideLeaveTime;

    [NonSerialized]
    [Serialized]
    public VisitingState visitingState;

    /// <summary>
    /// Time left before the next vomit check while roaming. It is serialized only for multiplayer,
    /// which is why Initialize rerolls it in other cases.
    /// </summary>
    [Serialized]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private float pukeCountdown;

    [NonSerialized]
    [Serialized]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    public float lastEntertainedTime;

    [NonSerialized]
    [Serialized]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    public float entertainerInfluence;

    [NonSerialized]
    [Serialized]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    public float lastEntertainerInfluenceTime;
    
    /// <summary>
    /// Compared against scenicRideLongTermPlanStartDurationBoost in triggerLongTermPlan.
    /// </summary>
    [Serialized]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private int lastScenicRideLeaveTime;

    /// <summary>
    /// Compared against ThreadTime.timeFloat, not ParkTime. It is not serialized, and Initialize
    /// seeds it with a random offset so guests do not speak in sync.
    /// </summary>
    private float nextVoiceTriggerCooldown;

    public MainThreadEvent OnFavoriteAttractionChanged = new MainThreadEvent();

    public MainThreadEvent<Attraction> OnEnterAttraction = new MainThreadEvent<Attraction>();

    /// <summary>
    /// Written by decideOpenCloseUmbrella. When it is false and it rains, tick applies the extra
    /// happiness change to guests who have no umbrella.
    /// </summary>
    [Serialized]
    [DontSerializeIfValue(false)]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private bool currentBlockIsCovered;

    [Serialized]
    [DontSerializeIfValue(LeaveReason.NONE)]
    private LeaveReason leaveReason;

    /// <summary>
    /// -1 means the guest has not gone through onEnterPark. addParkTicketItem checks for this
    /// before creating a ticket, and a voucher entry records 0.
    /// </summary>
    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Scenario)]
    private float parkEntranceFeePaid = -1f;

    [Serialized]
    [DontSerializeIfValue(false)]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    public bool isBanned { get; private set; }

    public bool ownsParkMap { get; private set; }

    public bool ownsUmbrella { get; private set; }

    public bool umbrellaOpened { get; private set; }

    [Serialized]
    [DontSerializeIfValue(false)]
    public bool wantsToLeave { get; private set; }

    /// <summary>
    /// Set when the guest could not find a cash machine. wantsToLeavePark then leaves with reason
    /// MONEY and no thought.
    /// </summary>
    [Serialized]
    [DontSerializeIfValue(false)]
    public bool noCashMachineFound;

    /// <summary>
    /// Bone that back items are parented to in setBackItem. Its name is also added to
    /// getExposedTransforms, so it must be assigned on the prefab.
    /// </summary>
    public Transform spine;

    public event OnBannedChangedHandler OnBannedChanged;

    /// <summary>
    /// Runs for new guests and for loaded ones. Guests created outside the terrain are clamped
    /// inside before their land ownership is checked, and guests already on owned land enter the
    /// park at once.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        OnEnterAttraction.mainThreadEvent += onEnterAttraction;

        // A random first delay of 0 to 45 seconds spreads the voice lines of guests spawned
        // together.
        nextVoiceTriggerCooldown = Time.time + Random.Range(0f, maxVoiceTriggerCooldown);

        LandPatch landPatch = gameController.park.getTerrain(currentPosition);

        if (landPatch == null)
        {
            Debug.LogError(
                "Got a guest outside the terrain bounds for some reason! " + currentPosition +
                ". Clamping to valid position.", gameObject);
            currentPosition = gameController.park.clampToValidPosition(currentPosition);

            landPatch = gameController.park.getTerrain(currentPosition);
        }

        // Saves with header version below 15 carry no reliable visitingState, so it is inferred:
        // guests on owned land are in the park, and guests with a parkEnterTime above 0 have left.
        if (deserializedFromContext != null && deserializedFromContext.header.savegameVersion < 15)
        {
            if (landPatch != null && landPatch.Ownership == OwnershipState.OWNED)
            {
                visitingState = VisitingState.IN_PARK;
            }
            else if (parkEnterTime > 0)
            {
                visitingState = VisitingState.LEFT_PARK;
            }

            if (visitingState == VisitingState.IN_PARK)
            {
                gameController.park.addGuest(this);
            }
        }

        if (!isDeserialized)
        {
            if (landPatch != null && landPatch.Ownership == OwnershipState.OWNED)
            {
                onEnterPark();
            }

            if (visitingState == VisitingState.IN_PARK)
            {
                gameController.park.addGuest(this);
            }
        }

        // Only fresh guests get their boredom, anger and tiredness clocks started at the current
        // time. Loaded guests keep their serialized stamps.
        if (!isDeserialized)
        {
            lastMoneySpentTime = ParkInfo.ParkTime;
            lastRideLeaveTime = ParkInfo.ParkTime;
            angryStartTime = ParkInfo.ParkTime;
            tiredStartTime = ParkInfo.ParkTime;

            EventManager.Instance.RaiseOnGuestAdded(this);
        }

        if (visitingState == VisitingState.IN_PARK)
        {
            gameController.park.addGuest(this);

            // pukeCountdown is only serialized for multiplayer, so every other load, and every new
            // guest, needs a fresh roll here.
            if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
            {
                setPukeCountdown();
            }
        }
    }

    /// <summary>
    /// Guests marked favorite or flagged for experience notifications are handed to returningGuests
    /// when destroyed, so they can come back later.
    /// </summary>
    protected override void onKill()
    {
        base.onKill();

        EventManager.Instance.RaiseOnGuestRemoved(this);

        if (isFavorite || triggerExperienceNotifications)
        {
            gameController.park.returningGuests.addReturningGuest(this);
        }
    }

    /// <summary>
    /// Fetches each behaviour once, so every behaviour a guest may switch to exists from the start.
    /// </summary>
    protected override void setupRequiredBehaviours()
    {
        this.getBehaviour<UseToiletBehaviour>();

        this.getBehaviour<UseFirstAidRoomBehaviour>();

        this.getBehaviour<QueueingBehaviour>();
        this.getBehaviour<BuyProductBehaviour>();
        this.getBehaviour<ThrowAwayTrashBehaviour>();
        this.getBehaviour<UseCashMachineBehaviour>();
        this.getBehaviour<VandalizePathAttachmentBehaviour>();
        this.getBehaviour<VomitBehaviour>();
    }

    /// <summary>
    /// There is a 1 in 4 chance of a backpack, unless one is already owned. Home has a 1/8 chance
    /// overall, Park 1/10 and Puglie 1/40. The roll draws from RandomGenerator.Instance, while the
    /// colors use the randomGenerator argument.
    /// </summary>
    protected override void spawnWearables(System.Random randomGenerator)
    {
        base.spawnWearables(randomGenerator);

        if (RandomGenerator.Instance().Range(0, 4) == 0 && !isInInventory<Backpack>())
        {
            Prefabs prefab = Prefabs.BackpackHome;
            if (RandomGenerator.Instance().Range(0, 2) == 0)
            {
                if (RandomGenerator.Instance().Range(0, 5) == 0)
                {
                    prefab = Prefabs.BackpackPuglie;
                }
                else
                {
                    prefab = Prefabs.BackpackPark;
                }
            }

            Backpack instance = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Backpack>(prefab);
            instance.Initialize();
            initializeWearableColors(instance, randomGenerator);
            addToInventory(instance, true);
        }
    }

    protected override List<string> getExposedTransforms()
    {
        List<string> exposedNames = base.getExposedTransforms();
        exposedNames.Add(spine.name);
        return exposedNames;
    }

    /// <summary>
    /// Owning a map turns on the animator's OwnsMap flag and, in triggerLongTermPlan, skips the
    /// random gate on planning. Owning an umbrella enables the rain handling in tick.
    /// </summary>
    public override void attachInventoryItem(Item inventoryItem, bool putItemIntoHandIfPossible = true)
    {
        base.attachInventoryItem(inventoryItem, putItemIntoHandIfPossible);

        if (inventoryItem is ParkMap)
        {
            ownsParkMap = true;
            animator.SetBool(animationParamOwnsMap, ownsParkMap);
        }
        else if (inventoryItem is Umbrella)
        {
            ownsUmbrella = true;
        }
    }

    /// <summary>
    /// A negative cost, as used for the admission refund in onLeavePark, lowers moneySpent. Every
    /// call, refunds included, restamps lastMoneySpentTime.
    /// </summary>
    public override void makePurchase(MonthlyTransactions.Transaction transaction, float cost)
    {
        base.makePurchase(transaction, cost);

        moneySpent += cost;
        lastMoneySpentTime = ParkInfo.ParkTime;
    }

    /// <summary>
    /// Checks run in priority order, and the first one that matches returns true. Before returning,
    /// each reason writes leaveReason and usually a thought, so calling this is not free of side
    /// effects. The checks are: already left, then the leave cooldown, then an earlier decision,
    /// then the 900-unit minimum stay, then banned, closing, time, boredom, money, tiredness and
    /// anger.
    /// </summary>
    public bool wantsToLeavePark()
    {
        if (visitingState == VisitingState.LEFT_PARK)
        {
            return true;
        }

        if (hasCooldownOn(Cooldown.COOLDOWN_LEAVE_PARK))
        {
            return false;
        }

        if (wantsToLeave)
        {
            return true;
        }

        if (!canLeavePark())
        {
            return false;
        }


        if (isBanned)
        {
            leaveReason = LeaveReason.BANNED;
            think(new Thought(I18N.GetString("I'm banned!"), Thought.Emotion.ANGRY));
            return true;
        }

        if (gameController.park.isClosedSendGuestsHome())
        {
            leaveReason = LeaveReason.CLOSING;
            think(new Thought(I18N.GetString("Oh, looks like the park is closing!"), Thought.Emotion.NEUTRAL,
                gameController.park));
            return true;
        }

        // Example: with Patience, Happiness, Immersion and the attraction term all at midpoint,
        // each Lerp is 1, and a 0.5 rating gives 0.575, so 5760 * 0.575 = 3312. A rating of 0
        // gives 864, which is raised to the 900 floor. More than 25 attractions lengthens the stay
        // by 25%.
        float max = 24 * 60 * 4;
        float maxTimePlanning = Mathf.Max(900f,
            max * Mathf.Lerp(0.75f, 1.25f, Patience) * Mathf.Lerp(0.75f, 1.25f, Happiness) *
            Mathf.Lerp(0.75f, 1.25f, Immersion) * Mathf.Lerp(0.75f, 1.25f,
                Mathf.InverseLerp(5f, 25f, gameController.park.getAttractions().Count)) *
            Mathf.Lerp(0.15f, 1f, gameController.park.parkInfo.getOverallRating()));

        if (getTimeSpentInPark() > maxTimePlanning)
        {
            // Past the planned time, the guest leaves with probability equal to fullness cubed. At
            // 50% of maxGuestCount that is 0.125 per call, so a nearly empty park barely pushes
            // guests out. Max(1, ...) avoids dividing by zero.
            float parkFullness = gameController.park.getGuestCount() / (float)Mathf.Max(1, gameController.park.maxGuestCount);

            if (RandomGenerator.Instance().value < parkFullness * parkFullness * parkFullness)
            {
                leaveReason = LeaveReason.TIME;
                think(new Thought(I18N.GetString("Time to go home!"), Thought.Emotion.NEUTRAL));
                return true;
            }
        }

        var parkTime = ParkInfo.ParkTime;
        // Boredom needs Happiness below 0.5, plus either no spending for 600 to 750 units or no
        // ride for 1080 to 1350 units, with the limits growing with Patience.
        if (Happiness < 0.5f && ((parkTime - lastMoneySpentTime) > 10 * 60 * Mathf.Lerp(1f, 1.25f, Patience)
                                 || (parkTime - lastRideLeaveTime) > 18 * 60 * Mathf.Lerp(1f, 1.25f, Patience)))
        {
            leaveReason = LeaveReason.NOTHING_INTERESTING;
            think(new Thought(I18N.GetString("I guess I've seen everything there is to see? Time to go home!"),
                Thought.Emotion.NEUTRAL, gameController.park));
            return true;
        }

        // Leaves when spending is over the limit, when the guest needed money before and
        // calculateNeedForMoreMoney now returns 0 (over the limit once Money is included), or when
        // no cash machine was found.
        if (moneySpent > getMoneyLimit() || (neededMoreMoneyTimes > 0 && calculateNeedForMoreMoney() == 0f ||
                                             noCashMachineFound))
        {
            leaveReason = LeaveReason.MONEY;

            if (!noCashMachineFound)
            {
                think(new Thought(I18N.GetString("I should go home or I'll go broke!"), Thought.Emotion.NEUTRAL));
            }

            return true;
        }

        // tiredStartTime stays pinned to the present while the guest is rested, so this only fires
        // after 420 to 525 units of continuous tiredness.
        if (parkTime - tiredStartTime > 7 * 60 * Mathf.Lerp(1f, 1.25f, Patience))
        {
            leaveReason = LeaveReason.TIRED;
            think(new Thought(I18N.GetString("I'm so tired, I just want to go home..."), Thought.Emotion.SAD,
                gameController.park));
            return true;
        }

        // Anger needs 240 to 300 units of continuous low happiness, the shortest of these timers.
        if (parkTime - angryStartTime > 4 * 60 * Mathf.Lerp(1f, 1.25f, Patience))
        {
            leaveReason = LeaveReason.ANGRY;
            think(new Thought(I18N.GetString("Alright, I've really had enough of this park!"), Thought.Emotion.ANGRY,
                gameController.park));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Runs once per visit, because the state guard rejects any guest not IN_PARK. Banned guests
    /// skip rating entirely and go straight to removal.
    /// </summary>
    public override void onLeavePark()
    {
        if (visitingState != VisitingState.IN_PARK)
        {
            return;
        }

        if (!isBanned)
        {
            var cleanlinessRating = getCleanlinessRating();
            var priceSatisfactionRating = getPriceSatisfactionRating();
            var experiencesRating = getExperiencesRating();
            var decorationRating = getDecorationRating();

            // ridesVisited counts all EnteredAttractionExperience entries for the park average.
            // The non-transport count decides whether the guest found anything worth riding.
            var experiences = experienceLog.getExperiences();
            int ridesVisited = 0;
            int ridesVisitedExceptTransports = 0;
            for (int i = 0; i < experiences.Count; i++)
            {
                if (experiences[i] is EnteredAttractionExperience experience)
                {
                    ridesVisited += 1;

                    if (!(experience.getAttraction() is TransportRide))
                    {
                        ridesVisitedExceptTransports += 1;
                    }
                }
            }

            Thought leftParkThought = null;

            // Guests sent home by closing have their price and experience ratings scaled by
            // factor. Example: 1440 ticks in the park and price satisfaction 0.5 give Lerp(0.25,
            // 0.75, 0.5) = 0.5, so no complaint. 720 ticks at satisfaction 0 give 0.125, which is
            // below 0.2, so the fee is refunded.
            if (parkEntranceFeePaid > 0 && leaveReason == LeaveReason.CLOSING)
            {
                int timeSpentInParkInTicks = getTimeSpentInPark();
                float factor = Mathf.Lerp(Mathf.Clamp01(timeSpentInParkInTicks / (24f * 60 * 4)),
                    Mathf.Clamp01(timeSpentInParkInTicks / (8f * 60 * 4)),
                    calculatePriceStatisfaction(parkEntranceFeePaid,
                        gameController.park.calculateValueFor(this)));
                if (factor < 0.35f)
                {
                    leftParkThought = new Thought(I18N.GetString("I don't want to go home yet!"), Thought.Emotion.ANGRY,
                        gameController.park);

                    if (factor < 0.2f)
                    {
                        leftParkThought = new Thought(I18N.GetString("I want my money back!"), Thought.Emotion.ANGRY,
                            gameController.park);
                        // A purchase with the negative fee books the refund against PARK_ADMISSION
                        // and also lowers moneySpent before it is averaged below.
                        makePurchase(MonthlyTransactions.Transaction.PARK_ADMISSION, -parkEntranceFeePaid);

                        ExecuteOnMainThread.add<ActionMoneyLabelFloatAwayFast>()
                            .set(this, -parkEntranceFeePaid);
                    }
                }

                priceSatisfactionRating *= factor;
                experiencesRating *= factor;
            }

            // Riding only transport rides zeroes the experience rating, unless a closing thought
            // was already chosen.
            if (ridesVisitedExceptTransports <= 0 && leftParkThought == null)
            {
                experiencesRating = 0f;
                leftParkThought = new Thought(I18N.GetString("I haven't been able to find any rides that interest me!"),
                    Thought.Emotion.SAD);
            }

            gameController.park.parkInfo.rateExperiences(experiencesRating);
            gameController.park.parkInfo.ratePriceSatisfaction(priceSatisfactionRating);
            gameController.park.parkInfo.addTimeInParkToAverage(ParkInfo.ParkTime - parkEnterTime);
            gameController.park.parkInfo.addMoneySpentToAverage(moneySpent);
            gameController.park.parkInfo.addRidesVisitedToAverage(ridesVisited);
            gameController.park.parkInfo.addFoodConsumedToAverage(FoodConsumed);
            EventManager.Instance.RaiseOnParkRatingChanged();

            GameController.Instance.park.parkInfo.addParkRatingThought(this, cleanlinessRating,
                priceSatisfactionRating, experiencesRating, decorationRating);

            // The overall rating doubles as the chance to return: a guest rating the park 0.6 is
            // added to returningGuests 60% of the time.
            var overallParkRating = ParkInfo.calculateOverallRating(priceSatisfactionRating,
                experiencesRating, decorationRating, cleanlinessRating,
                Happiness, Tiredness, Hunger, Thirst);
            if (RandomGenerator.Instance().value < overallParkRating)
            {
                gameController.park.returningGuests.addReturningGuest(this);
            }

            if (overallParkRating > 0.75f && leftParkThought == null)
            {
                leftParkThought = new Thought(I18N.GetString("I had a great time!"),
                    Thought.Emotion.HAPPY);
            }
            
            if (leftParkThought != null)
            {
                think(leftParkThought);
            }
        }

        // The state changes after the ratings, because the rating code above reads the in-park
        // data first.
        visitingState = VisitingState.LEFT_PARK;

        gameController.park.removeGuest(this);

        experienceLog.addExperience(new LeftParkExperience(interpolatedPosition));
    }

    public int getAttractionsVisitedCount()
    {
        List<Experience> experiences = experienceLog.getExperiences();
        int attractionsVisited = 0;

        for (int i = 0; i < experiences.Count; i++)
        {
            if (experiences[i] is EnteredAttractionExperience)
            {
                attractionsVisited++;
            }
        }

        return attractionsVisited;
    }

    public int getProductsBoughtCount()
    {
        List<Experience> experiences = experienceLog.getExperiences();
        int productsBought = 0;

        for (int i = 0; i < experiences.Count; i++)
        {
            if (experiences[i] is BoughtProductExperience)
            {
                productsBought++;
            }
        }

        return productsBought;
    }

    /// <summary>
    /// Returns the share of positive thoughts, or 0.5 with no thoughts. It returns 0 for banned
    /// guests and for those leaving angry or over trash.
    /// </summary>
    public float getExperiencesRating()
    {
        if (isBanned || leaveReason == LeaveReason.ANGRY || leaveReason == LeaveReason.TRASH)
        {
            return 0f;
        }

        int thoughtsCount = positiveThoughtsCount + negativeThoughtsCount;
        float experienceRating = 0.5f;

        if (thoughtsCount > 0)
        {
            experienceRating = positiveThoughtsCount / (float)thoughtsCount;
        }

        return experienceRating;
    }

    /// <summary>
    /// Example: 70 tiles gives 10 groups, and 3 dirt encountered gives 1 - 0.3 = 0.7. Under 7 tiles
    /// the neutral value 0.5 is used.
    /// </summary>
    public float getCleanlinessRating()
    {
        float cleanlinessRating = 0.5f;
        int tileGroups = tilesWalked / 7;

        if (tileGroups > 0)
        {
            cleanlinessRating = Mathf.Clamp01(1f - dirtEncountered / tileGroups);
        }

        return cleanlinessRating;
    }

    /// <summary>
    /// Maps the average decoScore per group of 8 tiles from -1..1 onto 0..1. Example: 80 tiles and
    /// a total of 4 gives (0.4 + 1) / 2 = 0.7. Under 8 tiles the rating is 0, not the neutral
    /// value.
    /// </summary>
    public float getDecorationRating()
    {
        float decorationRating = 0f;
        int tileGroups = tilesWalked / 8;

        if (tileGroups > 0)
        {
            decorationRating = Mathf.Clamp01((decorationEncountered / tileGroups + 1f) / 2f);
        }

        return decorationRating;
    }

    /// <summary>
    /// Plain mean of all recorded price satisfactions, falling back to 0.5 when none exist.
    /// </summary>
    public float getPriceSatisfactionRating()
    {
        float satisfaction = 0.5f;

        if (priceSatisfactionCount > 0)
        {
            satisfaction = priceSatisfactionSum / priceSatisfactionCount;
        }

        return satisfaction;
    }

    /// <summary>
    /// The number counts current guests plus those who already left, so it grows with every
    /// admission. Guests 50, 100, 250 and every multiple of 500 enter free, but guest 1 still pays.
    /// </summary>
    private void onEnterPark()
    {
        guestNumber = gameController.park.getGuests().Count + 1 + gameController.park.parkInfo.guestsLeftCount;

        float entranceFee = gameController.park.parkInfo.parkEntranceFee;

        if (guestNumber == 1)
        {
            think(new Thought(I18N.GetString("I'm the first guest!"), Thought.Emotion.HAPPY));
        }
        else if (guestNumber == 50 || guestNumber == 100 || guestNumber == 250 || guestNumber % 500 == 0)
        {
            think(new Thought(I18N.GetString("I'm guest number {0}!", guestNumber), Thought.Emotion.HAPPY));

            entranceFee = 0f;
        }

        // A voucher makes the entry free and is swapped for a used voucher on the main thread.
        // Otherwise admission goes through makePurchase, even when entranceFee is 0.
        if (isInInventory<ParkTicketVoucher>())
        {
            ExecuteOnMainThread.add(voidParkTicketVoucherItem);

            parkEntranceFeePaid = 0f;
        }
        else
        {
            makePurchase(MonthlyTransactions.Transaction.PARK_ADMISSION, entranceFee);
            
            parkEntranceFeePaid = entranceFee;
        }

        parkEnterTime = ParkInfo.ParkTime;
        visitingState = VisitingState.IN_PARK;
        visits++;

        if (visits > 1)
        {
            think(new Thought(I18N.GetString("It's great to be here again!"), Thought.Emotion.HAPPY));
        }

        gameController.park.enter(this);

        experienceLog.addExperience(new EnteredParkExperience(interpolatedPosition));
        // Rated after parkEntranceFeePaid is set, so voucher and milestone guests rate a fee of 0.
        ratePriceStatisfaction(parkEntranceFeePaid, gameController.park.calculateValueFor(this), "Park Entrance");

        ExecuteOnMainThread.add(addParkTicketItem);

        // Finishes the walk-in plan, then goes straight for the favorite attraction from a
        // previous visit if it is reachable, ignoring interest and distance.
        if (longTermPlan is EnterParkPlan)
        {
            startLongTermPlan();
        }

        if (exists(favoriteAttraction) &&
            canHeadFor(favoriteAttraction, out var interest, out var queue, out var _, true, true))
        {
            startLongTermPlan(new GoOnAttractionPlan(this, favoriteAttraction, true, true));
        }
    }

    /// <summary>
    /// Hides balloons and big items and empties both hands while riding. onExitAttraction reverses
    /// this.
    /// </summary>
    private void onEnterAttraction(Attraction attraction)
    {
        var balloons = getFromInventory<Balloon>();
        foreach (var balloon in balloons)
        {
            balloon.gameObject.SetActive(false);
        }

        hideBigEquippedItems();

        leftHand.dontCarryAnyItemInHand();
        rightHand.dontCarryAnyItemInHand();
    }

    public void onExitAttraction(Attraction attraction)
    {
        var balloons = getFromInventory<Balloon>();
        foreach (var balloon in balloons)
        {
            balloon.gameObject.SetActive(true);
        }

        restoreBigEquippedItems();

        // Only guests who are not nauseous put their first consumable back in the right hand.
        if (Nausea < 0.66f)
        {
            rightHand.ItemInHand = getFromInventoryFirst<ConsumableProduct>();
        }

        lastRideLeaveTime = ParkInfo.ParkTime;

        if (attraction.isScenicRide)
        {
            lastScenicRideLeaveTime = ParkInfo.ParkTime;
        }

        // A paid ride also restamps lastMoneySpentTime, so it counts as spending for the boredom
        // check.
        if (attraction.entranceFee > 0f)
        {
            lastMoneySpentTime = ParkInfo.ParkTime;
        }
    }

    /// <summary>
    /// Head items that hide on rides bring the hairstyle back, so the head is not left bare.
    /// </summary>
    private void hideBigEquippedItems()
    {
        foreach (var pair in equippedItems)
        {
            if (pair.Value.hideOnRides)
            {
                pair.Value.hide(!isVisible);

                if (pair.Key == WearableProduct.BodyLocation.HEAD && hairstyleInstance != null)
                {
                    hairEnabled = true;
                }
            }
        }
    }

    private void restoreBigEquippedItems()
    {
        foreach (var pair in equippedItems)
        {
            if (pair.Value.hideOnRides)
            {
                pair.Value.show();

                if (pair.Key == WearableProduct.BodyLocation.HEAD && hairstyleInstance != null)
                {
                    // On restore, hair is only shown if the head item allows it.
                    hairEnabled = pair.Value.dontHideHair;
                }
            }
        }
    }

    /// <summary>
    /// Swaps a flash onto the Cellphone held as animationItem. The sound is queued only for visible
    /// guests.
    /// </summary>
    public void PhoneFlash()
    {
        if (animationItem is Cellphone phone)
        {
            if (isVisible)
            {
                ExecuteOnMainThread.add<ActionPlaySoundFlat>().set(
                    ScriptableSingleton<SoundAssetManager>.Instance.guestTakePhoto,
                    ownTransform);
            }

            phone.animateFlash();
        }
    }

    /// <summary>
    /// Called once per tile entered. For in-park guests on paths, this is where dirt, decoration
    /// and vandalism are collected, Immersion is updated, and watch behaviours may start. Entrance
    /// tiles drive park entry and exit. Every guest gets a voice check and an umbrella check.
    /// </summary>
    protected override void onReachedNewBlock()
    {
        base.onReachedNewBlock();

        tilesWalked++;

        if (currentBlock is Path && visitingState == VisitingState.IN_PARK)
        {
            Path path = currentBlock as Path;

            float pathDirty = path.dirtCount;

            dirtEncountered += pathDirty;

            float pathDecoration = path.decoScore;

            decorationEncountered += pathDecoration;

            // Tidy guests tolerate less: the limit is 3.75 at Tidiness 0 and 2.5 at Tidiness 1.
            float maxDirtRunningAverage = tooMuchDirtThreshold *
                                          Mathf.Lerp(1.5f, 1f, Tidiness);

            if (pathDirty > 0f)
            {
                dirtRunningAverage += pathDirty;

                if (dirtRunningAverage > maxDirtRunningAverage && RandomGenerator.Instance().value < 0.25f &&
                    path.isDirty() && !hasCooldownOn(Cooldown.COOLDOWN_TOO_MUCH_DIRT))
                {
                    think(new Thought(I18N.GetString("This path is really disgusting!"), Thought.Emotion.SAD,
                        Thought.Emotion.SICK, gameController.park));
                    // Raises Nausea by 5% of its current value, so a guest with no nausea is
                    // unaffected.
                    Nausea += Nausea * 0.05f;
                    setCooldownOn(Cooldown.COOLDOWN_TOO_MUCH_DIRT, 60 * 3);
                }
            }
            else
            {
                dirtRunningAverage *= 0.75f;
            }

            // Leaving over filth needs a recent disgust thought (the TOO_MUCH_DIRT cooldown still
            // active) and twice the dirt limit, and then it only fires with a 66% chance.
            if (currentBehaviour is RoamingBehaviour && dirtRunningAverage > maxDirtRunningAverage * 2f &&
                RandomGenerator.Instance().value < 0.66f && hasCooldownOn(Cooldown.COOLDOWN_TOO_MUCH_DIRT) &&
                !hasCooldownOn(Cooldown.COOLDOWN_TOO_MUCH_DIRT_LEAVE_PARK))
            {
                leaveReason = LeaveReason.TRASH;
                think(new Thought(I18N.GetString("I don't want to stay any longer in this filthy park!"),
                    Thought.Emotion.ANGRY, gameController.park));
                setCooldownOn(Cooldown.COOLDOWN_TOO_MUCH_DIRT_LEAVE_PARK, 60 * 5);
            }

            float immersionRate = 0.01f;

            if (pathDecoration < 0f)
            {
                immersionRate *= 1.05f;
            }

            // Moving average of the decoration score. Example: Immersion 0.5 on a tile with score
            // 1 and keepFactor 0.99 becomes 0.505. Ugly tiles move Immersion 5% faster, and
            // scenery lovers up to twice as fast.
            float keepFactor = Mathf.Lerp(1f - immersionRate, 1f - 2f * immersionRate, InterestedInScenery);
            Immersion = Immersion * keepFactor + pathDecoration * (1f - keepFactor);

            if (Immersion > amazingDecorationThreshold && pathDecoration > amazingDecorationThreshold &&
                RandomGenerator.Instance().value < 0.10f ||
                path.getPhotoSpot() != null && Immersion > amazingDecorationThreshold / 2 &&
                pathDecoration > amazingDecorationThreshold / 2 && RandomGenerator.Instance().value < 0.3f)
            {
                if (!hasCooldownOn(Cooldown.COOLDOWN_AMAZING_DECORATION))
                {
                    think(
                        new Thought(I18N.GetString("The scenery here is amazing!"),
                            Thought.Emotion.HAPPY, gameController.park));
                    setCooldownOn(Cooldown.COOLDOWN_AMAZING_DECORATION, 60 * 10);

                    // The photo is only taken when it can be seen, or in multiplayer, and only by
                    // a roaming guest with both hands free.
                    if ((isVisible || CommandController.Instance.isInMultiplayerMode()) &&
                        ((currentBehaviour is RoamingBehaviour) &&
                         !rightHand.IsCarryingItemInHand && !leftHand.IsCarryingItemInHand))
                    {
                        instantlyChangeBehaviour<TakePhotoBehaviour>();
                    }
                }
            }

            if (Immersion < uglyDecorationThreshold && pathDecoration < 0f &&
                RandomGenerator.Instance().value < 0.125f && !hasCooldownOn(Cooldown.COOLDOWN_UGLY_DECORATION))
            {
                think(new Thought(I18N.GetString("This area doesn't look very nice..."), Thought.Emotion.SAD,
                    gameController.park));
                setCooldownOn(Cooldown.COOLDOWN_UGLY_DECORATION, 60 * 10);
            }

            if (path.vandalizedObjectsCount > 0)
            {
                vandalismRunningAverage += path.vandalizedObjectsCount;

                // The vandalism sum decays only 3% per clean tile, much slower than dirt, so one
                // damaged area is felt for longer. Vandals think about it happily.
                if (vandalismRunningAverage > tooMuchVandalismThreshold * Mathf.Lerp(1.5f, 1f, Tidiness)
                    && RandomGenerator.Instance().value < 0.25f &&
                    !hasCooldownOn(Cooldown.COOLDOWN_TOO_MUCH_VANDALISM))
                {
                    Thought.Emotion emotion = Thought.Emotion.SAD;
                    if (isVandal)
                    {
                        emotion = Thought.Emotion.HAPPY;
                    }

                    think(new Thought(I18N.GetString("The vandalism over here is really bad..."),
                        emotion, gameController.park));
                    setCooldownOn(Cooldown.COOLDOWN_TOO_MUCH_VANDALISM, 60 * 3);
                }
            }
            else
            {
                vandalismRunningAverage *= 0.97f;
            }

            // A 1 in 80 roll per tile. The guest must be roaming, on an uncovered, non-queue path
            // with fewer than 10 people, and within 3 tiles of a track outline.
            if (RandomGenerator.Instance().Range(0, 80) == 0 && !hasCooldownOn(Cooldown.COOLDOWN_WATCH_ATTRACTION) &&
                currentBehaviour is RoamingBehaviour && currentBlock is Path && (currentBlock as Path) is not Queue && currentBlock.PeopleOnBlock < 10 && !currentBlock.isDirectlyCovered() &&
                gameController.park.trackSegmentRegistry.containsObjectsOutline(currentBlockX, currentBlockZ, 3))
            {
                var trackSegmentList =
                    gameController.park.trackSegmentRegistry.getObjectsOutline(currentBlockX, currentBlockZ, 3);
                TrackSegment4 selectedSegment = null;
                // The collection is walked with a counter because it is only enumerable here. The
                // segment at the random index is picked.
                int randomIndex = RandomGenerator.Instance().Range(0, trackSegmentList.Count);
                int i = 0;
                foreach (TrackSegment4 segment in trackSegmentList)
                {
                    if (i == randomIndex)
                    {
                        selectedSegment = segment;
                        break;
                    }

                    i++;
                }

                // Only above-ground segments qualify. The ride must be running and interesting,
                // above 0.5, or locked.
                if (selectedSegment != null && selectedSegment.undergroundLength <= 0 &&
                    selectedSegment.track.TrackedRide != null &&
                    ((selectedSegment.track.TrackedRide.isOperational() &&
                      selectedSegment.track.TrackedRide.gaugeInterest(this) > 0.5) ||
                     GameController.Instance.park.lockManager.isLocked(selectedSegment.track.TrackedRide, out _)))
                {
                    WatchAttractionBehaviour newBehaviour = getBehaviour<WatchAttractionBehaviour>();
                    newBehaviour.attraction = selectedSegment.track.TrackedRide;
                    newBehaviour.watchedPosition =
                        selectedSegment.logicTransform.position;
                    newBehaviour.watchedTrackSegment = selectedSegment;

                    changeBehaviour(newBehaviour);
                }
            }

            // Fireworks watching is off in multiplayer. It takes a 1 in 15 roll and uses the first
            // launcher on this tile that has an active effect box.
            if (!CommandController.Instance.isInMultiplayerMode() && RandomGenerator.Instance().Range(0, 15) == 0 &&
                !hasCooldownOn(Cooldown.COOLDOWN_WATCH_FIREWOKRS) &&
                currentBehaviour is RoamingBehaviour && currentBlock is Path && (currentBlock as Path) is not Queue && currentBlock.PeopleOnBlock < 10 && !currentBlock.isDirectlyCovered() &&
                gameController.park.fireworkLauncherRegistry.tryGetObjects(currentBlockX, currentBlockZ,
                    out ICollection<EffectFireworksLauncher> outList))
            {
                EffectFireworksLauncher fireworksLauncher = null;
                EffectBox selectedEffectBox = null;

                foreach (var testFireworksLauncher in outList)
                {
                    var testEffectBox = testFireworksLauncher.getRandomActiveEffectBox();

                    if (testEffectBox != null)
                    {
                        fireworksLauncher = testFireworksLauncher;
                        selectedEffectBox = testEffectBox;

                        break;
                    }
                }

                if (selectedEffectBox != null)
                {
                    WatchFireworksBehaviour newBehaviour = getBehaviour<WatchFireworksBehaviour>();
                    newBehaviour.effectBox = selectedEffectBox;
                    // The guest looks 20 units above the launcher tile.
                    newBehaviour.watchedPosition = fireworksLauncher.tilePosition + Vector3.up * 20f;
                    newBehaviour.watchedFireworksLauncher = fireworksLauncher;

                    changeBehaviour(newBehaviour);
                }
            }
        }

        if (currentBlock is GuestEntrance)
        {
            // Gate checks in order: closed or on cooldown, then banned, then cannot afford, then
            // the price is too poor. A voucher makes the fee 0 for the check.
            if (visitingState == VisitingState.ENTERING_PARK)
            {
                if (gameController.park.isClosed() || hasCooldownOn(Cooldown.COOLDOWN_ENTER_PARK))
                {
                    instantlyChangeBehaviour<TurnAroundBehaviour>();
                    return;
                }

                if (isBanned)
                {
                    instantlyChangeBehaviour<TurnAroundBehaviour>();
                    think(new Thought(I18N.GetString("I'm banned!"), Thought.Emotion.ANGRY, gameController.park));
                    setCooldownOn(Cooldown.COOLDOWN_ENTER_PARK, 60);
                    return;
                }

                float fee = gameController.park.parkInfo.parkEntranceFee;
                if (isInInventory<ParkTicketVoucher>())
                {
                    fee = 0;
                }

                if (fee > Money)
                {
                    instantlyChangeBehaviour<TurnAroundBehaviour>();
                    think(new Thought(I18N.GetString("I can't afford the park entrance fee!"), Thought.Emotion.SAD,
                        gameController.park));
                    visitingState = VisitingState.LEFT_PARK;
                    setCooldownOn(Cooldown.COOLDOWN_ENTER_PARK, 60);

                    gameController.park.onGuestReject();

                    return;
                }

                if (fee > 0f)
                {
                    float factor = calculatePriceStatisfaction(fee,
                        gameController.park.calculateValueFor(this));

                    if (factor > 0.75f)
                    {
                        think(new Thought(I18N.GetString("The park entrance fee is a good deal!"),
                            Thought.Emotion.HAPPY,
                            gameController.park));
                    }
                    else if (factor < 0.25f)
                    {
                        think(new Thought(I18N.GetString("I'm not paying that much park entrance fee!"),
                            Thought.Emotion.ANGRY,
                            gameController.park));
                        // Refusing on price marks the guest as gone and sets a longer 120-unit
                        // cooldown than the other rejections.
                        visitingState = VisitingState.LEFT_PARK;
                        instantlyChangeBehaviour<TurnAroundBehaviour>();
                        setCooldownOn(Cooldown.COOLDOWN_ENTER_PARK, 60 * 2);
                        gameController.park.onGuestReject();
                        return;
                    }
                }

                onEnterPark();
            }
            else if (visitingState == VisitingState.IN_PARK && wantsToLeavePark())
            {
                onLeavePark();
            }
        }

        // Voice lines use RandomGenerator.NonSynchronized rather than the Instance generator used
        // for gameplay rolls. The cooldown is still rescheduled when the guest is not visible.
        if (ThreadTime.timeFloat > nextVoiceTriggerCooldown)
        {
            if (isVisible)
            {
                CaldavoEvent selectedVoice = null;

                // The murmur chance rises with crowding: 0.56 with 2 people on the tile, 0.8 with
                // 5 or more. Otherwise the first matching state picks the line.
                if (currentBlock != null && currentBlock.PeopleOnBlock >= 2 && RandomGenerator.NonSynchronized.value <
                    0.40f + Mathf.InverseLerp(0, 5, currentBlock.PeopleOnBlock) * 0.40f)
                {
                    selectedVoice = voiceContainer.murmur;
                }
                else if (Nausea > 0.66f)
                {
                    selectedVoice = voiceContainer.feelingSick;
                }
                else if (ToiletUrgency > 0.75f)
                {
                    selectedVoice = voiceContainer.gottaPee;
                }
                else if ((Happiness < happinessThresholdIsAngry || Tiredness > tirednessThresholdIsTired) &&
                         RandomGenerator.NonSynchronized.value < 0.5f)
                {
                    selectedVoice = voiceContainer.disappointed;
                }
                else if (Happiness > 0.75f && RandomGenerator.NonSynchronized.value < 0.5f)
                {
                    selectedVoice = voiceContainer.laugh;
                }
                else if (RandomGenerator.NonSynchronized.value < 0.15f)
                {
                    selectedVoice = voiceContainer.cough;
                }

                if (selectedVoice != null && !selectedVoice.isUnset())
                {
                    gameController.park.crowdNoiseController.addNoiseRequest(this, selectedVoice);
                }
            }

            nextVoiceTriggerCooldown =
                ThreadTime.timeFloat + RandomGenerator.NonSynchronized.Range(minVoiceTriggerCooldown,
                    maxVoiceTriggerCooldown);
        }

        decideOpenCloseUmbrella(true);
    }

    /// <summary>
    /// Only acts during roaming, resting, queueing or walking to a location. onlyOpen lets the
    /// per-tile call open an umbrella without closing one. The hand change is queued to the main
    /// thread, and umbrellaOpened only updates in onChangeCarriedItem.
    /// </summary>
    public void decideOpenCloseUmbrella(bool onlyOpen = false)
    {
        if (!(currentBehaviour is RoamingBehaviour || currentBehaviour is RestingBehaviour ||
              currentBehaviour is QueueingBehaviour || currentBehaviour is GoToLocationBehaviour))
        {
            return;
        }

        if (GameController.Instance.park.weatherController.IsRaining)
        {
            if (!exists(currentBlock) || !currentBlock.isDirectlyCovered())
            {
                currentBlockIsCovered = false;
                if (!umbrellaOpened && ownsUmbrella)
                {
                    ExecuteOnMainThread.add<ActionPutItemInHand>()
                        .set(leftHand, getFromInventoryFirst<Umbrella>());
                }
            }
            else
            {
                currentBlockIsCovered = true;
                if (!onlyOpen && umbrellaOpened && leftHand.ItemInHand is Umbrella)
                {
                    ExecuteOnMainThread.add<ActionPutItemInHand>()
                        .set(leftHand, null);
                }
            }
        }
        else
        {
            // When it is not raining, the tile counts as covered, so tick applies no rain penalty.
            currentBlockIsCovered = true;

            if (!onlyOpen && umbrellaOpened && leftHand.ItemInHand is Umbrella)
            {
                ExecuteOnMainThread.add<ActionPutItemInHand>()
                    .set(leftHand, null);
            }
        }
    }

    /// <summary>
    /// umbrellaOpened simply mirrors whether the left hand holds an Umbrella. Transitions hide or
    /// restore big items the same way rides do.
    /// </summary>
    public override void onChangeCarriedItem(Hand hand)
    {
        base.onChangeCarriedItem(hand);

        if (hand == leftHand)
        {
            bool wasUmbrellaOpened = umbrellaOpened;

            this.umbrellaOpened = hand.ItemInHand is Umbrella;

            if (wasUmbrellaOpened && !umbrellaOpened)
            {
                restoreBigEquippedItems();
            }
            else if (!wasUmbrellaOpened && umbrellaOpened)
            {
                hideBigEquippedItems();
            }
        }
    }

    /// <summary>
    /// Returns true with targetQueue set for the first station entrance that is reachable, within
    /// range and has queue room. failedDueToFullQueue stays true if any candidate was full, even
    /// when the method returns false.
    /// </summary>
    public bool canHeadFor(Attraction attraction, out float interest, out Queue targetQueue,
        out bool failedDueToFullQueue, bool ignoreInterest = false, bool ignoreDistance = false)
    {
        interest = 0f;
        targetQueue = null;
        failedDueToFullQueue = false;

        if (hasCooldownOn(attraction))
        {
            return false;
        }

        if (!attraction.queueCanBeEntered())
        {
            return false;
        }

        // Interest is still computed when ignored, because it sets the distance range below. An
        // intensity mismatch below 0.4 always rejects.
        interest = attraction.gaugeInterest(this);
        if ((!ignoreInterest && interest < 0.5f)
            || attraction.calculateIntensityBracketMatch(this) < 0.4f)
        {
            return false;
        }

        var stationControllers = attraction.getStationControllers();
        for (var i = 0; i < stationControllers.Count; i++)
        {
            var allStaticEntrances = stationControllers[i].getEntrance();
            if (exists(allStaticEntrances) && allStaticEntrances.pathToAttractionTiles.Count > 0 &&
                ConnectivityMapper.Instance.canReach(this, currentPosition, allStaticEntrances.centerPosition))
            {
                // The range grows with interest: 0.5 interest allows 55 units, 1.0 allows 80.
                if (ignoreDistance || !(Vector3.Distance(currentPosition, allStaticEntrances.centerPosition) >
                                        Mathf.Lerp(30f, 80f, interest)))
                {
                    // The last tile of the entrance path is taken as the queue.
                    Queue queue = allStaticEntrances.pathToAttractionTiles[^1] as Queue;
                    if (!exists(queue) || queue.isFull())
                    {
                        failedDueToFullQueue = true;
                    }
                    else if (queue.getStationController() != null)
                    {
                        // Allows 5 guests per entrance tile. With 6 tiles, 30 queuing plus heading
                        // guests is the cap.
                        var maximumQueuableGuests = allStaticEntrances.pathToAttractionTiles.Count * 5;

                        if (stationControllers[i].getQueueingGuestsCount() + allStaticEntrances.getGuestsHeadingForEntranceCount() >
                            maximumQueuableGuests)
                        {
                            failedDueToFullQueue = true;
                        }
                        else
                        {
                            targetQueue = queue;
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    protected override void tick()
    {
        base.tick();

        // With the global multiplier at 1 and the setting at 0.5, hunger rises by 1 per 2100 units
        // of deltaTime. Thirst adds up to 15% more as temperature goes from 20 to 35.
        Hunger += deltaTime * (1f / 35f / 60f) * Global.PERSON_HUNGER_MULTIPLICATOR *
                  Mathf.Lerp(0.4f, 1.6f, GameController.Instance.park.settings.hungerMultiplicator);
        Thirst += deltaTime * (1f / 35f / 60f) *
                  Mathf.Lerp(1f, 1.15f,
                      Mathf.InverseLerp(20f, 35f, GameController.Instance.park.weatherController.Temperature)) *
                  Global.PERSON_THIRST_MULTIPLICATOR *
                  Mathf.Lerp(0.4f, 1.6f, GameController.Instance.park.settings.thirstMultiplicator);
        
        // Riding pauses the happiness and nausea drift.
        if (!(currentBehaviour is OnAttractionBehaviour))
        {
            // Example: an average misery of 0.5 gives a multiplier of 1.5. It only takes full
            // effect at Happiness 1 and fades to 1 at Happiness 0.5 or below.
            var causesOfMisery = (ToiletUrgency + Hunger + Thirst + Nausea) / 4;
            var multiplyer = Mathf.Clamp(1f + causesOfMisery * causesOfMisery * 2, 1, 3);
            multiplyer = Mathf.Lerp(1, multiplyer, Mathf.InverseLerp(0.5f, 1, Happiness));
            Happiness += deltaTime *
				happinessChangePerSec *
				multiplyer *
				Mathf.Lerp(1, 0.75f, Immersion) *
				Mathf.Lerp(1, 1.2f, Grumpiness) *
                         Global.PERSON_HAPPINESS_MULTIPLICATOR *
                         Mathf.Lerp(0.4f, 1.6f, GameController.Instance.park.settings.happinessMultiplicator);
            // The nausea setting is inverted compared with the other settings: 0 gives 1.6 and 1
            // gives 0.4.
            Nausea += deltaTime * nauseaChangePerSec * Global.PERSON_NAUSEA_MULTIPLICATOR 
                                                     * Mathf.Lerp(1.6f, 0.4f, GameController.Instance.park.settings.nauseaMultiplicator);
        }
        SugarBoost += deltaTime * sugarBoostChangePerSec;

        if (IsConsuming)
        {
            ConsumedItem.tick(this, deltaTime);
        }

        // Each tick moves `change` from the influence into Happiness, with the stored influence
        // capped at 0.1/60.
        if (entertainerInfluence > 0f)
        {
            var change = 0.1f / 60 * deltaTime;
            entertainerInfluence = Mathf.Clamp(entertainerInfluence - change, 0f, 0.1f / 60);
            Happiness += change;
        }

        if (Happiness > happinessThresholdIsAngry)
        {
            angryStartTime = ParkInfo.ParkTime;
        }

        if (Tiredness < tirednessThresholdIsTired)
        {
            tiredStartTime = ParkInfo.ParkTime;
        }

        if (ownsUmbrella)
        {
            // The umbrella is rechecked every 40 ticks, and logicFrameOffset staggers guests
            // across frames.
            if ((tickCount + logicFrameOffset) % 40 == 0)
            {
                decideOpenCloseUmbrella();
            }
        }
        else if (!currentBlockIsCovered && GameController.Instance.park.weatherController.IsRaining)
        {
            Happiness += deltaTime * happinessChangePerSec * 0.2f * Global.PERSON_HAPPINESS_MULTIPLICATOR *
                         Mathf.Lerp(0.4f, 1.6f, GameController.Instance.park.settings.happinessMultiplicator);
        }
        
        // The countdown only runs while roaming, and at a quarter speed for guests heading to a
        // first aid room.
        if (currentBehaviour is RoamingBehaviour)
        {
            if (pukeCountdown > 0f)
            {
                var countDownDelta = deltaTime;
                if (longTermPlan is GoToToFirstAidRoomPlan)
                {
                    countDownDelta /= 4;
                }

                pukeCountdown -= countDownDelta;
            }
            else if (currentBlock is Path && !(currentBlock is GuestEntrance) &&
                     !(gameController.park.blockData.getBlock(currentPosition + ownForward * 0.5f) is GuestEntrance))
            {
                setPukeCountdown();

                if (Nausea > 0.66f && visitingState == VisitingState.IN_PARK)
                {
                    instantlyChangeBehaviour<VomitBehaviour>();
                }
            }
        }
    }

    public void setPukeCountdown()
    {
        // Maps Nausea 0.66 to 0 and 1.0 to 1. The expovariate argument then falls from 20 to 6,
        // and below 0.66 it exceeds 20.
        float needForPuking = (Nausea - 0.66f) / (1f - 0.66f);

        pukeCountdown = Utility.expovariate(6f + 14f * (1f - needForPuking));

        if (GameController.Instance.park.randomEventManager.sicknessSpreadEvent.isActive)
        {
            // An active sickness spread event divides the countdown by its sickness value.
            pukeCountdown /= GameController.Instance.park.randomEventManager.sicknessSpreadEvent.sickness;
        }
    }

    public override bool doesCarryTrash()
    {
        return base.doesCarryTrash() && visitingState == VisitingState.IN_PARK;
    }

    protected override void equipItem(WearableProduct item)
    {
        switch (item.bodyLocation)
        {
            case WearableProduct.BodyLocation.BACK:
                setBackItem(item);
                break;

            default:
                base.equipItem(item);
                break;
        }
    }

    /// <summary>
    /// Clears the back slot before adding, so the slot holds one item. The item is parented to the
    /// spine and rotated to sit on the back.
    /// </summary>
    protected void setBackItem(WearableProduct item)
    {
        unequipItem(WearableProduct.BodyLocation.BACK);
        equippedItems.Add(WearableProduct.BodyLocation.BACK, item);
        item.show(!isVisible);

        item.transform.parent = spine.transform;
        item.transform.localPosition = Vector3.zero;
        item.transform.localRotation = Quaternion.Euler(90f, 270f, 0f);
    }

    /// <summary>
    /// Guests must stay over 900 units before leaving, unless they are banned or the park is
    /// closing.
    /// </summary>
    public override bool canLeavePark()
    {
        return getTimeSpentInPark() > 900 || isBanned || gameController.park.isClosedSendGuestsHome();
    }

    /// <summary>
    /// A guest still walking in with EnterParkPlan is kept.
    /// </summary>
    public override bool canDespawn()
    {
        return !(longTermPlan is EnterParkPlan);
    }

    /// <summary>
    /// Only plans when no plan is running and the guest is not in a queue or on an employee path.
    /// Leaving comes first; outside guests have a 5% chance per call to try to enter.
    /// </summary>
    public override void triggerLongTermPlan()
    {
        base.triggerLongTermPlan();

        if (longTermPlan != null)
        {
            return;
        }

        if (currentBlock is Queue || currentBlock is EmployeePath)
        {
            return;
        }

        if (wantsToLeavePark())
        {
            startLeaveParkPlan();
        }
        else if (visitingState != VisitingState.IN_PARK)
        {
            if (visitingState == VisitingState.ENTERING_PARK && !hasCooldownOn(Cooldown.COOLDOWN_ENTER_PARK) &&
                RandomGenerator.Instance().value < 0.05f)
            {
                startLongTermPlan(new EnterParkPlan());
            }
        }
        else
        {
            // The 1/6 chance becomes 2/3 right after a scenic ride. Map owners skip this gate.
            var chanceToConsiderPlanning = 10f / 60f;
            if (ParkInfo.ParkTime - lastScenicRideLeaveTime < scenicRideLongTermPlanStartDurationBoost)
            {
                chanceToConsiderPlanning *= 4;
            }

            if (!ownsParkMap && RandomGenerator.Instance().value > chanceToConsiderPlanning)
            {
                return;
            }

            // Needs are tried in priority order: money, toilet, first aid, food (only without
            // nausea, above 0.5625), then rides if not tired.
            if (!hasCooldownOn(Cooldown.COOLDOWN_GET_MONEY) &&
                RandomGenerator.Instance().value < calculateNeedForMoreMoney())
            {
                startLongTermPlan(new GetMoneyPlan());
            }
            else if (!hasCooldownOn(Cooldown.COOLDOWN_GO_TO_TOILET) && ToiletUrgency > 0.75f)
            {
                startLongTermPlan(new GoToToiletPlan());
            }
            else if (!hasCooldownOn(Cooldown.COOLDOWN_GO_TO_FIRST_AID_ROOM) && Nausea > 0.66f)
            {
                startLongTermPlan(new GoToToFirstAidRoomPlan());
            }
            else if (!hasCooldownOn(Cooldown.COOLDOWN_GET_FOOD) && Nausea < 0.66f && !IsConsuming &&
                     (Hunger > 0.75f * 0.75f || Thirst > 0.75f * 0.75f))
            {
                startLongTermPlan(new GetFoodPlan());
            }
            else if (!hasCooldownOn(Cooldown.COOLDOWN_GO_ON_ATTRACTION) &&
                     Tiredness < tirednessThresholdIsTooTiredForLongTermPlans && Tiredness < tirednessThresholdIsTired)
            {
                startLongTermPlan(new GoOnAttractionPlan());
            }
        }
    }

    /// <summary>
    /// The flag is set first, so wantsToLeavePark keeps returning true once the leave cooldown
    /// ends.
    /// </summary>
    protected override void startLeaveParkPlan()
    {
        wantsToLeave = true;

        base.startLeaveParkPlan();
    }

    /// <summary>
    /// Runs on the main thread after entry and when the info window opens. The ticket is not
    /// serialized, so loaded guests get it back later.
    /// </summary>
    private void addParkTicketItem()
    {
        if (parkEntranceFeePaid < 0f || isInInventory<ParkTicket>())
        {
            return;
        }

        var parkTicket = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<ParkTicket>(Prefabs.ParkTicket);
        parkTicket.dontSerialize = true;
        parkTicket.pricePaid = parkEntranceFeePaid;

        addToInventory(parkTicket, true);

        // put to the front of the list so it's hard to find
        inventory.Remove(parkTicket);
        inventory.Insert(0, parkTicket);
    }

    /// <summary>
    /// Swaps the voucher for a used copy, destroys the original and counts the redemption for the
    /// park.
    /// </summary>
    private void voidParkTicketVoucherItem()
    {
        var ticket =
            ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<ParkTicketVoucherUsed>(Prefabs
                .ParkTicketVoucherUsed);
        ticket.Initialize();

        addToInventory(ticket, true);

        var voucherItem = getFromInventoryFirst<ParkTicketVoucher>();
        removeFromInventory(voucherItem, true);
        voucherItem.Kill();
        GameController.Instance.park.parkInfo.incrementVoucherRedeemed();
    }

    /// <summary>
    /// A PathToAttraction tied to a station can only be reached from another such tile, so
    /// wandering never leads into a ride entrance.
    /// </summary>
    public override bool canWanderOnto(Block fromBlock, Block toBlock)
    {
        if (toBlock is PathToAttraction)
        {
            if ((toBlock as PathToAttraction).getStationController() == null)
            {
                return base.canWanderOnto(fromBlock, toBlock);
            }

            return fromBlock is PathToAttraction;
        }

        if (fromBlock is GuestEntrance && toBlock != null)
        {
            var fromLandPatch = gameController.park.getTerrain(fromBlock.centerPosition);
            var toLandPatch = gameController.park.getTerrain(toBlock.centerPosition);

            // Guests in the park cannot wander from an entrance onto land outside the park, and
            // departed guests outside cannot wander back onto an entrance.
            if (fromLandPatch != null && toLandPatch != null && visitingState == VisitingState.IN_PARK &&
                fromLandPatch.BelongsToPark && !toLandPatch.BelongsToPark)
            {
                return false;
            }
        }
        else if (toBlock is GuestEntrance && fromBlock != null)
        {
            var fromLandPatch = gameController.park.getTerrain(fromBlock.centerPosition);

            if (fromLandPatch != null && visitingState == VisitingState.LEFT_PARK &&
                !fromLandPatch.BelongsToPark)
            {
                return false;
            }
        }

        return base.canWanderOnto(fromBlock, toBlock);
    }

    /// <summary>
    /// Unique people use their own body parts when set. Otherwise the parts are chosen by gender.
    /// </summary>
    protected override BodyPartsContainer getBodyPartsContainer()
    {
        if (uniqueID >= 0)
        {
            UniquePerson uniquePerson = ScriptableSingleton<UniquePersonManager>.Instance.getUniquePerson(uniqueID);
            if (uniquePerson.bodyPartsContainer != null)
            {
                return uniquePerson.bodyPartsContainer;
            }
        }

        if (gender == Gender.FEMALE)
        {
            return ScriptableSingleton<AssetManager>.Instance.femaleGuestBodyparts;
        }

        return ScriptableSingleton<AssetManager>.Instance.maleGuestBodyparts;
    }

    public void setFavoriteAttraction(Attraction attraction, float satisfaction)
    {
        favoriteAttraction = attraction;
        favoriteAttractionSatisfaction = satisfaction;

        OnFavoriteAttractionChanged.raise();
    }

    /// <summary>
    /// Does nothing if the value is unchanged. Otherwise it raises the vandal event (flagged true
    /// when not banned by a guard), restarts planning so a banned guest can pick the leave plan,
    /// plays a voice line, and notifies listeners.
    /// </summary>
    public void setIsBanned(bool isBanned, bool byGuard = false)
    {
        if (this.isBanned == isBanned)
        {
            return;
        }

        this.isBanned = isBanned;

        if (isVandal)
        {
            EventManager.Instance.RaiseOnVandalBanned(this, !byGuard);
        }

        startLongTermPlan();

        triggerLongTermPlan();

        if (isBanned && isVisible && voiceContainer.disappointed != null)
        {
            ExecuteOnMainThread.add<ActionPlaySoundFlat>().set(
                voiceContainer.disappointed,
                ownTransform);
        }

        OnBannedChanged?.Invoke(isBanned);
    }

    public void entertain(Entertainer entertainer)
    {
        think(new Thought(I18N.GetString(entertainer.costume.guestThoughtAboutCostume), Thought.Emotion.HAPPY,
            entertainer));
        // Adds 0.025 to 0.15 Immersion, depending on the entertainer's experience.
        Immersion += Mathf.Lerp(0.025f, 0.15f, entertainer.getNormalizedExperienceLevel());
        lastEntertainedTime = ParkInfo.ParkTime;

        EventManager.Instance.RaiseOnGuestEntertained(this);
    }

    /// <summary>
    /// Returns 0 when Money plus spending already exceeds the limit, and 1 when broke. Otherwise it
    /// scales with how often money ran out (2 times gives 0.5) or with how far below 10 Money is
    /// (Money 4 gives 0.6).
    /// </summary>
    public override float calculateNeedForMoreMoney()
    {
        if (Money + moneySpent > getMoneyLimit())
        {
            return 0f;
        }

        if (Money <= 0f)
        {
            return 1f;
        }

        if (neededMoreMoneyTimes > 0)
        {
            // if guest ran out of money before, remain the spend alert ready for more
            return Mathf.Clamp01(neededMoreMoneyTimes / 4f);
        }

        if (Money > 10f)
        {
            return 0f;
        }

        return (10f - Money) / 10f;
    }

    /// <summary>
    /// Returns 0 before entering. After leaving it keeps counting from parkEnterTime.
    /// </summary>
    public int getTimeSpentInPark()
    {
        if (visitingState == VisitingState.ENTERING_PARK)
        {
            return 0;
        }

        return ParkInfo.ParkTime - parkEnterTime;
    }

    public override bool isEmployee()
    {
        return false;
    }

    public override Attraction getFavoriteAttraction()
    {
        return favoriteAttraction;
    }

    public void OnVomit()
    {
    }

    public void OnSmashEvent()
    {
    }

    /// <summary>
    /// Measured from the last ride exit, or from spawn for new guests.
    /// </summary>
    public override int getTimeSinceLastRideVisit()
    {
        return ParkInfo.ParkTime - lastRideLeaveTime;
    }

    public override bool onOpenInfoWindow()
    {
        // add ticket item in case they attempt show their ticket in the future
        addParkTicketItem();

        UIWindowsController.Instance.spawnWindowFromPrefab<GuestInfoWindow>(ScriptableSingleton<UIAssetManager>.Instance
                .guestInfoWindowGO, this)
            .setObject(this);
        return true;
    }

    protected override string getDebugInfo()
    {
        return base.getDebugInfo() + "\n" + visitingState;
    }

    /// <summary>
    /// Saves with header version below 32 rebuild lastRideLeaveTime from the newest
    /// LeftAttractionExperience, or from parkEnterTime when there is none.
    /// </summary>
    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        if (context.header.savegameVersion < 32)
        {
            var experiences = experienceLog.getExperiences();

            lastRideLeaveTime = parkEnterTime;
            for (int i = experiences.Count - 1; i >= 0; i--)
            {
                if (experiences[i] is LeftAttractionExperience)
                {
                    lastRideLeaveTime = experiences[i].timeStamp;
                    break;
                }
            }
        }
    }
}
