/*
 * Base class for every ride in the park: it tracks open/closed state, condition and safety, guests
 * on the ride, money, music, and how attractive the ride is to guests. Subclasses supply ratings,
 * seats, paths and station controllers, and this class builds on them for queueing, pricing and
 * interest. Each fixed tick calls tick() on every station. While opened, the tick then runs
 * maintenance scheduling and the breakdown timer. A breakdown is picked in advance as
 * nextBreakReason and only takes effect when setBroken() or triggerIsBroken is called.
 * setCondition then applies safety loss, music pitch changes and repair jobs, and repair()
 * reverses them. Initialize must run after Awake, because it relies on the cached transform and
 * the read-only wrappers that Awake creates.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using static Jukebox;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.Serialization;

public abstract class Attraction : BuildableObject, IOpinionableObject, ICustomizableName, IAdvertisable,
	ISerialized, IResearchable, IFixedUpdateEvent, IEventedObject
{
	/// <summary>
	/// Lifecycle states of the ride. isOpened is true only for OPENED, so a ride in
	/// WAITING_TO_DEPART does not break down through canBreakDown and does not count as operational
	/// for queues.
	/// </summary>
	public enum State
	{
		CLOSED = 0,
		TESTING = 1,
		OPENED = 2,
		WAITING_TO_DEPART = 3
	}

	/// <summary>
	/// The order matches GetFillAmountWaitStrings (0–3), so the UI can index that array with the
	/// enum value; getFillAmountWaitPercentage turns each value into a fill fraction.
	/// </summary>
	public enum FillAmountWait
	{
		ANY = 0,
		ANY_NOT_EMPTY = 1,
		HALF = 2,
		FULL = 3
	}

	/// <summary>
	/// Apart from NONE, each value is a distinct power of two, so possibleBreakReasons can combine
	/// several reasons and triggerRandomBreakdown can test each one with a bitwise AND. A new
	/// reason needs an unused bit and an entry in breakReasonDescriptions.
	/// </summary>
	public enum BreakReason
	{
		NONE = 0,
		CRASHED = 2,
		STRUCK_BY_LIGHTNING = 4,
		RESTRAINTS_STUCK_OPEN = 8,
		RESTRAINTS_STUCK_CLOSED = 16,
		BRAKE_FAILURE = 32,
		BLOCK_BRAKE_FAILURE = 64,
		STATION_BRAKE_FAILURE = 128,
		CONTROL_FAILURE = 256,
		HYDRAULIC_LAUNCH_FAILURE = 512,
		STUCK = 1024,
	}

	/// <summary>
	/// isBroken treats anything other than OPERATIONAL as broken; setBroken picks CRASHED only when
	/// the reason is BreakReason.CRASHED.
	/// </summary>
	public enum Condition
	{
		OPERATIONAL,
		BROKEN,
		CRASHED
	}

	/// <summary>
	/// Keys of the dictionary that getSettingsUIPanels returns; settings without a specific group
	/// land in UNSORTED together with the base settings panel.
	/// </summary>
	public enum PanelGroup
	{
		UNSORTED,
		TRACKED_RIDE
	}

	public delegate void OnEntranceAddedHandler(Entrance entrance);

	public delegate void OnEntranceFeeChangedHandler();

	public delegate void OnEntranceRemovedHandler(Entrance entrance);

	public delegate void OnExitAddedHandler(Exit exit);

	public delegate void OnExitRemovedHandler(Exit exit);

	public delegate void OnFillAmountChangedHandler();

	public delegate void OnMaintenanceBudgetChangedHandler();

	public delegate void OnMaintenanceIntervalChangedHandler();

	public delegate void OnMaximumWaitTimeChangedHandler();

	public delegate void OnMinimumWaitTimeChangedHandler();

	public delegate void OnRideMusicChangedHandler();

	public delegate void OnRideMusicVolumeChangedHandler();

	public delegate void OnStartEditingHandler();

	public delegate void OnStartRideCycleHandler();

	public delegate void OnStartRideHandler();

	public delegate void OnStopEditingHandler();

	public delegate void OnSynchronizedStationAddedHandler(StationController stationController,
		StationController synchronizedStation);

	public delegate void OnSynchronizedStationRemovedHandler(StationController stationController,
		StationController synchronizedStation);

	public delegate void OnSynchronizedStationsChangedHandler();

	/// <summary>
	/// Lazy cache behind breakReasonDescriptions; it stays null until the property is first read.
	/// </summary>
	private static Dictionary<BreakReason, string> __breakReasonDescriptions;
	/// <summary>
	/// These are the same pitches that the pitch animations and startRideMusic use as literals for
	/// a broken ride (0.5) and for a control failure (1.5); keep them in step if either changes.
	/// </summary>
	private const float brokenMusicPitch = 0.5f;
	private const float brokenMusicPitchControlFailure = 1.5f;

	public static Dictionary<BreakReason, string> breakReasonDescriptions
	{
		get
		{
			// Filled on first access, so each description is localized once through I18N and then
			// reused for every later lookup.
			if (__breakReasonDescriptions == null)
				__breakReasonDescriptions = new Dictionary<BreakReason, string>()
				{
					{
						BreakReason.NONE,
						I18N.GetString("Unknown")
					},
					{
						BreakReason.CRASHED,
						I18N.GetString("Crashed")
					},
					{
						BreakReason.STRUCK_BY_LIGHTNING,
						I18N.GetString("Struck by lightning")
					},
					{
						BreakReason.RESTRAINTS_STUCK_OPEN,
						I18N.GetString("Restraints stuck open")
					},
					{
						BreakReason.RESTRAINTS_STUCK_CLOSED,
						I18N.GetString("Restraints stuck closed")
					},
					{
						BreakReason.BRAKE_FAILURE,
						I18N.GetString("Brake failure")
					},
					{
						BreakReason.BLOCK_BRAKE_FAILURE,
						I18N.GetString("Block brake failure")
					},
					{
						BreakReason.STATION_BRAKE_FAILURE,
						I18N.GetString("Station brake failure")
					},
					{
						BreakReason.CONTROL_FAILURE,
						I18N.GetString("Control failure")
					},
					{
						BreakReason.HYDRAULIC_LAUNCH_FAILURE,
						I18N.GetString("Hydraulic launch failure")
					},
					{
						BreakReason.STUCK,
						I18N.GetString("Stuck")
					}
				};
			return __breakReasonDescriptions;
		}
	}

	/// <summary>
	/// Builds a new array on every call; index i is the label for FillAmountWait value i.
	/// </summary>
	public static string[] GetFillAmountWaitStrings
	{
		get
		{
			return new string[]
			{
				I18N.GetString("Any"),
				I18N.GetString("Any (Not Empty)"),
				I18N.GetString("Half Full"),
				I18N.GetString("Full")
			};
		}
	}

	/// <summary>
	/// Awake sets both wait times from the defaults, and deserialization may overwrite them;
	/// setMinimumWaitTime and setMaximumWaitTime keep minimum ≤ maximum.
	/// </summary>
	[Serialized] public int minimumWaitTime { get; private set; }

	[Serialized] public int maximumWaitTime { get; private set; }

	/// <summary>
	/// customersCount is the lifetime total, while the month counters below are rolled over by
	/// updateCustomersCount. None of these statistics is stored in blueprints or scenarios.
	/// </summary>
	[Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	public int customersCount { get; private set; }

	[Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	public int customersLastMonthCount { get; private set; }

	[Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	public int customersCurrentMonthCount { get; private set; }

	[Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	public int missedCustomersLastMonthCount { get; private set; }

	[Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	public int missedCustomersCurrentMonthCount { get; private set; }

	[Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	public int breakdowns { get; private set; }

	[Serialized] public float entranceFee { get; private set; }

	/// <summary>
	/// Not stored in blueprints, so a placed blueprint starts at the enum default, CLOSED.
	/// </summary>
	[Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
	public Attraction.State state { get; private set; }

	/// <summary>
	/// Park time of the last inspection, set in Initialize, in setState(OPENED) and in repair. It
	/// drives the maintenance schedule, the repair gain and the safety loss on breakdown.
	/// </summary>
	[Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	public int lastInspectionTime { get; private set; }

	/// <summary>
	/// A failure armed by triggerRandomBreakdown but not yet applied; it stays pending until
	/// setBroken() or a matching triggerIsBroken call. NONE is not written out.
	/// </summary>
	[Serialized] [DontSerializeIfValue(BreakReason.NONE)]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	public BreakReason nextBreakReason { get; protected set; }

	[Serialized] public float duration { get; set; }

	/// <summary>
	/// onBreakDown resets this to 0, and 0 is not saved.
	/// </summary>
	[Serialized] [DontSerializeIfValue(0.0)]
	[DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	public double startedRunningAtTime { get; set; }

	/// <summary>
	/// null means no music; startRideMusic sets it to null when the song can't be found (outside
	/// multiplayer), and gaugeInterest gives a 5% bonus whenever it is non-null.
	/// </summary>
	[Serialized] public string rideMusicReferenceName { get; private set; }

	[MultilineAttribute]
	public string description;

	[Header("Money Balance")] [SerializeField]
	public float maintenanceCost;

	/// <summary>
	/// setFillAmountWait is the path that raises OnFillAmountChanged; assigning this field directly
	/// skips the event.
	/// </summary>
	[Serialized] public Attraction.FillAmountWait fillAmountWait;

	/// <summary>
	/// With protection below 0.8, a storm forces the ride to stop unless
	/// canOperateDuringThunderstorms is set. In rain, gaugeInterest scales interest from 0.1× at 0
	/// protection to 3× at 1.
	/// </summary>
	[Tooltip("How much protection does this ride offer against rain?")] [Range(0.0f, 1f)]
	public float rainProtection;

	[Tooltip("Does this ride become more popular during cold/hot temperatures?")]
	public TemperaturePreference temperaturePreference;

	[Tooltip("Does this ride become more unpopular if the temperature is the opposite of the preferred one?")]
	[OnlyVisibleIfNot("temperaturePreference", (object) TemperaturePreference.NONE)]
	public bool temperaturePreferencePenalizeMiss;

	[Tooltip(
		"On scenic rides guests move their head around to look at things and are more likely to head for specific locations for a while after leaving")]
	public bool isScenicRide;

	public bool canOperateDuringThunderstorms;

	/// <summary>
	/// Initialize copies this into entranceFee only for newly created attractions, not deserialized
	/// ones.
	/// </summary>
	public float defaultEntranceFee;

	/// <summary>
	/// True while the park's access manager reports this attraction as being accessed;
	/// needsToStopDueToThunderstorm does not stop a ride in this state.
	/// </summary>
	public bool isBeingEdited
	{
		get { return GameController.Instance.park.accessManager.isBeingAccessed((BuildableObject) this); }
	}

	/// <summary>
	/// Set once in Awake to guestsOnRide.Values, a live view ordered by guest objectID rather than
	/// by boarding order.
	/// </summary>
	private IList<Guest> guestsOnRideReadOnly;

	private ReadOnlyCollection<AttractionSetting> attractionSettingsReadOnly;

	public Entrance entranceGO;
	public Exit exitGO;

	[RideMusic]
	public string defaultRideMusicReferenceName;

	/// <summary>
	/// Change this only through setCondition, so that breakdown, repair and job side effects run.
	/// </summary>
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	protected Attraction.Condition condition;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	protected Attraction.BreakReason breakReason;

	private ReadOnlyCollection<StationController> stationControllersReadOnly;

	/// <summary>
	/// Park time after which maintenanceAndBreakdowns arms the next random breakdown;
	/// resetBreakdownTimer sets it.
	/// </summary>
	[Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
	private int nextBreakdownTime;

	/// <summary>
	/// null means getCustomizedName falls back to getName.
	/// </summary>
	[Serialized] private string customizedName;

	/// <summary>
	/// Cached rich-text name built by getCustomizedColorizedName; setCustomizedName clears it.
	/// </summary>
	[System.NonSerialized] private string __customizedColorizedName;

	protected CachedTransform cachedTransform;

	/// <summary>
	/// Weighted 75% in getDecoResultScore; decoQueueScore below takes the remaining 25%.
	/// </summary>
	[System.NonSerialized] [Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	public float decoAttractionScore;

	[System.NonSerialized] [Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	public float decoQueueScore;

	public PooledLinkedListNode<IFixedUpdateEvent> fixedUpdateListNode { get; set; }

	/// <summary>
	/// Created in Initialize only for non-preview attractions, if deserialization didn't already
	/// supply one, and killed in onKill.
	/// </summary>
	[Serialized] private AttractionMaintenancePaymentProcessor maintenancePaymentProcessor;

	/// <summary>
	/// Entrances and exits registered through onAddEntrance and onAddExit, kept apart from the ones
	/// each station controller holds; onKill kills everything in these lists.
	/// </summary>
	protected List<Entrance> entrances = new List<Entrance>();
	protected List<Exit> exits = new List<Exit>();

	/// <summary>
	/// Snapshot from updateQueueCanBeEnteredThisNetworkTick, which queueCanBeEnteredThisNetworkTick
	/// returns in multiplayer.
	/// </summary>
	private bool canEnterQueueThisNetworkTick;

	/// <summary>
	/// Cached in Awake and used as the rich-text link id and in notification cooldown ids.
	/// </summary>
	private int instanceID;

	/// <summary>
	/// Only one pitch animation runs at a time: onBreakDown and onRepaired stop the running
	/// coroutine before starting theirs.
	/// </summary>
	private Coroutine musicPitchChangeCoroutine;

	public MainThreadEvent OnConditionChanged = new MainThreadEvent();
	public MainThreadEvent OnRepaired = new MainThreadEvent();
	public MainThreadEvent<Attraction.State> OnStateChanged = new MainThreadEvent<Attraction.State>();
	public MainThreadEvent OnOpenFailed = new MainThreadEvent();

	public MainThreadEvent OnCustomersCountChanged = new MainThreadEvent();
	public MainThreadEvent OnMissedCustomersLastMonthCountChanged = new MainThreadEvent();
	public MainThreadEvent OnCustomersLastMonthCountChanged = new MainThreadEvent();
	public MainThreadEvent OnGuestsOnRideChanged = new MainThreadEvent();

	/// <summary>
	/// Raised only when the SatisfactionRate setter runs, that is from receiveRating and from a
	/// crash in setCondition.
	/// </summary>
	public MainThreadEvent OnSatisfactionRateChanged { get; } = new MainThreadEvent();

	/// <summary>
	/// Wraps satisfactionRate so that assignments raise OnSatisfactionRateChanged; reads elsewhere
	/// in the class use the field directly.
	/// </summary>
	public float SatisfactionRate
	{
		get { return this.satisfactionRate; }
		private set
		{
			this.satisfactionRate = value;
			this.OnSatisfactionRateChanged.raise();
		}
	}

	public MainThreadEvent<Guest> OnGuestEntered = new MainThreadEvent<Guest>();
	public MainThreadEvent<Guest> OnGuestLeft = new MainThreadEvent<Guest>();
	public MainThreadEvent OnStatsChanged = new MainThreadEvent();
	public MainThreadEvent OnStatsForUIChanged = new MainThreadEvent();
	public MainThreadEvent OnSafetyChanged = new MainThreadEvent();
	public MainThreadEvent<MaintainAttractionJob> OnMaintainAttractionJobStarted = new MainThreadEvent<MaintainAttractionJob>();

	/// <summary>
	/// Plain C# events, unlike the MainThreadEvent fields above; each raiser checks them for null
	/// before invoking.
	/// </summary>
	public event Attraction.OnMinimumWaitTimeChangedHandler OnMinimumWaitTimeChanged;
	public event Attraction.OnMaximumWaitTimeChangedHandler OnMaximumWaitTimeChanged;
	public event Attraction.OnFillAmountChangedHandler OnFillAmountChanged;
	public event Attraction.OnSynchronizedStationsChangedHandler OnSynchronizedStationsChanged;
	public event Attraction.OnSynchronizedStationAddedHandler OnSynchronizedStationAdded;
	public event Attraction.OnSynchronizedStationRemovedHandler OnSynchronizedStationRemoved;
	public event Attraction.OnEntranceFeeChangedHandler OnEntranceFeeChanged;
	public event Attraction.OnStartRideHandler OnStartRide;
	public event Attraction.OnStartRideCycleHandler OnStartRideCycle;
	public event Attraction.OnStartEditingHandler OnStartEditing;
	public event Attraction.OnStopEditingHandler OnStopEditing;
	public event Attraction.OnEntranceAddedHandler OnEntranceAdded;
	public event Attraction.OnEntranceRemovedHandler OnEntranceRemoved;
	public event Attraction.OnExitAddedHandler OnExitAdded;
	public event Attraction.OnExitRemovedHandler OnExitRemoved;
	public event Attraction.OnMaintenanceBudgetChangedHandler OnMaintenanceBudgetChanged;
	public event Attraction.OnMaintenanceIntervalChangedHandler OnMaintenanceIntervalChanged;
	public event Attraction.OnRideMusicChangedHandler OnRideMusicChanged;
	public event Attraction.OnRideMusicVolumeChangedHandler OnRideMusicVolumeChanged;

	/// <summary>
	/// The can… flags control what the operation settings allow, and the OnlyVisibleIf attributes
	/// hide the matching defaults when a flag is off.
	/// </summary>
	[Header("Operation Modes")] public bool canChangeFillAmountWait = true;
	public bool canHaveMinimumWaitTime = true;

	/// <summary>
	/// FormerlySerializedAs keeps values that Unity stored under the name defaultWaitTime.
	/// </summary>
	[FormerlySerializedAs("defaultWaitTime")] [OnlyVisibleIf("canHaveMinimumWaitTime", true)]
	public int defaultMinimumWaitTime = 10;

	public bool canHaveMaximumWaitTime = true;

	[OnlyVisibleIf("canHaveMaximumWaitTime", true)]
	public int defaultMaximumWaitTime = 30;

	public bool hasTestMode = true;

	/// <summary>
	/// In resetBreakdownTimer, reliability × safety moves the argument to Utility.expovariate from
	/// 1800 (at 0) to 3600 (at 1).
	/// </summary>
	[Header("Attraction Settings")] [Range(0.0f, 1f)]
	public float reliability = 1f;

	/// <summary>
	/// Mask that filters the weights from getRandomBreakReasonProbabilities; a reason outside the
	/// mask can never be drawn.
	/// </summary>
	[BreakReasonAttribute]
	public BreakReason possibleBreakReasons = BreakReason.RESTRAINTS_STUCK_OPEN | BreakReason.RESTRAINTS_STUCK_CLOSED;

	public float maxDecorationContributionExcitement = 0.1f;
	public bool guestsCanRaiseArms = true;
	public bool guestsCanScream = true;

	/// <summary>
	/// Keyed by guest objectID; add, remove and the behaviour scans lock this list.
	/// </summary>
	protected SortedList<uint, Guest> guestsOnRide = new SortedList<uint, Guest>();
	protected List<AttractionSetting> attractionSettings = new List<AttractionSetting>();

	/// <summary>
	/// 45 × 60 = 2700, the same value idealMaintenanceInterval gives a newly spawned ride.
	/// checkAddMaintainAttractionJob schedules a maintenance job once the time since inspection
	/// reaches this value.
	/// </summary>
	[Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
	public int maintenanceInterval { get; private set; } = 45 * 60;

	/// <summary>
	/// Multiplies the maintenance cost; averageMaintenanceBudget follows it weekly and scales the
	/// repair gain.
	/// </summary>
	[Serialized] public float maintenanceBudget { get; private set; } = 1f;

	[System.NonSerialized] [Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	public float averageMaintenanceBudget = 1f;

	/// <summary>
	/// Kept in 0–1 by the clamp in triggerOnSafetyChanged. It lengthens the breakdown timer, and
	/// gaugeInterest uses it to lower interest in rides that aren't new.
	/// </summary>
	[Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
	protected float safety = 1f;

	/// <summary>
	/// Awake wraps this list object in stationControllersReadOnly, so the list must be filled in
	/// place rather than replaced, or the wrapper would point at a stale list.
	/// </summary>
	[Serialized] [DontInstantiateNewWhenDeserializing]
	protected List<StationController> stationControllers = new List<StationController>();

	/// <summary>
	/// Linear search using Unity object equality; returns the first station whose entrance is the
	/// given one, or null.
	/// </summary>
	public virtual StationController getStationControllerForEntrance(Entrance entrance)
	{
		for (int index = 0; index < this.stationControllers.Count; ++index)
		{
			if ((Object) this.stationControllers[index].getEntrance() == (Object) entrance)
				return this.stationControllers[index];
		}
		return null;
	}

	/// <summary>
	/// Same search as getStationControllerForEntrance, matched on the station's exit instead.
	/// </summary>
	public virtual StationController getStationControllerForExit(Exit exit)
	{
		for (int index = 0; index < this.stationControllers.Count; ++index)
		{
			if ((Object) this.stationControllers[index].getExit() == (Object) exit)
				return this.stationControllers[index];
		}
		return null;
	}

	/// <summary>
	/// Starts neutral at 0.5 and moves only through receiveRating and the halving on a crash.
	/// </summary>
	[Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
	private float satisfactionRate = 0.5f;

	/// <summary>
	/// float.MinValue means the ride has never crashed; that value is not saved.
	/// </summary>
	[Serialized] [DontSerializeIfValue(float.MinValue)]
	[DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	public float lastCrashTime { get; private set; } = float.MinValue;

	[Serialized] public float rideMusicVolume { get; private set; } = 1f;

	/// <summary>
	/// true until a subclass calls onStatsUpdated; any change to an attraction setting sets it back
	/// to true, and while it is true guests get lenient intensity and excitement values.
	/// </summary>
	[System.NonSerialized] [Serialized] [DontSerializeIfValue(true)]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	public bool statsAreOutdated = true;

	/// <summary>
	/// Per-month revenue and profit entries; the last-month getters read the entry before the
	/// newest one.
	/// </summary>
	[Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	private AttractionTransactionHistories transactionHistories = new AttractionTransactionHistories();

	/// <summary>
	/// One song instance per sound source: the ride itself for a FlatRide, otherwise each station
	/// entrance. Every loop over this list skips null entries.
	/// </summary>
	private List<Jukebox.ISongInstance> rideMusicInstances = new List<ISongInstance>();

	/// <summary>
	/// Runs before Initialize and sets up the state that Initialize and the getters rely on: the
	/// cached transform, the instance id, the read-only views and the default wait times.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		this.cachedTransform = new CachedTransform(this.transform);
		this.instanceID = this.GetInstanceID();
		this.stationControllersReadOnly = this.stationControllers.AsReadOnly();
		this.guestsOnRideReadOnly = this.guestsOnRide.Values;
		this.attractionSettingsReadOnly = this.attractionSettings.AsReadOnly();
		this.minimumWaitTime = this.defaultMinimumWaitTime;
		this.maximumWaitTime = this.defaultMaximumWaitTime;
		// Subscribed once here, so every repair that raises OnRepaired also runs the music pitch
		// recovery.
		this.OnRepaired.mainThreadEvent += this.onRepaired;
	}

	/// <summary>
	/// Works for both new and deserialized attractions. The month and week subscriptions made here
	/// are removed in onKill, and preview instances skip the money, inspection and park
	/// registration steps.
	/// </summary>
	public override void Initialize()
	{
		base.Initialize();
		EventManager.Instance.OnMonthChanged += this.updateCustomersCount;
		EventManager.Instance.OnWeekChanged += this.updateBudgetAverage;
		this.cachedTransform.syncRead(false);
		if (!this.isPreview)
		{
			if (this.maintenancePaymentProcessor == null)
				this.maintenancePaymentProcessor = new AttractionMaintenancePaymentProcessor();
			this.maintenancePaymentProcessor.attraction = this;
			this.maintenancePaymentProcessor.initialize();
		}

		// Only a new attraction takes the default fee and music and starts its inspection and
		// breakdown clocks; a loaded one keeps its saved values.
		if (!this.isDeserialized)
		{
			this.entranceFee = this.defaultEntranceFee;
			this.rideMusicReferenceName = this.defaultRideMusicReferenceName;
			if (!this.isPreview)
			{
				this.lastInspectionTime = ParkInfo.ParkTime;
				this.resetBreakdownTimer();
			}
		}
		else
		{
			// Loaded station controllers are re-bound to this attraction and renumbered, because
			// stationIndex follows list position.
			for (int index = 0; index < this.stationControllers.Count; ++index)
				this.stationControllers[index].initialize(this, this.isDeserialized, this.deserializedFromContext);
			this.updateStationControllerNumbers();
		}

		if (!this.isPreview)
		{
			this.transform.parent = this.gameController.park.transform;
			this.gameController.park.addAttraction(this);
			// This park setting forces a fee of 0 on every Initialize, including for loaded
			// attractions.
			if (this.gameController.park.settings.freeRideEntranceFees)
				this.entranceFee = 0.0f;
		}

		// Music and lights come last because both depend on the state, which is final only after
		// the steps above; startRideMusic does nothing while the ride is CLOSED.
		this.startRideMusic();
		this.updateLightEffectsState();
	}

	/// <summary>
	/// When the event starts on a ride that is already TESTING, the happy bots that setState would
	/// have added are added here.
	/// </summary>
	public override void eventStart()
	{
		base.eventStart();
		if (this.state != State.TESTING)
			return;
		this.addHappyBots();
	}

	/// <summary>
	/// Tears the attraction down: it kills owned entrances and exits, stops payments, teleports
	/// riders off, closes the ride, unregisters it from the park, drops station links and
	/// unsubscribes the calendar events.
	/// </summary>
	protected override void onKill()
	{
		base.onKill();
		// Walks backwards so that the loop stays valid if killing an entrance removes it from this
		// list; the same holds for exits below.
		for (int index = this.entrances.Count - 1; index >= 0; --index)
		{
			Entrance entrance = this.entrances[index];
			if (entrance != null)
				entrance.Kill();
		}

		for (int index = this.exits.Count - 1; index >= 0; --index)
		{
			Exit exit = this.exits[index];
			if (exit != null)
				exit.Kill();
		}

		if (this.maintenancePaymentProcessor != null)
			this.maintenancePaymentProcessor.kill();
		// Guests are removed with immediate unparenting before the close, so they no longer hang
		// under the attraction's transform while it is destroyed.
		this.removeGuestsFromRide(true);
		this.setState(State.CLOSED);
		this.gameController.park.removeAttraction(this);
		foreach (StationController stationController in this.stationControllers)
			stationController.removeAllSynchronizedStations();
		EventManager.Instance.OnMonthChanged -= this.updateCustomersCount;
		EventManager.Instance.OnWeekChanged -= this.updateBudgetAverage;
	}

	public override bool requiresDestroyConfirmation()
	{
		return true;
	}

	/// <summary>
	/// Adds the objects owned by each station's entrance and exit to the list, after the base class
	/// adds its own; stations without an entrance or exit are skipped.
	/// </summary>
	public override void retrieveObjectsBelongingToThis(List<SerializedMonoBehaviour> objectsBelongingToThis)
	{
		base.retrieveObjectsBelongingToThis(objectsBelongingToThis);
		for (int index = 0; index < this.stationControllers.Count; ++index)
		{
			if ((Object) this.stationControllers[index].getEntrance() != (Object) null)
				this.stationControllers[index].getEntrance().retrieveObjectsBelongingToThis(objectsBelongingToThis);
			if ((Object) this.stationControllers[index].getExit() != (Object) null)
				this.stationControllers[index].getExit().retrieveObjectsBelongingToThis(objectsBelongingToThis);
		}
	}

	/// <summary>
	/// Runs every fixed tick: stations always tick, but maintenance and breakdowns only run while
	/// canBreakDown holds.
	/// </summary>
	public virtual void eventFixedUpdate()
	{
		for (int index = 0; index < this.stationControllers.Count; ++index)
			this.stationControllers[index].tick();
		if (!this.canBreakDown())
			return;
		this.maintenanceAndBreakdowns();
	}

	/// <summary>
	/// Previews, rides not OPENED (including TESTING) and build-challenge scenarios never break
	/// down; canBeStruckByLightning uses the same rule.
	/// </summary>
	public bool canBreakDown()
	{
		return !this.isPreview && this.isOpened() && !(this.gameController.park.scenario is BuildChallengeScenario);
	}

	public void clearStationControllers()
	{
		this.stationControllers.Clear();
	}

	public ReadOnlyCollection<StationController> getStationControllers()
	{
		return this.stationControllersReadOnly;
	}

	public int getStationControllersCount()
	{
		return this.stationControllers.Count;
	}

	/// <summary>
	/// Counts every park guest whose favouriteAttraction is this ride, so the cost grows with the
	/// number of guests.
	/// </summary>
	public int getFavoritesCount()
	{
		IList<Guest> guests = this.gameController.park.getGuests();
		int favoritesCount = 0;
		for (int index = 0; index < guests.Count; ++index)
		{
			if ((Object) guests[index].favoriteAttraction == (Object) this)
				++favoritesCount;
		}

		return favoritesCount;
	}

	/// <summary>
	/// Estimates capacity from cycle time. For example, 8 seats and a duration of 58 give 0.25 × 8
	/// + 58 = 60, so 300 / 60 × 8 = 40. A zero cycle time returns 0 instead of dividing by it.
	/// </summary>
	public int getMaxCustomersPerMonth()
	{
		float seconds = 0.25f * (float) this.getSeatCount() + this.getDuration();
		return (double) seconds != 0.0
			? Mathf.RoundToInt(300f / seconds * (float) this.getSeatCount())
			: 0;
	}

	public float getMaxRevenuePerMonth()
	{
		return (float) this.getMaxCustomersPerMonth() * this.entranceFee;
	}

	/// <summary>
	/// Capacity times the entrance fee, minus the maintenance cost read without recalculation.
	/// </summary>
	public float getMaxProfitPerMonth(bool allowRecalculation)
	{
		return this.getMaxRevenuePerMonth() - this.getMaintenanceCost(false);
	}

	/// <summary>
	/// Skips the newest history entry and returns the revenue of the one before it; with fewer than
	/// two entries it returns 0.
	/// </summary>
	public double getRevenueLastMonth()
	{
		ReadOnlyCollection<AttractionTransactionHistories.HistoryEntry> histories =
			this.transactionHistories.getHistories();
		if (histories.Count >= 2)
			return histories[histories.Count - 2].totalRevenue;
		return 0.0;
	}

	public double getProfitLastMonth()
	{
		ReadOnlyCollection<AttractionTransactionHistories.HistoryEntry> histories =
			this.transactionHistories.getHistories();
		if (histories.Count >= 2)
			return histories[histories.Count - 2].totalProfit;
		return 0.0;
	}

	/// <summary>
	/// addTransaction stores expenses as negative amounts, so revenue plus expenses is the profit.
	/// </summary>
	public double getTotalProfit()
	{
		return this.totalRevenue + this.totalExpenses;
	}

	public double getTotalRevenue()
	{
		return this.totalRevenue;
	}

	public ReadOnlyCollection<AttractionTransactionHistories.HistoryEntry> getTransactionHistories()
	{
		return this.transactionHistories.getHistories();
	}

	/// <summary>
	/// Integer mean over the stations that have an entrance; stations without one neither add time
	/// nor count, and if no station has an entrance the result is 0.
	/// </summary>
	public int getAverageWaitingTime()
	{
		int totalWaitingTime = 0;
		int stationsWithEntrance = 0;
		for (int index = 0; index < this.stationControllers.Count; ++index)
		{
			if (!((Object) this.stationControllers[index].getEntrance() == (Object) null))
			{
				totalWaitingTime += this.stationControllers[index].getAverageWaitingTime();
				++stationsWithEntrance;
			}
		}

		return stationsWithEntrance <= 0 ? 0 : totalWaitingTime / stationsWithEntrance;
	}

	/// <summary>
	/// Picks a random start index, then walks once around all stations, advancing before each
	/// check, and returns the first entrance found. For example, with 3 stations and a start of 2,
	/// it checks 0, 1, then 2. Returns null if no station has an entrance.
	/// </summary>
	public Entrance getRandomEntrance()
	{
		if (this.stationControllers.Count <= 0)
			return (Entrance) null;
		int stationIndex = RandomGenerator.Instance().Range(0, this.stationControllers.Count);
		for (int index = 0; index < this.stationControllers.Count; ++index)
		{
			stationIndex = (stationIndex + 1) % this.stationControllers.Count;
			Entrance entrance = this.stationControllers[stationIndex].getEntrance();
			if ((Object) entrance != (Object) null)
				return entrance;
		}

		return (Entrance) null;
	}

	/// <summary>
	/// Same wrap-around random scan as getRandomEntrance, looking for an exit.
	/// </summary>
	public Exit getRandomExit()
	{
		if (this.stationControllers.Count <= 0)
			return (Exit) null;
		int stationIndex = RandomGenerator.Instance().Range(0, this.stationControllers.Count);
		for (int index = 0; index < this.stationControllers.Count; ++index)
		{
			stationIndex = (stationIndex + 1) % this.stationControllers.Count;
			Exit exit = this.stationControllers[stationIndex].getExit();
			if ((Object) exit != (Object) null)
				return exit;
		}

		return (Exit) null;
	}

	/// <summary>
	/// Averages decoScore over all Path tiles on every entrance's queue path. Tiles that aren't
	/// Path are neither summed nor counted, and with no path tiles the score is 0.
	/// </summary>
	private void updateDecoQueueScore()
	{
		float totalDecoScore = 0.0f;
		int pathCount = 0;
		for (int index1 = 0; index1 < this.stationControllers.Count; ++index1)
		{
			Entrance entrance = this.stationControllers[index1].getEntrance();
			if (!((Object) entrance == (Object) null))
			{
				for (int index2 = 0; index2 < entrance.pathToAttractionTiles.Count; ++index2)
				{
					Path path = entrance.pathToAttractionTiles[index2] as Path;
					if ((Object) path != (Object) null)
					{
						totalDecoScore += path.decoScore;
						++pathCount;
					}
				}
			}
		}

		if (pathCount > 0)
			this.decoQueueScore = totalDecoScore / (float) pathCount;
		else
			this.decoQueueScore = 0.0f;
	}

	public virtual float getRainProtection()
	{
		return this.rainProtection;
	}

	public virtual float getSafety()
	{
		return this.safety;
	}

	/// <summary>
	/// Subclasses call this after recomputing their ratings: it refreshes the queue deco score,
	/// clears statsAreOutdated and notifies both stats listeners.
	/// </summary>
	protected void onStatsUpdated()
	{
		this.updateDecoQueueScore();
		this.statsAreOutdated = false;
		this.OnStatsChanged.raise();
		this.OnStatsForUIChanged.raise();
	}

	public abstract float getExcitementRating();

	public abstract float getIntensityRating();

	public abstract float getNauseaRating();

	public abstract float getDuration();

	public abstract float getExcitementRatingForUI();

	public abstract float getIntensityRatingForUI();

	public abstract float getNauseaRatingForUI();

	public abstract float getDurationForUI();

	public abstract int getSeatCount();

	public abstract float getSeatCachedPositionsChecksum();

	public abstract List<Vector3> getPathFromEntranceToSeat(Entrance entrance, Seat seat);

	public abstract List<Vector3> getPathFromSeatToExit(Seat seat, Exit exit);

	public abstract float calculateRequiredTimeForTransportationBetweenStations(StationController fromStation,
		StationController toStation);

	public abstract void addHappyBots();

	public abstract void removeHappyBots();

	public abstract StationController getNewStationControllerInstance();

	public abstract Builder getNewEntranceBuilderInstance();

	public abstract Builder getNewExitBuilderInstance();

	/// <summary>
	/// Called by station controllers when a synchronization link is added; it raises the specific
	/// event, then the general changed event.
	/// </summary>
	public void onSynchronizedStationAdded(StationController stationController, StationController synchronizedStation)
	{
		if (this.OnSynchronizedStationAdded != null)
			this.OnSynchronizedStationAdded(stationController, synchronizedStation);
		if (this.OnSynchronizedStationsChanged != null)
			this.OnSynchronizedStationsChanged();
	}

	public void onSynchronizedStationRemoved(StationController stationController, StationController synchronizedStation)
	{
		if (this.OnSynchronizedStationRemoved != null)
			this.OnSynchronizedStationRemoved(stationController, synchronizedStation);
		if (this.OnSynchronizedStationsChanged != null)
			this.OnSynchronizedStationsChanged();
	}

	/// <summary>
	/// Every change to safety goes through here, so the value is clamped to 0–1 before listeners
	/// read it.
	/// </summary>
	private void triggerOnSafetyChanged()
	{
		this.safety = Mathf.Clamp01(this.safety);
		this.OnSafetyChanged.raise();
	}

	/// <summary>
	/// The total number of synchronized station links across stations is capped at 4 and fed into a
	/// quadratic. x = 0 gives 1, 1 gives 1.05, 2 gives 1.085, 3 gives 1.105 and 4 gives 1.11, so
	/// the 1.15 cap is never reached.
	/// </summary>
	public virtual float getExcitementBonusMultiplier()
	{
		float multiplier = 1f;
		int synchronizedStations = 0;
		for (int index = 0; index < this.stationControllers.Count; ++index)
			synchronizedStations += this.stationControllers[index].getSynchronizedStationsCount();
		int x = Mathf.Clamp(synchronizedStations, 0, 4);
		return multiplier * Mathf.Clamp(-0.0075f * x * x + 0.0575f * x + 1f, 1f, 1.15f);
	}

	public virtual float getIntensityBonusMultiplier()
	{
		return 1f;
	}

	public virtual float getNauseaBonusMultiplier()
	{
		return 1f;
	}

	/// <summary>
	/// Base pull is excitement × 80, scaled from 0.8× to 1× by satisfaction. With more than 3 rides
	/// sharing this reference name (this one included), a quadratic penalty applies: 4 copies give
	/// 0.9, and 8 or more give about 0.667.
	/// </summary>
	public virtual float getAttractedGuests()
	{
		float attractedGuests = this.getExcitementRating() * 80f * Mathf.Lerp(0.8f, 1f, this.satisfactionRate);
		float sameTypeCount = 0.0f;
		string referenceName = this.getReferenceName();
		foreach (Attraction attraction in GameController.Instance.park.getAttractions())
		{
			if (attraction.getReferenceName() == referenceName)
				++sameTypeCount;
		}

		if ((double) sameTypeCount > 3.0)
		{
			float x = Mathf.Clamp(sameTypeCount, 3f, 8f);
			float duplicatePenalty = Mathf.Clamp01(0.00833333f * x * x - 0.158333f * x + 1.4f);
			attractedGuests *= duplicatePenalty;
		}

		return attractedGuests;
	}

	public virtual float getBaseMaintenanceCost(bool allowRecalculation)
	{
		return this.maintenanceCost;
	}

	/// <summary>
	/// Returns true when no station has an entrance at all; a single entrance on any station is
	/// enough to satisfy it.
	/// </summary>
	public virtual bool requiresEntrance()
	{
		foreach (StationController stationController in this.stationControllers)
		{
			if ((Object) stationController.getEntrance() != (Object) null)
				return false;
		}

		return true;
	}

	/// <summary>
	/// Returns true when no station has an exit; one exit anywhere satisfies it.
	/// </summary>
	public virtual bool requiresExit()
	{
		foreach (StationController stationController in this.stationControllers)
		{
			if ((Object) stationController.getExit() != (Object) null)
				return false;
		}

		return true;
	}

	/// <summary>
	/// Returns true as soon as any station lacks an entrance.
	/// </summary>
	public virtual bool canHaveAdditionalEntrance()
	{
		foreach (StationController stationController in this.stationControllers)
		{
			if ((Object) stationController.getEntrance() == (Object) null)
				return true;
		}

		return false;
	}

	public virtual bool canHaveAdditionalExit()
	{
		foreach (StationController stationController in this.stationControllers)
		{
			if ((Object) stationController.getExit() == (Object) null)
				return true;
		}

		return false;
	}

	/// <summary>
	/// Categories not found in researchCategoryTagAssoc fall back to COASTER.
	/// </summary>
	public ResearchCategoryType getResearchCategory()
	{
		if (!ResearchController.researchCategoryTagAssoc.ContainsKey(this.categoryTag))
			return ResearchCategoryType.COASTER;
		return ResearchController.researchCategoryTagAssoc[this.categoryTag];
	}

	public virtual string getResearchReferenceName()
	{
		return this.getReferenceName();
	}

	public virtual string getResearchName()
	{
		return this.getName();
	}

	public bool isResearchableInPark()
	{
		return DLC.isOwnedAndEnabledInCurrentPark(this.dlcID);
	}

	/// <summary>
	/// Base cost times the budget, cut to 10% while CLOSED. For example, base 100 with budget 1.5
	/// gives 150 when open and 15 when closed.
	/// </summary>
	public float getMaintenanceCost(bool allowRecalculation = true)
	{
		float cost = this.getBaseMaintenanceCost(allowRecalculation) * this.maintenanceBudget;
		if (this.state == State.CLOSED)
			cost *= 0.1f;
		return cost;
	}

	/// <summary>
	/// Outside a scenario, or in the scenario editor, only the base availability counts; inside a
	/// scenario the research must also be unlocked.
	/// </summary>
	public override bool isAvailable()
	{
		return base.isAvailable() && (GameController.Instance.park.scenario == null ||
		                              GameController.Instance.park.scenario.research.isUnlocked(
			                              this.getResearchReferenceName()) ||
		                              GameController.Instance.isInScenarioEditor);
	}

	/// <summary>
	/// A stop is needed only while the ride is not closed and not being edited, a storm is active,
	/// storms aren't allowed and rain protection is below 0.8.
	/// </summary>
	public bool needsToStopDueToThunderstorm()
	{
		return this.state != State.CLOSED && !this.isBeingEdited && GameController.Instance.park.weatherController.IsStorming &&
		       !this.canOperateDuringThunderstorms && (double) this.getRainProtection() < 0.800000011920929;
	}

	public virtual bool canLetMoreGuestsIn()
	{
		return !this.needsToStopDueToThunderstorm();
	}

	protected virtual bool keepRunningRideEmptyIfStopRequiredAsLongAsPeopleAreRiding()
	{
		return true;
	}

	/// <summary>
	/// Broken rides can't operate. During a storm stop the ride keeps running empty while anyone is
	/// still on it, unless a subclass turns that off by returning false from
	/// keepRunningRideEmptyIfStopRequiredAsLongAsPeopleAreRiding.
	/// </summary>
	public bool canCurrentlyNotOperate()
	{
		if (this.isBroken())
			return true;
		return this.needsToStopDueToThunderstorm() &&
		       (!this.keepRunningRideEmptyIfStopRequiredAsLongAsPeopleAreRiding() || !this.isAnyoneCurrentlyRiding());
	}

	/// <summary>
	/// Duplicates are ignored, so OnEntranceAdded fires once per distinct entrance.
	/// </summary>
	public virtual void onAddEntrance(Entrance entrance)
	{
		if (this.entrances.Contains(entrance))
			return;
		this.entrances.Add(entrance);
		if (this.OnEntranceAdded == null)
			return;
		this.OnEntranceAdded(entrance);
	}

	public virtual void onAddExit(Exit exit)
	{
		if (this.exits.Contains(exit))
			return;
		this.exits.Add(exit);
		if (this.OnExitAdded == null)
			return;
		this.OnExitAdded(exit);
	}

	/// <summary>
	/// OnEntranceRemoved fires only if the entrance was actually in the list.
	/// </summary>
	public virtual void onRemoveEntrance(Entrance entrance)
	{
		if (!this.entrances.Remove(entrance) || this.OnEntranceRemoved == null)
			return;
		this.OnEntranceRemoved(entrance);
	}

	public virtual void onRemoveExit(Exit exit)
	{
		if (!this.exits.Remove(exit) || this.OnExitRemoved == null)
			return;
		this.OnExitRemoved(exit);
	}

	/// <summary>
	/// Adding a guest already on the ride does nothing and raises no event; the lock guards the
	/// sorted list against concurrent scans.
	/// </summary>
	public void addGuestOnRide(Guest guest)
	{
		lock (this.guestsOnRide)
		{
			if (this.guestsOnRide.ContainsKey(guest.objectID))
				return;
			this.guestsOnRide.Add(guest.objectID, guest);
			this.OnGuestsOnRideChanged.raise();
		}
	}

	public void removeGuestOnRide(Guest guest)
	{
		lock (this.guestsOnRide)
		{
			if (!this.guestsOnRide.Remove(guest.objectID))
				return;
			this.OnGuestsOnRideChanged.raise();
		}
	}

	public int getGuestsOnRideCount()
	{
		return this.guestsOnRide.Count;
	}

	public IList<Guest> getGuestsOnRide()
	{
		return this.guestsOnRideReadOnly;
	}

	/// <summary>
	/// True only if some guest on the list is in OnAttractionBehaviour; guests still walking to a
	/// seat or to the exit do not count.
	/// </summary>
	public bool isAnyoneCurrentlyRiding()
	{
		lock (this.guestsOnRide)
		{
			foreach (Guest guest in (IEnumerable<Guest>)this.guestsOnRide.Values)
			{
				if (guest.currentBehaviour is OnAttractionBehaviour)
					return true;
			}

			return false;
		}
	}

	public override void onPositionedForPreview()
	{
		base.onPositionedForPreview();
		this.cachedTransform.syncRead(false);
	}

	/// <summary>
	/// Raises safety by a share of the gap to 1: 0.15 × average budget, reduced during a ride part
	/// shortage, times a timeliness factor. That factor is 1 when the time since inspection is at
	/// most the ideal interval and falls to 0 at 4× the ideal. For example, safety 0.6 with budget
	/// 1, inspected on time, becomes 0.6 + 0.4 × 0.15 = 0.66.
	/// </summary>
	public void repair()
	{
		float repairFraction = 0.15f;
		if (GameController.Instance.park.randomEventManager.ridePartShortageEvent.isActive)
			repairFraction *= GameController.Instance.park.randomEventManager.ridePartShortageEvent
				.maintenanceSafetyChangeReducment;
		this.safety += (float) (((1.0 - (double) this.safety) * ((double) repairFraction * (double) this.averageMaintenanceBudget)) *
		                        (double) Mathf.InverseLerp((float) ((double) this.idealMaintenanceInterval() * 4.0),
			                        this.idealMaintenanceInterval(),
			                        (float) (ParkInfo.ParkTime - this.lastInspectionTime)));
		this.triggerOnSafetyChanged();
		// Condition is set before lastInspectionTime changes, so the repair event chain still sees
		// the old inspection time.
		this.setCondition(Condition.OPERATIONAL);
		this.lastInspectionTime = ParkInfo.ParkTime;
		EventManager.Instance.RaiseOnAttractionRepaired(this);
	}

	/// <summary>
	/// Turns the armed reason into a real breakdown unless the ride is already broken; the pending
	/// reason is cleared in either case.
	/// </summary>
	protected void setBroken()
	{
		if (!this.isBroken() && this.nextBreakReason != BreakReason.NONE)
			this.setBroken(this.nextBreakReason);
		this.nextBreakReason = BreakReason.NONE;
	}

	public void setBroken(BreakReason breakReason)
	{
		this.breakReason = breakReason;
		this.setCondition(breakReason == BreakReason.CRASHED ? Condition.CRASHED : Condition.BROKEN);
	}

	/// <summary>
	/// Single entry point for condition changes; an unchanged condition returns early, so no side
	/// effect repeats.
	/// </summary>
	private void setCondition(Condition condition)
	{
		Condition previousCondition = this.condition;
		if (previousCondition == condition)
			return;
		this.condition = condition;
		// A crash also halves satisfaction and cuts safety to 75%, and onBreakDown below takes
		// more on top of that. For example, safety 0.8 drops to 0.6 and then to between 0.45 and
		// 0.525.
		if (condition == Condition.CRASHED)
		{
			this.lastCrashTime = ParkInfo.ParkTime;
			this.SatisfactionRate /= 2f;
			this.safety *= 0.75f;
			this.triggerOnSafetyChanged();
		}

		// After any break, safety and music react; on return to operational the breakdown clock
		// restarts.
		if (this.isBroken())
			this.onBreakDown();
		else
			this.resetBreakdownTimer();
		// OnRepaired, and through it the music pitch recovery, fires only on a move from broken or
		// crashed to operational.
		if (previousCondition != Condition.OPERATIONAL && condition == Condition.OPERATIONAL)
			this.OnRepaired.raise();
		this.onConditionChanged(previousCondition);
		this.OnConditionChanged.raise();
		this.updateRepairAttractionJob();
	}

	protected virtual void onConditionChanged(Condition previousCondition)
	{
	}

	/// <summary>
	/// Runs every eligible tick: it may schedule maintenance, then either arms a random breakdown
	/// once nextBreakdownTime has passed or keeps the repair job and its notifications up to date.
	/// </summary>
	private void maintenanceAndBreakdowns()
	{
		this.checkAddMaintainAttractionJob();
		if (!this.isBroken())
		{
			if (ParkInfo.ParkTime <= this.nextBreakdownTime)
				return;
			if (!this.isBroken())
				this.triggerRandomBreakdown();
			else
				this.resetBreakdownTimer();
		}
		else
			this.updateRepairAttractionJob();
	}

	/// <summary>
	/// Arms a reason and applies it at once, since the normal path only arms it.
	/// </summary>
	public void debugTriggerRandomBreakdown()
	{
		this.triggerRandomBreakdown();
		this.setBroken();
	}

	public void debugRepair()
	{
		this.setCondition(Condition.OPERATIONAL);
	}

	/// <summary>
	/// Restarts the clock first, so the next draw is rescheduled even if nothing is armed. It then
	/// does a weighted pick among the reasons allowed by possibleBreakReasons. For example, with
	/// weights 0.5 and 0.5 the draw is in 0–1, and a draw below the first allowed weight picks that
	/// reason. If no reason is allowed, the total is 0 and nextBreakReason stays as it was.
	/// </summary>
	protected virtual void triggerRandomBreakdown()
	{
		this.resetBreakdownTimer();
		Dictionary<BreakReason, float> randomBreakReasonProbabilities = this.getRandomBreakReasonProbabilities();
		if (randomBreakReasonProbabilities.Count <= 0)
			return;
		float totalProbability = 0.0f;
		foreach (KeyValuePair<BreakReason, float> keyValuePair in randomBreakReasonProbabilities)
		{
			if ((this.possibleBreakReasons & keyValuePair.Key) != BreakReason.NONE)
				totalProbability += keyValuePair.Value;
		}

		float draw = RandomGenerator.Instance().Range(0.0f, totalProbability);
		float cumulativeProbability = 0.0f;
		foreach (KeyValuePair<BreakReason, float> keyValuePair in randomBreakReasonProbabilities)
		{
			if ((this.possibleBreakReasons & keyValuePair.Key) != BreakReason.NONE)
			{
				cumulativeProbability += keyValuePair.Value;
				if ((double) draw < (double) cumulativeProbability)
				{
					this.nextBreakReason = keyValuePair.Key;
					break;
				}
			}
		}
	}

	/// <summary>
	/// The delay is a random term from Utility.expovariate (argument 1800–3600 by reliability ×
	/// safety) plus a floor that grows with the number of opened rides. For example, 10 opened
	/// rides give max(180, 5 × 60) = 300, while 6 or fewer give 180. A ride spawned less than 900
	/// ago that draws a delay under 900 gets 900 added.
	/// </summary>
	private void resetBreakdownTimer()
	{
		int seconds = (int)Utility.expovariate(Mathf.Lerp(1800f, 3600f, this.reliability * this.safety));
		int openedAttractions = 0;
		foreach (Attraction attraction in this.gameController.park.getAttractions())
		{
			if (attraction.isOpened())
				++openedAttractions;
		}

		int delay = seconds + Mathf.Max(180, (int)((float)openedAttractions / 2.0f * 60f));
		if (ParkInfo.ParkTime - this.spawnedAtTime < 15 * 60 && delay < 15 * 60)
			delay += 15 * 60;
		this.nextBreakdownTime = ParkInfo.ParkTime + delay;
	}

	/// <summary>
	/// Falls from 2700 for a just-spawned ride to 1200 once 14400 has passed since spawning. For
	/// example, at 7200 it is 1950.
	/// </summary>
	private float idealMaintenanceInterval()
	{
		return Mathf.Lerp(2700f, 1200f,
			Mathf.InverseLerp(0.0f, 14400f, (float) (ParkInfo.ParkTime - this.spawnedAtTime)));
	}

	/// <summary>
	/// Loses between 12.5% and 25% of current safety: the factor is at least 0.5, reaching 1 when
	/// the time since inspection is 4× the ideal interval. For example, safety 0.8 that is badly
	/// overdue drops to 0.6.
	/// </summary>
	private void onBreakDown()
	{
		this.startedRunningAtTime = 0.0;
		++this.breakdowns;
		this.safety -= this.safety * 0.25f *
		               Mathf.Max(0.5f, Mathf.InverseLerp(this.idealMaintenanceInterval(),
			               this.idealMaintenanceInterval() * 4f,
			               (float)(ParkInfo.ParkTime - this.lastInspectionTime)));
		this.triggerOnSafetyChanged();
		if (this.musicPitchChangeCoroutine != null)
			this.StopCoroutine(this.musicPitchChangeCoroutine);
		this.musicPitchChangeCoroutine = this.StartCoroutine(this.animateBreakDownMusicPitch());
	}

	/// <summary>
	/// First swings the pitch from 1 to 3 (1/3 for a control failure) over 0.25 seconds, then eases
	/// it to the held broken pitch, 0.5 (1.5 for a control failure), over 2 seconds.
	/// </summary>
	private IEnumerator animateBreakDownMusicPitch()
	{
		float pitchToStep1 = 3f;
		float pitchToStep2 = 0.5f;
		if (this.isBroken(Attraction.BreakReason.CONTROL_FAILURE))
		{
			pitchToStep1 = 0.333333343f;
			pitchToStep2 = 1.5f;
		}

		float progress = 0.0f;
		while ((double) progress < 1.0)
		{
			progress = Mathf.Clamp01(progress + Time.deltaTime * 4f);
			float pitch = Mathfx.Coserp(1f, pitchToStep1, progress);
			foreach (Jukebox.ISongInstance rideMusicInstance in this.rideMusicInstances)
			{
				if (rideMusicInstance != null)
					rideMusicInstance.setPitch(pitch);
			}

			yield return null;
		}

		progress = 0.0f;
		while ((double) progress < 1.0)
		{
			progress = Mathf.Clamp01(progress + Time.deltaTime / 2f);
			float pitch = Mathfx.Sinerp(pitchToStep1, pitchToStep2, progress);
			foreach (Jukebox.ISongInstance rideMusicInstance in this.rideMusicInstances)
			{
				if (rideMusicInstance != null)
					rideMusicInstance.setPitch(pitch);
			}

			yield return null;
		}
	}

	protected virtual void onRepaired()
	{
		if (this.musicPitchChangeCoroutine != null)
			this.StopCoroutine(this.musicPitchChangeCoroutine);
		this.musicPitchChangeCoroutine = this.StartCoroutine(this.animateRepairedMusicPitch());
	}

	/// <summary>
	/// Eases the pitch from the broken value back to 1 over 4 seconds. breakReason is not cleared
	/// on repair, so it still names the last failure here.
	/// </summary>
	private IEnumerator animateRepairedMusicPitch()
	{
		float fromPitch = 0.5f;
		if (this.breakReason == Attraction.BreakReason.CONTROL_FAILURE)
			fromPitch = 1.5f;
		float progress = 0.0f;
		while ((double) progress < 1.0)
		{
			progress = Mathf.Clamp01(progress + Time.deltaTime / 4f);
			float pitch = Mathfx.Hermite(fromPitch, 1f, progress);
			foreach (Jukebox.ISongInstance rideMusicInstance in this.rideMusicInstances)
			{
				if (rideMusicInstance != null)
					rideMusicInstance.setPitch(pitch);
			}

			yield return null;
		}
	}

	/// <summary>
	/// Broken rides get a repair job instead, so maintenance is only scheduled while the ride is
	/// operational and the interval has elapsed.
	/// </summary>
	private void checkAddMaintainAttractionJob()
	{
		if (ParkInfo.ParkTime - this.lastInspectionTime < this.maintenanceInterval || this.isBroken())
			return;
		this.scheduleMaintenance();
	}

	/// <summary>
	/// Adds a maintenance job only when neither a maintenance job nor a repair job exists. If a job
	/// already exists and the time since inspection is at least twice the interval, it notifies
	/// instead: with an interval of 2700, the notice starts at 90 minutes and repeats at most once
	/// every max(interval, 300).
	/// </summary>
	public void scheduleMaintenance()
	{
		if (this.getMaintainAttractionJob() == null && this.getRepairAttractionJob() == null)
		{
			MaintainAttractionJob job = new MaintainAttractionJob(this);
			this.gameController.park.jobAgency.addJob((Job) job);
			this.OnMaintainAttractionJobStarted.raise(job);
		}
		else
		{
			int minutesSinceInspection = Mathf.RoundToInt((ParkInfo.ParkTime - lastInspectionTime) / 60f);
			if (minutesSinceInspection >= maintenanceInterval * 2 / 60)
			{
				string id = GetInstanceID().ToString() + "_attraction_unmaintained";
				float cooldown = Mathf.Max(maintenanceInterval, 300);
				if (!NotificationBar.Instance.global.hasCooldownOn(id, cooldown))
				{
					NotificationBar.Instance.global.notify(id, cooldown,
						new Parkitect.UI.Notification(
							I18N.GetString("{0} has not been maintained for {1} minutes.",
								getCustomizedColorizedName(), minutesSinceInspection),
							GlobalStrings.ATTRACTION_MAKE_SURE_MECHANICS_CAN_REACH_EXIT,
							Parkitect.UI.Notification.Type.DEFAULT,
							getCameraFocusPoint()));
				}
			}
		}
	}

	/// <summary>
	/// Setters like this one skip equal values, so their change events fire only on real changes.
	/// </summary>
	public void setMaintenanceBudget(float maintenanceBudget)
	{
		if ((double) this.maintenanceBudget == (double) maintenanceBudget)
			return;
		this.maintenanceBudget = maintenanceBudget;
		if (this.OnMaintenanceBudgetChanged == null)
			return;
		this.OnMaintenanceBudgetChanged();
	}

	public void setMaintenanceInterval(int maintenanceInterval)
	{
		if (this.maintenanceInterval == maintenanceInterval)
			return;
		this.maintenanceInterval = maintenanceInterval;
		if (this.OnMaintenanceIntervalChanged == null)
			return;
		this.OnMaintenanceIntervalChanged();
	}

	public MaintainAttractionJob getMaintainAttractionJob()
	{
		return this.gameController.park.jobAgency.findJob<MaintainAttractionJob>(this);
	}

	public RepairAttractionJob getRepairAttractionJob()
	{
		return this.gameController.park.jobAgency.findJob<RepairAttractionJob>(this);
	}

	/// <summary>
	/// While broken, it cancels any maintenance job and makes sure there is a repair job. After 10
	/// minutes with the same job it posts a notification through the main thread queue, at most
	/// once per 600. Once the ride is operational again, all repair jobs for it are cancelled.
	/// </summary>
	private void updateRepairAttractionJob()
	{
		if (this.isBroken())
		{
			Job job = (Job) this.getMaintainAttractionJob();
			if (job != null)
				this.gameController.park.jobAgency.cancelJob(job);
			RepairAttractionJob repairAttractionJob = this.getRepairAttractionJob();
			if (repairAttractionJob == null)
			{
				this.gameController.park.jobAgency.addJob((Job) new RepairAttractionJob(this));
			}
			else
			{
				int brokenForMinutes =
					Mathf.RoundToInt((ParkInfo.ParkTime - repairAttractionJob.createdAtTime) / 60f);
				if (brokenForMinutes < 10)
					return;
				string id = this.instanceID + "_attraction_broken";
				if (NotificationBar.Instance.global.hasCooldownOn(id, 600))
					return;
				ExecuteOnMainThread.add<ActionTriggerGlobalNotification>().set(id,
					new Parkitect.UI.Notification(
						I18N.GetString("{0} has been broken for {1} minutes.", getCustomizedColorizedName(),
							brokenForMinutes),
						GlobalStrings.ATTRACTION_MAKE_SURE_MECHANICS_CAN_REACH_EXIT,
						Parkitect.UI.Notification.Type.BROKEN_RIDE,
						getCameraFocusPoint()));
			}
		}
		else
			this.gameController.park.jobAgency.cancelJobs<RepairAttractionJob>(this);
	}

	/// <summary>
	/// Stops the old instances before switching the name, so instances of the previous song are not
	/// left playing.
	/// </summary>
	public void setRideMusic(string rideMusicReferenceName)
	{
		if (this.rideMusicReferenceName == rideMusicReferenceName)
			return;
		this.stopRideMusic();
		this.rideMusicReferenceName = rideMusicReferenceName;
		this.startRideMusic();
		if (this.OnRideMusicChanged == null)
			return;
		this.OnRideMusicChanged();
	}

	public void setRideMusicVolume(float rideMusicVolume)
	{
		if ((double) this.rideMusicVolume == (double) rideMusicVolume)
			return;
		this.rideMusicVolume = rideMusicVolume;
		this.updateRideMusicVolume();
		if (this.OnRideMusicVolumeChanged == null)
			return;
		this.OnRideMusicVolumeChanged();
	}

	private void updateRideMusicVolume()
	{
		foreach (Jukebox.ISongInstance rideMusicInstance in this.rideMusicInstances)
		{
			if (rideMusicInstance != null)
				rideMusicInstance.setVolume(this.rideMusicVolume);
		}
	}

	/// <summary>
	/// Does nothing while CLOSED. A FlatRide plays from its own transform, other rides from each
	/// station entrance. If the ride is already broken, the held broken pitch is applied at once,
	/// so a restart doesn't play at normal pitch.
	/// </summary>
	protected void startRideMusic()
	{
		if (this.state == State.CLOSED)
			return;
		Jukebox.IPlayableSong song = ScriptableSingleton<SoundAssetManager>.Instance.rideJukebox.getSong(this.rideMusicReferenceName);
		if (song == null)
		{
			// An unknown song clears the reference outside multiplayer; in multiplayer the name is
			// kept as it is.
			if (!CommandController.Instance.isInMultiplayerMode())
				this.rideMusicReferenceName = (string)null;
		}
		else
		{
			if (this is FlatRide)
				this.rideMusicInstances.Add(song.play(this.transform));
			else
			{
				for (int index = 0; index < this.stationControllers.Count; ++index)
				{
					Entrance entrance = this.stationControllers[index].getEntrance();
					if (!((Object) entrance == (Object) null))
						this.rideMusicInstances.Add(song.play(entrance.transform));
				}
			}

			this.updateRideMusicVolume();
			if (!this.isBroken())
				return;
			float brokenPitch = 0.5f;
			if (this.breakReason == Attraction.BreakReason.CONTROL_FAILURE)
				brokenPitch = 1.5f;
			foreach (Jukebox.ISongInstance rideMusicInstance in this.rideMusicInstances)
			{
				if (rideMusicInstance != null)
					rideMusicInstance.setPitch(brokenPitch);
			}
		}
	}

	/// <summary>
	/// Clearing the list after stopping means a later startRideMusic begins with fresh instances.
	/// </summary>
	protected void stopRideMusic()
	{
		foreach (Jukebox.ISongInstance rideMusicInstance in this.rideMusicInstances)
		{
			if (rideMusicInstance != null)
				rideMusicInstance.stop();
		}

		this.rideMusicInstances.Clear();
	}

	/// <summary>
	/// Fails with a localized message when no station has an entrance, or otherwise when no station
	/// has an exit; subclasses can add further checks.
	/// </summary>
	public virtual bool canOpen(out string errorMessage)
	{
		errorMessage = "";
		if (this.requiresEntrance())
		{
			errorMessage = I18N.GetString("This attraction needs additional entrances.");
			return false;
		}

		if (!this.requiresExit())
			return true;
		errorMessage = I18N.GetString("This attraction needs additional exits.");
		return false;
	}

	public virtual void onOpenByPlayerFailed()
	{
		this.OnOpenFailed.raise();
	}

	public bool isOpened()
	{
		return this.state == State.OPENED;
	}

	public bool isClosed()
	{
		return this.state == State.CLOSED;
	}

	/// <summary>
	/// Requires at least one station, an entrance and an exit somewhere, the OPENED state and an
	/// operational condition.
	/// </summary>
	public bool isOperational()
	{
		return this.getStationControllers().Count > 0 && (!this.requiresEntrance() && !this.requiresExit()) &&
		       (this.isOpened() && !this.isBroken());
	}

	/// <summary>
	/// When the park is closed and sending guests home, only transport rides keep accepting queues.
	/// </summary>
	public bool queueCanBeEntered()
	{
		return (!gameController.park.isClosedSendGuestsHome() || canBeUsedForTransportation()) && isOperational();
	}

	public void updateQueueCanBeEnteredThisNetworkTick()
	{
		this.canEnterQueueThisNetworkTick = this.queueCanBeEntered();
	}

	/// <summary>
	/// In multiplayer it returns the value cached by updateQueueCanBeEnteredThisNetworkTick, so the
	/// answer stays fixed until the next update; in single player it is computed live.
	/// </summary>
	public bool queueCanBeEnteredThisNetworkTick()
	{
		if (CommandController.Instance.isInMultiplayerMode())
			return this.canEnterQueueThisNetworkTick;
		return this.queueCanBeEntered();
	}

	public override bool canBeSelected()
	{
		return base.canBeSelected() && !this.gameController.park.hideAttractionsEnabled;
	}

	public virtual bool canBeUsedForTransportation()
	{
		return false;
	}

	public void setEntranceFee(float entranceFee)
	{
		if ((double) this.entranceFee == (double) entranceFee)
			return;
		this.entranceFee = entranceFee;
		if (this.OnEntranceFeeChanged == null)
			return;
		this.OnEntranceFeeChanged();
	}

	/// <summary>
	/// Equal states return early. Otherwise it plays the UI sound, resets stations unless the ride
	/// is closing or leaving TESTING, and starts or stops music on moves into or out of CLOSED.
	/// Opening restarts the inspection and breakdown clocks, while any other state removes riders
	/// and tells stations the ride closed. It then updates the lights and raises OnStateChanged
	/// with the previous state. Happy bots are added on entering TESTING and removed on leaving it.
	/// </summary>
	public void setState(Attraction.State newState)
	{
		if (this.state == newState)
			return;
		Attraction.State state = this.state;
		this.state = newState;
		switch (this.state)
		{
			case Attraction.State.CLOSED:
				ScriptableSingleton<SoundAssetManager>.Instance.uiRideClose.play2D();
				break;
			case Attraction.State.TESTING:
				ScriptableSingleton<SoundAssetManager>.Instance.uiRideTest.play2D();
				break;
			case Attraction.State.OPENED:
				ScriptableSingleton<SoundAssetManager>.Instance.uiRideOpen.play2D();
				break;
		}

		if (this.state != Attraction.State.CLOSED && state != Attraction.State.TESTING)
		{
			for (int index = 0; index < this.stationControllers.Count; ++index)
				this.stationControllers[index].reset();
		}

		if (this.state == Attraction.State.CLOSED)
			this.stopRideMusic();
		else if (state == Attraction.State.CLOSED)
			this.startRideMusic();
		if (this.state == Attraction.State.OPENED)
		{
			this.lastInspectionTime = ParkInfo.ParkTime;
			this.resetBreakdownTimer();
		}
		else
		{
			this.removeGuestsFromRide(true);
			for (int index = 0; index < this.stationControllers.Count; ++index)
				this.stationControllers[index].onAttractionClosed();
		}

		this.updateLightEffectsState();
		this.OnStateChanged.raise(state);
		if (this.state == Attraction.State.TESTING)
		{
			this.addHappyBots();
		}
		else
		{
			if (state != Attraction.State.TESTING)
				return;
			this.removeHappyBots();
		}
	}

	/// <summary>
	/// Teleports every rider to 0.55 in front of the first station exit found, facing along its
	/// path direction. With no exit anywhere it falls back to the first park spawn with identity
	/// rotation. The loop runs backwards because removeGuestOnRide shrinks the sorted list during
	/// the loop.
	/// </summary>
	private void removeGuestsFromRide(bool unparentImmediately = false)
	{
		if (this.guestsOnRide.Count <= 0)
			return;
		Vector3 position = Vector3.zero;
		Quaternion rotation = Quaternion.identity;
		bool foundExit = false;
		for (int index = 0; index < this.stationControllers.Count; ++index)
		{
			Exit exit = this.stationControllers[index].getExit();
			if (!((Object) exit == (Object) null))
			{
				position = exit.centerPosition + exit.getPathDirection() * 0.55f;
				rotation = Quaternion.LookRotation(exit.getPathDirection());
				foundExit = true;
				break;
			}
		}

		if (!foundExit)
		{
			Debug.LogWarning((object)"Ride has no exit that the guests on the ride could be teleported to! Teleporting to spawn.");
			position = this.gameController.park.getSpawns()[0].centerPosition;
		}
		for (int index = this.guestsOnRide.Count - 1; index >= 0; --index)
		{
			Guest guest = this.guestsOnRide.Values[index];
			this.removeGuestOnRide(guest);
			if (!((Object) guest == (Object) null) && !guest.hasBeenKilled)
			{
				if (unparentImmediately)
					guest.transform.parent = (Transform) null;
				guest.teleportToPosition(position, new Quaternion?(rotation));
			}
		}
	}

	/// <summary>
	/// A broken state wins over the open/testing/closed label and includes the localized break
	/// reason.
	/// </summary>
	public string getStateDescription()
	{
		if (this.isBroken())
			return I18N.GetString("Broken ({0})", (object) this.getBreakReason());
		if (this.state == State.OPENED)
			return I18N.GetString("Opened");
		return this.state == State.TESTING ? I18N.GetString("Testing") : I18N.GetString("Closed");
	}

	/// <summary>
	/// Every child light effect is on in any state except CLOSED.
	/// </summary>
	protected virtual void updateLightEffectsState()
	{
		foreach (ILightEffect componentsInChild in this.GetComponentsInChildren<ILightEffect>())
			componentsInChild.setEnabled(this.state != State.CLOSED);
	}

	public string getBreakReason()
	{
		string str = I18N.GetString("Unknown");
		Attraction.breakReasonDescriptions.TryGetValue(this.breakReason, out str);
		return str;
	}

	/// <summary>
	/// Raising the minimum above the maximum pulls the maximum up to match. For example, with max
	/// 30, setting min 40 makes max 40, and the nested setter stops at once because 40 ≥ 40.
	/// </summary>
	public void setMinimumWaitTime(int minimumWaitTime)
	{
		if (this.minimumWaitTime == minimumWaitTime)
			return;
		this.minimumWaitTime = minimumWaitTime;
		if (this.OnMinimumWaitTimeChanged != null)
			this.OnMinimumWaitTimeChanged();
		if (minimumWaitTime <= this.maximumWaitTime)
			return;
		this.setMaximumWaitTime(minimumWaitTime);
	}

	/// <summary>
	/// Lowering the maximum below the minimum pulls the minimum down to match, so the pair never
	/// ends with min &gt; max.
	/// </summary>
	public void setMaximumWaitTime(int maximumWaitTime)
	{
		if (this.maximumWaitTime == maximumWaitTime)
			return;
		this.maximumWaitTime = maximumWaitTime;
		if (this.OnMaximumWaitTimeChanged != null)
			this.OnMaximumWaitTimeChanged();
		if (maximumWaitTime >= this.minimumWaitTime)
			return;
		this.setMinimumWaitTime(maximumWaitTime);
	}

	public void setFillAmountWait(Attraction.FillAmountWait fillAmountWait)
	{
		if (this.fillAmountWait == fillAmountWait)
			return;
		this.fillAmountWait = fillAmountWait;
		if (this.OnFillAmountChanged == null)
			return;
		this.OnFillAmountChanged();
	}

	/// <summary>
	/// True if any rider is walking to the exit of the station whose exit is the given one.
	/// </summary>
	public bool guestsAreWalkingToExit(Exit exit)
	{
		lock (this.guestsOnRide)
		{
			foreach (Guest guest in (IEnumerable<Guest>)this.guestsOnRide.Values)
			{
				if (!((Object) guest == (Object) null) &&
				    guest.currentBehaviour is WalkToAttractionExitBehaviour &&
				    !((Object) (guest.currentBehaviour as WalkToAttractionExitBehaviour).stationController.getExit() !=
				      (Object) exit))
					return true;
			}

			return false;
		}
	}

	/// <summary>
	/// False while any rider is still walking to a seat at this station; riders of other stations
	/// are ignored.
	/// </summary>
	public bool allGuestsSitting(StationController stationController)
	{
		lock (this.guestsOnRide)
		{
			foreach (Guest guest in (IEnumerable<Guest>)this.guestsOnRide.Values)
			{
				if (!((Object) guest == (Object) null) && guest.currentBehaviour is WalkToSeatBehaviour &&
				    (object) (guest.currentBehaviour as WalkToSeatBehaviour).StationController == (object) stationController)
					return false;
			}

			return true;
		}
	}

	public bool isBroken()
	{
		return this.condition != Condition.OPERATIONAL;
	}

	public bool isBroken(Attraction.BreakReason breakReason)
	{
		return this.isBroken() && this.breakReason == breakReason;
	}

	/// <summary>
	/// Subclasses call this at the moment a given failure would matter: if it is the armed reason,
	/// the ride breaks now. The result tells whether the ride is broken for that reason.
	/// </summary>
	public bool triggerIsBroken(Attraction.BreakReason breakReason)
	{
		if (this.nextBreakReason == breakReason)
			this.setBroken();
		return this.isBroken(breakReason);
	}

	public Condition getCondition()
	{
		return this.condition;
	}

	/// <summary>
	/// Access starts through a command rather than directly, and the local event fires right after
	/// the command is queued.
	/// </summary>
	public virtual void onStartEditing()
	{
		CommandController.Instance.addCommand<StartAccessBehaviourCommand>(new StartAccessBehaviourCommand(this));
		if (this.OnStartEditing == null)
			return;
		this.OnStartEditing();
	}

	public virtual void onStopEditing()
	{
		CommandController.Instance.addCommand<StopAccessBehaviourCommand>(new StopAccessBehaviourCommand(this));
		if (this.OnStopEditing == null)
			return;
		this.OnStopEditing();
	}

	protected virtual void onStartRideCycle()
	{
		if (this.OnStartRideCycle == null)
			return;
		this.OnStartRideCycle();
	}

	protected virtual void onStopRideCycle()
	{
	}

	public virtual void onStartRide()
	{
		if (this.OnStartRide == null)
			return;
		this.OnStartRide();
	}

	/// <summary>
	/// New stations are initialized as not deserialized and renumbered, so stationIndex keeps
	/// matching list position.
	/// </summary>
	public void addStationController(StationController stationController)
	{
		this.stationControllers.Add(stationController);
		stationController.initialize(this, false, null);
		this.updateStationControllerNumbers();
	}

	/// <summary>
	/// Synchronization links are removed first so no other station keeps a link to the removed one.
	/// </summary>
	public void removeStationController(StationController stationController)
	{
		stationController.removeAllSynchronizedStations();
		this.stationControllers.Remove(stationController);
		this.updateStationControllerNumbers();
	}

	private void updateStationControllerNumbers()
	{
		for (int index = 0; index < this.stationControllers.Count; ++index)
			this.stationControllers[index].stationIndex = index;
	}

	public void setCustomizedName(string attractionName)
	{
		this.customizedName = attractionName;
		this.__customizedColorizedName = (string) null;
		if (this.OnCustomizedNameChanged == null)
			return;
		this.OnCustomizedNameChanged();
	}

	public string getCustomizedName()
	{
		return this.customizedName != null ? this.customizedName : this.getName();
	}

	/// <summary>
	/// Built once and cached until the name changes; the link id is the cached instanceID.
	/// </summary>
	public string getCustomizedColorizedName()
	{
		if (this.__customizedColorizedName == null)
			this.__customizedColorizedName = "<color=#3e9cf9><link=\"" + (object) this.instanceID + "\">" +
			                                 this.getCustomizedName() + "</link></color>";
		return this.__customizedColorizedName;
	}

	public string getAdvertisedObjectName(bool customizedName = true)
	{
		if (!customizedName)
			return this.getName();
		return this.getCustomizedName();
	}

	public event EventHandlers.OnCustomizedNameChangedHandler OnCustomizedNameChanged;

	public override bool onOpenInfoWindow()
	{
		Parkitect.UI.UIWindowsController.Instance
			.spawnWindowFromPrefab<Parkitect.UI.AttractionInfoWindow>(ScriptableSingleton<UIAssetManager>.Instance
				.attractionInfoWindowGO, this)
			.setObject(this);
		return true;
	}

	/// <summary>
	/// The base settings panel always goes first under UNSORTED; each visible setting then adds its
	/// UI to its own group's list, which is created on demand.
	/// </summary>
	public virtual Dictionary<Attraction.PanelGroup, List<RectTransform>> getSettingsUIPanels()
	{
		Dictionary<Attraction.PanelGroup, List<RectTransform>> panelsByGroup =
			new Dictionary<Attraction.PanelGroup, List<RectTransform>>();
		panelsByGroup[Attraction.PanelGroup.UNSORTED] = new List<RectTransform>();
		panelsByGroup[Attraction.PanelGroup.UNSORTED].Add(
			GameObject.Instantiate<RectTransform>(ScriptableSingleton<UIAssetManager>.Instance
				.attractionSettingsPanelGO));
		foreach (AttractionSetting attractionSetting in this.attractionSettings)
		{
			if (attractionSetting.isVisible())
			{
				List<RectTransform> rectTransformList;
				if (!panelsByGroup.TryGetValue(attractionSetting.panelGroup, out rectTransformList))
				{
					rectTransformList = new List<RectTransform>();
					panelsByGroup[attractionSetting.panelGroup] = rectTransformList;
				}

				rectTransformList.Add(attractionSetting.instantiateUI());
			}
		}

		return panelsByGroup;
	}

	public virtual List<RectTransform> getStatsUIPanels()
	{
		return new List<RectTransform>()
		{
			GameObject.Instantiate<RectTransform>(ScriptableSingleton<UIAssetManager>.Instance
				.attractionTestResultsPanelGO),
			GameObject.Instantiate<RectTransform>(ScriptableSingleton<UIAssetManager>.Instance
				.attractionStatsPanelGO),
			GameObject.Instantiate<RectTransform>(ScriptableSingleton<UIAssetManager>.Instance
				.attractionFinancePanelGO)
		};
	}

	/// <summary>
	/// Guests near the front of the queue get extra patience: position 0 gets half of
	/// PERSON_MAX_QUEUE_WAIT_TIME, shrinking to 0 at queue length / 4 × intensity match. For
	/// example, with 40 queued and a match of 1, position 5 gets a quarter. The total is then
	/// scaled by match and patience, raised by up to 25% if an entertainer influenced the guest
	/// within the last 60, and kept at least PERSON_MIN_QUEUE_WAIT_TIME.
	/// </summary>
	public float calculateMaxQueueingTime(Guest guest, StationController stationController)
	{
		float intensityMatch = this.calculateIntensityBracketMatch(guest);
		float maxWaitTime = Global.PERSON_MAX_QUEUE_WAIT_TIME;
		int positionInQueue = stationController.getPositionInQueue(guest);
		if (positionInQueue >= 0)
		{
			float frontOfQueueBonus = Mathf.Lerp(0.0f, Global.PERSON_MAX_QUEUE_WAIT_TIME / 2f, Mathf.InverseLerp(
				(float) stationController.getQueueingGuestsCount() / 4f * intensityMatch, 0.0f,
				(float) positionInQueue));
			maxWaitTime += frontOfQueueBonus;
		}

		return Mathf.Max(Global.PERSON_MIN_QUEUE_WAIT_TIME, maxWaitTime * intensityMatch * guest.getPatienceMultiplicator() *
		                                                    Mathf.Lerp(1f, 1.25f,
			                                                    Mathf.InverseLerp(60f, 0.0f,
				                                                    (float) (ParkInfo.ParkTime -
				                                                             guest.lastEntertainerInfluenceTime))));
	}

	/// <summary>
	/// Starts from the higher of excitement and intensity match / 4 and applies factors in turn:
	/// time since the rider's last ride visit (up to 1.5×), novelty for rides spawned within the
	/// last 900 (up to 1.25×), and safety and satisfaction, which novelty softens. Repeat visits
	/// and recovery time, a first-visit bonus, music, campaigns and events follow, then a clamp to
	/// 1. Intensity fit (0.25×–1.75×), rain and temperature come last, with a final clamp to 0–1.
	/// </summary>
	public virtual float gaugeInterest(IAttractionRider attractionRider)
	{
		float intensityMatch = calculateIntensityBracketMatch(attractionRider);
		float interest = Mathf.Max(getExcitementRating(), intensityMatch / 4f);
		interest *= Mathf.Lerp(1f, 1.5f, attractionRider.getTimeSinceLastRideVisit() / 540f);
		float t = Mathf.InverseLerp(900f, 0.0f,
			(float)(ParkInfo.ParkTime - spawnedAtTime));
		interest *= Mathf.Lerp(1f, 1.25f, t);
		// Above 0.5 satisfaction the factor comes from Utility.normalizedSigmoid; at or below 0.5
		// it rises linearly from 0.2 to 1.
		float satisfactionFactor = (double) satisfactionRate > 0.5f
			? Utility.normalizedSigmoid(0.0f, 1f, satisfactionRate)
			: Mathf.Lerp(0.2f, 1f, satisfactionRate);
		float safetyFactor = Mathf.Lerp(0.15f, 1f, safety) * satisfactionFactor;
		interest *= Mathf.Lerp(safetyFactor, 1f, t);
		int previousVisits;
		int timeLastVisited;
		attractionRider.getPreviousVisitsInfo(this, out previousVisits, out timeLastVisited);
		// Repeat-visit decay: 0 visits give 1, 1 gives 0.833, 3 gives 0.55, 6 gives 0.25 and 9
		// gives 0.1; above 9 it is fixed at 0.1. Favourite rides get the value doubled, up to 1.
		var repeatVisitFactor = Mathf.Clamp01(0.00833333f * Mathf.Pow(previousVisits, 2) - 0.175f * previousVisits + 1f);
		if (previousVisits > 9)
			repeatVisitFactor = 0.1f;
		if (attractionRider.getFavoriteAttraction() == this)
			repeatVisitFactor = Mathf.Clamp01(2f * repeatVisitFactor);
		// Interest recovers with minutes since the last visit, counted more slowly for dull rides.
		// For example, 20 minutes at full interest give 0.149 + 0.506 ≈ 0.655, and about 27
		// minutes reach 1. The better of recovery and repeat-visit decay applies.
		float recoveryMinutes = (ParkInfo.ParkTime - timeLastVisited) / 60.0f * Mathf.Lerp(0.5f, 1f, interest);
		float recoveryFactor = Mathf.Clamp01(0.000372024f * Mathf.Pow(recoveryMinutes, 2f) + 0.0252976f * recoveryMinutes);
		interest *= Mathf.Max(repeatVisitFactor, recoveryFactor);
		// First-visit bonus: 0 visits give ×1.75, 1 gives ×1.625, 2 gives ×1.375 and 3 or more
		// give ×1.
		float firstVisitBonus = Mathf.Clamp01(-0.0833333f * previousVisits * previousVisits -
		                           0.0833333f * previousVisits + 1f);
		interest *= Mathf.Lerp(1f, 1.75f, firstVisitBonus);
		// The 0.1 floor is applied before the clamp, so even a stale ride keeps some pull before
		// intensity and weather scaling.
		var boostedInterest = Mathf.Max(0.1f, interest);
		if (rideMusicReferenceName != null)
			boostedInterest *= 1.05f;
		if (GameController.Instance != null && GameController.Instance.park != null)
		{
			boostedInterest *= GameController.Instance.park.getExtraCampaignInterestMultiplier(this,
				attractionRider as Person);
			if (GameController.Instance.park.randomEventManager.attractionBoostEvent.isAttraction(this))
				boostedInterest *= GameController.Instance.park.randomEventManager.attractionBoostEvent.interestIncrease;
		}

		var clampedInterest = Mathf.Clamp01(boostedInterest);
		float intensityFactor = Mathf.Lerp(0.25f, 1.75f, intensityMatch);
		var finalInterest = clampedInterest * intensityFactor;
		if (GameController.Instance != null && attractionRider.getIsWeatherRelevant())
		{
			finalInterest = Mathf.Clamp01(finalInterest);
			if (GameController.Instance.park.weatherController.IsRaining)
				finalInterest *= Mathf.Lerp(0.1f, 3f, getRainProtection());
			if (temperaturePreference != TemperaturePreference.NONE)
			{
				// With penalizeMiss the temperature factor runs from 0.4× to 1.6×, otherwise from
				// 1× to 1.25×. The fit is cubed first, so for example a fit of 0.5 lands only
				// 12.5% of the way.
				float minTemperatureFactor = temperaturePreferencePenalizeMiss ? 0.4f : 1f;
				float maxTemperatureFactor = temperaturePreferencePenalizeMiss ? 1.6f : 1.25f;
				float temperaturePreferenceFit = Utility.getTemperaturePreferenceFit(temperaturePreference);
				finalInterest *= Mathf.Lerp(minTemperatureFactor, maxTemperatureFactor,
					temperaturePreferenceFit * temperaturePreferenceFit * temperaturePreferenceFit);
			}
		}

		return Mathf.Clamp01(finalInterest);
	}

	/// <summary>
	/// Returns 1 inside the rider's intensity range; outside it, exp(−15·d²), where d is the
	/// distance to the nearer bound. For example, d = 0.2 gives about 0.55 and d = 0.5 about 0.024.
	/// While stats are outdated it returns at least 0.6.
	/// </summary>
	public float calculateIntensityBracketMatch(IAttractionRider attractionRider)
	{
		if (Global.GUESTS_LIKE_EVERY_RIDE)
			return 1f;
		float intensityRating = this.getIntensityRating();
		if ((double) intensityRating >= (double) attractionRider.getMinIntensity() &&
		    (double) intensityRating <= (double) attractionRider.getMaxIntensity())
			return 1f;
		float belowMin = attractionRider.getMinIntensity() - intensityRating;
		float aboveMax = intensityRating - attractionRider.getMaxIntensity();
		float intensityDistance = 0.0f;
		if ((double) belowMin > 0.0)
			intensityDistance = Mathf.Max(intensityDistance, belowMin);
		if ((double) aboveMax > 0.0)
			intensityDistance = Mathf.Max(intensityDistance, aboveMax);
		float match = Mathf.Exp(-15f * intensityDistance * intensityDistance);
		if (this.statsAreOutdated)
			match = Mathf.Max(0.6f, match);
		return match;
	}

	/// <summary>
	/// Price a rider will accept: excitement (at least 0.5 while stats are outdated) × 16 × an
	/// interest factor running from 0.25 at 0 through 1 at 0.5 to 1.25 at 1 × generosity. For
	/// example, excitement 0.5 and interest 0.75 give 0.5 × 16 × 1.125 = 9 before generosity.
	/// </summary>
	public float calculateValueFor(IAttractionRider attractionRider)
	{
		float excitementRating = this.getExcitementRating();
		if (this.statsAreOutdated)
			excitementRating = Mathf.Max(0.5f, excitementRating);
		float interest = this.gaugeInterest(attractionRider);
		float interestFactor = 1f;
		interestFactor = ((double) interest <= 0.5
			? Mathf.Lerp(0.25f, 1f, interest * 2f)
			: Mathf.Lerp(1f, 1.25f, (interest - 0.5f) * 2f));
		return excitementRating * 16f * interestFactor * attractionRider.getGenerosityMultiplicator();
	}

	public float calculateValueFor(Person person)
	{
		return this.calculateValueFor((IAttractionRider) person);
	}

	/// <summary>
	/// Exponential moving average with 5% weight per rating: 0.5 rated 1 becomes 0.525. NaN ratings
	/// are logged and ignored, and other ratings are clamped to 0–1 first.
	/// </summary>
	public void receiveRating(float satisfaction)
	{
		if (float.IsNaN(satisfaction))
		{
			Debug.LogError((object) ("Trying to rate attraction " + this.getCustomizedName() + " (" + this.getName() +
			                         ") with NaN!"));
		}
		else
			this.SatisfactionRate = (float) ((double) this.satisfactionRate * 0.949999988079071 +
			                                 (double) Mathf.Clamp(satisfaction, 0.0f, 1f) * 0.0500000007450581);
	}

	public float getSatisfactionRate()
	{
		return this.satisfactionRate;
	}

	public int getQueueingGuestsCount()
	{
		int queueingGuests = 0;
		for (int index = 0; index < this.stationControllers.Count; ++index)
			queueingGuests += this.stationControllers[index].getQueueingGuestsCount();
		return queueingGuests;
	}

	public void onGuestEntered(Guest guest)
	{
		this.increaseCustomersCount();
		this.OnGuestEntered.raise(guest);
		EventManager.Instance.RaiseOnGuestEnteredAttraction(guest, this);
	}

	public void onGuestReject()
	{
		++this.missedCustomersCurrentMonthCount;
	}

	public void onGuestLeft(Guest guest)
	{
		this.OnGuestLeft.raise(guest);
		EventManager.Instance.RaiseOnGuestLeftAttraction(guest, this);
	}

	/// <summary>
	/// Monthly rollover: the current counts become last month's and are reset to 0, and a listener
	/// event follows each pair.
	/// </summary>
	public void updateCustomersCount()
	{
		this.missedCustomersLastMonthCount = this.missedCustomersCurrentMonthCount;
		this.missedCustomersCurrentMonthCount = 0;
		this.OnMissedCustomersLastMonthCountChanged.raise();
		this.customersLastMonthCount = this.customersCurrentMonthCount;
		this.customersCurrentMonthCount = 0;
		this.OnCustomersLastMonthCountChanged.raise();
	}

	public void increaseCustomersCount()
	{
		++this.customersCount;
		++this.customersCurrentMonthCount;
		this.OnCustomersCountChanged.raise();
	}

	/// <summary>
	/// Each setting receives its index in the list, and any change to its value marks the stats
	/// outdated.
	/// </summary>
	protected void addAttractionSetting(AttractionSetting attractionSetting)
	{
		this.attractionSettings.Add(attractionSetting);
		attractionSetting.onAddedToAttraction((Attraction) this, this.attractionSettings.Count - 1);
		attractionSetting.OnValueChanged += new AttractionSetting.OnValueChangedHandler(this.onAttractionSettingChanged);
	}

	public ReadOnlyCollection<AttractionSetting> getAttractionSettings()
	{
		return this.attractionSettingsReadOnly;
	}

	private void onAttractionSettingChanged()
	{
		this.statsAreOutdated = true;
	}

	protected virtual Vector3 getFallbackCameraFocusPoint()
	{
		return this.cachedTransform.position;
	}

	/// <summary>
	/// Focuses on the first station entrance found, otherwise on the subclass fallback, which by
	/// default is the attraction's cached position.
	/// </summary>
	public virtual Vector3 getCameraFocusPoint()
	{
		for (int index = 0; index < this.stationControllers.Count; ++index)
		{
			if ((Object) this.stationControllers[index].getEntrance() != (Object) null)
				return this.stationControllers[index].getEntrance().centerPosition;
		}

		return this.getFallbackCameraFocusPoint();
	}

	public virtual void followCamera()
	{
		GameController.Instance.cameraController.panTo(this.getCameraFocusPoint(), false);
	}

	/// <summary>
	/// ANY_NOT_EMPTY uses a tiny positive fraction to tell it apart from ANY's 0; unknown values
	/// fall back to 0.
	/// </summary>
	public float getFillAmountWaitPercentage()
	{
		switch (this.fillAmountWait)
		{
			case Attraction.FillAmountWait.ANY:
				return 0.0f;
			case Attraction.FillAmountWait.ANY_NOT_EMPTY:
				return 0.0001f;
			case Attraction.FillAmountWait.HALF:
				return 0.5f;
			case Attraction.FillAmountWait.FULL:
				return 1f;
			default:
				return 0.0f;
		}
	}

	/// <summary>
	/// Weekly moving average, with 4% weight for the current budget; repair uses this average
	/// rather than the current budget.
	/// </summary>
	private void updateBudgetAverage(int week)
	{
		this.averageMaintenanceBudget = this.averageMaintenanceBudget * 0.96f + this.maintenanceBudget * 0.04f;
	}

	public virtual float getDecoResultScore()
	{
		return (float) ((double) this.decoAttractionScore * 0.75 + (double) this.decoQueueScore * 0.25);
	}

	/// <summary>
	/// Running totals kept by addTransaction alongside the history; expenses accumulate as negative
	/// numbers.
	/// </summary>
	[Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	private double totalExpenses;

	[Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	private double totalRevenue;

	/// <summary>
	/// Amounts above 0 count as revenue, and 0 or negative amounts go to expenses; every amount is
	/// also added to the history.
	/// </summary>
	public void addTransaction(float amount)
	{
		if ((double) amount > 0.0)
			this.totalRevenue += (double) amount;
		else
			this.totalExpenses += (double) amount;
		this.transactionHistories.addTransaction(amount);
	}

	/// <summary>
	/// Yields the base strings first and then the description.
	/// </summary>
	public override IEnumerable<object> extractString()
	{
		foreach (object obj in base.extractString())
			yield return obj;
		yield return (object) this.description;
	}

	public virtual bool canBeStruckByLightning()
	{
		return this.canBreakDown();
	}

	/// <summary>
	/// Default weights, 0.5 each for the two restraint failures; subclasses add their own reasons,
	/// which are still filtered by possibleBreakReasons.
	/// </summary>
	public virtual Dictionary<Attraction.BreakReason, float> getRandomBreakReasonProbabilities()
	{
		return new Dictionary<Attraction.BreakReason, float>()
		{
			{
				Attraction.BreakReason.RESTRAINTS_STUCK_OPEN,
				0.5f
			},
			{
				Attraction.BreakReason.RESTRAINTS_STUCK_CLOSED,
				0.5f
			}
		};
	}

	[Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	public int vouchersRedeemed { get; private set; }

	public void incrementVouchersRedeemed()
	{
		++vouchersRedeemed;
	}

	/// <summary>
	/// After the base class loads values, older save headers are upgraded. Below 33, a broken ride
	/// in a build challenge is repaired. Below 50, the custom music path prefix is stripped from
	/// the music name. Below 55, the revenue and expense totals are rebuilt from the history
	/// entries. The cached transform is synced last.
	/// </summary>
	public override void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.deserialize(context, values);
		if (context.header.savegameVersion < 33 && this.isBroken() && this.gameController.park.scenario is BuildChallengeScenario)
			this.repair();
		if (context.header.savegameVersion < 50)
		{
			string customMusicPath = GameController.customMusicPath;
			if (this.rideMusicReferenceName != null && this.rideMusicReferenceName.StartsWith(customMusicPath))
				this.rideMusicReferenceName = this.rideMusicReferenceName.Substring(customMusicPath.Length);
		}
		if (context.header.savegameVersion < 55)
		{
			this.totalExpenses = 0.0;
			this.totalRevenue = 0.0;
			foreach (AttractionTransactionHistories.HistoryEntry historiesInternal in this.transactionHistories.getHistoriesINTERNAL())
			{
				this.totalExpenses += historiesInternal.totalExpenses;
				this.totalRevenue += historiesInternal.totalRevenue;
			}
			this.transactionHistories.getCurrentEntry();
		}
		this.cachedTransform.syncRead(false);
	}
}
