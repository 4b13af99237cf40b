/*
 * Holds one park's saved state (size, terrain, settings, scenario and its controllers) together
 * with runtime registries of tiles, people, buildings and view options. setupGrids builds the land
 * patches and block grids from the size, and Initialize then creates the 16 by 16 land chunks,
 * wires the controllers to the park and listens for play to start. eventFixedUpdate runs one logic
 * step: calendar, bankruptcy, managers, guest spawning and despawning. Other code marks tiles in
 * the dirty sets during a frame, and LateUpdate rebuilds chunks and fences and notifies the
 * listeners on those tiles once per frame. View options combine the user's flags, a forced flag
 * and sets of game tokens, and changeViewOption raises events by comparing their effective values
 * before and after a change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

/// <summary>
/// The running park: its size, terrain, block grid and controllers, the lists of everything built
/// and everyone inside it, and the view options the player and the game toggle.
/// </summary>
public class Park : SerializedMonoBehaviour, IOpinionableObject, IAdvertisable, IFixedUpdateEvent
{
    /// <summary>
    /// OPENED is the only open state: isClosed is true for CLOSING, CLOSED and
    /// CLOSED_SEND_GUESTS_HOME alike, and setState stamps the close penalty time on entering any of
    /// them.
    /// </summary>
    public enum State
    {
        OPENED,
        CLOSING,
        CLOSED,
        CLOSED_SEND_GUESTS_HOME
    }

    /// <summary>
    /// getPersonFromBins returns the first person for which filter returns true.
    /// </summary>
    public interface IPersonBinFilter
    {
        bool filter(Person person);
    }

    /// <summary>
    /// A handle for one game request of a view option; the option stays on while any handle is out.
    /// </summary>
    public class ViewOptionToken
    {
    }

    /// <summary>
    /// Objects registered per tile, looked up by tile and by square rings around a tile.
    /// </summary>
    public class TileObjectRegistry<T>
    {
        /// <summary>
        /// Maps a tile key to the objects on that tile; removeObject drops a tile's entry with its
        /// last object, so every entry holds at least one object.
        /// </summary>
        private readonly Dictionary<int, HashSet<T>> tiles = new Dictionary<int, HashSet<T>>();
        /// <summary>
        /// Returned for empty tiles and shared by all of them; as an array it is a fixed-size
        /// ICollection, so callers can only read it.
        /// </summary>
        private static readonly T[] none = new T[0];

        /// <summary>
        /// Packs a tile into one int, for example tile (3, 5) gives 3 * 65536 + 5 = 196613; z must
        /// stay below 65536 for keys to be distinct.
        /// </summary>
        private static int key(int x, int z)
        {
            return x * 65536 + z;
        }

        public void addObject(T obj, int x, int z)
        {
            // The set is created on the first object for a tile; adding the same object twice to
            // one tile leaves it there once.
            if (!tiles.TryGetValue(key(x, z), out HashSet<T> set))
            {
                set = new HashSet<T>();
                tiles.Add(key(x, z), set);
            }
            set.Add(obj);
        }

        public void removeObject(T obj, int x, int z)
        {
            // Removing an object that is not on the tile changes nothing.
            if (tiles.TryGetValue(key(x, z), out HashSet<T> set) && set.Remove(obj) && set.Count == 0)
            {
                tiles.Remove(key(x, z));
            }
        }

        public ICollection<T> getObjects(int x, int z)
        {
            // The live set of the tile is returned, not a copy, so it changes when objects are
            // added or removed later.
            return tiles.TryGetValue(key(x, z), out HashSet<T> set) ? set : (ICollection<T>)none;
        }

        public bool tryGetObjects(int x, int z, out ICollection<T> objects)
        {
            // When nothing is registered on the tile, objects is null and the result false.
            bool found = tiles.TryGetValue(key(x, z), out HashSet<T> set);
            objects = set;
            return found;
        }

        /// <summary>
        /// The square ring at the given distance around the tile.
        /// </summary>
        public ICollection<T> getObjectsOutline(int x, int z, int distance)
        {
            // Only cells whose larger offset equals distance are taken: distance 0 is the tile
            // itself, 1 its 8 neighbours, 2 the 16 cells around those. The union removes objects
            // found on several cells, and each call builds a new set.
            HashSet<T> result = new HashSet<T>();
            for (int dx = -distance; dx <= distance; dx++)
            {
                for (int dz = -distance; dz <= distance; dz++)
                {
                    if (Mathf.Max(Mathf.Abs(dx), Mathf.Abs(dz)) == distance)
                    {
                        result.UnionWith(getObjects(x + dx, z + dz));
                    }
                }
            }
            return result;
        }

        public bool containsObjectsOutline(int x, int z, int distance)
        {
            // Builds the whole ring set just to test it for emptiness.
            return getObjectsOutline(x, z, distance).Count > 0;
        }
    }

    /// <summary>
    /// When security last passed each tile, in park time.
    /// </summary>
    public class PatrolTimes
    {
        /// <summary>
        /// Keyed by land patch ID, so all positions on one tile share an entry.
        /// </summary>
        private readonly Dictionary<int, float> times = new Dictionary<int, float>();

        public void ping(Vector3 position)
        {
            times[LandPatch.getLandPatchID(Mathf.FloorToInt(position.x), Mathf.FloorToInt(position.z))] = ParkInfo.ParkTime;
        }

        public float getLastPatrolTime(Vector3 position)
        {
            // -1 for tiles security has never passed.
            return times.TryGetValue(LandPatch.getLandPatchID(Mathf.FloorToInt(position.x), Mathf.FloorToInt(position.z)), out float time) ? time : -1f;
        }
    }

    public delegate void OnViewOptionChangedHandler(bool enabled, bool wasRequestedByUser);
    public delegate void OnNameChangedHandler(string oldName, string newName);
    public delegate void OnWaterBodyRemovedHandler(WaterBody waterBody);
    public delegate void OnParkEventHandler();

    /// <summary>
    /// Map width in tiles along x; with zSize it bounds every tile position, and ySize bounds
    /// heights in isValidPosition.
    /// </summary>
    [Serialized]
    public int xSize = 100;

    [Serialized]
    public int ySize = 64;

    [Serialized]
    public int zSize = 100;

    [Serialized]
    public string parkName = "Park";

    /// <summary>
    /// A new park starts closed.
    /// </summary>
    [Serialized]
    public State state { get; private set; } = State.CLOSED;

    [Serialized]
    public int createdWithSavegameVersion;

    [Serialized]
    public TerrainData terrainData;

    [Serialized]
    public ParkInfo parkInfo = new ParkInfo();

    [Serialized]
    public ParkSettings settings = new ParkSettings();

    [Serialized]
    public Scenario scenario = new Scenario();

    [Serialized]
    public JobAgency jobAgency = new JobAgency();

    [Serialized]
    public LoanController loanController = new LoanController();

    [Serialized]
    public RandomEventManager randomEventManager = new RandomEventManager();

    [Serialized]
    public CampaignRunner campaignRunner = new CampaignRunner();

    [Serialized]
    public LockManager lockManager = new LockManager();

    [Serialized]
    public AccessManager accessManager = new AccessManager();

    [Serialized]
    public AchievementController achievementController = new AchievementController();

    [Serialized]
    public ImageBannerTextures imageBannerTextures = new ImageBannerTextures();

    [Serialized]
    public PathfindingScheduler pathfindingScheduler = new PathfindingScheduler();

    [Serialized]
    public VisibilityGrid visibilityGrid = new VisibilityGrid();

    [Serialized]
    public MarketResearchCampaign.ResearchResults lastMarketResearchResults;

    [Serialized]
    public bool isGameOver;

    [Serialized]
    public bool isMoon;

    [Serialized]
    public int maxGuestCount = 1000;

    /// <summary>
    /// Park time of the last change away from OPENED, -1 if the park has never been closed;
    /// calculateGuestSpawnRatePenalty reads it.
    /// </summary>
    [Serialized]
    public int lastParkClosePenaltyTime = -1;

    /// <summary>
    /// The last object ID handed out; getNextObjectID increments first, so the first ID is 1.
    /// </summary>
    [Serialized]
    public uint objectIDCount;

    /// <summary>
    /// This and parkVoucherGuestIncreasement are added to the guest capacity when
    /// calculateMaxGuestCount includes advertisement.
    /// </summary>
    [Serialized]
    public int advertisementGuestIncreasement;

    [Serialized]
    public int parkVoucherGuestIncreasement;

    [SerializedObjectDictionary]
    public Dictionary<string, Color[]> employeeCostumeNameColorAssoc = new Dictionary<string, Color[]>();

    /// <summary>
    /// Shared values keyed by a prefix and a reference name ("price:", "admission:", "cleaning:"),
    /// so every shop with the same reference name shares one value.
    /// </summary>
    [Serialized]
    private Dictionary<string, float> synchronizedValues = new Dictionary<string, float>();

    /// <summary>
    /// getNextPaymentProcessorID pre-increments, so the first ID is 1.
    /// </summary>
    [Serialized]
    private uint paymentProcessorIDCount;

    /// <summary>
    /// When the park's money went below zero, in park time; -1 while it is not.
    /// </summary>
    [Serialized]
    private int bankruptStartTime = -1;

    public WeatherController weatherController;
    public ReturningGuests returningGuests = new ReturningGuests();
    public CrowdNoiseController crowdNoiseController = new CrowdNoiseController(8);
    public CrowdNoiseController rideScreamsController = new CrowdNoiseController(4);
    public PersonLODManager personLODManager = new PersonLODManager();
    public SupportRightsLandHighlight supportRightsLandHighlight;
    /// <summary>
    /// blockData and ghostBlockData are created together in setupGrids, only while blockData is
    /// still null.
    /// </summary>
    public BlockData blockData;
    public BlockData ghostBlockData;
    public Walls walls;
    public BoundsOctree<Deco> decoOctree;
    public PatrolTimes securityPatrolTimes = new PatrolTimes();
    /// <summary>
    /// Besides registering blocks per tile, it supplies the blocks that addTileListeners notifies
    /// after terrain or water changes.
    /// </summary>
    public TileObjectRegistry<Block> blockRegistry = new TileObjectRegistry<Block>();
    public TileObjectRegistry<EffectFireworksLauncher> fireworkLauncherRegistry = new TileObjectRegistry<EffectFireworksLauncher>();
    public TileObjectRegistry<ITileListenerObjectChanged> tileObjectPlacedRegistry = new TileObjectRegistry<ITileListenerObjectChanged>();
    public TileObjectRegistry<ITileSolidCoverChange> tileSolidCoverChangeRegistry = new TileObjectRegistry<ITileSolidCoverChange>();
    public TileObjectRegistry<ITileListenerTerraformingChange> tileTerraformingChangeRegistry = new TileObjectRegistry<ITileListenerTerraformingChange>();
    public TileObjectRegistry<TrackSegment4> trackSegmentRegistry = new TileObjectRegistry<TrackSegment4>();

    public Dictionary<uint, double> lastVisitedBlockTimesEntertainer = new Dictionary<uint, double>();
    public Dictionary<uint, double> lastVisitedBlockTimesHandyman = new Dictionary<uint, double>();
    public Dictionary<uint, double> lastVisitedBlockTimesJanitor = new Dictionary<uint, double>();
    public Dictionary<uint, double> lastVisitedBlockTimesMechanic = new Dictionary<uint, double>();
    public Dictionary<uint, double> lastVisitedBlockTimesRideOperator = new Dictionary<uint, double>();
    public Dictionary<uint, double> lastVisitedBlockTimesSecurity = new Dictionary<uint, double>();
    public Dictionary<uint, double> lastVisitedBlockTimesShopkeeper = new Dictionary<uint, double>();

    /// <summary>
    /// Empty means no build area limit; once any tile is listed, isValidBuildPosition accepts only
    /// listed tiles.
    /// </summary>
    public HashSet<int> limitedBuildPositionsTileIDs = new HashSet<int>();
    /// <summary>
    /// These dirty and changed sets are filled during a frame and worked off and cleared in
    /// LateUpdate.
    /// </summary>
    public HashSet<LandChunk> dirtyChunks = new HashSet<LandChunk>();
    public HashSet<LandPatch> dirtyFences = new HashSet<LandPatch>();
    public HashSet<LandPatch> dirtyHeightsPatches = new HashSet<LandPatch>();
    public HashSet<LandPatch> changedWaterPatches = new HashSet<LandPatch>();
    public List<ITrashBagReceiver> trashBagReceivers = new List<ITrashBagReceiver>();
    public List<DeliveriesBuilding> deliveriesBuildings = new List<DeliveriesBuilding>();
    public List<DeliveriesPad> deliveriesPads = new List<DeliveriesPad>();
    public List<ParkEntranceBuilding> parkEntrances = new List<ParkEntranceBuilding>();
    public List<Shop> shops = new List<Shop>();
    public List<Buoy> buoys = new List<Buoy>();
    /// <summary>
    /// Set whenever ownerships may have changed; getOwnedLandTilesCount recounts only while it is
    /// set.
    /// </summary>
    public bool ownedLandTilesCountDirty = true;
    public bool lightsAreOn;

    public GameObject spawnGO;
    public WaterChunk waterChunkGO;
    public LandChunk landChunkGO;
    public GameObject fencesParent;
    public GameObject landChunksParent;
    public GameObject unclassifiedParent;

    public MainThreadEvent OnSatisfactionRateChanged { get; } = new MainThreadEvent();
    public MainThreadEvent<Guest> OnGuestLeft = new MainThreadEvent<Guest>();
    public MainThreadEvent<State> OnStateChanged = new MainThreadEvent<State>();

    public event OnViewOptionChangedHandler OnUndergroundModeEnabledChanged;
    public event OnViewOptionChangedHandler OnSceneryVisibilityChanged;
    public event OnViewOptionChangedHandler OnPathsVisibilityChanged;
    public event OnViewOptionChangedHandler OnAttractionsVisibilityChanged;
    public event OnNameChangedHandler OnNameChanged;
    public event OnWaterBodyRemovedHandler OnWaterBodyRemoved;
    public event OnParkEventHandler OnConvertedToSandbox;
    public event OnParkEventHandler OnLandPatchOwnershipsChanged;
    public event OnParkEventHandler OnZonesChanged;
    public event OnParkEventHandler OnZoneAddedOrRemoved;

    /// <summary>
    /// One patch per tile, at index LandPatch.getLandPatchID(x, z).
    /// </summary>
    private LandPatch[] landPatches;
    /// <summary>
    /// The terrain data landPatches was built for; a different terrainData, as after loading, makes
    /// setupGrids build the patches again.
    /// </summary>
    private TerrainData landPatchesTerrainData;
    private LandChunk[,] landChunks;
    /// <summary>
    /// Each chunk covers up to 16 by 16 tiles; a 100-tile side gives 7 chunks, the last covering
    /// tiles 96 to 99.
    /// </summary>
    private const int landChunkSize = 16;
    private readonly List<WaterBody> waterBodies = new List<WaterBody>();
    private readonly HashSet<LandPatch> dirtyTerraformingHeightPatches = new HashSet<LandPatch>();
    private readonly HashSet<ITerraformListener> terraformListeners = new HashSet<ITerraformListener>();
    private readonly HashSet<IWaterChangedListener> waterChangedListeners = new HashSet<IWaterChangedListener>();
    /// <summary>
    /// Scratch list handed to the collision query in addTileListeners.
    /// </summary>
    private readonly List<GameObject> tileColumnObjects = new List<GameObject>();
    /// <summary>
    /// People per tile, keyed like the land patches; each bin is sorted by objectID, so iterating a
    /// bin always runs in ascending ID order.
    /// </summary>
    private readonly Dictionary<int, SortedList<uint, Person>> personBins = new Dictionary<int, SortedList<uint, Person>>();
    /// <summary>
    /// Shared by every tile that has no bin; getPersonsFromBin returns it, so callers must only
    /// read it.
    /// </summary>
    private static readonly SortedList<uint, Person> emptyBin = new SortedList<uint, Person>();
    private readonly Dictionary<int, Texture2D> terrainTextures = new Dictionary<int, Texture2D>();
    /// <summary>
    /// Kept so that changeViewOption can show them exactly while underground mode is on.
    /// </summary>
    private readonly List<GameObject> tunnelObjects = new List<GameObject>();
    /// <summary>
    /// Each set holds the tokens the game has handed out and not yet returned; an option stays on
    /// while its set is not empty.
    /// </summary>
    private readonly HashSet<ViewOptionToken> undergroundTokens = new HashSet<ViewOptionToken>();
    private readonly HashSet<ViewOptionToken> hideSceneryTokens = new HashSet<ViewOptionToken>();
    private readonly HashSet<ViewOptionToken> hidePathsTokens = new HashSet<ViewOptionToken>();
    private readonly HashSet<ViewOptionToken> hideAttractionsTokens = new HashSet<ViewOptionToken>();
    /// <summary>
    /// Set by forceEnableUndergroundMode; cleared by either disable call.
    /// </summary>
    private bool undergroundModeForced;
    private int ownedLandTilesCount;
    private float seeThroughObjectAlpha = 1f;
    private int guestsRejected;

    private readonly List<Person> people = new List<Person>();
    private readonly List<Guest> guests = new List<Guest>();
    private readonly List<Employee> employees = new List<Employee>();
    private readonly List<Attraction> attractions = new List<Attraction>();
    private readonly List<Spawn> spawns = new List<Spawn>();
    private readonly List<Zone> zones = new List<Zone>();
    private readonly List<UtilityBuilding> utilityBuildings = new List<UtilityBuilding>();
    private readonly List<TransportSystem> transportSystems = new List<TransportSystem>();
    private readonly List<ResourceDelivery> resourceDeliveries = new List<ResourceDelivery>();
    private readonly List<LightController> lightControllers = new List<LightController>();

    /// <summary>
    /// Fractional guests owed; each step adds a fraction and a guest spawns for every whole one.
    /// </summary>
    private float guestsToSpawn;
    /// <summary>
    /// -1 makes the first updateCalendar only record the week and raise nothing.
    /// </summary>
    private int lastAbsoluteWeek = -1;

    public PooledLinkedListNode<IFixedUpdateEvent> fixedUpdateListNode { get; set; }

    /// <summary>
    /// The user's own request; isInUndergroundMode also counts the forced flag and game tokens.
    /// </summary>
    public bool undergroundModeRequestEnabled { get; private set; }
    /// <summary>
    /// The user's hide flags; the effective value of each is its flag or any outstanding game token
    /// of that option.
    /// </summary>
    public bool hideSceneryEnabled { get; private set; }
    public bool hidePathsEnabled { get; private set; }
    public bool hideAttractionsEnabled { get; private set; }

    /// <summary>
    /// Order-independent sum of the IDs handed out, compared between multiplayer peers.
    /// </summary>
    public int objectIdHashCode { get; private set; }

    /// <summary>
    /// Builds the terrain patches and the block grids once the park's size is known; a loaded
    /// park does it as soon as it is read, before the objects standing on it wake up.
    /// </summary>
    private void setupGrids()
    {
        // Patches already built for this terrainData are kept, so the call from Initialize after
        // deserialize does nothing.
        if (landPatches != null && landPatchesTerrainData == terrainData)
        {
            return;
        }
        // A new park without terrain gets data of its own size, with heights, ownerships and
        // terrain types.
        if (terrainData == null)
        {
            terrainData = new TerrainData(xSize, zSize);
            terrainData.landPatchHeights = new LandPatchHeights(xSize, zSize);
            terrainData.landPatchOwnerships = new LandPatchOwnerships(xSize, zSize);
            terrainData.landPatchTerrainTypes = new LandPatchTerrainTypes(xSize, zSize);
        }
        // Patches hold only their coordinates and the shared terrain data here; Initialize
        // initializes them later.
        landPatches = new LandPatch[xSize * zSize];
        for (int x = 0; x < xSize; x++)
        {
            for (int z = 0; z < zSize; z++)
            {
                LandPatch landPatch = new LandPatch(terrainData);
                landPatch.x = x;
                landPatch.z = z;
                landPatches[LandPatch.getLandPatchID(x, z)] = landPatch;
            }
        }
        landPatchesTerrainData = terrainData;
        // Chunks, block data, walls and the octree are built only once; a second terrainData
        // rebuilds only the patches, and these keep the size they were built with.
        if (blockData != null)
        {
            return;
        }
        // Rounds up so a partial chunk covers the rest: (100 + 15) / 16 = 7.
        landChunks = new LandChunk[(xSize + landChunkSize - 1) / landChunkSize, (zSize + landChunkSize - 1) / landChunkSize];
        blockData = new BlockData(this);
        ghostBlockData = new BlockData(this);
        walls = new Walls(xSize, zSize);
        // The octree starts as large as the longer side and centred on the middle of the map at
        // height 0.
        decoOctree = new BoundsOctree<Deco>(Mathf.Max(xSize, zSize), new Vector3(xSize / 2f, 0f, zSize / 2f), 1f, 1f);
    }

    public override void Initialize()
    {
        base.Initialize();
        // Must come first: the chunk loop and the patch loop below use landChunks and landPatches
        // from it.
        setupGrids();
        Collisions.setup();
        landChunksParent = new GameObject("LandChunks");
        landChunksParent.transform.parent = transform;
        fencesParent = new GameObject("Fences");
        fencesParent.transform.parent = transform;
        // Each chunk gets its tile range clamped to the map; with xSize 100 chunk 6 runs from 96
        // to 100, exclusive at the top.
        for (int x = 0; x < landChunks.GetLength(0); x++)
        {
            for (int z = 0; z < landChunks.GetLength(1); z++)
            {
                LandChunk landChunk = Instantiate(landChunkGO, landChunksParent.transform);
                landChunk.fromX = x * landChunkSize;
                landChunk.fromZ = z * landChunkSize;
                landChunk.toX = Mathf.Min(landChunk.fromX + landChunkSize, xSize);
                landChunk.toZ = Mathf.Min(landChunk.fromZ + landChunkSize, zSize);
                landChunk.Initialize();
                landChunks[x, z] = landChunk;
            }
        }
        // Every patch is initialized after all chunks exist.
        foreach (LandPatch landPatch in landPatches)
        {
            landPatch.Initialize();
        }
        // A parent already assigned is kept; otherwise one is created under the park.
        if (unclassifiedParent == null)
        {
            unclassifiedParent = new GameObject("Unclassified");
            unclassifiedParent.transform.parent = transform;
        }
        // Falls back to a WeatherController among the park's children when none is assigned.
        if (weatherController == null)
        {
            weatherController = GetComponentInChildren<WeatherController>();
        }
        // A loaded park's weather is read from the savegame, and the loader initializes it.
        if (weatherController != null && !isDeserialized)
        {
            weatherController.Initialize();
        }
        // Back-references to this park are set before the controllers below start.
        parkInfo.Park = this;
        jobAgency.park = this;
        visibilityGrid.Initialize(this);
        loanController.initialize(this);
        randomEventManager.start();
        // The scenario learns whether the park was loaded and in which context.
        scenario.initialize(isDeserialized, deserializedFromContext);
        ownedLandTilesCountDirty = true;
        // Removed again in OnDestroy, as long as the event manager still exists then.
        EventManager.Instance.OnStartPlayingPark += onStartPlayingPark;
    }

    /// <summary>
    /// Play begins on this park, new or loaded: the park info starts counting and paying, and the
    /// job agency takes the park's employees.
    /// </summary>
    private void onStartPlayingPark()
    {
        parkInfo.onStartPlayingPark();
        jobAgency.onStartGame();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (EventManager.Exists)
        {
            EventManager.Instance.OnStartPlayingPark -= onStartPlayingPark;
        }
    }

    /// <summary>
    /// One logic step of the park: the calendar and bankruptcy, its managers, new guests at the
    /// spawn rate while it is open, and guests who left and reached a spawn go home.
    /// </summary>
    public void eventFixedUpdate()
    {
        // The calendar and bankruptcy go first, then the managers, campaigns, scenario and crowd
        // sound, before new guests are spawned.
        updateCalendar();
        updateBankruptcy();
        lockManager.tick();
        accessManager.tick();
        randomEventManager.tick();
        jobAgency.work();
        campaignRunner.tick();
        scenario.update();
        crowdNoiseController.update(Time.fixedDeltaTime);
        rideScreamsController.update(Time.fixedDeltaTime);
        if (isOpen() && spawns.Count > 0 && Global.PERSON_SPAWN && !gameController.isInScenarioEditor)
        {
            // The rate is guests per minute: at 10 per minute and a fixed step of 0.02 s each step
            // adds 1/300, so a guest comes every 300 steps (6 s). The remainder is kept when the
            // park closes, and the loop spawns several guests if the sum exceeds 2.
            guestsToSpawn += calculateGuestSpawnRate() / 60f * Time.fixedDeltaTime;
            while (guestsToSpawn >= 1f)
            {
                guestsToSpawn -= 1f;
                spawnGuest();
            }
        }
        // Runs from the end, so a person leaving the list during the pass does not make it skip
        // the next one.
        for (int i = people.Count - 1; i >= 0; i--)
        {
            // Only a guest who has left, stands on a block on a spawn tile and agrees to despawn
            // is removed.
            if (people[i] is Guest guest && guest.visitingState == Guest.VisitingState.LEFT_PARK && guest.currentBlock != null && isSpawnTile(guest.currentBlock.tilePosition) && guest.canDespawn())
            {
                guest.Kill();
            }
        }
    }

    /// <summary>
    /// Raises the week change when the calendar's week moves on, and on the first week of a month
    /// closes the month's transactions and raises the month change.
    /// </summary>
    private void updateCalendar()
    {
        int absoluteWeek = Calendar.getAbsoluteWeek();
        // One check per call, so a jump of several weeks raises one week change, for the current
        // week.
        if (absoluteWeek != lastAbsoluteWeek && lastAbsoluteWeek >= 0)
        {
            EventManager.Instance.RaiseOnWeekChanged(Calendar.getWeek());
            // A month ends when the new week number divides by 4, as at weeks 4, 8 and 0; the
            // month's transactions are closed before the event is raised.
            if (Calendar.getWeek() % 4 == 0)
            {
                parkInfo.finishMonthlyTransactions();
                EventManager.Instance.RaiseOnMonthChanged();
            }
        }
        lastAbsoluteWeek = absoluteWeek;
    }

    /// <summary>
    /// While the park's money is below zero the bankruptcy warning counts down from when it went
    /// below; money back at zero or above ends the warning, and once the countdown has run out
    /// the game is over.
    /// </summary>
    private void updateBankruptcy()
    {
        // Once the game is over this returns at once, so the menu below appears only once.
        if (isGameOver || !settings.moneyEnabled || gameController.isInScenarioEditor)
        {
            return;
        }
        // There may be no menu controller or warning; every use goes through ?. so this also runs
        // without UI.
        Parkitect.UI.BankruptcyWarning bankruptcyWarning = Parkitect.UI.UIMenuController.Instance?.bankruptcyWarning;
        // Money back at zero or above ends a running countdown and hides the warning.
        if (parkInfo.money >= 0)
        {
            if (bankruptStartTime >= 0)
            {
                bankruptStartTime = -1;
                bankruptcyWarning?.gameObject.SetActive(false);
            }
            return;
        }
        // The start is recorded only on the first step below zero, so the countdown does not
        // restart while money stays negative.
        if (bankruptStartTime < 0)
        {
            bankruptStartTime = ParkInfo.ParkTime;
        }
        // The warning is shown until BANKRUPTCY_COUNTDOWN_DURATION units of park time have passed
        // since the start.
        if (ParkInfo.ParkTime - bankruptStartTime < Global.BANKRUPTCY_COUNTDOWN_DURATION)
        {
            bankruptcyWarning?.update(bankruptStartTime);
            return;
        }
        isGameOver = true;
        bankruptcyWarning?.gameObject.SetActive(false);
        Instantiate(ScriptableSingleton<UIAssetManager>.Instance.gameOverMenuGO);
    }

    public void onNewPark(bool showNewParkUI)
    {
        weatherController?.onNewPark();
    }

    /// <summary>
    /// Only the people lists and bins are emptied; buildings, zones and the other registries keep
    /// their entries.
    /// </summary>
    public void cleanup()
    {
        people.Clear();
        guests.Clear();
        employees.Clear();
        personBins.Clear();
    }

    public void drawDebugUI()
    {
        GUILayout.Label("Guests: " + guests.Count + " / " + maxGuestCount);
        GUILayout.Label("Rejected guests: " + guestsRejected);
    }

    // ----------------------
    //        Terrain
    // ----------------------

    public bool isValidPosition(int x, int z)
    {
        // Ranges are half open: with xSize 100, x runs from 0 to 99.
        return x >= 0 && x < xSize && z >= 0 && z < zSize;
    }

    public bool isValidPosition(int x, int y, int z)
    {
        return isValidPosition(x, z) && y >= 0 && y < ySize;
    }

    public bool isValidPosition(Vector3 position)
    {
        // x and z are floored to their tile, y is compared as is: with ySize 64, y 63.9 is valid
        // and 64 is not.
        return isValidPosition(Mathf.FloorToInt(position.x), Mathf.FloorToInt(position.z)) && position.y >= 0f && position.y < ySize;
    }

    /// <summary>
    /// Inside the park's bounds, one tile away from the map edge, inside any build area limit, and
    /// on land the park owns or has building rights for (anywhere in the scenario editor).
    /// </summary>
    public bool isValidBuildPosition(Vector3 position)
    {
        int x = Mathf.FloorToInt(position.x);
        int z = Mathf.FloorToInt(position.z);
        // The outermost ring of tiles is excluded: with xSize 100 only x from 1 to 98 passes.
        if (x < 1 || z < 1 || x >= xSize - 1 || z >= zSize - 1 || position.y < 0f || position.y >= ySize)
        {
            return false;
        }
        LandPatch landPatch = getTerrain(x, z);
        // Outside the scenario editor, and unless the global switch allows it, the tile must
        // belong to the park or carry building rights.
        if (!gameController.isInScenarioEditor && !Global.CAN_BUILD_OUTSIDE_PARKBOUNDS && !landPatch.BelongsToPark && !landPatch.HasBuildRights)
        {
            return false;
        }
        // Without a limited build area every remaining tile passes.
        return limitedBuildPositionsTileIDs.Count == 0 || limitedBuildPositionsTileIDs.Contains(LandPatch.getLandPatchID(x, z));
    }

    public Vector3 clampToValidPosition(Vector3 position)
    {
        return clampToValidPosition(position, 0.01f);
    }

    public Vector3 clampToValidPosition(Vector3 position, float margin)
    {
        // The margin keeps x and z strictly inside the map, so a floored result is a valid tile: x
        // 100 becomes 99.99, tile 99.
        position.x = Mathf.Clamp(position.x, margin, xSize - margin);
        position.y = Mathf.Clamp(position.y, 0f, ySize);
        position.z = Mathf.Clamp(position.z, margin, zSize - margin);
        return position;
    }

    public void clampToValidPosition(ref int x, ref int z)
    {
        // Clamps to the first and last tile, e.g. x -3 becomes 0 and x 120 becomes 99 on a
        // 100-tile side.
        x = Mathf.Clamp(x, 0, xSize - 1);
        z = Mathf.Clamp(z, 0, zSize - 1);
    }

    public LandPatch getTerrain(int x, int z)
    {
        // null before the grids are built or for a tile outside the map.
        if (landPatches == null || !isValidPosition(x, z))
        {
            return null;
        }
        return landPatches[LandPatch.getLandPatchID(x, z)];
    }

    public LandPatch getTerrain(Vector3 position)
    {
        return getTerrain(Mathf.FloorToInt(position.x), Mathf.FloorToInt(position.z));
    }

    public LandPatch getTerrain(Vector3 position, int dx, float dy, int dz)
    {
        return getTerrain(Mathf.FloorToInt(position.x) + dx, Mathf.FloorToInt(position.z) + dz);
    }

    public Vector3 getTerrainPointAt(Vector3 position)
    {
        // Off the map the point stays at the same x and z with height 0.
        LandPatch landPatch = getTerrain(position);
        if (landPatch == null)
        {
            return new Vector3(position.x, 0f, position.z);
        }
        return landPatch.getPoint(position);
    }

    public float getHeightAt(Vector3 position)
    {
        return getTerrainPointAt(position).y;
    }

    public OwnershipState getOwnership(int x, int z)
    {
        LandPatch landPatch = getTerrain(x, z);
        return landPatch == null ? OwnershipState.NONE : landPatch.Ownership;
    }

    public bool canChangeOwnershipPatch(LandPatch patch)
    {
        return patch != null && patch.x > 0 && patch.z > 0 && patch.x < xSize - 1 && patch.z < zSize - 1;
    }

    /// <summary>
    /// Counted lazily: only while the dirty flag is set, and only once the patches exist; otherwise
    /// the cached count is returned.
    /// </summary>
    public int getOwnedLandTilesCount()
    {
        if (ownedLandTilesCountDirty && landPatches != null)
        {
            ownedLandTilesCount = 0;
            foreach (LandPatch landPatch in landPatches)
            {
                if (landPatch.BelongsToPark)
                {
                    ownedLandTilesCount++;
                }
            }
            ownedLandTilesCountDirty = false;
        }
        return ownedLandTilesCount;
    }

    public bool isAnyLandAvailableForPurchase()
    {
        foreach (LandPatch landPatch in landPatches)
        {
            if (landPatch.Ownership == OwnershipState.FOR_SALE)
            {
                return true;
            }
        }
        return false;
    }

    public void triggerOnLandPatchOwnershipsChanged()
    {
        // The flag is set before the event, so handlers asking for the count get a fresh one.
        ownedLandTilesCountDirty = true;
        OnLandPatchOwnershipsChanged?.Invoke();
    }

    public LandChunk getLandChunkAt(int x, int z)
    {
        if (landChunks == null || !isValidPosition(x, z))
        {
            return null;
        }
        // Integer division picks the chunk: tile (37, 5) lies in chunk [2, 0].
        return landChunks[x / landChunkSize, z / landChunkSize];
    }

    public void addLimitedBuildArea(int fromX, int fromZ, int toX, int toZ)
    {
        // Both bounds are inclusive: (0, 0, 2, 1) adds 6 tiles.
        for (int x = fromX; x <= toX; x++)
        {
            for (int z = fromZ; z <= toZ; z++)
            {
                limitedBuildPositionsTileIDs.Add(LandPatch.getLandPatchID(x, z));
            }
        }
    }

    public void removeLimitedBuildArea(int fromX, int fromZ, int toX, int toZ)
    {
        // Tiles are not counted, so a tile inside two overlapping areas leaves the limit when
        // either area is removed.
        for (int x = fromX; x <= toX; x++)
        {
            for (int z = fromZ; z <= toZ; z++)
            {
                limitedBuildPositionsTileIDs.Remove(LandPatch.getLandPatchID(x, z));
            }
        }
    }

    public void addDirtyTerraformingHeightPatch(LandPatch landPatch)
    {
        dirtyTerraformingHeightPatches.Add(landPatch);
    }

    /// <summary>
    /// Call before a terraforming operation, so that completeTerraforming only reports the tiles
    /// marked since then.
    /// </summary>
    public void prepareTerraforming()
    {
        dirtyTerraformingHeightPatches.Clear();
    }

    /// <summary>
    /// Tells the objects registered on every changed tile that the terrain under them moved.
    /// </summary>
    public void completeTerraforming()
    {
        // Each changed tile is visited once, but a listener registered on several changed tiles is
        // called once for each of them.
        foreach (LandPatch landPatch in dirtyTerraformingHeightPatches)
        {
            foreach (ITileListenerTerraformingChange listener in tileTerraformingChangeRegistry.getObjects(landPatch.x, landPatch.z))
            {
                listener.onTileTerraformed();
            }
        }
        dirtyTerraformingHeightPatches.Clear();
    }

    /// <summary>
    /// Works off the tiles changed since the last frame: their land chunks are built again, the
    /// park fence is put up again where heights or ownerships changed, and the objects on tiles
    /// whose height or water changed are told.
    /// </summary>
    private void LateUpdate()
    {
        // Listeners are gathered into sets first, so an object on many changed tiles is told once;
        // they are called only after the chunks and fences are rebuilt, and the dirty sets are
        // cleared after each loop rather than during it.
        foreach (LandPatch landPatch in dirtyHeightsPatches)
        {
            landPatch.HeightDirty = false;
            addTileListeners(landPatch, terraformListeners);
        }
        dirtyHeightsPatches.Clear();
        foreach (LandPatch landPatch in changedWaterPatches)
        {
            addTileListeners(landPatch, waterChangedListeners);
        }
        changedWaterPatches.Clear();
        foreach (LandChunk landChunk in dirtyChunks)
        {
            landChunk.render();
        }
        dirtyChunks.Clear();
        foreach (LandPatch landPatch in dirtyFences)
        {
            landPatch.FencesDirty = false;
            landPatch.rebuildFences();
        }
        dirtyFences.Clear();
        foreach (ITerraformListener listener in terraformListeners)
        {
            listener.onTerraformed();
        }
        terraformListeners.Clear();
        foreach (IWaterChangedListener listener in waterChangedListeners)
        {
            listener.onWaterChanged();
        }
        waterChangedListeners.Clear();
    }

    /// <summary>
    /// The blocks on the tile and the objects whose bounding volumes stand in its column.
    /// </summary>
    private void addTileListeners<T>(LandPatch landPatch, HashSet<T> listeners)
    {
        // Blocks registered on the tile count if they implement T.
        foreach (Block block in blockRegistry.getObjects(landPatch.x, landPatch.z))
        {
            if (block is T listener)
            {
                listeners.Add(listener);
            }
        }
        // The box is one tile wide and 2 * ySize tall around the tile's base centre (128 units
        // with ySize 64), so it reaches every height in the column; the terrain layer is excluded.
        Collisions.Instance.getColliding(tileColumnObjects, new Bounds(landPatch.BaseCenterPosition, new Vector3(1f, 2f * ySize, 1f)), ~BoundingVolume.Layers.Terrain);
        foreach (GameObject tileColumnObject in tileColumnObjects)
        {
            // Every component implementing T on each object found is added, and the set merges
            // duplicates.
            listeners.UnionWith(tileColumnObject.GetComponents<T>());
        }
    }

    public int calculateTerrainTextureTriangleIndex(float x, float z)
    {
        // Splits a tile along its diagonal: (3.7, 2.6) has fractions 0.7 + 0.6 = 1.3, so triangle
        // 1; (3.2, 2.3) gives 0.
        return x - Mathf.Floor(x) + (z - Mathf.Floor(z)) > 1f ? 1 : 0;
    }

    public Texture2D getTerrainTexture(int x, int z)
    {
        // null when no texture is stored for the tile.
        terrainTextures.TryGetValue(LandPatch.getLandPatchID(x, z), out Texture2D texture);
        return texture;
    }

    /// <summary>
    /// x and z may be half-tile positions; the type is kept per tile.
    /// </summary>
    public void setTerrainTexture(float x, float z, int terrainType, int triangleIndex)
    {
        // Half-tile positions 3.0 and 3.5 floor to the same tile; off the map nothing is set.
        LandPatch landPatch = getTerrain(Mathf.FloorToInt(x), Mathf.FloorToInt(z));
        if (landPatch != null)
        {
            landPatch.TerrainType = (byte)terrainType;
        }
    }

    /// <summary>
    /// The bounds are on half units; every half-tile cell from the lower bound up to (not including)
    /// the upper bound gets the type.
    /// </summary>
    public void setTerrainTextureSubRectangle(float fromX, float toX, float fromZ, float toZ, int terrainType)
    {
        // fromX 2 and toX 3 visit x 2 and 2.5, both on tile 2, so that tile is set twice with the
        // same type.
        for (float x = fromX; x < toX; x += 0.5f)
        {
            for (float z = fromZ; z < toZ; z += 0.5f)
            {
                setTerrainTexture(x, z, terrainType, 0);
            }
        }
    }

    /// <summary>
    /// Whether the tile's solid cover lies between minHeight and maxHeight above the position.
    /// </summary>
    public bool hasSolidCover(Vector3 position, int maxHeight, float minHeight)
    {
        int x = Mathf.FloorToInt(position.x);
        int z = Mathf.FloorToInt(position.z);
        // No cover off the map or before the visibility grid has its cover heights.
        if (!isValidPosition(x, z) || visibilityGrid.solidCoverHeights == null)
        {
            return false;
        }
        float coverHeight = visibilityGrid.getSolidCoverHeight(x, z);
        // Note the parameter order, maximum before minimum: with y 2, minHeight 1 and maxHeight 4,
        // a cover height from 3 to 6 counts.
        return coverHeight >= position.y + minHeight && coverHeight <= position.y + maxHeight;
    }

    public WaterBody createWaterBodyAt(int x, int z)
    {
        WaterBody waterBody = new WaterBody();
        waterBody.x = x;
        waterBody.z = z;
        // The water starts at the highest point of its tile, or 0 off the map.
        waterBody.height = getTerrain(x, z)?.getHighestHeight() ?? 0f;
        waterBodies.Add(waterBody);
        return waterBody;
    }

    public void destroyWaterBody(WaterBody waterBody)
    {
        // The event is raised only for a body that was registered.
        if (waterBodies.Remove(waterBody))
        {
            OnWaterBodyRemoved?.Invoke(waterBody);
        }
    }

    public void onAddedTunnelObject(GameObject tunnelObject)
    {
        tunnelObjects.Add(tunnelObject);
        // A new tunnel object takes the current underground state at once.
        tunnelObject.SetActive(isInUndergroundMode());
    }

    // ----------------------
    //      View options
    // ----------------------

    public bool isInUndergroundMode()
    {
        // On while the user asked for it, it was forced, or any game token is out.
        return undergroundModeRequestEnabled || undergroundModeForced || undergroundTokens.Count > 0;
    }

    public bool shouldEnableUndergroundMode(Vector3 position)
    {
        // A position below the terrain surface of a tile on the map calls for underground mode.
        return isValidPosition(Mathf.FloorToInt(position.x), Mathf.FloorToInt(position.z)) && position.y < getHeightAt(position);
    }

    public void checkForceEnableUndergroundMode(Vector3 position)
    {
        if (shouldEnableUndergroundMode(position))
        {
            forceEnableUndergroundMode();
        }
    }

    public void forceEnableUndergroundMode()
    {
        changeViewOption(() => undergroundModeForced = true, false);
    }

    public void forceDisableUndergroundMode()
    {
        // Clears all three sources, returned game tokens included, so the mode is fully off
        // afterwards.
        changeViewOption(() =>
        {
            undergroundModeForced = false;
            undergroundModeRequestEnabled = false;
            undergroundTokens.Clear();
        }, false);
    }

    public void userRequestEnableUndergroundMode()
    {
        changeViewOption(() => undergroundModeRequestEnabled = true, true);
    }

    public void userRequestDisableUndergroundMode()
    {
        // Outstanding game tokens are kept, so the mode stays on while any of them is out.
        changeViewOption(() =>
        {
            undergroundModeRequestEnabled = false;
            undergroundModeForced = false;
        }, true);
    }

    public ViewOptionToken gameRequestEnableUndergroundMode()
    {
        // The caller must hand this token back to gameReturnRequestEnableUndergroundMode; each
        // token counts on its own.
        ViewOptionToken token = new ViewOptionToken();
        changeViewOption(() => undergroundTokens.Add(token), false);
        return token;
    }

    public void gameReturnRequestEnableUndergroundMode(ViewOptionToken token)
    {
        changeViewOption(() => undergroundTokens.Remove(token), false);
    }

    public void userRequestSetHideScenery(bool hide)
    {
        // The flag changes before changeViewOption takes its snapshot, so that sees no change; the
        // event still fires because user requests always raise it.
        hideSceneryEnabled = hide;
        changeViewOption(null, true);
    }

    public void userRequestSetHidePaths(bool hide)
    {
        hidePathsEnabled = hide;
        changeViewOption(null, true);
    }

    public void userRequestSetHideAttractions(bool hide)
    {
        hideAttractionsEnabled = hide;
        changeViewOption(null, true);
    }

    public ViewOptionToken gameRequestHideScenery()
    {
        return addToken(hideSceneryTokens);
    }

    public ViewOptionToken gameRequestHidePaths()
    {
        return addToken(hidePathsTokens);
    }

    public ViewOptionToken gameRequestHideAttractions()
    {
        return addToken(hideAttractionsTokens);
    }

    public void gameReturnRequestHideScenery(ViewOptionToken token)
    {
        removeToken(hideSceneryTokens, token);
    }

    public void gameReturnRequestHidePaths(ViewOptionToken token)
    {
        removeToken(hidePathsTokens, token);
    }

    public void gameReturnRequestHideAttractions(ViewOptionToken token)
    {
        removeToken(hideAttractionsTokens, token);
    }

    private ViewOptionToken addToken(HashSet<ViewOptionToken> tokens)
    {
        ViewOptionToken token = new ViewOptionToken();
        tokens.Add(token);
        changeViewOption(null, false);
        return token;
    }

    private void removeToken(HashSet<ViewOptionToken> tokens, ViewOptionToken token)
    {
        tokens.Remove(token);
        changeViewOption(null, false);
    }

    /// <summary>
    /// Applies a change and raises the events of every view option whose effective value changed.
    /// </summary>
    private void changeViewOption(Action change, bool wasRequestedByUser)
    {
        // Effective values are taken before the change and compared after it.
        bool underground = isInUndergroundMode();
        bool scenery = hideSceneryEnabled || hideSceneryTokens.Count > 0;
        bool paths = hidePathsEnabled || hidePathsTokens.Count > 0;
        bool rides = hideAttractionsEnabled || hideAttractionsTokens.Count > 0;
        change?.Invoke();
        // Since the value changed, the new value is the opposite of the old one: tunnel objects
        // become active and the event reports true when the mode has just turned on.
        if (underground != isInUndergroundMode())
        {
            foreach (GameObject tunnelObject in tunnelObjects)
            {
                // Destroyed tunnel objects compare equal to null and are skipped.
                if (tunnelObject != null)
                {
                    tunnelObject.SetActive(!underground);
                }
            }
            OnUndergroundModeEnabledChanged?.Invoke(!underground, wasRequestedByUser);
        }
        // Hide events fire on a real change or on any user request, even when the value stays the
        // same.
        if (scenery != (hideSceneryEnabled || hideSceneryTokens.Count > 0) || wasRequestedByUser)
        {
            OnSceneryVisibilityChanged?.Invoke(hideSceneryEnabled || hideSceneryTokens.Count > 0, wasRequestedByUser);
        }
        if (paths != (hidePathsEnabled || hidePathsTokens.Count > 0) || wasRequestedByUser)
        {
            OnPathsVisibilityChanged?.Invoke(hidePathsEnabled || hidePathsTokens.Count > 0, wasRequestedByUser);
        }
        if (rides != (hideAttractionsEnabled || hideAttractionsTokens.Count > 0) || wasRequestedByUser)
        {
            OnAttractionsVisibilityChanged?.Invoke(hideAttractionsEnabled || hideAttractionsTokens.Count > 0, wasRequestedByUser);
        }
    }

    public void setSeeThroughObjectAlpha(float alpha)
    {
        seeThroughObjectAlpha = alpha;
        // Every shader that reads the global _SeeThroughAlpha picks the new value up.
        Shader.SetGlobalFloat("_SeeThroughAlpha", seeThroughObjectAlpha);
    }

    public bool lightsShouldBeOn()
    {
        // Lights stay off without a weather controller.
        return weatherController != null && weatherController.IsNight;
    }

    // ----------------------
    //        State
    // ----------------------

    public void setState(State state)
    {
        // Setting the current state again changes nothing and raises nothing.
        if (this.state == state)
        {
            return;
        }
        State previousState = this.state;
        this.state = state;
        // Each move to a closed state stamps the time, so CLOSING then CLOSED counts from the
        // later step.
        if (state != State.OPENED)
        {
            lastParkClosePenaltyTime = ParkInfo.ParkTime;
        }
        // Listeners receive the previous state; the new one is already in state.
        OnStateChanged.raise(previousState);
    }

    public bool isOpen()
    {
        return state == State.OPENED;
    }

    public bool isClosed()
    {
        return state != State.OPENED;
    }

    public bool isClosedSendGuestsHome()
    {
        return state == State.CLOSED_SEND_GUESTS_HOME;
    }

    public float getSatisfactionRate()
    {
        return parkInfo.getOverallRating();
    }

    public string getAdvertisedObjectName(bool customizedName = true)
    {
        return parkName;
    }

    public void setParkName(string name)
    {
        string oldName = parkName;
        parkName = name;
        // Raised even when the name is the same.
        OnNameChanged?.Invoke(oldName, name);
    }

    public void convertToSandbox()
    {
        scenario.convertToSandbox();
        settings.isSandboxMode = true;
        OnConvertedToSandbox?.Invoke();
    }

    public uint getNextObjectID(SerializedMonoBehaviour serializedObject)
    {
        // IDs start at 1; after IDs 1, 2 and 3 the hash is 6.
        objectIDCount++;
        objectIdHashCode += (int)objectIDCount;
        return objectIDCount;
    }

    public uint getNextPaymentProcessorID()
    {
        // Pre-increment, so the first ID is 1.
        return ++paymentProcessorIDCount;
    }

    // ----------------------
    //         People
    // ----------------------

    public void waitForPeopleThread()
    {
    }

    public void resumePeopleThread()
    {
    }

    /// <summary>
    /// A new person at the given spawn, or at a random one when none is given.
    /// </summary>
    public Person spawnUnInitializedPerson(Prefabs prefab, Spawn spawn = null)
    {
        Person person = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Person>(prefab);
        // A random spawn is picked from the shared random generator; with no spawn at all the
        // person starts at the map centre at height 0.
        if (spawn == null && spawns.Count > 0)
        {
            spawn = spawns[RandomGenerator.Instance().Range(0, spawns.Count)];
        }
        // The person is not initialized here, so callers can set it up first; spawnPerson and
        // spawnGuest call Initialize afterwards.
        Vector3 spawnPosition = spawn != null ? spawn.centerPosition : new Vector3(xSize / 2f, 0f, zSize / 2f);
        person.transform.parent = transform;
        person.transform.position = spawnPosition;
        person.currentPosition = spawnPosition;
        return person;
    }

    public Person spawnPerson(Prefabs prefab, Spawn spawn)
    {
        Person person = spawnUnInitializedPerson(prefab, spawn);
        person.Initialize();
        return person;
    }

    /// <summary>
    /// A new guest at a random spawn; now and then one who was here before comes back.
    /// </summary>
    public Guest spawnGuest()
    {
        Guest guest = (Guest)spawnUnInitializedPerson(Prefabs.Guest);
        // In about one spawn of ten a returning guest is asked for; if none is waiting, a new
        // guest comes.
        ReturningGuests.ReturningGuest returning = RandomGenerator.Instance().value < 0.1f ? returningGuests.retrieveReturningGuest() : null;
        if (returning != null)
        {
            guest.seed = returning.seed;
            guest.uniqueID = returning.uniqueID;
            guest.visits = returning.visits;
            guest.setIsFavorite(returning.isFavorite);
            guest.setTriggerExperienceNotifications(returning.triggerExperienceNotifications);
            guest.setName(returning.forename, returning.nickname, returning.surname);
        }
        // Initialize runs after the returning guest's identity is copied in.
        guest.Initialize();
        return guest;
    }

    /// <summary>
    /// A spawn from which staff can walk to the block.
    /// </summary>
    public Spawn getReachableSpawnForStaff(Block block)
    {
        // The first reachable spawn in registration order is taken; null when none can reach the
        // block.
        foreach (Spawn spawn in spawns)
        {
            if (ConnectivityMapper.Instance.canReachEmployees(spawn.centerPosition, block.centerPosition))
            {
                return spawn;
            }
        }
        return null;
    }

    public bool hasReachableSpawnForStaff(Block block)
    {
        return getReachableSpawnForStaff(block) != null;
    }

    public bool isSpawnTile(TileVector3 tilePosition)
    {
        foreach (Spawn spawn in spawns)
        {
            // Only x and z are compared, so any height on a spawn tile matches.
            if (spawn.tilePosition.x == tilePosition.x && spawn.tilePosition.z == tilePosition.z)
            {
                return true;
            }
        }
        return false;
    }

    public void addPerson(Person person)
    {
        // Adding twice is harmless; the check scans the whole list.
        if (!people.Contains(person))
        {
            people.Add(person);
        }
    }

    public void removePerson(Person person)
    {
        people.Remove(person);
    }

    public void addGuest(Guest guest)
    {
        if (!guests.Contains(guest))
        {
            guests.Add(guest);
        }
    }

    public void removeGuest(Guest guest)
    {
        // The counter and events change only when the guest was listed, so removing twice counts
        // once.
        if (guests.Remove(guest))
        {
            parkInfo.guestsLeftCount++;
            OnGuestLeft.raise(guest);
            EventManager.Instance.RaiseOnGuestLeftPark(guest);
        }
    }

    public void enter(Guest guest)
    {
        addGuest(guest);
        // The entry event is raised even when the guest was already listed.
        EventManager.Instance.RaiseOnGuestEnteredPark(guest);
    }

    public void onGuestReject()
    {
        guestsRejected++;
    }

    public void addEmployee(Employee employee)
    {
        // Employee events fire once per actual addition or removal.
        if (!employees.Contains(employee))
        {
            employees.Add(employee);
            EventManager.Instance.RaiseOnEmployeeAdded(employee);
        }
    }

    public void removeEmployee(Employee employee)
    {
        if (employees.Remove(employee))
        {
            EventManager.Instance.RaiseOnEmployeeRemoved(employee);
        }
    }

    public ReadOnlyCollection<Person> getPeople()
    {
        // A read-only view of the live list, so it also shows later additions and removals.
        return people.AsReadOnly();
    }

    public ReadOnlyCollection<Guest> getGuests()
    {
        return guests.AsReadOnly();
    }

    public int getGuestCount()
    {
        return guests.Count;
    }

    public ReadOnlyCollection<Employee> getEmployees()
    {
        return employees.AsReadOnly();
    }

    /// <summary>
    /// Moves a person into the bin of the tile it stands on; people are binned by tile so that
    /// neighbours can be found without scanning everyone.
    /// </summary>
    public void updatePersonBin(Person person, Vector3 oldPosition, Vector3 newPosition)
    {
        int oldKey = binKey(oldPosition);
        int newKey = binKey(newPosition);
        // The person leaves its old bin only when the tile changes; an emptied bin stays in the
        // dictionary.
        if (oldKey != newKey && personBins.TryGetValue(oldKey, out SortedList<uint, Person> oldBin))
        {
            oldBin.Remove(person.objectID);
        }
        if (!personBins.TryGetValue(newKey, out SortedList<uint, Person> bin))
        {
            bin = new SortedList<uint, Person>();
            personBins.Add(newKey, bin);
        }
        // Indexing by objectID updates the entry instead of adding a duplicate.
        bin[person.objectID] = person;
    }

    public void removePersonFromBin(Person person, Vector3 position)
    {
        // Must be given the position the person was last binned at; another tile's bin is left
        // untouched.
        if (personBins.TryGetValue(binKey(position), out SortedList<uint, Person> bin))
        {
            bin.Remove(person.objectID);
        }
    }

    private static int binKey(Vector3 position)
    {
        return LandPatch.getLandPatchID(Mathf.FloorToInt(position.x), Mathf.FloorToInt(position.z));
    }

    public SortedList<uint, Person> getPersonsFromBin(int x, int z)
    {
        // Returns the live bin, or the shared empty bin, which callers must only read.
        return personBins.TryGetValue(LandPatch.getLandPatchID(x, z), out SortedList<uint, Person> bin) ? bin : emptyBin;
    }

    /// <summary>
    /// Fills the list with the bins of every tile within the radius.
    /// </summary>
    public void getNearbyPersons(Vector3 position, float radius, List<SortedList<uint, Person>> result)
    {
        // The list is cleared first, and the bins added are the live ones, not copies.
        result.Clear();
        // A square of tiles is searched, not a circle: radius 1.2 gives r 2 and a 5 by 5 area of
        // 25 tiles.
        int r = Mathf.CeilToInt(radius);
        int px = Mathf.FloorToInt(position.x);
        int pz = Mathf.FloorToInt(position.z);
        for (int x = px - r; x <= px + r; x++)
        {
            for (int z = pz - r; z <= pz + r; z++)
            {
                // Tiles off the map and empty bins are left out.
                if (isValidPosition(x, z) && personBins.TryGetValue(LandPatch.getLandPatchID(x, z), out SortedList<uint, Person> bin) && bin.Count > 0)
                {
                    result.Add(bin);
                }
            }
        }
    }

    /// <summary>
    /// The first person that the filter accepts on the tiles of both positions.
    /// </summary>
    public Person getPersonFromBins(Vector3 position, Vector3 aheadPosition, IPersonBinFilter filter)
    {
        // The tile ahead is searched before the person's own tile; within a bin persons come in
        // ascending ID order.
        foreach (Person person in getPersonsFromBin(Mathf.FloorToInt(aheadPosition.x), Mathf.FloorToInt(aheadPosition.z)).Values)
        {
            if (filter.filter(person))
            {
                return person;
            }
        }
        // The own tile is searched only when it differs from the tile ahead, so no bin is searched
        // twice.
        if (binKey(position) != binKey(aheadPosition))
        {
            foreach (Person person in getPersonsFromBin(Mathf.FloorToInt(position.x), Mathf.FloorToInt(position.z)).Values)
            {
                if (filter.filter(person))
                {
                    return person;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// How much a visit to the park is worth to a person, in money: a base of 5 plus the value of
    /// every attraction it could ride, scaled by the park rating.
    /// </summary>
    public float calculateValueFor(IAttractionRider person)
    {
        float value = 5f;
        foreach (Attraction attraction in attractions)
        {
            if (attraction.isOperational())
            {
                value += attraction.calculateValueFor(person);
            }
        }
        // The rating scales from 0.5 to 1.5: base 5 plus 20 from rides gives 25 at rating 0.5 and
        // 37.5 at rating 1.
        return value * Mathf.Lerp(0.5f, 1.5f, parkInfo.getOverallRating());
    }

    /// <summary>
    /// Guests that want to come, from the park's attractions, rating and campaigns, capped by the
    /// advertised guest increase when includeAdvertisement is set.
    /// </summary>
    public int calculateMaxGuestCount(bool includeAdvertisement)
    {
        // 10 attractions and 2 shops give 300 + 10 + 50 = 360; rating 1 and multiplicator 1 each
        // scale by 1.5, giving 810, while 0.5 for both leaves 360.
        int count = Mathf.RoundToInt((attractions.Count * 30 + shops.Count * 5 + 50) * Mathf.Lerp(0.5f, 1.5f, parkInfo.getOverallRating()) * Mathf.Lerp(0.5f, 1.5f, settings.maxGuestMultiplicator));
        if (includeAdvertisement)
        {
            count += advertisementGuestIncreasement + parkVoucherGuestIncreasement;
        }
        // Never negative, even if the advertised increases are.
        return Mathf.Max(0, count);
    }

    public float calculateGuestSpawnRatePenalty()
    {
        // No penalty while the park is closed or if it has never been closed.
        if (lastParkClosePenaltyTime < 0 || state != State.OPENED)
        {
            return 0f;
        }
        // Falls linearly from 1 just after the close to 0 after 3600 units of park time: 900 units
        // later it is 0.75.
        return Mathf.Clamp01(1f - (ParkInfo.ParkTime - lastParkClosePenaltyTime) / (60f * 60f));
    }

    /// <summary>
    /// Guests per minute: more the further the park is from its capacity.
    /// </summary>
    public float calculateGuestSpawnRate()
    {
        // Also stores the capacity in maxGuestCount, which the debug label shows.
        maxGuestCount = calculateMaxGuestCount(true);
        // 200 guests with room for 800 leave 0.75; with a capacity of 0 the divisor becomes 1, so
        // any guest leaves no room.
        float room = Mathf.Clamp01(1f - guests.Count / (float)Mathf.Max(1, maxGuestCount));
        // At most 10 guests per minute: room 0.75 and penalty 0.75 give 10 * 0.75 * 0.25 = 1.875.
        return 10f * room * (1f - calculateGuestSpawnRatePenalty());
    }

    public float getExtraCampaignInterestMultiplier(IAdvertisable advertisable, Person person)
    {
        float multiplier = 1f;
        // Starts at 1 and adds the extra interest of every running campaign that advertises the
        // object to this person: two campaigns of 0.5 give 2.
        foreach (AbstractCampaign campaign in campaignRunner.runningCampaigns)
        {
            if (campaign is AdvertisingCampaign advertising && advertising.isAdvertisementFor(advertisable) && advertising.isRelevantFor(person))
            {
                multiplier += advertising.getExtraInterest();
            }
        }
        return multiplier;
    }

    // ----------------------
    //     Park objects
    // ----------------------

    public void addAttraction(Attraction attraction)
    {
        attractions.Add(attraction);
    }

    public void removeAttraction(Attraction attraction)
    {
        attractions.Remove(attraction);
    }

    public ReadOnlyCollection<Attraction> getAttractions()
    {
        return attractions.AsReadOnly();
    }

    public void addShop(Shop shop)
    {
        shops.Add(shop);
    }

    public void removeShop(Shop shop)
    {
        shops.Remove(shop);
    }

    public ReadOnlyCollection<Shop> getShops()
    {
        return shops.AsReadOnly();
    }

    public void addSpawn(Spawn spawn)
    {
        spawns.Add(spawn);
    }

    public void removeSpawn(Spawn spawn)
    {
        spawns.Remove(spawn);
    }

    public ReadOnlyCollection<Spawn> getSpawns()
    {
        return spawns.AsReadOnly();
    }

    public void addZone(Zone zone)
    {
        zones.Add(zone);
        OnZoneAddedOrRemoved?.Invoke();
        triggerOnZonesChanged();
    }

    public void removeZone(Zone zone)
    {
        zones.Remove(zone);
        OnZoneAddedOrRemoved?.Invoke();
        triggerOnZonesChanged();
    }

    public ReadOnlyCollection<Zone> getZones()
    {
        return zones.AsReadOnly();
    }

    public void triggerOnZonesChanged()
    {
        OnZonesChanged?.Invoke();
    }

    public void addUtilityBuilding(UtilityBuilding utilityBuilding)
    {
        utilityBuildings.Add(utilityBuilding);
    }

    public void removeUtilityBuilding(UtilityBuilding utilityBuilding)
    {
        utilityBuildings.Remove(utilityBuilding);
    }

    public ReadOnlyCollection<UtilityBuilding> getUtilityBuildings()
    {
        return utilityBuildings.AsReadOnly();
    }

    public void addTransportSystem(TransportSystem transportSystem)
    {
        transportSystems.Add(transportSystem);
    }

    public void removeTransportSystem(TransportSystem transportSystem)
    {
        transportSystems.Remove(transportSystem);
    }

    public ReadOnlyCollection<TransportSystem> getTransportSystems()
    {
        return transportSystems.AsReadOnly();
    }

    /// <summary>
    /// Every marker, the new one included, is told so the rope pairs can be made.
    /// </summary>
    public void addBuoy(Buoy buoy)
    {
        // The buoy is added before the loop, so it is also told about itself.
        buoys.Add(buoy);
        foreach (Buoy otherBuoy in buoys)
        {
            otherBuoy.onBuoyAdded(buoy);
        }
    }

    public void removeBuoy(Buoy buoy)
    {
        // The removed buoy is taken out first and is not told.
        buoys.Remove(buoy);
        foreach (Buoy otherBuoy in buoys)
        {
            otherBuoy.onBuoyRemoved(buoy);
        }
    }

    public void addLightController(LightController lightController)
    {
        lightControllers.Add(lightController);
    }

    public void removeLightController(LightController lightController)
    {
        lightControllers.Remove(lightController);
    }

    /// <summary>
    /// The light sequences of the registered light controllers' objects.
    /// </summary>
    public List<LightSequence> getLightSequences()
    {
        // A new list on each call; destroyed controllers compare equal to null and are skipped.
        List<LightSequence> sequences = new List<LightSequence>();
        foreach (LightController lightController in lightControllers)
        {
            if (lightController != null)
            {
                sequences.AddRange(lightController.GetComponentsInChildren<LightSequence>());
            }
        }
        return sequences;
    }

    public void addDeliveriesPad(DeliveriesPad deliveriesPad)
    {
        // Deliveries always go to the first registered pad.
        deliveriesPads.Add(deliveriesPad);
    }

    public void removeDeliveriesPad(DeliveriesPad deliveriesPad)
    {
        deliveriesPads.Remove(deliveriesPad);
    }

    public void addResourceDelivery(ResourceDelivery resourceDelivery)
    {
        resourceDeliveries.Add(resourceDelivery);
    }

    public void removeResourceDelivery(ResourceDelivery resourceDelivery)
    {
        resourceDeliveries.Remove(resourceDelivery);
    }

    public ReadOnlyCollection<ResourceDelivery> getResourceDeliveries()
    {
        return resourceDeliveries.AsReadOnly();
    }

    // ----------------------
    //   Synchronized values
    // ----------------------

    public float getSynchronizedProductPrice(Product product, Shop shop)
    {
        // -1 when no synchronized price has been set for the product.
        return synchronizedValues.TryGetValue("price:" + product.getReferenceName(), out float price) ? price : -1f;
    }

    public void setSynchronizedProductPrice(Product product, float price)
    {
        synchronizedValues["price:" + product.getReferenceName()] = price;
        // Only shops whose product settings follow the synchronized price and differ from it are
        // changed.
        foreach (Shop shop in shops)
        {
            if (shop.getSettings() is ProductShopSettings shopSettings)
            {
                ProductSettings productSettings = shopSettings.getProductSettings(product);
                if (productSettings != null && productSettings.synchronizedPrice && productSettings.price != price)
                {
                    productSettings.setPrice(price);
                }
            }
        }
    }

    public float getSynchronizedAdmissionPrice(AdmissionShop shop)
    {
        // Falls back to the shop's own price; the shop's settings must be AdmissionShopSettings
        // for the cast.
        return synchronizedValues.TryGetValue("admission:" + shop.getReferenceName(), out float price) ? price : ((AdmissionShopSettings)shop.getSettings()).price;
    }

    public void setSynchronizedAdmissionPrice(AdmissionShop shop, float price)
    {
        synchronizedValues["admission:" + shop.getReferenceName()] = price;
    }

    public float getSynchronizedCleaningThreshold(Shop shop)
    {
        // Falls back to the shop's own threshold.
        return synchronizedValues.TryGetValue("cleaning:" + shop.getReferenceName(), out float threshold) ? threshold : shop.cleaningThreshold;
    }

    public void setSynchronizedCleaningThreshold(Shop shop, float threshold)
    {
        synchronizedValues["cleaning:" + shop.getReferenceName()] = threshold;
    }

    // ----------------------
    //       Deliveries
    // ----------------------

    /// <summary>
    /// Gives the shop a waiting crate of the resource if one has no shop, or else buys a new crate,
    /// booked as supplies, that arrives on the first deliveries pad.
    /// </summary>
    public void orderResources(ProductShop shop, Resource resource, int amount)
    {
        // A waiting crate of the same resource without a shop is given to this shop at no extra
        // cost, and no new crate is bought.
        foreach (ResourceDelivery waiting in resourceDeliveries)
        {
            if (waiting.deliverTo == null && waiting.resource == resource)
            {
                waiting.setDeliverTo(shop);
                return;
            }
        }
        // Without a deliveries pad nothing is ordered or charged.
        if (deliveriesPads.Count == 0)
        {
            return;
        }
        ResourceDelivery delivery = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<ResourceDelivery>(Prefabs.ResourceDelivery);
        delivery.resource = resource;
        delivery.amount = amount;
        delivery.Initialize();
        // Charged before the crate reaches the pad: 20 units at a cost of 0.5 book -10 as
        // supplies.
        parkInfo.moneyTransaction(-amount * resource.getCosts(), MonthlyTransactions.Transaction.SUPPLIES);
        deliveriesPads[0].receiveDelivery(delivery);
        delivery.setDeliverTo(shop);
    }

    /// <summary>
    /// Puts a crate that nobody carries back on a deliveries pad and has it delivered again.
    /// </summary>
    public void resetDelivery(ResourceDelivery delivery)
    {
        // The job is stopped first, so the crate can be moved and delivered again.
        delivery.stopDeliveryJob();
        // A crate already on a stack stays where it is.
        if (!delivery.isOnStack() && deliveriesPads.Count > 0)
        {
            deliveriesPads[0].receiveDelivery(delivery);
        }
        delivery.startDeliveryJob();
    }

    public void clearDeliveriesFor(ProductShop shop)
    {
        // Runs from the end; crates lose their shop and go back to a pad, where orderResources can
        // hand them to the next shop ordering that resource.
        for (int i = resourceDeliveries.Count - 1; i >= 0; i--)
        {
            if (resourceDeliveries[i].deliverTo == shop)
            {
                resourceDeliveries[i].setDeliverTo(null);
                resetDelivery(resourceDeliveries[i]);
            }
        }
    }

    public void resetDeliveriesFor(ProductShop shop)
    {
        for (int i = resourceDeliveries.Count - 1; i >= 0; i--)
        {
            // Unlike clearDeliveriesFor, the crates keep their shop and are only delivered again.
            if (resourceDeliveries[i].deliverTo == shop)
            {
                resetDelivery(resourceDeliveries[i]);
            }
        }
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);
        // guestsRejected is private and not marked [Serialized], so it is written by hand here.
        values.Add("guestsRejected", guestsRejected);
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);
        if (values.TryGetValue("guestsRejected", out object rejected))
        {
            // Convert.ToInt32 accepts whatever numeric type the reader produced; a savegame
            // without the key leaves the counter at 0.
            guestsRejected = Convert.ToInt32(rejected);
        }
        // Runs after the base has read xSize, zSize and terrainData, so the grids are built with
        // the loaded values.
        setupGrids();
    }
}
