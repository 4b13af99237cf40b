/*
 * Runs one tracked ride: a Track4 of segments with trains on it, plus the settings for building,
 * power, ratings and money that the editor and other systems read. Initialize either seeds a new
 * ride (guid, colours, train length, laps, lift speed) or repairs colour data on a loaded one, and
 * then subscribes to state changes. Opening the ride despawns and respawns its trains, and closing
 * it removes them. Block-section traffic runs through isBlocked, which calls getNextBlockEndIndex
 * and canAcceptTrains. Breakdowns may first pick a brake as brokenBrake, and the failure fires
 * only when a train later enters that brake through onEnterBrake.
 */
using System;
using System.Collections.Generic;

using Parkitect.UI;

using UnityEngine;
using UnityEngine.Serialization;

[SerializedPosition]
[SerializedRotation]
public class TrackedRide : VehicleRide, ITerraformListener, ITileListenerTerraformingChange, ISupportsMovedListener
{
	/// <summary>
	/// Read through operationMode: only CONTINUOUS_CIRCUIT_MODE shows the laps setting and allows
	/// multi-lap mode.
	/// </summary>
	public enum OperationMode
	{
		CONTINUOUS_CIRCUIT_MODE,
		BLOCK_SECTIONED_MODE,
	}

	/// <summary>
	/// One sample of a stats tracking run, stored in statsDataPoints; t, time and the G values are
	/// filled in by the code that records the run.
	/// </summary>
	public struct DataPoint
	{
		public float t;
		public float time;
		public float velocity;
		public float vertG;
		public float latG;
		public float longG;
		public float sumAirtime;
		public bool hasAirtime;
		public bool isNauseating;
		public TrackSegment4 trackSegment;
	}

	#region Events

	public delegate void OnTrackColorsChangedHandler();
	public event OnTrackColorsChangedHandler OnTrackColorsChanged;

	public delegate void OnNewStatsTrackingRunStartedHandler();
	public event OnNewStatsTrackingRunStartedHandler OnNewStatsTrackingRunStarted;

	public TrackedRideEntranceExitBuilder entranceExitBuilderGO;
	#endregion

	public Train trainGO;

	#region Sounds
	public CaldavoEvent trackSpawnSound;

	public CaldavoEvent runloopSound;
	
	public CaldavoEvent liftSound;
	
	[Tooltip("Played when leaving the station")]
	public CaldavoEvent startSound;
	
	[Tooltip("Played when stopping anywhere (station, brake)")]
	public CaldavoEvent stopSound;
	
	public CaldavoEvent brakeReleaseSound;
	
	public CaldavoEvent stationEnterSound;
	#endregion

	public bool isRace;
	public bool canChangeLaps;
	public bool canRunInShuttleMode;
	/// <summary>
	/// Unity calls this when the value is edited in the inspector; an interval of 0 or less is
	/// raised to 1.
	/// </summary>
	private void OnValidate() {
		physicsFixedUpdateTicksInterval = Mathf.Max(1, physicsFixedUpdateTicksInterval);
	}

	protected override void Reset()
	{
		base.Reset();
		// Unity calls Reset when the component is added or reset in the editor, so the brake
		// release sound gets its default asset from SoundAssetManager.
		brakeReleaseSound = new CaldavoEvent { mObject = SoundAssetManager.Instance.trackedRideBrakeRelease.mObject };
	}


	public bool canOnlyPlaceOnWater;

	public MeshGenerator meshGenerator;
	[Header("Track Settings")]
	public float[] laneOffsets;
	public SupportConfiguration supportConfiguration;

	public float stationStopPositionOffset;
	public bool removeGroundDecorators;

	#region Track Restrictions
	public float minDeltaHeightUp;
	public float minDeltaHeightDown;
	

	/// <summary>
	/// Omitted from the save while it is 0 and never stored in blueprints or scenarios;
	/// incrementRidePhotosSold is its only writer here.
	/// </summary>
	[Serialized, DontSerializeIfValue(0), DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	public int ridePhotosSold { get; private set; }
	
	public bool everyUpIsLift;

	public bool canBuildCurves = true;
	public int min90CurveSize = 1;
	
	public int maxBankingAngle = 180;
	public float maxDeltaHeightUp = 10;
	public float maxDeltaHeightDown = 10;
	public float maxDeltaHeightPerUnit = 1;

	public float maxDeltaHeightForLift = 1;
	public int maxSupportHeight = 10;

	public bool canHaveLifts = true;
	public bool canCurveLifts = true;
	/// <summary>
	/// Mathf.RoundToInt(30 * 0.6f) evaluates to 18.
	/// </summary>
	public int minimumUpAngleForChainlift = Mathf.RoundToInt(30 * 0.6f);
	public bool canHaveHoldingBrakes;
	public bool canHaveBrakes = true;
	public bool canHaveBlockBrakes = true;
	public bool canBuildRideCamera = true;
	public bool canConfigureBrakeMaxSpeed = true;
	
	public bool canHaveLSM;
	/// <summary>
	/// Example: with everyUpIsLift true and canCurveLifts false, this is false whatever
	/// canCurveSlopes says.
	/// </summary>
	public bool canCurveUp => (!everyUpIsLift || canCurveLifts) && canCurveSlopes;
	public bool canChangeCarRotation;
	public bool canChangeSpinLock;
	public bool canBuildMagneticKickers;
	public bool canCurveVertical;
	public bool canPretzelLoop;
	public bool canCurveSlopes = true;
	[Tooltip("E.g., can this ride go directly from a +1 slope into a -1 one?")]
	public bool canInvertSlopes = true;
	public bool canChangeDirectionAngle;
	public bool canBuildSlopeTransitionBrakes;
	public bool canBuildSteepSlopeBrakes;
	public bool canBuildRotatedBrakes;
	public bool canBuildRotatedLifts;
	public bool canChangeSegmentWidth;
	[OnlyVisibleIf("canChangeSegmentWidth", true)]
	public float minSegmentWidth = 1;
	[OnlyVisibleIf("canChangeSegmentWidth", true)]
	public float maxSegmentWidth = 1;
	[OnlyVisibleIf("canChangeSegmentWidth", true)]
	public float defaultSegmentWidth = 1.0f;

	public int loopHorizontalSize = 1;
	public int halfLoopHorizontalSize = 1;
	public int minCorkscrewSize = 1;
	public int minHalfHelixSize = 1;
	public float halfHelixDeltaHeightChange = 0.25f;
	public int minSBendSize = 3;
	public float sBendCurvinessFactor = 2f;
	public int switchTrackMinSize = 1;

	public SpecialSegmentsList specialSegments;

	[Tooltip("Can this ride spawn more trains than fitting into the station? This value defines how many % of the track length are used for train spawns.")]
	[Range(0,1)]
	public float trackLengthPercentageUsedForTrainSpawns;

	#endregion

	#region Power properties

	[Velocity("Acceleration of the lift hills. Delta per second")]
	public float defaultLiftSpeed = 2.0833335f; // m/s²
	/// <summary>
	/// Set to defaultLiftSpeed for new rides in Initialize and for saves older than version 22 in
	/// deserialize; at runtime it changes only through setLiftSpeed.
	/// </summary>
	[Serialized]
	public float liftSpeed { get; private set; }
	[Velocity("Min acceleration of the lift hills, km/h")]
	public float minLiftSpeed = (5.0f / 3.6f); // m/s²
	[Velocity("Max acceleration of the lift hills, km/h")]
	public float maxLiftSpeed = (15.0f / 3.6f); // m/s²

	public bool canAdjustLiftSpeeds = true;
	
	[Range(0, 1)]
	public float airSoundVolume = 1f;

	/// <summary>
	/// The train physics get ticked every n-th frame, determined by this value
	/// </summary>
	[Header("Timing Settings"), Tooltip("The train physics get ticked every n-th frame, determined by this value")]
	public int physicsFixedUpdateTicksInterval = 2;
	
	public float gravity = 9.81f;

	[OnlyVisibleIf("canChangeLaps", true)]
	public int defaultLaps = 1;

	public bool canCrashFromCollisions = true;
	

	/// <summary>
	/// Backing field; most methods below dereference it without a null check, so they assume
	/// Initialize found a track.
	/// </summary>
	protected Track4 track;
	[SerializedReference]
	public Track4 Track {
		get => track;
		set {
			track = value;
			track.TrackedRide = this;
		}
	}

	[Header("Powered Train Settings")]
	[Tooltip("Enable if this ride is not just driven by gravity")]
	public bool isPowered;
	[Tooltip("Enable if the trains of this ride accelerate/decelerate by themselves (doesn't receive any speed modifications from stations, lift hills, brakes, etc.)")]
	public bool isSelfPowered;
	
	[Tooltip("Can this ride have special segment that tell the train to change its speed?")]
	[OnlyVisibleIf("isPowered", true)]
	public bool canChangeTargetVelocityPerSegment;
	
	[Velocity]
	public float minPerSegmentVelocity;
	[Velocity]
	public float maxPerSegmentVelocity;
	
	[Velocity("If the ride is powered, which velocity should it try to reach?")]
	public float targetVelocity;
	[Velocity("If the ride is powered, how fast does it accelerate? Delta per second")]
	public float accelerationVelocity;
	[OnlyVisibleIf("isPowered", true)]
	public bool decelerateBasedOnVelocityPercentage;
	[OnlyVisibleIf("decelerateBasedOnVelocityPercentage", true)]
	public float decelerationPercentageOfVelocity;

	[Header("Braking Train Settings")]
	[Tooltip("Should this ride never exceed a certain velocity?")]
	public bool isSpeedLimited;
	[Velocity("The maximum velocity this ride can reach")]
	public float maximumVelocity;
	#endregion

	#region Intensity Settings
	[Header("Intensity Settings")]
	[Range(0, 1)]
	public float baseIntensity;

	public bool useSameRatingCurveForPositiveAndNegativeVertG;

	[Header("Stats tracking")]
	public bool statsTrackLatG = true;
	[Range(0, 2)]
	public float positiveVertGMultiplierIntensity = 1;
	[Range(0, 2)]
	public float negativeVertGMultiplierIntensity = 1;
	[Range(0, 2)]
	public float peakLatGMultiplierIntensity = 1;

	#region Deceleration stuff
	[Range(0, 2)]
	public float decelerationMultiplierIntensity = 1;
	#endregion

	[Range(0, 2)]
	public float highestDropMultiplierIntensity = 1;

	[Range(0, 2)]
	public float inversionsMultiplierIntensity = 1;

	[Range(0, 2)]
	public float velocityMultiplierIntensity = 1;

	[Tooltip("How much does the average drop height affect the excitement gained from the number of drops?")]
	[Range(0, 1)]
	public float dropImportanceAverageHeight = 1;

	[Tooltip("How much does the intensity rating affect the overall excitement rating?")]
	[Range(0, 1)]
	public float excitementImportanceIntensity = 1;
	[HideInInspector]
	[Tooltip("How much does the ride length time affect the overall excitement rating?")]
	[Range(0, 1)]
	public float excitementImportanceRideLengthTime = 1;
	[HideInInspector, Range(0, 1)]
	public float dropsImportanceExcitement = 1;
	[HideInInspector, Range(0, 1)]
	public float inversionsImportanceExcitement = 1;
	[HideInInspector, Range(0, 1)]
	public float airtimeImportanceExcitement = 1;
	[HideInInspector, Range(0, 1)]
	public float velocityImportanceExcitement = 1;
	[HideInInspector, Range(0, 1)]
	public float accelerationImportanceExcitement = 1;
	[HideInInspector, Range(0, 1)]
	public float averageLatGImportanceExcitement = 1;

	[Header("Excitement Settings")]
	[Range(0, 1)]
	public float baseExcitement;

	public AnimationCurve rideLengthTimeContributionExcitement;
	public AnimationCurve directionChangesPerMinuteContributionExcitement;
	public AnimationCurve dropsContributionExcitement;
	public AnimationCurve inversionsContributionExcitement;
	public AnimationCurve airtimeContributionExcitement;
	public AnimationCurve velocityContributionExcitement;
	public AnimationCurve maxPositiveVertGContributionExcitement;
	public AnimationCurve accelerationContributionExcitement;
	public AnimationCurve averageLatGContributionExcitement;



	[Header("Nausea Settings")]
	[Range(0, 1)]
	public float baseNausea;
	[Range(0, 2)]
	public float gForcesMultiplierNausea = 1;
	[Range(0, 2)]
	public float latGTimeMultiplierNausea = 1;
	[Range(0, 2)]
	public float inversionsMultiplierNausea = 1;
	[Range(0, 2)]
	public float dropsMultiplierNausea = 1;




	#endregion

	#region Balancing
	[Header("Money Balance")]
	public float trackPricePerUnit = 50;
	[FormerlySerializedAs("maintenanceCostPerMeter")] [SerializeField]
	public float maintenanceCostPerUnit = 1;
	#endregion

	#region Stats
	/// <summary>
	/// stats feeds the gameplay ratings, and statsForUI feeds the windows; updateStats decides
	/// whether both change or only the UI copy.
	/// </summary>
	[Serialized, NonSerialized]
	public TrackedRideStats stats = new TrackedRideStats();

	[Serialized, NonSerialized]
	public TrackedRideStats statsForUI = new TrackedRideStats();

	/// <summary>
	/// Two buffers that startNewTrackingRun swaps, so the last finished run stays available while a
	/// new one fills the other list.
	/// </summary>
	[NonSerialized]
	public List<DataPoint> statsDataPoints = new List<DataPoint>(500);
	[NonSerialized]
	public List<DataPoint> previousStatsDataPoints = new List<DataPoint>();
	#endregion

	#region Laps Setting

	/// <summary>
	/// Constructed with the arguments 1, 1 and 10; Initialize sets its value from defaultLaps for
	/// new rides, and laps reads it.
	/// </summary>
	[Serialized, DontInstantiateNewWhenDeserializing]
	public AttractionSettingNumberSlider lapsSettings { get; private set; } = new AttractionSettingNumberSlider(1, 1, 10, I18N.GetString("Laps"));


	public delegate void OnLiftSpeedChangedHandler();
	public event OnLiftSpeedChangedHandler OnLiftSpeedChanged;

	[Serialized, NonSerialized]
	public float photoPrice = 3;

	public delegate void OnPhotoPriceChangedHandler();
	public event OnPhotoPriceChangedHandler onPhotoPriceChanged;

	public int laps
	{
		get { return lapsSettings.value; }
	}
	#endregion

	/// <summary>
	/// Not saved here, so it starts as CONTINUOUS_CIRCUIT_MODE, the enum's first member, unless
	/// other code sets it.
	/// </summary>
	[NonSerialized]
	public OperationMode operationMode;

	#region Car configuration
	[Serialized]
	public Color[] trackColors { get; private set; }

	[Serialized]
	public string guid { get; private set; }

	private List<RideCamera> rideCameras;

	public List<TrackAttachment> trackAttachments { get; private set; }
	#endregion

	#region Restraints
	[NonSerialized, Serialized]
	public TrackSegment4 brokenBrake;
	#endregion

	/// <summary>
	/// True only while the game is paused and the ride is closed, and, in multiplayer, only if the
	/// current player holds the ride's lock.
	/// </summary>
	public bool shouldTickInEventUpdate => CommandController.Instance.gameIsPaused && state == State.CLOSED && (!CommandController.Instance.isInMultiplayerMode() || GameController.Instance.park.lockManager.isLockedByCurrentPlayer(track.TrackedRide));

	/// <summary>
	/// Park time when trains last left the station; set on opening and on every ride start, and
	/// compared in checkTrainsStuck.
	/// </summary>
	private double leaveStationTime;
	private TrackedRideStatVisualizer activeStatVisualizer;

	GameObject ITileListenerTerraformingChange.gameObject => base.gameObject;

	GameObject ISupportsMovedListener.gameObject => base.gameObject;

	public override void Initialize()
	{
		base.Initialize();

		// A ride without a track cannot work, so it removes itself before any of the setup below
		// touches track.
		if(Track == null)
		{
			Debug.LogWarning("Tracked ride (" + this.getDebugData() + ") doesn't have any track! Killing.");
			Kill();
			return;
		}

		if (!isDeserialized) {
			guid = Guid.NewGuid().ToString();
			// Cloning gives the ride its own colour array, so later edits to trackColors leave
			// meshGenerator.customColors unchanged.
			trackColors = (Color[])meshGenerator.customColors.Clone();

			// Assumes carTypes has at least one entry.
			trainLength = carTypes[0].defaultTrainLength;
			lapsSettings.setValue(defaultLaps);
			liftSpeed = defaultLiftSpeed;
		} else {
			// A loaded ride whose saved colour count no longer matches the mesh generator's count
			// falls back to the default colours and repaints every segment.
			if (trackColors == null || trackColors.Length != meshGenerator.customColors.Length) {
				trackColors = (Color[])meshGenerator.customColors.Clone();
				applyTrackColors();
			}
		}

		// The lambda reads operationMode each time it runs, so the laps slider hides as soon as
		// the mode leaves continuous circuit.
		lapsSettings.setVisibilityCallback(() => operationMode == TrackedRide.OperationMode.CONTINUOUS_CIRCUIT_MODE);
		lapsSettings.panelGroup = PanelGroup.TRACKED_RIDE;

		if (canChangeLaps) {
			addAttractionSetting(lapsSettings);
		}

		// Hooks onStateChanged, which spawns and removes trains as the ride opens, tests and
		// closes.
		OnStateChanged.immediateEvent += onStateChanged;
	}

	public void applyGravity() {
		// Each segment recomputes its own gravity values; nothing is cached on the ride.
		foreach(TrackSegment4 s in track.trackSegments)
		{
			s.calculateGravitationValues();
		}
	}

	public override Builder instantiateBuilder()
	{
		Builder builder = (Builder)Instantiate(AssetManager.Instance.trackedRideBuilderGO);
		builder.setBuiltObject(this);
		return builder;
	}

	/// <summary>
	/// Adds the track's objects and every ride camera to the caller's list, so they are handled
	/// together with this ride.
	/// </summary>
	public override void retrieveObjectsBelongingToThis(List<SerializedMonoBehaviour> objectsBelongingToThis)
	{
		base.retrieveObjectsBelongingToThis(objectsBelongingToThis);

		if(track != null)
			track.retrieveObjectsBelongingToThis(objectsBelongingToThis);

		if (rideCameras != null)
		{
			foreach (RideCamera rc in rideCameras)
			{
				objectsBelongingToThis.Add(rc);
			}
		}
	}


	public override StationController getNewStationControllerInstance()
	{
		return new TrackedRideStationController();
	}

	#region EntrancesAndExits
	
	public override Builder getNewEntranceBuilderInstance()
	{
		TrackedRideEntranceExitBuilder builder = Instantiate(entranceExitBuilderGO);
		builder.setBuiltObject(entranceGO);
		builder.trackedRide = this;

		return builder;
	}

	public override Builder getNewExitBuilderInstance()
	{
		TrackedRideEntranceExitBuilder builder = Instantiate(entranceExitBuilderGO);
		builder.setBuiltObject(exitGO);
		builder.trackedRide = this;

		return builder;
	}

	#endregion	

	public override Dictionary<Attraction.PanelGroup, List<RectTransform>> getSettingsUIPanels()
	{
		Dictionary<PanelGroup, List<RectTransform>> sections = base.getSettingsUIPanels();

		// Indexing UNSORTED directly assumes the base dictionary already has that key; the colours
		// panel goes first and the photo panel second.
		sections[PanelGroup.UNSORTED].Insert(0, Instantiate(UIAssetManager.Instance.trackedRideColorsSettingsPanelGO));

		if (canBuildRideCamera)
		{
			sections[PanelGroup.UNSORTED].Insert(1, Instantiate(UIAssetManager.Instance.trackedRidePhotoSettingsPanelGO));
		}
		
		// TRACKED_RIDE may be missing from the base result, so an empty list is created before the
		// train settings panel is put at its front.
		if(!sections.TryGetValue(PanelGroup.TRACKED_RIDE, out var trackedRideSection))
			sections[PanelGroup.TRACKED_RIDE] = trackedRideSection = new List<RectTransform>();

		trackedRideSection.Insert(0, Instantiate(UIAssetManager.Instance.trackedRideTrainSettingsPanelGO));

		return sections;
	}

	public override List<RectTransform> getStatsUIPanels()
	{
		List<RectTransform> sections = base.getStatsUIPanels();

		sections.Add(Instantiate(UIAssetManager.Instance.trackedRideStatsPanelGO));

		return sections;
	}

	/// <summary>
	/// Example: trainLength 8 with a minimum of 2 and a track maximum of 6 becomes 6; the maximum
	/// is applied last, so it wins if it is below the minimum.
	/// </summary>
	void onStateChanged(State previousState)
	{
		// Any change into a non-closed state rebuilds the trains, except a change that comes from
		// TESTING, which keeps the trains already running.
		if (state != State.CLOSED && previousState != State.TESTING)
		{
			trainLength = Mathf.Max(trainLength, this.getVehicleInstantiator().minTrainLength);
			trainLength = Mathf.Min(trainLength, track.calculateMaxTrainLength());
			trainCount = Mathf.Min(trainCount, calculateMaxTrainCount());

			despawnVehicles();
			
			// Segments are reset between despawning and spawning, so the new trains start on
			// freshly reset segments.
			track.resetResettableTrackSegments();
			
			spawnVehicles();

			leaveStationTime = ParkInfo.ParkTimeDouble;

			// Each spawned train is counted as finished at the start of a race.
			if (isRace)
				finishedRacers = track.trains.Count;
		}
		else if (state == State.CLOSED && condition != Attraction.Condition.CRASHED)
		{
			despawnVehicles();
		}
	}

	public void assignEntrancesAndExistsToStationControllers()
	{
		foreach (Entrance e in entrances)
			e.assignToStationController();

		foreach (Exit e in exits)
			e.assignToStationController();
	}

	public bool isInMultiLapMode()
	{
		// Laps matter only in continuous circuit mode, on rides that allow changing laps, with
		// more than one lap set.
		return operationMode == OperationMode.CONTINUOUS_CIRCUIT_MODE && canChangeLaps && laps > 1;
	}

	public override bool canOpen(out string errorMessage)
	{
		// The checks run in order and the first failure sets the message; only a ride that passes
		// all three asks the base class.
		errorMessage = "";

		if (isRace && !track.isClosedTrack)
		{
			errorMessage = I18N.GetString("This track is not a closed circuit.");
			return false;
		}

		if (isRace && stationControllers.Count > 1)
		{
			errorMessage = I18N.GetString("This attraction can only have one station.");
			return false;
		}

		if(canOnlyPlaceOnWater && !isPlacedOnWater())
		{
			errorMessage = GlobalStrings.OBJECT_MUST_PLACE_ON_WATER;
			return false;
		}

		return base.canOpen(out errorMessage);
	}
	#region VehicleSpawning
	[NonSerialized, Serialized, DontSerializeIfValue(0)]
	public int finishedRacers;

	/// <summary>
	/// Creates trainCount trains from trainGO; in TESTING every seat also gets a happy bot.
	/// </summary>
	public override void spawnVehicles()
	{
		for (int _ = 0; _ < trainCount; _++)
		{
			addTrain(trainGO);
		}

		if(state == State.TESTING)
		{
			addHappyBots();
		}
	}

	public override int calculateMaxTrainCount()
	{
		return track.calculateMaxTrainCount();
	}

	/// <summary>
	/// With initialize false the train is only instantiated and given the track, and the caller
	/// must initialize it.
	/// </summary>
	public Train addTrain(Train trainGO, bool initialize=true)
	{
		Train newTrain = Instantiate(trainGO);
		newTrain.track = track;

		if (initialize)
		{
			newTrain.Initialize();
			newTrain.setRestraintsClosed();
		}

		return newTrain;
	}
	#endregion

	/// <summary>
	/// Terraforming and moved supports both lead to the current colours being applied again to
	/// every segment.
	/// </summary>
	public void onTerraformed()
	{
		applyTrackColors();
	}

	public void onSupportsMoved()
	{
		applyTrackColors();
	}

    #region Car colors
    /// <summary>
    /// Applies each segment's existing customColors again, without changing the ride's colour
    /// array.
    /// </summary>
    private void applyTrackColors()
    {
        for (int i = 0; i < track.trackSegments.Count; i++)
        {
            track.trackSegments[i].customColors.apply();
        }
    }

	/// <summary>
	/// Applies the custom colors and applies them to the mesh.
	/// </summary>
    public void setTrackColors(Color[] newColors)
    {
	    // Only the overlapping entries are copied: three new colours into a five-entry array
	    // replace the first three. A null array skips the copy and only applies the current
	    // colours again.
	    if (newColors != null)
	    {
		    for (int i = 0; i < newColors.Length && i < trackColors.Length; i++)
		    {
			    trackColors[i] = newColors[i];
		    }
	    }

		// Each segment gets its own clone, so segments never share one array.
		for (int i = 0; i < track.trackSegments.Count; i++)
			track.trackSegments[i].applyCustomColors((Color[])trackColors.Clone());

		OnTrackColorsChanged?.Invoke();
    }
    #endregion


	public void setPhotoPrice(float photoPrice)
	{
		// The event fires only when the price really changes.
		if (this.photoPrice != photoPrice)
		{
			this.photoPrice = photoPrice;
			onPhotoPriceChanged?.Invoke();
		}
	}

	#region Train settings
	protected override void onUpdateCarColors()
	{
		for (int i = 0; i < track.trains.Count; i++)
		{
            // Each train gets its own clone of carColors.
            track.trains[i].applyCustomColors((Color[])carColors.Clone());
        }
	}

	public override void setCarType(string carType)
	{
		base.setCarType(carType);

		track.onCarTypeChanged();
	}
	#endregion

	#region Editing Ride
	public override void onContextClick(bool isInBuildingTool)
	{
		tryStartEditingRide();
	}

	public void tryStartEditingRide()
	{
		// if rides are currently open, ask the player if he wants to close the ride
		if (isOpened())
		{
			ConfirmationWindow.launch(I18N.GetString("Do you want to close this ride and start editing it?"), track.TrackedRide.getCustomizedName(), startEditingRide);
		}
		else
		{
			startEditingRide();
		}
	}

	/// <summary>
	/// Single player always passes. In multiplayer it passes when the ride is unlocked or the lock
	/// belongs to this player; otherwise it shows an error, naming the lock holder when their
	/// network state is found, and returns false.
	/// </summary>
	public bool testIsLockedRideOrShowWarning()
	{
		if (!CommandController.Instance.isInMultiplayerMode()) {
			return true;
		}else {
			AbstractNetworkClient.INetworkPlayer lockHolder;

			if(!gameController.park.lockManager.isLocked(track.TrackedRide, out lockHolder) || lockHolder == CommandController.Instance.multiplayerController.networkClient.getOwnPlayer())
			{
				return true;
			}
			else 
			{
				NetworkState lockHoldersState;
				if(CommandController.Instance.multiplayerController.tryGetStateForNetworkID(lockHolder.getID(), out lockHoldersState))
				{
					ErrorMessageController.showErrorMessage(GlobalStrings.getTrackAlreadyBeingEditedString(lockHoldersState.formattedPlayerName));
				}
				else 
				{
					ErrorMessageController.showErrorMessage(GlobalStrings.getTrackAlreadyBeingEditedString());
				}

				return false;
			}
		}
	}

	void startEditingRide()
	{
		if(testIsLockedRideOrShowWarning())
		{
			// Opens the track builder window and hands it this ride to edit.
			UIWindow window = UIWindowsController.Instance.spawnWindowFromPrefab(UIAssetManager.Instance.trackBuilderWindowGO);

			((TrackBuilder)window.GetComponent<TrackBuilder>()).onStartEditing(this);
		}
	}
	#endregion

	protected override void onKill()
	{
		base.onKill();

		// The track is killed together with the ride; the null-conditional covers a ride whose
		// track was never set.
		track?.Kill();
	}

	public override void despawnVehicles()
	{
		if (track != null)
		{
			// Killing from the end keeps the remaining indices valid if a killed train leaves the
			// list, and Clear then empties whatever is left.
			for (int i = track.trains.Count - 1; i >= 0; i--)
			{
				track.trains[i].Kill();
			}

			track.trains.Clear();
		}
	}

	/// <summary>
	/// Weights a car by its distance from the middle of the train. Example: trainLength 5 puts the
	/// middle at 2, so car 0 gives 4, car 1 gives 2, and car 2 gives 0, raised to 1. Scenic rides
	/// weight every car 1.
	/// </summary>
	public int carSeatSelectionProbabilityValue(int carNumber, int trainLength)
	{
		if(isScenicRide) return 1;

		int number = trainLength / 2;
		int distanceAbs = (Mathf.Abs(carNumber - number) * 2);

		if (distanceAbs < 1)
		{
			distanceAbs = 1;
		}

		return distanceAbs;
	}

	#region Stats
	public void updateStats(TrackedRideStats stats)
	{
		// While the ride is closed in multiplayer, only the UI copy changes, so the gameplay
		// ratings keep their old stats.
		if (track.TrackedRide.isClosed() && CommandController.Instance.isInMultiplayerMode())
		{
			statsForUI = stats;

			this.OnStatsForUIChanged.raise();
		}
		else
		{
			// Both fields then point at the same stats object.
			this.stats = stats;
			statsForUI = stats;

			onStatsUpdated();
		}

		// Raised in both branches.
		InternalEventManager.Instance.RaiseOnTrackedRideStatsChanged(this);
	}

	/// <summary>
	/// The defaults return the stored ratings; subclasses can override these to change how ratings
	/// come from stats.
	/// </summary>
	virtual protected float calculateExcitementRating(TrackedRideStats stats) { return stats.ratingExcitement; }

	virtual protected float calculateIntensityRating(TrackedRideStats stats) { return stats.ratingIntensity; }

	virtual protected float calculateNauseaRating(TrackedRideStats stats) { return stats.ratingNausea; }

	public override float getExcitementRating() { return calculateExcitementRating(stats); }

	public override float getIntensityRating() { return calculateIntensityRating(stats); }

	public override float getNauseaRating() { return calculateNauseaRating(stats); }

	public override float getDuration() { return stats.duration; }

	public override float getExcitementRatingForUI() { return calculateExcitementRating(statsForUI); }

	public override float getIntensityRatingForUI() { return calculateIntensityRating(statsForUI); }

	public override float getNauseaRatingForUI() { return calculateNauseaRating(statsForUI); }

	public override float getDurationForUI() { return statsForUI.duration; }
	#endregion

	/// <summary>
	/// Tracked rides report twice the base attracted guests.
	/// </summary>
	public override float getAttractedGuests() { return base.getAttractedGuests() * 2; }

	/// <summary>
	/// Cached track part of the maintenance cost; it stays 0 until maintenanceCostDirty is first
	/// set, for example by a camera or attachment change.
	/// </summary>
	private float trackMaintenanceCost = 0;
	[NonSerialized]
	public bool maintenanceCostDirty = false;

	/// <summary>
	/// Example: three segments at 2 each and two cameras give 6 + 20 = 26, which is cached and then
	/// added to the base cost. It is recalculated only when it is dirty and the caller allows it.
	/// </summary>
	public override float getBaseMaintenanceCost(bool allowRecalculation)
	{
		if (maintenanceCostDirty && allowRecalculation) 
		{
			trackMaintenanceCost = 0;

			foreach(TrackSegment4 t in track.trackSegments)
			{
				trackMaintenanceCost += t.calculateMaintenanceCost();
			}

			if(rideCameras != null)
			{
				trackMaintenanceCost += rideCameras.Count * 10;
			}

			maintenanceCostDirty = false;
		}

		return base.getBaseMaintenanceCost(allowRecalculation) + trackMaintenanceCost;
	}

	public override float getRainProtection()
	{
		// A ride with no recorded length gives no rain protection.
		if (stats.rideLengthDistance <= 0)
			return 0;
		
		float rideCoveredPercentage = stats.rideCoveredPercentage;
		// Full cover returns the coverage directly; otherwise the larger of the base value and the
		// coverage is used, so 0.4 coverage against a base of 0.6 gives 0.6.
		if (rideCoveredPercentage >= 1)
			return rideCoveredPercentage;
		
		return Mathf.Max(base.getRainProtection(), rideCoveredPercentage);
	}

	public override int getSeatCount()
	{
		// Counts seats on the car prefab for each position in one train, both RabbitHole seat
		// counts and transforms whose names start with "Seat", and multiplies by trainCount.
		// Example: four cars with two seats each and three trains give 24.
		CoasterCarInstantiator instantiator = this.getVehicleInstantiator();
		int count = 0;

		for(int i = 0; i < this.trainLength; i++)
		{
			Car carGO = instantiator.getVehicleGO(i, this.trainLength) as Car;

			foreach(RabbitHole rh in carGO.GetComponentsInChildren<RabbitHole>(true))
			{
				count += rh.seatCount;
			}
			
			List<Transform> seats = new List<Transform>();
			Utility.recursiveFindTransformsStartingWith("Seat", carGO.transform, seats);
			count += seats.Count;
		}

		return trainCount * count;
	}

	/// <summary>
	/// Adds up the cached seat-position checksums of every car on every current train.
	/// </summary>
	public override float getSeatCachedPositionsChecksum()
	{
		float checksum = 0;
		foreach (Train train in track.trains)
		{
			foreach (Car car in train.cars)
			{
				checksum += car.getSeatCachedPositionsChecksum();
			}
		}

		return checksum;
	}
	
	public override void onStartRide()
	{
		base.onStartRide();

		onStartRideCycle();

		leaveStationTime = ParkInfo.ParkTimeDouble;
	}

	public override float calculateRequiredTimeForTransportationBetweenStations(StationController fromStation, StationController toStation)
	{
		// A third of the recorded average velocity is used. The trip starts at the segment after
		// the start station's end and ends at the target station's end. Example: an average of 12
		// gives 4, so a distance of 100 takes 25.
		var averageVelocity = stats.averageVelocity * 1f / 3f;
		var fromPos = Track.getNextSegmentIndex((fromStation as TrackedRideStationController).getStationEndIndex());
		// Both controllers must be TrackedRideStationController, or the as-cast yields null.
		var toPos = (toStation as TrackedRideStationController ).getStationEndIndex();
		var requiredTime = Track.getDistanceBetween(fromPos, toPos);
		// With no recorded velocity, the raw distance is returned as the time.
		if (averageVelocity > 0)
			requiredTime /= averageVelocity;
		return requiredTime;
	}

	public void checkTrainsStuck()
	{
		// The first call with no recorded departure only records one.
		if (leaveStationTime <= 0) {
			leaveStationTime = ParkInfo.ParkTimeDouble;
			return;
		}

		// Example: a duration of 60 and a length of 400 give a threshold of 5 × 400 = 2000 park
		// time; with both at zero it is 5 × 100 = 500.
		float duration = Mathf.Max(getDuration(), stats.rideLengthDistance);

		if (duration <= 0)
			duration = 100;

		if (isOpened() && (ParkInfo.ParkTimeDouble - leaveStationTime) > duration * 5) {
			bool isSomeTrainDriving = false;
			foreach (Train train in track.trains) {
				if (train.state == Train.State.DRIVING) {
					isSomeTrainDriving = true;
					break;
				}
			}

			// Only a ride that still has a train driving is reported, since stopped trains mean it
			// is not on a long lap.
			if (isSomeTrainDriving) {
				// The cooldown key includes the instance ID, so each ride has its own 600 cooldown
				// between warnings.
				var cooldownID = track.TrackedRide.GetInstanceID() + "DidNotReturnToStation";

				if (!NotificationBar.Instance.global.hasCooldownOn(cooldownID, 600f))
				{
					NotificationBar.Instance.global.notify(cooldownID, new Notification(I18N.GetString("{0} hasn't returned to the station for a long time.", track.TrackedRide.getCustomizedColorizedName()) + " " + I18N.GetString("Make sure the ride isn't stuck."), Notification.Type.DEFAULT, transform.position));
				}
			}
		}
	}

	protected override Vector3 getFallbackCameraFocusPoint()
	{
		// An empty track falls back to the base focus point. Otherwise the first station
		// controller is used, or else the endpoint of the first Station segment, or else that of
		// segment 0.
		if (Track.trackSegments.Count > 0)
		{
			if (stationControllers.Count > 0)
			{
				return stationControllers[0].getPosition();
			}
			else
			{
				var firstSegment = Track.trackSegments[0];

				foreach (var segment in Track.trackSegments)
				{
					if (segment is Station)
					{
						firstSegment = segment;
						break;
					}
				}

				return firstSegment.getEndpoint();
			}
		}
		return base.getFallbackCameraFocusPoint();
	}

	/// <summary>
	/// Index of the train the camera last followed; it starts at 0, so the first call follows train
	/// 1 when there are several.
	/// </summary>
	int lockedOntoTrainNumber;
	public override void followCamera()
	{
		if (Track.trains.Count > 0)
		{
			// Each call moves to the next train and wraps. With three trains the order is 1, 2, 0,
			// and the modulo also keeps the index valid after trains are removed.
			lockedOntoTrainNumber = (lockedOntoTrainNumber + 1) % Track.trains.Count;
			Train train = Track.trains[lockedOntoTrainNumber];
			if (train.cars.Count > 0)
			{
				GameController.Instance.cameraController.lockOnto(train.cars[0].gameObject);
				return;
			}
		}
		
		base.followCamera();
	}

	/// <summary>
	/// Walks forward from the segment after trackSegmentIndex, wrapping around the track, for at
	/// most count − 2 steps. It stops at a segment that ends a block, at the last block segment
	/// before a non-block one, or where track changes between station and non-station. The result
	/// is not wrapped: with 10 segments, starting at 8 and stopping at the third step (segment 1),
	/// the counter reaches 11 and 12 is returned.
	/// </summary>
	public int getNextBlockEndIndex(int trackSegmentIndex)
	{
		var trackSegmentCount = track.trackSegments.Count;
		var nextBlockEndIndex = trackSegmentIndex;
		for (var i = 1; i < trackSegmentCount - 1; i++)
		{
			var currentSegmentIndex = (trackSegmentIndex + i) % trackSegmentCount;
			nextBlockEndIndex++;

			if (track.trackSegments[currentSegmentIndex].terminatesBlockSegment())
				break;

			var nextSegmentIndex = (currentSegmentIndex + 1) % trackSegmentCount;
			if (track.trackSegments[currentSegmentIndex].isBlockSegment() && (!track.trackSegments[nextSegmentIndex].isBlockSegment() || track.trackSegments[currentSegmentIndex] is Station && !(track.trackSegments[nextSegmentIndex] is Station) || !(track.trackSegments[currentSegmentIndex] is Station) && track.trackSegments[nextSegmentIndex] is Station))
			{
				break;
			}
		}

		return nextBlockEndIndex + 1;
	}

	public virtual bool isBlocked(Train train, int trackSegmentIndex)
	{
		// A ride that cannot operate blocks every train.
		if (canCurrentlyNotOperate())
			return true;

		if (track.trains.Count <= 1)
			return !canAcceptTrains(train, trackSegmentIndex); // with only one train, we check if there are any trains in our own block that are blocking us
		
		// With several trains, the train ahead's back position is unwrapped to lie after this
		// train. Example: with 20 segments, this train at 18.3 and the train ahead's back at 2.5,
		// that becomes 22.5. A block end of 23 means blocked; an end of 21 goes on to check the
		// segments.
		var trackSegmentCount = track.trackSegments.Count;

		var trainAheadBackTrackPosition = track.getTrainAhead(train.trainNumber).currentBackTrackPosition;
		if (trainAheadBackTrackPosition < train.currentTrackPosition)
			trainAheadBackTrackPosition += trackSegmentCount;

		var nextBlockEndIndex = getNextBlockEndIndex(trackSegmentIndex);
		if (trainAheadBackTrackPosition < nextBlockEndIndex)
			return true;

		return !canAcceptTrains(train, trackSegmentIndex, nextBlockEndIndex);
	}

	/// <summary>
	/// Checks every segment from the one after the train's current segment up to the block end,
	/// unwrapping past the track end. Example: with 20 segments, position 18.3 and block end 22,
	/// segments 19, 0 and 1 are checked, and any block segment that refuses the train makes the
	/// result false.
	/// </summary>
	protected virtual bool canAcceptTrains(Train train, int trackSegmentIndex, int nextBlockBrakeEndIndex = -1)
	{
		var trackSegmentCount = track.trackSegments.Count;
		// The -1 default makes it compute the block end itself; isBlocked passes the end it
		// already has.
		if (nextBlockBrakeEndIndex == -1)
			nextBlockBrakeEndIndex = getNextBlockEndIndex(trackSegmentIndex);
		var trainAheadEndBlockLoopCount = nextBlockBrakeEndIndex - 1;
		if (trainAheadEndBlockLoopCount < (int) train.currentTrackPosition)
		{
			trainAheadEndBlockLoopCount += trackSegmentCount;
		}

		for (var i = (int) train.currentTrackPosition + 1; i <= trainAheadEndBlockLoopCount; i++)
		{
			TrackSegment4 trackSegment2 = track.trackSegments[i % trackSegmentCount];
			if (trackSegment2.isBlockSegment() && !trackSegment2.canAcceptTrain(train))
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Gets broadcast when stuff like ride length changes
	/// </summary>
	public event OnTrainSettingsMightHaveChangedHandler OnTrainSettingsMightHaveChanged;
	public delegate void OnTrainSettingsMightHaveChangedHandler();

	/// <summary>
	/// Raises OnTrainSettingsMightHaveChanged only when it has subscribers.
	/// </summary>
	public void triggerOnTrainSettingsMightHaveChanged()
	{
		if (OnTrainSettingsMightHaveChanged != null)
			OnTrainSettingsMightHaveChanged();
	}

	/// <summary>
	/// Swapping the two lists keeps the finished run in previousStatsDataPoints and reuses the
	/// older list, cleared, for the new run, without allocating.
	/// </summary>
	public void startNewTrackingRun()
	{
		var previousStatsDataPoints = this.previousStatsDataPoints;
		this.previousStatsDataPoints = statsDataPoints;
		statsDataPoints = previousStatsDataPoints;
		statsDataPoints.Clear();

		if (OnNewStatsTrackingRunStarted != null)
			OnNewStatsTrackingRunStarted();
	}

	public T enableStatVisualizer<T>() where T : TrackedRideStatVisualizer
	{
		// Only one visualizer exists at a time; the previous one's GameObject is destroyed first.
		if(activeStatVisualizer != null)
			Destroy(activeStatVisualizer.gameObject);

		var statVizGO = new GameObject("Visualizer");

		var statViz = statVizGO.AddComponent<T>();
		statViz.material = AssetManager.Instance.trackedRideStatVisualizerMaterial;
		statViz.trackedRide = this;

		activeStatVisualizer = statViz;
		return statViz;
	}

	public override float gaugeInterest(IAttractionRider attractionRider)
	{
		float interest = base.gaugeInterest(attractionRider);

        // Non-transport rides scale interest from ×1 at excitement 0 to ×1.25 at 1, and Mathf.Lerp
        // caps excitement at 1. Example: 0.8 at excitement 0.5 gives 0.9, and the result is
        // clamped to 0–1.
        if (!(this is TransportRide))
			interest *= Mathf.Lerp(1, 1.25f, getExcitementRating());

		return Mathf.Clamp01(interest);
	}

	/// <summary>
	/// Fills every seat of every current train with a happy bot; removeHappyBots below undoes this
	/// the same way.
	/// </summary>
	public override void addHappyBots()
	{
		foreach(Train train in track.trains)
		{
			foreach(Car car in train.cars)
			{
				foreach(Seat seat in car.seats)
				{
					seat.addHappyBot();
				}
			}
		}
	}

	public override void removeHappyBots()
	{
		foreach (Train train in track.trains)
		{
			foreach (Car car in train.cars)
			{
				foreach (Seat seat in car.seats)
				{
					seat.removeHappyBot();
				}
			}
		}
	}

	#region Handling Terraform

	public void onTileTerraformed()
	{
		if (state != State.CLOSED)
		{
			// The check is deferred through ExecuteOnceThisFrame, keyed on this gameObject, and
			// only rides that are not closed are checked.
			ExecuteOnceThisFrame.add(gameObject, checkCanStillBeOpen);
		}
	}

	void checkCanStillBeOpen()
	{
		// State is checked again because the ride may have closed before this deferred call ran.
		if(state != State.CLOSED)
		{
			if (canOnlyPlaceOnWater && !isPlacedOnWater())
			{
				setState(State.CLOSED);
			}
		}
	}

	/// <summary>
	/// Every segment must be on water; a track with no segments returns true.
	/// </summary>
	public override bool isPlacedOnWater()
	{
		foreach(TrackSegment4 segment in track.trackSegments)
		{
			if (!segment.isPlacedOnWater())
				return false;
		}

		return true;
	}

    #endregion

    public override float getDecoResultScore()
    {
        // Example: a base score of 0.4 becomes 0.7, and 0.8 becomes 1.4, clamped to 1.
        return Mathf.Clamp(base.getDecoResultScore() * 1.75f, -1, 1);
    }

    public override float getTotalRealPrice()
	{
		// Price of the ride object plus every segment's price.
		float totalPrice = base.getRealPrice();

		foreach(TrackSegment4 segment in track.trackSegments)
		{
			totalPrice += segment.getRealPrice();
		}

		return totalPrice;
	}

	public override float getTotalRemainingValue()
	{
		// Same sum for remaining value.
		float totalValue = getRemainingValue();
		foreach (TrackSegment4 segment in track.trackSegments)
		{
			totalValue += segment.getRemainingValue();
		}

		return totalValue;
	}

	protected override void onRepaired()
	{
		base.onRepaired();

		// Repairing clears the pending broken brake, so onEnterBrake no longer matches it.
		brokenBrake = null;
	}

	public void onEnterBrake(TrackSegment4 brake)
	{
		// A brake failure chosen earlier takes effect only when a train enters that exact brake.
		if (nextBreakReason == BreakReason.BRAKE_FAILURE || nextBreakReason == BreakReason.BLOCK_BRAKE_FAILURE || nextBreakReason == BreakReason.STATION_BRAKE_FAILURE)
		{
			if(brake == brokenBrake)
				setBroken();
		}
	}

	public override Dictionary<BreakReason, float> getRandomBreakReasonProbabilities()
	{
		Dictionary<BreakReason, float> probabilities = base.getRandomBreakReasonProbabilities();
		// Dictionary.Add requires that the base result has no HYDRAULIC_LAUNCH_FAILURE entry yet.
		probabilities.Add(BreakReason.HYDRAULIC_LAUNCH_FAILURE, 0.05f);
		return probabilities;
	}

	protected override void triggerRandomBreakdown()
	{
		// Self-powered rides skip brake failures. Example at safety 0.5: a brake is picked with
		// chance 0.13, and a station brake failure with chance about 0.052.
		if (!isSelfPowered)
		{
			if (RandomGenerator.Instance().value < Mathf.Lerp(0.25f, 0.01f, getSafety()))
				if (breakBrake())
					return;

			if (RandomGenerator.Instance().value < Mathf.Lerp(0.1f, 0.05f / 15f, getSafety()))
			{
				// A station brake failure needs at least one station; otherwise the base breakdown
				// runs.
				if (stationControllers.Count > 0)
				{
					setBroken(BreakReason.STATION_BRAKE_FAILURE);
					return;
				}
			}
		}

		base.triggerRandomBreakdown();
	}

	public bool breakBrake()
	{
		// Scanning from a random offset and wrapping picks the first brake after a random start.
		int offset = RandomGenerator.Instance().Range(0, track.trackSegments.Count);
		for (int i = 0; i < track.trackSegments.Count; i++)
		{
			int index = (i + offset) % track.trackSegments.Count;
			if (track.trackSegments[index].isBrake())
			{
				brokenBrake = track.trackSegments[index];

				// Block brakes get their own failure reason only when safety is below 0.85;
				// otherwise a normal brake failure is set.
				if (brokenBrake.isBlockBrake && getSafety() < 0.85f)
				{
					nextBreakReason = BreakReason.BLOCK_BRAKE_FAILURE;
					return true;
				}

				nextBreakReason = BreakReason.BRAKE_FAILURE;
				return true;
			}
		}

		// No brake on the track leaves brokenBrake and nextBreakReason unchanged.
		return false;
	}
	
	#region Ride Cameras

	public delegate void OnRideCameraAddedHandler(RideCamera rideCamera);
	public event OnRideCameraAddedHandler onRideCameraAdded;

	public delegate void OnRideCameraRemovedHandler(RideCamera rideCamera);
	public event OnRideCameraRemovedHandler onRideCameraRemoved;
	
	public void addRideCamera(RideCamera rideCamera)
	{
		// The list is created on first use, and every add or remove marks maintenance cost dirty
		// so each camera's 10 is counted.
		if(rideCameras == null)
		{
			rideCameras = new List<RideCamera>();
		}

		rideCameras.Add(rideCamera);

		onRideCameraAdded?.Invoke(rideCamera);
		maintenanceCostDirty = true;
	}

	public void removeRideCamera(RideCamera rideCamera)
	{
		// Removing before any camera was added does nothing and raises no event.
		if(rideCameras != null)
		{
			rideCameras.Remove(rideCamera);
			onRideCameraRemoved?.Invoke(rideCamera);
			maintenanceCostDirty = true;
		}
	}
	#endregion

	#region Track Attachments
	
	public void addTrackAttachment(TrackAttachment trackAttachment)
	{
		// Same lazy list as ride cameras; attachment changes also mark maintenance cost dirty.
		if(trackAttachments == null)
		{
			trackAttachments = new List<TrackAttachment>();
		}

		trackAttachments.Add(trackAttachment);

		maintenanceCostDirty = true;
	}

	public void removeTrackAttachment(TrackAttachment trackAttachment)
	{
		if(trackAttachments != null)
		{
			trackAttachments.Remove(trackAttachment);

			maintenanceCostDirty = true;
		}
	}
	#endregion

	public bool hasRideCameras()
	{
		return rideCameras != null && rideCameras.Count > 0;
	}

	public void incrementRidePhotosSold() {
		ridePhotosSold++;
	}

	public void setLiftSpeed(float liftSpeed)
	{
		// Exact float comparison; OnLiftSpeedChanged fires only for a different value.
		if (this.liftSpeed == liftSpeed)
			return;

		this.liftSpeed = liftSpeed;

		OnLiftSpeedChanged?.Invoke();
	}

	public override void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.deserialize(context, values);

		// Older saves get a reset lift speed, laps read from the old "laps" key, and the stats
		// duration copied from duration.
		if (context.header.savegameVersion < 22)
		{
			this.liftSpeed = defaultLiftSpeed;
		}

		if (context.header.savegameVersion < 48 && values.TryGetValue("laps", out var lapsValue))
		{
			// The old value is boxed as a long, so it must be unboxed as long before the cast to
			// int.
			lapsSettings.setValue((int)(long)lapsValue);
		}

		if (context.header.savegameVersion < 54)
		{
			stats.duration = duration;
			// The UI stats then share the same object as stats.
			statsForUI = stats;
		}
	}

	public void updateDecoScoreOnAllSegments()
	{
		// Gathers the deco tracker positions of all segments into one list, so the visibility grid
		// scores the whole track in a single call.
		List<Vector3> trackPiecesPositions = new List<Vector3>();
		for (int i = 0; i < Track.trackSegments.Count; i++)
		{
			trackPiecesPositions.AddRange(Track.trackSegments[i].decoScoreTrackerPositions);
		}
		decoAttractionScore = gameController.park.visibilityGrid.getScore(trackPiecesPositions);
	}
}
