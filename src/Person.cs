/*
 * Models one park visitor or worker as a needs simulation driven by a staggered fixed-step tick.
 * Initialize rolls traits, money, name and hairstyle from the seed for a new person, or keeps the
 * loaded values. It then installs or restores the current behaviour and registers the person with
 * the park. Each fixed step, eventFixedUpdate gathers time and, every few steps, runs tick, which
 * ages the needs and runs the behaviour. onMoved then moves the person between the park's position
 * bins and block head counts. Cooldowns, thoughts, carried items and seat state live on the
 * person, and only running cooldowns are written by the serialize override here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of guests and employees: needs, traits and money, the walk from block to block, the
/// behaviour that runs each tick and the long-term plan above it, carried items, thoughts and
/// experiences.
/// </summary>
public abstract class Person : SerializedMonoBehaviour, IAttractionRider, IPathfindingAgent, IFixedUpdateEvent
{
    /// <summary>
    /// Keys for the per-type cooldowns. serialize stores each key as its int value, so inserting or
    /// reordering members changes what a loaded save's cooldowns mean.
    /// </summary>
    public enum Cooldown
    {
        COOLDOWN_AMAZING_DECORATION,
        COOLDOWN_ANNOYED_BY_HANDYMAN,
        COOLDOWN_ANNOYED_BY_RESTING_EMPLOYEE,
        COOLDOWN_BLOCKED_BY_ZONE_THOUGHT,
        COOLDOWN_ENTER_PARK,
        COOLDOWN_GET_FOOD,
        COOLDOWN_GET_MONEY,
        COOLDOWN_GO_ON_ATTRACTION,
        COOLDOWN_GO_TO_FIRST_AID_ROOM,
        COOLDOWN_GO_TO_STAFFROOM,
        COOLDOWN_GO_TO_TOILET,
        COOLDOWN_GO_TO_TRAININGROOM,
        COOLDOWN_GO_TO_ZONE,
        COOLDOWN_LEAVE_PARK,
        COOLDOWN_TOO_MUCH_DIRT,
        COOLDOWN_TOO_MUCH_DIRT_LEAVE_PARK,
        COOLDOWN_TOO_MUCH_VANDALISM,
        COOLDOWN_UGLY_DECORATION,
        COOLDOWN_WATCH_ATTRACTION,
        COOLDOWN_WATCH_FIREWOKRS
    }

    /// <summary>
    /// Drawn 50/50 in rollTraits and used there to choose the forename list.
    /// </summary>
    public enum Gender
    {
        MALE,
        FEMALE
    }

    /// <summary>
    /// Animator names hashed once, so the animator calls take an int instead of hashing a string
    /// each time.
    /// </summary>
    public static readonly int animationCheckMap = Animator.StringToHash("Base Layer.CheckMap");
    public static readonly int animationCloseMap = Animator.StringToHash("Base Layer.CloseMap");
    public static readonly int animationCheer = Animator.StringToHash("Base Layer.Cheer");
    public static readonly int animationConsumeDrinkStraw = Animator.StringToHash("Base Layer.ConsumeDrinkStraw");
    public static readonly int animationConsumeGeneric = Animator.StringToHash("Base Layer.ConsumeGeneric");
    public static readonly int animationConsumeLick = Animator.StringToHash("Base Layer.ConsumeLick");
    public static readonly int animationDrowning = Animator.StringToHash("Base Layer.Drowning");
    public static readonly int animationPickedUp = Animator.StringToHash("Base Layer.PickedUp");
    public static readonly int animationPurchaseItem = Animator.StringToHash("Base Layer.PurchaseItem");
    public static readonly int animationScratchHead = Animator.StringToHash("Base Layer.ScratchHead");
    public static readonly int animationSit = Animator.StringToHash("Base Layer.Sit");
    /// <summary>
    /// Parameter hashes; the four hand ones are handed to each Hand in Awake and read back from the
    /// hand in onChangeCarriedItem.
    /// </summary>
    public static readonly int animationParamDrivingSpeed = Animator.StringToHash("DrivingSpeed");
    public static readonly int animationParamHeadHorizontal = Animator.StringToHash("HeadHorizontal");
    public static readonly int animationParamHeadVertical = Animator.StringToHash("HeadVertical");
    public static readonly int animationParamIsArmsRaised = Animator.StringToHash("IsArmsRaised");
    public static readonly int animationParamIsCarryingDelivery = Animator.StringToHash("IsCarryingDelivery");
    public static readonly int animationParamIsCarryingItemInLeftHand = Animator.StringToHash("IsCarryingItemInLeftHand");
    public static readonly int animationParamIsCarryingItemInRightHand = Animator.StringToHash("IsCarryingItemInRightHand");
    public static readonly int animationParamIsCarryingToolInRightHand = Animator.StringToHash("IsCarryingToolInRightHand");
    private static readonly int animationParamIsCarryingToolInLeftHand = Animator.StringToHash("IsCarryingToolInLeftHand");
    public static readonly int animationParamIsDriving = Animator.StringToHash("IsDriving");
    public static readonly int animationParamIsDrowning = Animator.StringToHash("IsDrowning");
    public static readonly int animationParamIsPathfindingRunning = Animator.StringToHash("IsPathfindingRunning");
    public static readonly int animationParamIsPickedUp = Animator.StringToHash("IsPickedUp");
    public static readonly int animationParamIsUnwell = Animator.StringToHash("IsUnwell");
    public static readonly int animationParamNausea = Animator.StringToHash("Nausea");
    public static readonly int animationParamSittingType = Animator.StringToHash("SittingType");
    public static readonly int animationParamToiletUrgency = Animator.StringToHash("ToiletUrgency");
    public static readonly int animationParamTriggerIdleAnimation = Animator.StringToHash("TriggerIdleAnimation");
    public static readonly int animationParamTriggerStartPathfinding = Animator.StringToHash("TriggerStartPathfinding");
    public static readonly int animationParamWalkingSpeed = Animator.StringToHash("WalkingSpeed");
    public static readonly int animationTriggerConsumeWithHands = Animator.StringToHash("ConsumeWithHands");
    public static readonly int animationTriggerSitDown = Animator.StringToHash("SitDown");
    public static readonly int animationTriggerStandUp = Animator.StringToHash("StandUp");

    /// <summary>
    /// Animator layer that turns the head.
    /// </summary>
    public const int animationHeadLayerIndex = 1;

    /// <summary>
    /// Happiness above which an entertained guest no longer needs cheering up.
    /// </summary>
    public const float speedThresholdIsRunning = 0.9f;

    /// <summary>
    /// Per-second drifts: happiness sinks over a 40 minute visit, nausea wears off in 10 minutes
    /// and a sugar boost in 5.
    /// </summary>
    protected const float happinessChangePerSec = -1f / 40f / 60f;
    protected const float nauseaChangePerSec = -1f / 10f / 60f;
    protected const float sugarBoostChangePerSec = -1f / 5f / 60f;
    /// <summary>
    /// Toilet urgency climbs from 0 to 1 over 45 minutes at factor 1; tick scales the rate by
    /// thirst, from half at no thirst to 1.5 times at full thirst.
    /// </summary>
    protected const float toiletUrgencyChangePerSec = 1f / 45f / 60f;
    protected const float happinessThresholdIsAngry = 0.2f;
    /// <summary>
    /// Above this, shouldLeaveTrackedRide says to leave and thinkSpecialThought may voice
    /// tiredness.
    /// </summary>
    protected const float tirednessThresholdIsTired = 0.8f;
    /// <summary>
    /// Above this, triggerLongTermPlan abandons any plan that allows it.
    /// </summary>
    protected const float tirednessThresholdIsTooTiredForLongTermPlans = 0.95f;
    /// <summary>
    /// Units per second before the trait, tiredness, sugar and timer factors in
    /// calculateWalkingSpeed.
    /// </summary>
    private const float baseWalkingSpeed = 0.6f;
    /// <summary>
    /// think drops the oldest thought once the list would exceed this many.
    /// </summary>
    private const int maxThoughts = 30;

    public delegate void AnimationEventHandler();
    public delegate void OnIsFavoriteChangedHandler(Person person);
    public delegate void OnNameChangedHandler(Person person);

    public event OnIsFavoriteChangedHandler OnIsFavoriteChanged;
    public event OnNameChangedHandler OnNameChanged;

    // ----------------------
    //    Needs and traits
    // ----------------------

    [Serialized] private float __happiness = 0.7f;
    [Serialized] private float __hunger;
    [Serialized] private float __thirst;
    [Serialized] private float __tiredness;
    [Serialized] private float __nausea;
    [Serialized] private float __toiletUrgency;
    [Serialized] private float __sugarBoost;
    [Serialized] private float __immersion;

    /// <summary>
    /// Every need setter clamps to 0..1, so callers can add a raw delta: 0.95 plus 0.1 stores 1,
    /// and a negative result stores 0.
    /// </summary>
    public float Happiness { get => __happiness; set => __happiness = Mathf.Clamp01(value); }
    public float Hunger { get => __hunger; set => __hunger = Mathf.Clamp01(value); }
    public float Thirst { get => __thirst; set => __thirst = Mathf.Clamp01(value); }
    public float Tiredness { get => __tiredness; set => __tiredness = Mathf.Clamp01(value); }
    public float Nausea { get => __nausea; set => __nausea = Mathf.Clamp01(value); }
    public float ToiletUrgency { get => __toiletUrgency; set => __toiletUrgency = Mathf.Clamp01(value); }
    public float SugarBoost { get => __sugarBoost; set => __sugarBoost = Mathf.Clamp01(value); }
    public float Immersion { get => __immersion; set => __immersion = Mathf.Clamp01(value); }

    /// <summary>
    /// Unlike the needs, these have plain setters with no clamping; rollTraits and
    /// widenIntensityBracket keep their own ranges.
    /// </summary>
    [Serialized] public float Grumpiness { get; set; }
    [Serialized] public float Patience { get; set; }
    [Serialized] public float Tidiness { get; set; }
    [Serialized] public float InterestedInScenery { get; set; }
    [Serialized] public float Weight { get; set; } = 1f;
    [Serialized] public float MinIntensity { get; set; }
    [Serialized] public float MaxIntensity { get; set; } = 1f;
    [Serialized] public float Money { get; set; }
    [Serialized] public int FoodConsumed { get; set; }

    // ----------------------
    //        Identity
    // ----------------------

    [Serialized] public int seed;
    [Serialized] public int uniqueID = -1;
    [Serialized] public int visits;
    [Serialized] public Gender gender;
    /// <summary>
    /// Names start as "" and setName maps null to "", so getName never joins a null.
    /// </summary>
    [Serialized] public string forename { get; private set; } = "";
    [Serialized] public string nickname { get; private set; } = "";
    [Serialized] public string surname { get; private set; } = "";
    [Serialized] public bool isFavorite { get; private set; }
    [Serialized] public bool triggerExperienceNotifications { get; private set; }
    [Serialized] public bool isVandal { get; private set; }
    [Serialized] public int parkEnterTime;
    [Serialized] public int neededMoreMoneyTimes;
    [Serialized] public int lastAttractionEnterTime;
    [Serialized] public float entranceFeePaidWhenEnteringAttraction = -1f;
    /// <summary>
    /// Each ratePriceStatisfaction result adds to the sum and the count, so the average
    /// satisfaction is sum divided by count.
    /// </summary>
    [Serialized] protected float priceSatisfactionSum;
    [Serialized] protected int priceSatisfactionCount;
    /// <summary>
    /// Raised by think: HAPPY counts as positive; SAD, ANGRY and SICK count as negative.
    /// </summary>
    [Serialized] protected int positiveThoughtsCount;
    [Serialized] protected int negativeThoughtsCount;
    [Serialized] protected int unitsToWalkUntilTired = 1000;
    /// <summary>
    /// Caches of names for display; setName clears both, and getNameForUI rebuilds its cache on the
    /// next call.
    /// </summary>
    protected string __nameForUI;
    protected string __jobAndName;

    // ----------------------
    //    Position and body
    // ----------------------

    [Serialized] private Vector3 __currentPosition;
    [Serialized] public Quaternion currentRotation = Quaternion.identity;
    /// <summary>
    /// previous and interpolated poses start equal to the current pose in Initialize;
    /// interpolateMovement writes the interpolated pose to the transform.
    /// </summary>
    public Vector3 previousPosition;
    public Quaternion previousRotation = Quaternion.identity;
    public Vector3 interpolatedPosition;
    public Quaternion interpolatedRotation = Quaternion.identity;
    public Vector3 velocity;
    public float walkingSpeed { get; private set; }
    public Block currentBlock { get; private set; }
    public Block previousBlock { get; private set; }
    public int currentBlockX { get; private set; }
    public int currentBlockZ { get; private set; }
    /// <summary>
    /// Two block slots; teleportToPosition clears both.
    /// </summary>
    public Block[] walkToPositionBlackList = new Block[2];
    public List<Pathfinding.PathNode> pathfindingResult = new List<Pathfinding.PathNode>();
    /// <summary>
    /// Set by sitDownOn and cleared by standUp, which also runs when the person is killed.
    /// </summary>
    public Seat SittingOn { get; private set; }

    public Animator animator;
    public Transform head;
    public Transform butt;
    public Transform leftHandTransform;
    public Transform rightHandTransform;
    public VOContainer voiceContainer;
    public MeshAnimationCollection meshAnimations;
    /// <summary>
    /// Built in Awake; each falls back to the root transform when its hand transform is unset.
    /// </summary>
    public Hand leftHand { get; private set; }
    public Hand rightHand { get; private set; }
    public Transform ownTransform { get; private set; }
    public MaterialPropertyBlock bodyMaterialProperties = new MaterialPropertyBlock();
    public GameObject hairstyleInstance { get; private set; }
    protected Item animationItem;
    /// <summary>
    /// At most one wearable per body location; equipItem unequips the previous one before adding,
    /// so Add never meets a duplicate key.
    /// </summary>
    protected Dictionary<WearableProduct.BodyLocation, WearableProduct> equippedItems = new Dictionary<WearableProduct.BodyLocation, WearableProduct>();

    // State the LOD manager and the animation code keep on the person.
    public bool isVisible = true;
    public bool rendererEnabled { get; private set; } = true;
    public bool writeTransform = true;
    public bool preventUseBakedAnimations;
    public bool needsLerpRotation;
    public bool cullOffscreenAnimation = true;
    public bool useBakedAnimations;
    public bool useBakedAnimationsJustAdded;
    public bool bakedAnimationNeedsTransformUpdate;
    public float bakedAnimationTime;
    public int previousBakedAnimationFrameLength;
    public int distanceBandIndex;
    public bool animationIsCarryingDelivery;
    public bool animationLeftHandUsed;
    public bool animationRightHandUsed;
    public bool animationToolUsed;
    /// <summary>
    /// Set from the seed in Initialize to spread people over different logic steps.
    /// </summary>
    public int decisionFrameOffset { get; private set; }
    public int logicFrameOffset { get; private set; }
    public int tickCount { get; private set; }
    /// <summary>
    /// Fixed time gathered since the last tick; eventFixedUpdate resets it to 0 after the tick and
    /// tickMainThread.
    /// </summary>
    protected float deltaTime;
    /// <summary>
    /// Seconds of 1.5 times walking speed left, counted down in tick.
    /// </summary>
    private float increasedWalkingSpeedTimer;
    /// <summary>
    /// Grows with each fall call and is reset to 0 on landing.
    /// </summary>
    private float fallVelocity;
    private bool headLookEnabled;
    /// <summary>
    /// Position last given to the park's person bins; onMoved passes it as the old position, and
    /// onKill uses it to remove the person.
    /// </summary>
    private Vector3 binPosition;

    // ----------------------
    //   Behaviour and mind
    // ----------------------

    [Serialized] public PersonBehaviour currentBehaviour { get; private set; }
    [Serialized] public LongTermPlan longTermPlan { get; private set; }
    [Serialized] public ExperienceLog experienceLog = new ExperienceLog();
    [SerializedReference] public List<Item> inventory = new List<Item>();
    [SerializedReference] public ConsumableProduct ConsumedItem { get; set; }
    /// <summary>
    /// Every behaviour instance made for the person; getBehaviour reuses the first one of a type,
    /// and the block and interest hooks scan this list.
    /// </summary>
    protected List<PersonBehaviour> behaviours = new List<PersonBehaviour>();
    public List<Thought> thoughts = new List<Thought>();
    public MainThreadEvent<Person, Thought> OnNewThought = new MainThreadEvent<Person, Thought>();
    /// <summary>
    /// Maps each cooldown to the ParkTime at which it ends; the serialize override writes this
    /// dictionary only, not objectCooldowns.
    /// </summary>
    private readonly Dictionary<Cooldown, float> cooldowns = new Dictionary<Cooldown, float>();
    private readonly Dictionary<SerializedMonoBehaviour, float> objectCooldowns = new Dictionary<SerializedMonoBehaviour, float>();
    /// <summary>
    /// Filled by onVisitedAttraction and read by getPreviousVisitsInfo: the visit count and the
    /// ParkTime of the last visit.
    /// </summary>
    private readonly Dictionary<Attraction, int> attractionVisits = new Dictionary<Attraction, int>();
    private readonly Dictionary<Attraction, int> attractionLastVisitTimes = new Dictionary<Attraction, int>();

    public PooledLinkedListNode<IFixedUpdateEvent> fixedUpdateListNode { get; set; }

    public bool IsConsuming => ConsumedItem != null;

    public Vector3 currentPosition
    {
        get => __currentPosition;
        set => __currentPosition = value;
    }

    /// <summary>
    /// Setting it turns the person to face the direction.
    /// </summary>
    public Vector3 ownForward
    {
        get => currentRotation * Vector3.forward;
        set
        {
            // A zero vector has no direction, so the rotation is left as it was.
            if (value != Vector3.zero)
            {
                currentRotation = Quaternion.LookRotation(value);
            }
        }
    }
    public Vector3 ownUp => currentRotation * Vector3.up;
    public Vector3 interpolatedUp => interpolatedRotation * Vector3.up;

    /// <summary>
    /// Reads false without a hairstyle; a set with no hairstyle does nothing.
    /// </summary>
    public bool hairEnabled
    {
        get => hairstyleInstance != null && hairstyleInstance.activeSelf;
        set
        {
            if (hairstyleInstance != null)
            {
                hairstyleInstance.SetActive(value);
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();
        ownTransform = transform;
        // An animator assigned in the inspector wins; otherwise the first one found among the
        // children is used.
        if (animator == null)
        {
            animator = GetComponentInChildren<Animator>();
        }
        // Each Hand gets its item and tool parameter hashes, which onChangeCarriedItem later sets.
        leftHand = new Hand(leftHandTransform != null ? leftHandTransform : transform, this, animationParamIsCarryingItemInLeftHand, animationParamIsCarryingToolInLeftHand);
        rightHand = new Hand(rightHandTransform != null ? rightHandTransform : transform, this, animationParamIsCarryingItemInRightHand, animationParamIsCarryingToolInRightHand);
    }

    /// <summary>
    /// A new person rolls its traits, money and name from its seed; a loaded one keeps them and
    /// picks up its behaviour and plan where they were.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        if (!isDeserialized)
        {
            // A seed of 0 means the person is not seeded yet; one is drawn so the rolls below can
            // be repeated from the stored seed.
            if (seed == 0)
            {
                seed = RandomGenerator.Instance().Range(1, int.MaxValue);
            }
            // One seeded generator serves both calls in order, so spawnWearables continues the
            // sequence after rollTraits' draws.
            System.Random randomGenerator = new System.Random(seed);
            rollTraits(randomGenerator);
            spawnWearables(randomGenerator);
            __currentPosition = transform.position;
            currentRotation = transform.rotation;
        }
        // Seed 47 gives a decision offset of 7 and a logic offset of 7; seed 65 gives 5 and 25.
        decisionFrameOffset = seed % 20;
        logicFrameOffset = seed % 40;
        // The first interpolation starts where the person stands, not from the poses' default
        // values.
        previousPosition = interpolatedPosition = currentPosition;
        previousRotation = interpolatedRotation = currentRotation;
        setupRequiredBehaviours();
        // A loaded behaviour was not made through getBehaviour, so it is set up, listed and told
        // it resumes, with no previous behaviour.
        if (currentBehaviour != null)
        {
            currentBehaviour.onInstantiate(this);
            behaviours.Add(currentBehaviour);
            currentBehaviour.onChangeToThisBehaviour(null, true, deserializedFromContext);
        }
        else
        {
            changeToRoamingBehaviour();
        }
        longTermPlan?.Initialize(this);
        // Forwards new experiences to onNewExperience, which shows them when notifications are on.
        experienceLog.OnNewExperience.immediateEvent += onNewExperience;
        gameController.park.addPerson(this);
        // Puts the person into its first bin and onto its first block count.
        onMoved();
    }

    /// <summary>
    /// Draws follow a fixed order on the generator; adding, removing or reordering a draw changes
    /// every later value for an existing seed.
    /// </summary>
    private void rollTraits(System.Random randomGenerator)
    {
        ParkSettings settings = gameController.park.settings;
        gender = randomGenerator.Next(2) == 0 ? Gender.MALE : Gender.FEMALE;
        Grumpiness = (float)randomGenerator.NextDouble();
        Patience = (float)randomGenerator.NextDouble();
        Tidiness = (float)randomGenerator.NextDouble();
        InterestedInScenery = (float)randomGenerator.NextDouble();
        Weight = Mathf.Lerp(0.5f, 1.5f, (float)randomGenerator.NextDouble());
        // The intensity bracket is 0.4 wide around a preference spread about the park's mean.
        float preference = Mathf.Clamp01(settings.intensityMean + ((float)randomGenerator.NextDouble() - 0.5f) * 0.6f);
        MinIntensity = Mathf.Max(0f, preference - 0.2f);
        MaxIntensity = Mathf.Min(1f, preference + 0.2f);
        // New people start with hunger, thirst and toilet urgency between 0 and 0.3.
        Hunger = (float)randomGenerator.NextDouble() * 0.3f;
        Thirst = (float)randomGenerator.NextDouble() * 0.3f;
        ToiletUrgency = (float)randomGenerator.NextDouble() * 0.3f;
        Happiness = Mathf.Lerp(0.5f, 0.9f, (float)randomGenerator.NextDouble());
        // Guests bring between 30 and 150 money, set by the park's money range.
        Money = Mathf.Round(Mathf.Lerp(30f, 150f, Mathf.Lerp(settings.moneyRangeMin, settings.moneyRangeMax, (float)randomGenerator.NextDouble())));
        // Only rolled when no forename is set, so a name set before Initialize is kept.
        if (string.IsNullOrEmpty(forename))
        {
            // Names come from the current language's name lists, or the game's where it has none.
            AssetManager assets = ScriptableSingleton<AssetManager>.Instance;
            TranslationFileManager.TranslationFile language = ScriptableSingleton<TranslationFileManager>.Instance.getTranslationFile(Settings.Instance.localeIsoCode);
            NameList forenames = gender == Gender.MALE ? language.forenamesMale : language.forenamesFemale;
            // Each list falls back on its own, so a language with surnames but no forenames mixes
            // both sources.
            if (forenames == null)
            {
                forenames = gender == Gender.MALE ? assets.forenamesMale : assets.forenamesFemale;
            }
            NameList surnames = language.surnames != null ? language.surnames : assets.surnames;
            // Each name is picked with a draw scaled to the list's getMaxProbabilityValue().
            forename = forenames.getName((float)randomGenerator.NextDouble() * forenames.getMaxProbabilityValue());
            surname = surnames.getName((float)randomGenerator.NextDouble() * surnames.getMaxProbabilityValue());
        }
    }

    protected override void onKill()
    {
        base.onKill();
        // Frees any seat without playing the stand-up animation.
        standUp(false);
        gameController.park.removePerson(this);
        gameController.park.removePersonFromBin(this, binPosition);
        // Undoes the count that onMoved added for the block the person stood on.
        if (currentBlock != null)
        {
            currentBlock.PeopleOnBlock--;
        }
        // Every carried item is killed along with the person, then the list is emptied.
        for (int i = inventory.Count - 1; i >= 0; i--)
        {
            if (inventory[i] != null)
            {
                inventory[i].Kill();
            }
        }
        inventory.Clear();
    }

    /// <summary>
    /// Hook for subclasses; Initialize runs it before restoring or choosing the current behaviour.
    /// </summary>
    protected virtual void setupRequiredBehaviours()
    {
    }

    protected abstract BodyPartsContainer getBodyPartsContainer();

    /// <summary>
    /// Dresses the person in the body parts of its container, picked by the generator.
    /// </summary>
    protected virtual void spawnWearables(System.Random randomGenerator)
    {
        BodyPartsContainer container = getBodyPartsContainer();
        // A subclass without a body parts container gets no wearables at all.
        if (container == null)
        {
            return;
        }
        int hairstyles = container.getHairstylesCount();
        // An existing hairstyle is kept, so a second call does not add another.
        if (hairstyles > 0 && hairstyleInstance == null)
        {
            GameObject hairstyle = container.getHairstyle(randomGenerator.Next(hairstyles));
            if (hairstyle != null)
            {
                // The hairstyle hangs from the head bone, or from the root when no head is set.
                hairstyleInstance = Instantiate(hairstyle, head != null ? head : transform);
            }
        }
    }

    protected void initializeWearableColors(Item item, System.Random randomGenerator)
    {
        CustomColors customColors = item.GetComponent<CustomColors>();
        if (customColors == null)
        {
            return;
        }
        Color[] colors = customColors.getColors();
        for (int i = 0; i < colors.Length; i++)
        {
            // Every custom colour gets a random hue at saturation 0.6 and value 0.8, written into
            // the returned array before apply.
            colors[i] = Color.HSVToRGB((float)randomGenerator.NextDouble(), 0.6f, 0.8f);
        }
        customColors.apply();
    }

    protected void instantiateHairstyle()
    {
        if (hairstyleInstance != null)
        {
            Destroy(hairstyleInstance);
            hairstyleInstance = null;
        }
        // A fresh generator from the seed, so this pick uses the seed's first draw, not the draw
        // that followed rollTraits in Initialize.
        spawnWearables(new System.Random(seed));
    }

    protected void stitchAndOptimize()
    {
        // Only raises the flag for the animation code; nothing is stitched here.
        bakedAnimationNeedsTransformUpdate = true;
    }

    /// <summary>
    /// Names of the body transforms that are set, in the order head, butt, left hand, right hand.
    /// </summary>
    protected virtual List<string> getExposedTransforms()
    {
        List<string> names = new List<string>();
        foreach (Transform t in new[] { head, butt, leftHandTransform, rightHandTransform })
        {
            if (t != null)
            {
                names.Add(t.name);
            }
        }
        return names;
    }

    // ----------------------
    //          Tick
    // ----------------------

    /// <summary>
    /// One logic step: the person ticks every few steps, as often as its behaviour asks, with the
    /// time gathered since its last tick.
    /// </summary>
    public void eventFixedUpdate()
    {
        deltaTime += Time.fixedDeltaTime;
        // The behaviour sets the tick interval, never below 1; with no behaviour the person ticks
        // every step.
        int interval = currentBehaviour != null ? Mathf.Max(1, currentBehaviour.getTickInterval()) : 1;
        // With an interval of 4 and a logic offset of 6, ticks fall on logic counts 2, 6, 10 and
        // so on, each with about four fixed steps of time.
        if ((CommandController.Instance.logicTickCount() + logicFrameOffset) % interval != 0)
        {
            return;
        }
        tick();
        // A walk moves the position only; the block under the person follows here.
        if (exists(this) && currentPosition != binPosition)
        {
            onMoved();
        }
        // Runs after onMoved with the same gathered time as tick, before that time is reset.
        currentBehaviour?.tickMainThread(deltaTime);
        deltaTime = 0f;
    }

    /// <summary>
    /// Ages the needs that every person has and runs the behaviour; guests add hunger, thirst
    /// and happiness on top.
    /// </summary>
    protected virtual void tick()
    {
        tickCount++;
        // At a thirst of 1 and a deltaTime of 1 second, urgency rises by 1.5/2700.
        ToiletUrgency += deltaTime * toiletUrgencyChangePerSec * Mathf.Lerp(0.5f, 1.5f, Thirst);
        SugarBoost += deltaTime * sugarBoostChangePerSec;
        if (increasedWalkingSpeedTimer > 0f)
        {
            increasedWalkingSpeedTimer -= deltaTime;
        }
        // Ensures the behaviour call below never meets a null behaviour.
        if (currentBehaviour == null)
        {
            changeToRoamingBehaviour();
        }
        currentBehaviour.tick(deltaTime);
    }

    // ----------------------
    //        Movement
    // ----------------------

    /// <summary>
    /// Takes the block under the current position; stepping onto a new one counts people on
    /// blocks, moves the person's bin and runs onReachedNewBlock.
    /// </summary>
    public void onMoved()
    {
        Park park = gameController.park;
        // Moves the person in the park's bins from the last recorded position to the new one.
        park.updatePersonBin(this, binPosition, currentPosition);
        binPosition = currentPosition;
        // FloorToInt keeps tiles correct below zero: x of -0.5 gives tile -1.
        currentBlockX = Mathf.FloorToInt(currentPosition.x);
        currentBlockZ = Mathf.FloorToInt(currentPosition.z);
        // Without block data the person counts as standing on no block.
        Block block = park.blockData != null ? park.blockData.getBlock(currentPosition) : null;
        // Staying on the same block leaves the counts and previousBlock unchanged.
        if (block == currentBlock)
        {
            return;
        }
        if (currentBlock != null)
        {
            currentBlock.PeopleOnBlock--;
        }
        // previousBlock only changes when the block does, so it holds the last different block.
        previousBlock = currentBlock;
        currentBlock = block;
        // Stepping off all blocks decrements the old count but calls no listeners.
        if (currentBlock != null)
        {
            currentBlock.PeopleOnBlock++;
            onReachedNewBlock();
        }
    }

    protected virtual void onReachedNewBlock()
    {
        triggerOnReachedNewBlockListeners();
    }

    public void triggerOnReachedNewBlockListeners()
    {
        // Listeners run in the order behaviours were added; one that kills the person stops the
        // rest.
        for (int i = 0; i < behaviours.Count; i++)
        {
            if (behaviours[i] is OnReachNewBlockListener listener)
            {
                listener.onReachNewBlock(this);
                if (!exists(this))
                {
                    return;
                }
            }
        }
    }

    public void setPosition(Vector3 position)
    {
        // Writes the logic, interpolated and transform positions together, then updates block and
        // bin at once.
        currentPosition = position;
        interpolatedPosition = position;
        transform.position = position;
        onMoved();
    }

    public void setRotation(Quaternion rotation)
    {
        // Setting previous and interpolated too means no turn is blended toward the new facing.
        currentRotation = previousRotation = interpolatedRotation = rotation;
        transform.rotation = rotation;
    }

    public void teleportToPosition(Vector3 position, Quaternion? rotation = null)
    {
        velocity = Vector3.zero;
        setPosition(position);
        if (rotation.HasValue)
        {
            setRotation(rotation.Value);
        }
        // A teleport starts a new walk, so both slots of the block list are emptied.
        walkToPositionBlackList[0] = walkToPositionBlackList[1] = null;
    }

    /// <summary>
    /// Back inside the park's bounds and onto the ground.
    /// </summary>
    public void teleportToValidPosition()
    {
        Vector3 position = gameController.park.clampToValidPosition(currentPosition);
        Block block = gameController.park.blockData.getBlock(position);
        // Y comes from the top of the block there, or the terrain height where there is no block.
        position.y = block != null ? block.getTopSideY(position) : gameController.park.getHeightAt(position);
        teleportToPosition(position);
    }

    public void dropAt(Vector3 position)
    {
        // Clears the picked-up animation and lets interpolateMovement write the transform again
        // before the person roams.
        animator.SetBool(animationParamIsPickedUp, false);
        writeTransform = true;
        teleportToPosition(position);
        changeToRoamingBehaviour();
    }

    /// <summary>
    /// Falls under gravity down to the block or terrain below; true while still falling.
    /// </summary>
    public bool fall()
    {
        Block block = gameController.park.blockData.getBlock(currentPosition);
        float groundY = block != null ? block.getTopSideY(currentPosition) : gameController.park.getHeightAt(currentPosition);
        // Uses the frame time, not the gathered tick time: at 0.02 s frames, after 10 calls the
        // speed is 1.962 and a step drops about 0.039.
        fallVelocity += 9.81f * Time.deltaTime;
        Vector3 position = currentPosition;
        position.y -= fallVelocity * Time.deltaTime;
        // Landing snaps to the ground and runs setPosition; while airborne only currentPosition
        // changes, so the block is not updated.
        if (position.y <= groundY)
        {
            position.y = groundY;
            fallVelocity = 0f;
            setPosition(position);
            return false;
        }
        currentPosition = position;
        return true;
    }

    public void interpolateMovement()
    {
        interpolatedPosition = currentPosition;
        // With needsLerpRotation the shown rotation closes 30% of the gap each call; otherwise it
        // snaps.
        interpolatedRotation = needsLerpRotation ? Quaternion.Slerp(interpolatedRotation, currentRotation, 0.3f) : currentRotation;
        if (writeTransform)
        {
            transform.SetPositionAndRotation(interpolatedPosition, interpolatedRotation);
        }
    }

    public void lerpRotation()
    {
        needsLerpRotation = true;
    }

    public Vector3 getCurrentWorldPositionForVisualization()
    {
        return interpolatedPosition;
    }

    /// <summary>
    /// Walks one step of this tick toward the point on the current block, at the person's walking
    /// speed and facing the way; true once the person is within maxDistance of it.
    /// </summary>
    public bool walkedToOnCurrentBlock(Vector3 position, float maxDistance = 0.1f)
    {
        Vector3 delta = position - currentPosition;
        // Height is ignored, so a target above or below on the same block counts by horizontal
        // distance only.
        delta.y = 0f;
        if (delta.sqrMagnitude > maxDistance * maxDistance)
        {
            float speed = calculateWalkingSpeed();
            // At speed 0.6 and a deltaTime of 0.5, a step is at most 0.3; a target 1 away takes
            // four calls.
            Vector3 newPosition = currentPosition + Vector3.ClampMagnitude(delta, speed * deltaTime);
            // Blocks that enforce the guest's height keep the person on their top surface while
            // walking.
            if (exists(currentBlock) && currentBlock.enforceGuestYPosition())
            {
                newPosition.y = currentBlock.getTopSideY(newPosition);
            }
            ownForward = delta;
            setAnimationSpeedFromWalkingSpeed(speed);
            currentPosition = newPosition;
            // Measured again after the step, so the call that arrives already returns true.
            delta = position - newPosition;
            delta.y = 0f;
        }
        return delta.sqrMagnitude <= maxDistance * maxDistance;
    }

    public float calculateWalkingSpeed()
    {
        // At tiredness 0.5 and no sugar, the multiplier 1 gives 0.6 × 0.8 = 0.48; with the timer
        // running it is 0.72.
        float speed = baseWalkingSpeed * getWalkingSpeedMultiplicator() * Mathf.Lerp(1f, 0.6f, Tiredness) * Mathf.Lerp(1f, 1.3f, SugarBoost);
        if (increasedWalkingSpeedTimer > 0f)
        {
            speed *= 1.5f;
        }
        if (currentBehaviour != null)
        {
            // The behaviour can only raise the speed to its minimum, never lower it.
            speed = Mathf.Max(speed, currentBehaviour.getMinWalkingSpeed());
        }
        return speed;
    }

    protected virtual float getWalkingSpeedMultiplicator()
    {
        return 1f;
    }

    public void setIncreasedWalkingSpeedTimer(float duration)
    {
        increasedWalkingSpeedTimer = duration;
    }

    public void setAnimationSpeedFromWalkingSpeed(float speed)
    {
        walkingSpeed = speed;
        if (animator != null)
        {
            animator.SetFloat(animationParamWalkingSpeed, speed);
        }
    }

    public virtual int getUnitsToWalkUntilTired()
    {
        return unitsToWalkUntilTired;
    }

    public virtual bool canWanderOnto(Block fromBlock, Block toBlock)
    {
        // A null target is never allowed; a null source allows any non-null target without asking
        // the block.
        return toBlock != null && (fromBlock == null || toBlock.canBeWanderedOn(fromBlock, this));
    }

    public virtual bool shouldAvoidSteppingOnto(Block fromBlock, Block toBlock)
    {
        return false;
    }

    /// <summary>
    /// Draws one of the allowed blocks, weighted by how much the person's behaviours want to go
    /// there; with no interest anywhere every allowed block is as likely. Prohibited blocks are
    /// only taken when nothing else is left.
    /// </summary>
    public virtual Block pickWanderBlock(Block[] blocks, int blockCount, Block[] prohibitedBlocks, int prohibitedBlockCount)
    {
        // With no allowed blocks, a random prohibited one is picked, or null when there are none.
        if (blockCount < 1)
        {
            return prohibitedBlockCount > 0 ? prohibitedBlocks[RandomGenerator.Instance().Range(0, prohibitedBlockCount)] : null;
        }
        float[] weights = new float[blockCount];
        float sum = 0f;
        for (int i = 0; i < blockCount; i++)
        {
            // A block's weight is the highest interest any WalkToInterestCalculator behaviour
            // gives it.
            foreach (PersonBehaviour behaviour in behaviours)
            {
                if (behaviour is WalkToInterestCalculator calculator)
                {
                    weights[i] = Mathf.Max(weights[i], calculator.calculateInterest(blocks[i], this));
                }
            }
            sum += weights[i];
        }
        // When no behaviour shows interest, every allowed block is equally likely.
        if (sum <= 0f)
        {
            return blocks[RandomGenerator.Instance().Range(0, blockCount)];
        }
        // With weights 1 and 3, a draw of 2.5 passes the first block at 1.5 and ends on the
        // second.
        float pick = RandomGenerator.Instance().Range(0f, sum);
        for (int i = 0; i < blockCount; i++)
        {
            pick -= weights[i];
            if (pick <= 0f)
            {
                return blocks[i];
            }
        }
        // Returns the last block if the draw has not reached zero after the loop.
        return blocks[blockCount - 1];
    }

    public virtual float pathfindingCostsMultiplier(Block fromBlock, Block toBlock)
    {
        return 1f;
    }

    /// <summary>
    /// A running attraction the person can pay for, or holds a voucher for.
    /// </summary>
    public bool canUseForPathfinding(Attraction attraction)
    {
        // A voucher lets the person through even when the fee exceeds the money.
        return attraction.isOperational() && (attraction.entranceFee <= Money || getVoucherFor(attraction) != null);
    }

    public abstract bool isEmployee();

    // ----------------------
    //       Behaviours
    // ----------------------

    /// <summary>
    /// The person's behaviour of the type, made the first time it is asked for.
    /// </summary>
    public T getBehaviour<T>() where T : PersonBehaviour, new()
    {
        // The first behaviour that is a T wins, so a subclass of T already present is returned for
        // T.
        for (int i = 0; i < behaviours.Count; i++)
        {
            if (behaviours[i] is T behaviour)
            {
                return behaviour;
            }
        }
        // A new behaviour is set up before it is listed, so scans of behaviours only see set-up
        // instances.
        T newBehaviour = new T();
        newBehaviour.onInstantiate(this);
        behaviours.Add(newBehaviour);
        return newBehaviour;
    }

    public List<PersonBehaviour> getBehaviours()
    {
        return behaviours;
    }

    public virtual void changeBehaviour(PersonBehaviour newBehaviour, bool isDeserialized = false)
    {
        // The old behaviour is told it is left before the switch; the plan hears of the change
        // last, with both behaviours.
        PersonBehaviour oldBehaviour = currentBehaviour;
        oldBehaviour?.onChangeAwayFromThisBehaviour();
        currentBehaviour = newBehaviour;
        // A behaviour made outside getBehaviour is set up and listed on its first use.
        if (!behaviours.Contains(newBehaviour))
        {
            newBehaviour.onInstantiate(this);
            behaviours.Add(newBehaviour);
        }
        newBehaviour.onChangeToThisBehaviour(oldBehaviour, isDeserialized, deserializedFromContext);
        longTermPlan?.onBehaviourChange(oldBehaviour, newBehaviour);
    }

    public T instantlyChangeBehaviour<T>() where T : PersonBehaviour, new()
    {
        // Reuses the listed instance of T, so state kept in it carries over to the next use.
        T behaviour = getBehaviour<T>();
        changeBehaviour(behaviour);
        return behaviour;
    }

    public void changeToRoamingBehaviour()
    {
        instantlyChangeBehaviour<RoamingBehaviour>();
    }

    public bool isBusy()
    {
        // No behaviour counts as not busy.
        return currentBehaviour != null && !currentBehaviour.isIdleBehaviour();
    }

    public void startLongTermPlan(LongTermPlan plan = null)
    {
        LongTermPlan oldPlan = longTermPlan;
        // The field is cleared before the old plan's teardown runs, so the person has no plan
        // during it; a null plan just ends the current one.
        longTermPlan = null;
        oldPlan?.onChangeAwayFromThisPlan();
        longTermPlan = plan;
        plan?.Initialize(this);
    }

    public virtual void triggerLongTermPlan()
    {
        // Only happens when very tired and when the plan allows abandoning.
        if (longTermPlan != null && Tiredness > tirednessThresholdIsTooTiredForLongTermPlans && longTermPlan.canBeAbandoned())
        {
            longTermPlan.abandonDueToTiredness();
        }
    }

    /// <summary>
    /// Heads for the nearest spawn, which lies outside the park.
    /// </summary>
    protected virtual void startLeaveParkPlan()
    {
        Spawn closest = null;
        foreach (Spawn spawn in gameController.park.getSpawns())
        {
            // Nearest by squared distance; with no spawns the plan is made without a target.
            if (closest == null || (spawn.centerPosition - currentPosition).sqrMagnitude < (closest.centerPosition - currentPosition).sqrMagnitude)
            {
                closest = spawn;
            }
        }
        startLongTermPlan(closest != null ? new LeaveParkPlan(closest.centerPosition) : new LeaveParkPlan());
    }

    public void onCantReachParkExit()
    {
        // Stops new attempts to leave for 60 units of park time, then puts the person back on a
        // valid spot.
        setCooldownOn(Cooldown.COOLDOWN_LEAVE_PARK, 60);
        teleportToValidPosition();
    }

    public virtual void onLeavePark()
    {
    }

    public virtual bool canLeavePark()
    {
        return true;
    }

    public virtual bool canDespawn()
    {
        return true;
    }

    public virtual float calculateRestingInterest()
    {
        // 0 at tiredness 0.5 or less, 1 at 1; tiredness 0.75 gives 0.5.
        return Mathf.InverseLerp(0.5f, 1f, Tiredness);
    }

    public void interruptIdleAnimation()
    {
        animator.ResetTrigger(animationParamTriggerIdleAnimation);
    }

    // ----------------------
    //        Cooldowns
    // ----------------------

    public bool hasCooldownOn(Cooldown cooldown)
    {
        // Set at ParkTime 100 for 60, the cooldown holds while ParkTime is below 160; a never-set
        // cooldown is off.
        return cooldowns.TryGetValue(cooldown, out float until) && ParkInfo.ParkTime < until;
    }

    public void setCooldownOn(Cooldown cooldown, float duration)
    {
        // Setting again replaces the deadline, even with a shorter one.
        cooldowns[cooldown] = ParkInfo.ParkTime + duration;
    }

    public bool hasCooldownOn(SerializedMonoBehaviour obj)
    {
        // A null object never has a cooldown.
        return obj != null && objectCooldowns.TryGetValue(obj, out float until) && ParkInfo.ParkTime < until;
    }

    public void setCooldownOn(SerializedMonoBehaviour obj, float duration)
    {
        objectCooldowns[obj] = ParkInfo.ParkTime + duration;
    }

    // ----------------------
    //         Thoughts
    // ----------------------

    /// <summary>
    /// Keeps the last 30 thoughts, counts the happy and unhappy ones for the park rating and tells
    /// whoever listens.
    /// </summary>
    public void think(Thought thought)
    {
        // Stamps the thought with the person and the current position before storing it.
        thought.person = this;
        thought.setLocation(currentPosition);
        thoughts.Add(thought);
        // The 31st thought pushes out the oldest at index 0.
        if (thoughts.Count > maxThoughts)
        {
            thoughts.RemoveAt(0);
        }
        // Neutral thoughts count as neither positive nor negative.
        if (thought.emotion == Thought.Emotion.HAPPY)
        {
            positiveThoughtsCount++;
        }
        else if (thought.emotion == Thought.Emotion.SAD || thought.emotion == Thought.Emotion.ANGRY || thought.emotion == Thought.Emotion.SICK)
        {
            negativeThoughtsCount++;
        }
        // Raises both the person's own event and the global one.
        OnNewThought.raise(this, thought);
        EventManager.Instance.RaiseOnNewThought(this);
    }

    public void addCantAffordThought(SerializedMonoBehaviour about)
    {
        think(new Thought(I18N.GetString("I can't afford this!"), Thought.Emotion.SAD, about));
    }

    public void addNotPayingThatMuchThought(SerializedMonoBehaviour about)
    {
        think(new Thought(I18N.GetString("I'm not paying that much!"), Thought.Emotion.ANGRY, about));
    }

    public void lockMouthTo(PeopleFaceMaterialManager.MouthType mouthType)
    {
        bodyMaterialProperties.SetFloat("_Mouth", (int)mouthType);
    }

    /// <summary>
    /// -1 marks the mouth as unlocked in the body's material properties.
    /// </summary>
    public void unlockMouth()
    {
        bodyMaterialProperties.SetFloat("_Mouth", -1f);
    }

    public void startHeadLook()
    {
        headLookEnabled = true;
    }

    public void stopHeadLook()
    {
        headLookEnabled = false;
        // Zeroing the head layer's weight drops any head turn at once.
        if (animator != null)
        {
            animator.SetLayerWeight(animationHeadLayerIndex, 0f);
        }
    }

    /// <summary>
    /// How much others like to look at this person: more when happy or looking after something.
    /// </summary>
    public float getVisualInterestValue()
    {
        // Ranges from 0.1 to 0.8: happiness 0.5 gives 0.3, plus 0.2 for an item in the right hand
        // and 0.1 when head look is off, 0.6 in all.
        return Mathf.Lerp(0.1f, 0.5f, Happiness) + (rightHand.IsCarryingItemInHand ? 0.2f : 0f) + (headLookEnabled ? 0f : 0.1f);
    }

    // ----------------------
    //     Money and prices
    // ----------------------

    /// <summary>
    /// Pays out of the person's pocket into the park's books.
    /// </summary>
    public virtual void makePurchase(MonthlyTransactions.Transaction transaction, float cost)
    {
        Money -= cost;
        gameController.park.parkInfo.moneyTransaction(cost, transaction);
    }

    public virtual float calculateNeedForMoreMoney()
    {
        return 0f;
    }

    /// <summary>
    /// Money this person is ready to spend in a whole visit.
    /// </summary>
    protected float getMoneyLimit()
    {
        // Generosity runs from 0.675 to 1.375, so the limit runs from about 102 to 270: happiness
        // 1 and grumpiness 0 give 270.
        return Mathf.Lerp(60f, 300f, getGenerosityMultiplicator() - 0.5f);
    }

    public float getGenerosityMultiplicator()
    {
        // Happiness scales from 0.75 to 1.25 and grumpiness from 1.1 to 0.9, so the product is
        // between 0.675 and 1.375.
        return Mathf.Lerp(0.75f, 1.25f, Happiness) * Mathf.Lerp(1.1f, 0.9f, Grumpiness);
    }

    public float getPatienceMultiplicator()
    {
        // Runs from 0.75 at patience 0 to 1.5 at patience 1.
        return Mathf.Lerp(0.75f, 1.5f, Patience);
    }

    /// <summary>
    /// 1 for a price at half its worth or less, 0.5 at its worth, 0 at one and a half times its
    /// worth or more.
    /// </summary>
    public float calculatePriceStatisfaction(float price, float worth)
    {
        // A free item always satisfies fully, whatever its worth.
        if (price <= 0f)
        {
            return 1f;
        }
        // Generosity raises the felt worth: worth 2 at generosity 1.25 counts as 2.5, so a price
        // of 2 rates 0.7 instead of 0.5.
        worth *= getGenerosityMultiplicator();
        if (worth <= 0f)
        {
            // No worth, after scaling, gives no satisfaction for any price above 0.
            return 0f;
        }
        return Mathf.Clamp01(1.5f - price / worth);
    }

    public float ratePriceStatisfaction(float price, float worth, string subject)
    {
        float satisfaction = calculatePriceStatisfaction(price, worth);
        priceSatisfactionSum += satisfaction;
        priceSatisfactionCount++;
        // For a price above 0, below 0.2 means more than 1.3 times the felt worth and above 0.9
        // means less than 0.6 times it.
        if (satisfaction < 0.2f)
        {
            think(new Thought(I18N.GetString("{0} is a rip-off!", I18N.GetString(subject)), Thought.Emotion.ANGRY));
        }
        else if (satisfaction > 0.9f)
        {
            think(new Thought(I18N.GetString("{0} is a great deal!", I18N.GetString(subject)), Thought.Emotion.HAPPY));
        }
        return satisfaction;
    }

    public void buyProduct(ProductShop shop, Product product)
    {
        // The shop returns the product actually handed over, which is logged and attached at once.
        Product bought = shop.buyProduct(this, product);
        experienceLog.addExperience(new BoughtProductExperience(currentPosition, bought));
        addToInventory(bought, true);
    }

    public void buyRidePhoto(TrackedRide trackedRide)
    {
        // The photo is booked under ride admission, at the ride's photo price.
        makePurchase(MonthlyTransactions.Transaction.RIDE_ADMISSION, trackedRide.photoPrice);
        trackedRide.incrementRidePhotosSold();
        RidePhoto photo = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<RidePhoto>(Prefabs.RidePhoto);
        photo.attraction = trackedRide;
        photo.Initialize();
        addToInventory(photo, true);
    }

    public AttractionVoucher getVoucherFor(Attraction attraction)
    {
        foreach (AttractionVoucher voucher in getFromInventory<AttractionVoucher>())
        {
            // Attraction vouchers match by reference to the very attraction.
            if (voucher.attraction == attraction)
            {
                return voucher;
            }
        }
        return null;
    }

    public ShopVoucher getVoucherFor(ProductShop shop)
    {
        foreach (ShopVoucher voucher in getFromInventory<ShopVoucher>())
        {
            // Shop vouchers match by reference name, so any shop with that name accepts them.
            if (shop != null && voucher.productShopReferenceName == shop.getReferenceName())
            {
                return voucher;
            }
        }
        return null;
    }

    // ----------------------
    //   Attractions (rider)
    // ----------------------

    public float getMinIntensity()
    {
        return MinIntensity;
    }

    public float getMaxIntensity()
    {
        return MaxIntensity;
    }

    /// <summary>
    /// A good ride makes the person bolder: the bracket widens by up to 0.05 on each side.
    /// </summary>
    public void widenIntensityBracket(float rating)
    {
        // A rating of 0.6 widens each side by 0.03; the bracket never leaves 0..1.
        float widen = Mathf.Clamp01(rating) * 0.05f;
        MinIntensity = Mathf.Max(0f, MinIntensity - widen);
        MaxIntensity = Mathf.Min(1f, MaxIntensity + widen);
    }

    public float getNauseaProducedFromNauseaRating(float nauseaRating)
    {
        // With MaxIntensity 0.8 a nausea rating of 1 gives 0.3; a rating of 0.4 or less gives
        // none.
        return Mathf.Max(0f, nauseaRating - MaxIntensity * 0.5f) * 0.5f;
    }

    public void getPreviousVisitsInfo(Attraction attraction, out int previousVisitsCount, out int lastVisitTime)
    {
        // An unvisited attraction reports 0 visits and a last visit time of -1.
        attractionVisits.TryGetValue(attraction, out previousVisitsCount);
        if (!attractionLastVisitTimes.TryGetValue(attraction, out lastVisitTime))
        {
            lastVisitTime = -1;
        }
    }

    public void onVisitedAttraction(Attraction attraction)
    {
        attractionVisits.TryGetValue(attraction, out int count);
        attractionVisits[attraction] = count + 1;
        // Records the current ParkTime as the last visit, after counting it.
        attractionLastVisitTimes[attraction] = ParkInfo.ParkTime;
    }

    public virtual int getTimeSinceLastRideVisit()
    {
        return 0;
    }

    public virtual Attraction getFavoriteAttraction()
    {
        return null;
    }

    public bool getIsWeatherRelevant()
    {
        return true;
    }

    public bool shouldLeaveTrackedRide(StationController stationController)
    {
        return Nausea > 0.9f || Tiredness > tirednessThresholdIsTired;
    }

    // ----------------------
    //        Inventory
    // ----------------------

    /// <summary>
    /// Takes the item; it is attached to the body now or on the main thread.
    /// </summary>
    public void addToInventory(Item item, bool attachImmediately = false)
    {
        // Null items and items already carried are ignored.
        if (item == null || inventory.Contains(item))
        {
            return;
        }
        inventory.Add(item);
        if (attachImmediately)
        {
            attachInventoryItem(item);
        }
        else
        {
            // Queued for the main thread; attachInventoryItem checks again that the item is still
            // carried.
            ExecuteOnMainThread.add<ActionAttachInventoryItem>().set(this, item);
        }
    }

    public virtual void attachInventoryItem(Item item, bool putItemIntoHandIfPossible = true)
    {
        // An item removed before its queued attach runs is skipped.
        if (item == null || !inventory.Contains(item))
        {
            return;
        }
        item.transform.SetParent(transform, false);
        item.pickup();
        // The first consumable attached becomes the one being consumed; later ones wait.
        if (item is ConsumableProduct consumable && ConsumedItem == null)
        {
            ConsumedItem = consumable;
        }
        if (item is WearableProduct wearable)
        {
            // Wearables are worn, a consumable goes into a free right hand, and anything else is
            // hidden along with the person.
            equipItem(wearable);
        }
        else if (putItemIntoHandIfPossible && item is ConsumableProduct && !rightHand.IsCarryingItemInHand)
        {
            rightHand.ItemInHand = item;
        }
        else
        {
            item.hide(!isVisible);
        }
    }

    public bool removeFromInventory(Item item, bool unparent = false)
    {
        // Returns false, changing nothing, for an item the person does not carry.
        if (item == null || !inventory.Remove(item))
        {
            return false;
        }
        // The item leaves whichever hand holds it without being hidden.
        foreach (Hand hand in new[] { leftHand, rightHand })
        {
            if (hand.ItemInHand == item)
            {
                hand.detachItemWithoutHiding();
            }
        }
        // The worn slot is cleared only when it holds this very item.
        if (item is WearableProduct wearable && equippedItems.TryGetValue(wearable.bodyLocation, out WearableProduct equipped) && equipped == wearable)
        {
            equippedItems.Remove(wearable.bodyLocation);
        }
        if (ConsumedItem == item)
        {
            // The next food in the inventory is eaten after this one.
            ConsumedItem = getFromInventoryFirst<ConsumableProduct>();
        }
        if (unparent)
        {
            // Moved under the park's unclassified parent, keeping its world pose.
            item.transform.SetParent(gameController.park.unclassifiedParent.transform, true);
        }
        return true;
    }

    public List<T> removeFromInventory<T>() where T : Item
    {
        // getFromInventory returns a new list, so removing while looping over it is safe for the
        // inventory.
        List<T> removed = getFromInventory<T>();
        foreach (T item in removed)
        {
            removeFromInventory(item, true);
        }
        return removed;
    }

    public bool isInInventory(Item item)
    {
        return item != null && inventory.Contains(item);
    }

    public bool isInInventory<T>() where T : Item
    {
        return getFromInventoryFirst<T>() != null;
    }

    public bool isPrefabInInventory(string referenceName)
    {
        foreach (Item item in inventory)
        {
            // Matches by reference name, so any copy of the prefab counts.
            if (item != null && item.getReferenceName() == referenceName)
            {
                return true;
            }
        }
        return false;
    }

    public List<T> getFromInventory<T>() where T : Item
    {
        // Builds a new list on every call, so getFromInventoryCount allocates too.
        List<T> result = new List<T>();
        foreach (Item item in inventory)
        {
            if (item is T typed)
            {
                result.Add(typed);
            }
        }
        return result;
    }

    public T getFromInventoryFirst<T>() where T : Item
    {
        foreach (Item item in inventory)
        {
            if (item is T typed)
            {
                return typed;
            }
        }
        return null;
    }

    public int getFromInventoryCount<T>() where T : Item
    {
        return getFromInventory<T>().Count;
    }

    /// <summary>
    /// Something to hold while walking: food first, then anything else that is not worn.
    /// </summary>
    public Item pickItemFromInventoryForUse()
    {
        // Food wins; otherwise the first item that is neither worn nor trash, or null.
        Item food = getFromInventoryFirst<ConsumableProduct>();
        if (food != null)
        {
            return food;
        }
        foreach (Item item in inventory)
        {
            if (item != null && !(item is WearableProduct) && !(item is Trash))
            {
                return item;
            }
        }
        return null;
    }

    public virtual bool doesCarryTrash()
    {
        return getFromInventoryFirst<Trash>() != null;
    }

    public void throwAllTrashIntoBin(TrashBin trashBin)
    {
        // Trash is taken out of the inventory and unparented before the bin gets it.
        foreach (Trash trash in removeFromInventory<Trash>())
        {
            trashBin.addTrash(trash);
        }
    }

    public void dropItem(Item item)
    {
        if (removeFromInventory(item, true))
        {
            // Drops the item 0.2 units in front of the person; tossItem sends it 1.5 units ahead.
            item.drop(currentPosition + ownForward * 0.2f);
        }
    }

    public void tossItem(Item item, Vector3 rotationAxis)
    {
        if (removeFromInventory(item, true))
        {
            item.toss(currentPosition + ownForward * 1.5f, rotationAxis, false);
        }
    }

    /// <summary>
    /// Puts a new copy of the object in the right hand; it joins the inventory once it is
    /// initialized.
    /// </summary>
    public Item SpawnUninitializedItemInHand(GameObject itemGO)
    {
        Item item = Instantiate(itemGO).GetComponent<Item>();
        // Enters the inventory right away, skipping addToInventory's duplicate check and the
        // attach step.
        inventory.Add(item);
        item.transform.SetParent(rightHand.transform, false);
        rightHand.ItemInHand = item;
        // Remembered as the item being animated.
        animationItem = item;
        return item;
    }

    public Hand getHandForSide(Hand.Side side)
    {
        return side == Hand.Side.LEFT ? leftHand : rightHand;
    }

    public virtual void onChangeCarriedItem(Hand hand)
    {
        if (animator != null)
        {
            animator.SetBool(hand.animationParamIsCarryingItem, hand.IsCarryingItemInHand);
            // The tool flag is on only while the hand holds a ToolItem.
            animator.SetBool(hand.animationParamIsCarryingTool, hand.ItemInHand is ToolItem);
        }
    }

    protected virtual void equipItem(WearableProduct item)
    {
        // The item already worn at that location is hidden and dropped from the slots first.
        unequipItem(item.bodyLocation);
        equippedItems.Add(item.bodyLocation, item);
        // Head items hang from the head bone when there is one; all others from the root.
        item.transform.SetParent(item.bodyLocation == WearableProduct.BodyLocation.HEAD && head != null ? head : transform, false);
        item.show(!isVisible);
        if (item.bodyLocation == WearableProduct.BodyLocation.HEAD && hairstyleInstance != null)
        {
            // A head item decides whether the hairstyle stays visible.
            hairEnabled = item.dontHideHair;
        }
    }

    protected void unequipItem(WearableProduct.BodyLocation bodyLocation)
    {
        if (equippedItems.TryGetValue(bodyLocation, out WearableProduct item))
        {
            equippedItems.Remove(bodyLocation);
            // Only hidden and taken out of the slots; the item stays in the inventory.
            item.hide(!isVisible);
        }
    }

    // ----------------------
    //     Seats and death
    // ----------------------

    public void sitDownOn(Seat seat)
    {
        SittingOn = seat;
        // The seat is marked taken before the person is moved onto it.
        seat.beOccupied(this);
        velocity = Vector3.zero;
        setToSittingPosition();
        if (animator != null)
        {
            // Clears a pending stand-up so it cannot fire after the sit-down.
            animator.ResetTrigger(animationTriggerStandUp);
            animator.SetTrigger(animationTriggerSitDown);
            seat.setAnimatorValues(this, animator, rightHand.IsCarryingItemInHand);
        }
    }

    public void setToSittingPosition()
    {
        if (SittingOn == null || SittingOn.transform == null)
        {
            return;
        }
        transform.SetParent(SittingOn.transform, false);
        // Offsetting by the negated butt position places the butt on the seat's origin.
        transform.localPosition = butt != null ? -butt.localPosition : Vector3.zero;
        transform.localRotation = Quaternion.identity;
        currentPosition = interpolatedPosition = SittingOn.transform.position;
    }

    public Vector3 getSittingOffset()
    {
        return butt != null ? new Vector3(0f, -butt.localPosition.y, 0f) : Vector3.zero;
    }

    public void standUp(bool animate = true)
    {
        if (SittingOn == null)
        {
            return;
        }
        Seat seat = SittingOn;
        // SittingOn is cleared before the seat is freed, so the person no longer points at the
        // seat.
        SittingOn = null;
        seat.beFreed();
        // Back under the park, keeping the world pose it had on the seat.
        transform.SetParent(gameController.park.transform, true);
        if (animator != null)
        {
            animator.ResetTrigger(animationTriggerSitDown);
            if (animate)
            {
                animator.SetTrigger(animationTriggerStandUp);
            }
        }
    }

    public void setRendererEnabled(bool enabled)
    {
        rendererEnabled = enabled;
        // Includes renderers on inactive children, so they match when shown again.
        foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
        {
            renderer.enabled = enabled;
        }
    }

    public void die(DeathReason reason, bool silent = false)
    {
        if (!silent)
        {
            // The thought is recorded before the death event and Kill; silent skips it.
            think(new Thought(I18N.GetString("Oh no!"), Thought.Emotion.SAD));
        }
        EventManager.Instance.RaiseOnPersonDied(this, reason);
        Kill();
    }

    // ----------------------
    //      Names and UI
    // ----------------------

    public void setName(string forename, string nickname, string surname)
    {
        this.forename = forename ?? "";
        this.nickname = nickname ?? "";
        this.surname = surname ?? "";
        // Both name caches are cleared so the next call builds them from the new name.
        __nameForUI = null;
        __jobAndName = null;
        OnNameChanged?.Invoke(this);
    }

    public bool hasName(string forename, string surname)
    {
        return this.forename == forename && this.surname == surname;
    }

    public override string getName()
    {
        // Forename "A", nickname "B" and surname "C" give A "B" C; without a nickname, A C.
        return string.IsNullOrEmpty(nickname) ? forename + " " + surname : forename + " \"" + nickname + "\" " + surname;
    }

    public virtual string getNameForUI()
    {
        // Built once and cached until setName clears it.
        return __nameForUI ??= getName();
    }

    public virtual string getJobAndName()
    {
        return getName();
    }

    public void setIsFavorite(bool favorite)
    {
        isFavorite = favorite;
        OnIsFavoriteChanged?.Invoke(this);
    }

    public void setTriggerExperienceNotifications(bool trigger)
    {
        triggerExperienceNotifications = trigger;
    }

    /// <summary>
    /// With experience notifications on, each new experience is shown in the notification bar; it may be logged on a
    /// logic thread, so the notification is added on the main thread.
    /// </summary>
    private void onNewExperience(Experience experience)
    {
        if (triggerExperienceNotifications)
        {
            ExecuteOnMainThread.add<ActionTriggerNotification>().set(new Parkitect.UI.Notification(getNameForUI(), experience.getDescription(), Parkitect.UI.Notification.Type.PERSON_EXPERIENCE, experience.position));
        }
    }

    public void setIsVandal(bool vandal)
    {
        isVandal = vandal;
    }

    public virtual PersonStatus getStatus()
    {
        if (longTermPlan != null)
        {
            // A running plan's status takes precedence over the current behaviour's.
            return longTermPlan.getStatus();
        }
        return currentBehaviour != null ? currentBehaviour.getStatus() : new PersonStatus(I18N.GetString("Doing something"));
    }

    /// <summary>
    /// Hidden people, on a ride or in a building, are not outlined.
    /// </summary>
    public bool shouldNotBeHighlighted => !rendererEnabled || !isVisible;

    /// <summary>
    /// A thought about the person's most pressing need, for whoever watches the person.
    /// </summary>
    public void thinkSpecialThought()
    {
        // The checks run in order and the first match wins: nausea 0.7 with toilet urgency 0.9
        // gives the sick thought.
        if (Nausea > 0.66f)
        {
            think(new Thought(I18N.GetString("I feel sick..."), Thought.Emotion.SICK));
        }
        else if (ToiletUrgency > 0.75f)
        {
            think(new Thought(I18N.GetString("I really need to find a toilet!"), Thought.Emotion.SAD));
        }
        else if (Hunger > 0.6f || Thirst > 0.6f)
        {
            // When hunger equals thirst, the thirsty thought is chosen.
            think(new Thought(Hunger > Thirst ? I18N.GetString("I'm hungry.") : I18N.GetString("I'm thirsty."), Thought.Emotion.NEUTRAL));
        }
        else if (Tiredness > tirednessThresholdIsTired)
        {
            think(new Thought(I18N.GetString("I'm so tired..."), Thought.Emotion.SAD));
        }
        else if (Happiness > 0.75f)
        {
            think(new Thought(I18N.GetString("I'm having a great time!"), Thought.Emotion.HAPPY));
        }
        else
        {
            think(new Thought(I18N.GetString("What should I do next?"), Thought.Emotion.NEUTRAL));
        }
    }

    protected virtual string getDebugInfo()
    {
        return getName() + "\n" + (currentBehaviour != null ? currentBehaviour.getReferenceName() : "-") + "\nMoney " + Money;
    }

    // ----------------------
    //      Serialization
    // ----------------------

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);
        // Cooldowns are written as a flat list of pairs: key as int, then deadline.
        List<object> cooldownList = new List<object>();
        foreach (KeyValuePair<Cooldown, float> pair in cooldowns)
        {
            // Cooldowns that have already ended are not saved.
            if (pair.Value > ParkInfo.ParkTime)
            {
                cooldownList.Add((int)pair.Key);
                cooldownList.Add(pair.Value);
            }
        }
        values.Add("cooldowns", cooldownList);
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);
        if (values.TryGetValue("cooldowns", out object stored) && stored is List<object> cooldownList)
        {
            // Reads pairs; a lone trailing value is ignored, and Convert accepts whichever numeric
            // type the values come back as.
            for (int i = 0; i + 1 < cooldownList.Count; i += 2)
            {
                cooldowns[(Cooldown)Convert.ToInt32(cooldownList[i])] = Convert.ToSingle(cooldownList[i + 1]);
            }
        }
        // Marks the person as loaded, so Initialize keeps the loaded traits and resumes the saved
        // behaviour.
        isDeserialized = true;
    }
}
