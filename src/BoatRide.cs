/*
 * Runs a boat attraction whose boats move on the water around a station of platform tiles, and
 * builds the DotRecast navigation mesh the boats travel on. A rebuild runs in a fixed order:
 * instantiateGeometryProvider sizes the box to build in and gathers land, water, supports, track
 * and deco geometry through collectSources. updateNavMesh then returns an unstarted Task that
 * voxelises this geometry, marks every polygon unusable, and flood-fills the usable flag outward
 * from the polygon at the leave position. checkIsValid checks that both station ends sit on usable
 * polygons and closes the ride when they don't. Rebuilds happen after loading a save, when opening
 * the ride, and after terrain or object changes inside the navigation square. Alongside this the
 * class spawns platform tiles and boats, keeps a two-way list of overlapping boat rides for
 * collision checks, and scales ratings by duration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.AI;
using System.Threading.Tasks;
using DotRecast.Core;
using DotRecast.Core.Numerics;
using DotRecast.Detour;
using DotRecast.Recast;
using DotRecast.Recast.Geom;

/// <summary>
/// Platform tiles and boats are laid out backwards along -transform.forward from
/// transform.position, so the transform marks the front (leave) end of the station.
/// </summary>
[SerializedPosition]
[SerializedRotation]
public class BoatRide : VehicleRide, ITileListenerTerraformingChange, ITileListenerObjectChanged, IFixedLateStartEvent, IEventedObject {
    /// <summary>
    /// Set only by checkIsValid. It is reset to false at the start of every check and becomes true
    /// only after both station ends are found on usable polygons.
    /// </summary>
    public bool isUsable { get; private set; }
    /// <summary>
    /// After checkIsValid these hold the points snapped onto the nav mesh, not the raw points from
    /// calculateLeavePosition and calculateEnterPosition.
    /// </summary>
    public Vector3 leavePosition { get; private set; }
    public Vector3 enterPosition { get; private set; }

    /// <summary>
    /// Only polygons with the USABLE flag pass this filter, and polygons carrying the value 4
    /// (POLYFLAGS_DISABLED) are excluded. Area costs are indexed by area type: 0 and water (1) cost
    /// 1, and the station-end area (2) costs 3.
    /// </summary>
    public static DtQueryDefaultFilter navMeshQueryFilter =
        new DtQueryDefaultFilter(AreaModifications.POLYFLAGS_USABLE, 4, new float[] { 1f, 1f, 3f });

    /// <summary>
    /// Both tile-listener interfaces expose the same Unity GameObject, so either registry can reach
    /// this ride.
    /// </summary>
    GameObject ITileListenerTerraformingChange.gameObject => gameObject;
    GameObject ITileListenerObjectChanged.gameObject => gameObject;

    /// <summary>
    /// One prefab serves both entrance and exit builders. getNewEntranceBuilderInstance and
    /// getNewExitBuilderInstance differ only in the object they hand to setBuiltObject.
    /// </summary>
    [Header("Attraction Settings")] 
    public BoatRideEntranceExitBuilder entranceExitBuilderGO;
    /// <summary>
    /// Prefab instantiated once per station tile by spawnStationPlatformTiles.
    /// </summary>
    public BoatRidePlatform boatRidePlatformGO;
    
    
    
    
    
    /// <summary>
    /// Base ratings in the range 0..1. The rating getters scale them by the duration multiplier, so
    /// the values shown to players can go above these.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float excitementRating;
    [Range(0.0f, 1.0f)]
    public float intensityRating;
    [Range(0.0f, 1.0f)]
    public float nauseaRating;

    
    
    
    /// <summary>
    /// Half-width, in world units, of the square around the navigation center. This square bounds
    /// listener registration, the overlap test with other boat rides and the water scan. Its floor
    /// also caps stationLength: 15.0 gives a maximum of 15 tiles.
    /// </summary>
    public float navigationRadius = 15.0f;
    /// <summary>
    /// Pushed into durationSettings in Awake and given to new, non-deserialized rides in
    /// Initialize.
    /// </summary>
    public int defaultDuration = 120;

    
    
    /// <summary>
    /// Rebuilt by spawnVehicles and emptied by despawnVehicles. addBoat stores each boat's position
    /// in this list as its boatNumber.
    /// </summary>
    [NonSerialized]
    public List<Boat> boats = new List<Boat>();
    
    
    
    /// <summary>
    /// Ordered from the front of the station backwards. The last entry is the tile farthest behind
    /// the transform, and it is the one removed when the station shrinks.
    /// </summary>
    [DontSerializeEmpty]
    [SerializedReference]
    [DontInstantiateNewWhenDeserializing]
    protected List<AttractionPlatform> stationPlatformTiles = new List<AttractionPlatform>();
    
    
    /// <summary>
    /// Holds the live duration. onDurationChanged copies every change into the base class's
    /// duration field.
    /// </summary>
    [Serialized]
    [DontInstantiateNewWhenDeserializing]
    private AttractionSettingDuration durationSettings = new AttractionSettingDuration(120);

    /// <summary>
    /// Other boat rides whose navigation squares overlap this one. registerCollidingBoatRides and
    /// unregisterCollidingBoatRides keep the relation two-way: when A lists B, B lists A.
    /// </summary>
    private List<BoatRide> collidingBoatRides = new List<BoatRide>();
    /// <summary>
    /// Scratch lists reused by collectSources on every nav mesh build instead of allocating new
    /// ones.
    /// </summary>
    private List<Deco> collidingDeco = new List<Deco>();
    private List<MeshFilter> meshFilterResultList = new List<MeshFilter>();
    private List<BoundingVolume> boundingVolumeResultList = new List<BoundingVolume>();
    
    /// <summary>
    /// Number of station platform tiles, between 1 and getMaximumStationLength. It also shifts the
    /// navigation center, the enter position and the far station-end volume.
    /// </summary>
    [Serialized]
    public int stationLength { get; private set; }

    
    public CaldavoEvent buildSection;
    public CaldavoEvent destroySection;

    /// <summary>
    /// Changed by setVisualStationLength without touching tiles, listeners or train count. Only
    /// setStationLength applies a length for real.
    /// </summary>
    private int visualStationLength;
    
    /// <summary>
    /// Exists only between onStartEditing and onStopEditing.
    /// </summary>
    private BoatRideStationLengthHandle stationLengthHandle;

    /// <summary>
    /// Index of the boat the camera last locked onto. followCamera advances it before use.
    /// </summary>
    private int lockedOntoBoatNumber;

    /// <summary>
    /// Logic tick of the last scheduled multiplayer rebuild. It limits scheduling to one rebuild
    /// per tick, however many tile changes arrive in it.
    /// </summary>
    private int lastNavMeshUpdateStartTick = 0;

    /// <summary>
    /// Null until the first build, after cleanupNavmeshData, or when a build fails.
    /// sampleNavMeshPosition returns false while it is null.
    /// </summary>
    public DtNavMesh navMesh;

    /// <summary>
    /// Recast voxel size. instantiateGeometryProvider also uses cellHeight to make the vertical
    /// build bounds whole multiples of it.
    /// </summary>
    private const float cellSize = 0.071428575f;
    private const float cellHeight = 0.2f;

    /// <summary>
    /// Registers the duration setting before Initialize runs, so saved duration values have a
    /// setting to load into.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        
        durationSettings.setDefaultDuration(defaultDuration);
        durationSettings.OnValueChanged += onDurationChanged;
        addAttractionSetting(durationSettings);
    }

    /// <summary>
    /// New rides start with one tile and the default duration; deserialized rides keep their saved
    /// length.
    /// </summary>
    public override void Initialize() {
        base.Initialize();
        
        if (!isDeserialized) {
            stationLength = 1;
            duration = defaultDuration;
        }

        visualStationLength = stationLength;
        
        // Previews and loaded rides get no new station controller here. Loaded rides already carry
        // theirs.
        if (!isDeserialized && !isPreview) addStationController(getNewStationControllerInstance());
        
        // Deserialized tiles are relinked to this ride first. spawnStationPlatformTiles then only
        // adds or removes the difference to stationLength, so nothing is duplicated.
        foreach (AttractionPlatform platform in stationPlatformTiles) {
            if (platform != null) platform.attraction = this;
        }
        spawnStationPlatformTiles(stationLength);

        // Listens on the main-thread event, because onStateChanged spawns and kills Unity objects.
        OnStateChanged.mainThreadEvent += onStateChanged;
    }

    
    
    
    
    
    
    /// <summary>
    /// Static, so it is shared by every boat ride. Any ride's rebuild sets it through
    /// updateNavmeshChecksum, and nothing here resets it.
    /// </summary>
    public static bool navmeshChecksumDirty = false;

    /// <summary>
    /// Previews never register listeners or collision partners, which is why onKill skips
    /// unregistering for them. Loaded rides that are not closed put off their nav mesh build until
    /// eventFixedLateStart.
    /// </summary>
    public override void eventFixedStart() {
        base.eventFixedStart();
        
        if (!isPreview) {
            registerTileChangeListeners();
            registerCollidingBoatRides();
        }

        if (isDeserialized && state != State.CLOSED) {
            initializeNavmeshAfterFirstLoad = true;
        }
    }

    /// <summary>
    /// Set in eventFixedStart and consumed once in eventFixedLateStart.
    /// </summary>
    private bool initializeNavmeshAfterFirstLoad = false;

    /// <summary>
    /// Runs after every object's fixed start, so the park geometry the nav mesh build reads is
    /// already in place.
    /// </summary>
    public void eventFixedLateStart() {
        if (initializeNavmeshAfterFirstLoad) {
            initializeNavmeshAfterFirstLoad = false;
            onFinishedLoadingParkAfterDeserialize();
        }
    }

    /// <summary>
    /// Own boats are tested in pairs with i &lt; j, so each pair is checked once. Example: with 3
    /// boats the pairs are (0,1), (0,2) and (1,2).
    /// </summary>
    public override void eventFixedUpdate() {
        base.eventFixedUpdate();

        if (state == State.CLOSED) return;

        for (int i = 0; i < boats.Count; i++) {
            for (int j = i + 1; j < boats.Count; j++) {
                boats[i].checkCollision(boats[j]);
            }
        }

        // Both rides list each other, so only the ride with the greater or equal objectID runs the
        // cross-ride checks. Example: ride 5 checks against ride 3, and ride 3 skips ride 5.
        foreach (BoatRide otherBoatRide in collidingBoatRides) {
            if (objectID >= otherBoatRide.objectID) {
                foreach (Boat myBoat in boats) {
                    foreach (Boat otherBoat in otherBoatRide.boats) {
                        myBoat.checkCollision(otherBoat);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Builds synchronously so that navMesh, isUsable and the closed state are all settled before
    /// each boat's onFinishedLoading runs.
    /// </summary>
    private void onFinishedLoadingParkAfterDeserialize() {
        if (state != State.CLOSED) {
            var lastNavMeshQuery = updateNavMesh(instantiateGeometryProvider(), calculateLeavePosition());
            lastNavMeshQuery.RunSynchronously();
            navMesh = lastNavMeshQuery.Result;
            updateNavmeshChecksum();
            if (!checkIsValid()) setState(State.CLOSED);
        }
        foreach (Boat boat in boats) boat.onFinishedLoading();
    }

    /// <summary>
    /// The station length handle is created while editing and destroyed in onStopEditing.
    /// </summary>
    public override void onStartEditing() {
        base.onStartEditing();
        stationLengthHandle = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.boatRidestationLengthHandleGO);
        stationLengthHandle.setBoatRide(this);
    }

    public override void onStopEditing() {
        base.onStopEditing();
        if(stationLengthHandle != null)
            Destroy(stationLengthHandle.gameObject);
    }

    /// <summary>
    /// Example: a navigationRadius of 15.7 gives a maximum of 15 tiles.
    /// </summary>
    public int getMaximumStationLength() {
        return Mathf.FloorToInt(navigationRadius);
    }

    public bool canChangeStationLengthTo(int length) {
        return length >= 1 && length <= getMaximumStationLength();
    }

    /// <summary>
    /// The order matters here. Listeners and partners are removed while the old stationLength still
    /// sets the navigation center, and only then is the length changed. If the length changed
    /// first, unregistering would run over the wrong square and old entries would stay behind.
    /// trainCount is recalculated last, for the new length.
    /// </summary>
    public void setStationLength(int stationLength) {
        if (this.stationLength == stationLength || !canChangeStationLengthTo(stationLength)) return;

        unregisterTileChangeListeners();
        unregisterCollidingBoatRides();
        
        this.stationLength = stationLength;
        spawnStationPlatformTiles(stationLength);

        registerTileChangeListeners();
        registerCollidingBoatRides();

        trainCount =  calculateMaxTrainCount();
    }

    /// <summary>
    /// Only the displayed length changes; the real station is untouched.
    /// </summary>
    public void setVisualStationLength(int stationLength) {
        if (visualStationLength == stationLength || !canChangeStationLengthTo(stationLength)) return;

        visualStationLength = stationLength;
    }

    public int getVisualStationLength() {
        return visualStationLength;
    }

    /// <summary>
    /// Removes this ride from each partner's list before clearing its own, so the two-way relation
    /// holds after the call.
    /// </summary>
    private void unregisterCollidingBoatRides() {
        foreach (BoatRide boatRide in collidingBoatRides) {
            if (boatRide != this) boatRide.collidingBoatRides.Remove(this);
        }
        collidingBoatRides.Clear();
    }

    /// <summary>
    /// Axis-aligned overlap test between the two navigation squares on x and z. Example: with
    /// centers at x 0 and x 25 and radius 15 on both, 0 + 15 &gt;= 25 - 15, so the squares overlap
    /// on x.
    /// </summary>
    private void registerCollidingBoatRides() {
        Vector3 myNaviCenter = getNavigationCenter();

        foreach (Attraction attraction in gameController.park.getAttractions()) {
            if (attraction is BoatRide otherBoatRide) {
                if (attraction != this) { 
                    Vector3 otherNaviCenter = otherBoatRide.getNavigationCenter();

                    bool intersecting = myNaviCenter.x - navigationRadius <= otherNaviCenter.x + otherBoatRide.navigationRadius &&
                                        myNaviCenter.x + navigationRadius >= otherNaviCenter.x - otherBoatRide.navigationRadius &&
                                        myNaviCenter.z - navigationRadius <= otherNaviCenter.z + otherBoatRide.navigationRadius &&
                                        myNaviCenter.z + navigationRadius >= otherNaviCenter.z - otherBoatRide.navigationRadius;

                    if (intersecting) {
                        if (!collidingBoatRides.Contains(otherBoatRide)) collidingBoatRides.Add(otherBoatRide);
                        if (!otherBoatRide.collidingBoatRides.Contains(this)) otherBoatRide.collidingBoatRides.Add(this);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Covers the tiles from floor(center - r) to ceil(center + r) inclusive. Example: a center x
    /// of 10.5 with r = 15 covers columns -5 through 26. Tiles outside the park are skipped.
    /// </summary>
    private void registerTileChangeListeners() {
        Vector3 myNaviCenter = getNavigationCenter();
        for (var x = Mathf.FloorToInt(myNaviCenter.x - navigationRadius); x <= Mathf.CeilToInt(myNaviCenter.x + navigationRadius); x++) {
            for (var z = Mathf.FloorToInt(myNaviCenter.z - navigationRadius); z <= Mathf.CeilToInt(myNaviCenter.z + navigationRadius); z++) {
                if (gameController.park.isValidPosition(x, z)) {
                    gameController.park.tileTerraformingChangeRegistry.addObject(this, x, z);
                    gameController.park.tileObjectPlacedRegistry.addObject(this, x, z);
                }
            }
        }
    }
    
    /// <summary>
    /// Must walk the same square that registerTileChangeListeners used. Call it before
    /// stationLength or the transform changes, or entries will stay in the registries.
    /// </summary>
    private void unregisterTileChangeListeners() {
        Vector3 myNaviCenter = getNavigationCenter();
        for (var x = Mathf.FloorToInt(myNaviCenter.x - navigationRadius); x <= Mathf.CeilToInt(myNaviCenter.x + navigationRadius); x++) {
            for (var z = Mathf.FloorToInt(myNaviCenter.z - navigationRadius); z <= Mathf.CeilToInt(myNaviCenter.z + navigationRadius); z++) {
                if (gameController.park.isValidPosition(x, z)) {
                    gameController.park.tileTerraformingChangeRegistry.removeObject(this, x, z);
                    gameController.park.tileObjectPlacedRegistry.removeObject(this, x, z);
                }
            }
        }
    }

    /// <summary>
    /// Boats are respawned for any open state, except when leaving TESTING, so the boats keep
    /// running when a test turns into a real opening. Closing only removes the boats. trainCount is
    /// clamped because the station may have shrunk since it was set.
    /// </summary>
    private void onStateChanged(State previousState) {
        if (state != State.CLOSED && previousState != State.TESTING) {
            trainCount = Mathf.Min(trainCount, calculateMaxTrainCount());
            despawnVehicles();
            spawnVehicles();
        } else if(state == State.CLOSED) {
            despawnVehicles();
        }
    }

    /// <summary>
    /// Passes the preview notification on to child buildables such as platform tiles.
    /// </summary>
    public override void onPositionedForPreview() {
        base.onPositionedForPreview();

        foreach (BuildableObject component in GetComponentsInChildren<BuildableObject>()) {
            if (component != this) { //otherwise we run onPositionedForPreview multiple times (because this object is buildableObject too)
                component.onPositionedForPreview();
            }
        }
    }

    /// <summary>
    /// Boats are lined up behind the stopping position. The first one is shifted by its
    /// offsetFront, and each later one sits one boat length further back. Example: with offsetFront
    /// 0.3 and length 1, the boats sit 0.3 and 1.3 units behind the stopping position.
    /// </summary>
    public override void spawnVehicles() {
        float curOffset = 0;
        int index = 0;

        CoasterCarInstantiator carInstantiator = getVehicleInstantiator();

        for (int i = 0; i < trainCount; i++) {
            Boat boat = carInstantiator.instantiateVehicle(0, 1) as Boat;

            if (index == 0)
                curOffset += boat.offsetFront;

            boat.boatRide = this;
            boat.transform.position = getBoatStoppingPosition() - transform.forward * curOffset;
            boat.transform.parent = transform;
            boat.transform.forward = transform.forward;
            boat.Initialize();
            boat.onFinishedLoading();
            curOffset += boat.getLength();
            index++;
        }

        // Testing runs seat happy bots in the boats that were just spawned.
        if (state == State.TESTING) addHappyBots();
    }

    /// <summary>
    /// Sum of each boat's seat checksum. With no boats it is 0.
    /// </summary>
    public override float getSeatCachedPositionsChecksum() {
        float checksum = 0.0f;
        foreach (var boat in boats) {
            checksum += boat.getSeatCachedPositionsChecksum();
        }
        return checksum;
    }

    /// <summary>
    /// Counts the whole boats that fit in stationLength. Example: stationLength 3 with boat length
    /// 1.2 gives 1.2 (1), 2.4 (2), then 3.6 &gt; 3, so the count is 2. A zero length returns 0 at
    /// once, since the loop would otherwise never move forward.
    /// </summary>
    public override int calculateMaxTrainCount() {
        float vehicleOffsets = 0;
        int trainCountTmp = 0;
        Boat boatGO = getVehicleInstantiator().getVehicleGO(0, 1) as Boat;
        float boatLength = boatGO.getLength();
        if (boatLength == 0)
            return 0;
        while (vehicleOffsets < stationLength) {
            vehicleOffsets += boatLength;
            if (vehicleOffsets <= stationLength) {
                trainCountTmp++;
            } else {
                break;
            }
        }
        return trainCountTmp;
    }
    
    /// <summary>
    /// The boat number is the list index at the moment of adding, so numbers follow spawn order.
    /// </summary>
    public void addBoat(Boat boat) {
        boat.boatNumber = boats.Count;
        boats.Add(boat);
    }

    /// <summary>
    /// When shrinking, tiles are removed from the back. Any entrance or exit attached to the tile
    /// being removed is killed first, so nothing stays attached to a destroyed tile. When growing,
    /// each new tile goes count units behind the transform, where count is the number of tiles
    /// before it was added. That puts tile k exactly k units back.
    /// </summary>
    protected virtual void spawnStationPlatformTiles(int length) {
        int numberOfTilesToBuild = stationPlatformTiles.Count;
        int diff = length - numberOfTilesToBuild;

        if (diff < 0) {
            for (int i = 0; i < Mathf.Abs(diff); i++) {
                foreach (StationController stationController in stationControllers) {
                    var entrance = stationController.getEntrance();
                    if (entrance != null) {
                        if (entrance.isConnectedTo(stationPlatformTiles[stationPlatformTiles.Count - 1])) entrance.Kill();
                    }
                    var exit = stationController.getExit();
                    if (exit != null) {
                        if (exit.isConnectedTo(stationPlatformTiles[stationPlatformTiles.Count - 1])) exit.Kill();
                    }
                }
                stationPlatformTiles[stationPlatformTiles.Count - 1].Kill();
                stationPlatformTiles.RemoveAt(stationPlatformTiles.Count - 1);
            }
        } else {
            for (int i = 0; i < diff; i++) {
                var boatRidePlatform = Instantiate(boatRidePlatformGO, transform);
                boatRidePlatform.transform.position = transform.position - transform.forward * stationPlatformTiles.Count;
                boatRidePlatform.transform.localRotation = Quaternion.identity;
                boatRidePlatform.attraction = this;
                boatRidePlatform.isPreview = isPreview; //therefore we can't reuse the instantiation process of the base class which doesn't let this be set manually
                boatRidePlatform.dontRenderOnStart = isPreview;
                boatRidePlatform.dontRegisterBlock = isPreview;
                boatRidePlatform.Initialize();
                stationPlatformTiles.Add(boatRidePlatform);
            }
        }
    }

    /// <summary>
    /// Walks backwards so indexes stay valid even if a boat's Kill removes it from this list. The
    /// final Clear covers the case where it doesn't.
    /// </summary>
    public override void despawnVehicles() {
        for (int i = boats.Count - 1; i >= 0; i--) {
            boats[i].Kill();
        }
        boats.Clear();
    }

    /// <summary>
    /// Every station controller of this ride must be a BoatRideStationController. A controller of
    /// any other type makes the cast yield null.
    /// </summary>
    public void removeBoat(Boat boat) {
        boats.Remove(boat);

        foreach (StationController stationController in stationControllers) {
            (stationController as BoatRideStationController).removeBoat(boat);
        }
    }

    /// <summary>
    /// Ratio of the current duration to the default, clamped to 0..3. Example: 60 against a default
    /// of 120 gives 0.5, and 480 is capped at 3.
    /// </summary>
    private float getDurationRatingMultiplicator() {
        //larger duration means an increase in excitement and a larger difference in instensity
        return Mathf.Clamp(getDuration() / durationSettings.defaultDuration, 0.0f, 3.0f);
    }
    
    protected override void onUpdateCarColors() {
        for (int i = 0; i < boats.Count; i++) {
            Boat boat = boats[i];
            if (boat.customColors != null) {
                boat.customColors.setColors((Color[]) carColors.Clone(), false);
            }
        }
    }

    /// <summary>
    /// The duration factor is 1 - (1 - m) * 0.75. Example: m = 0.5 gives 0.625 and m = 3 gives 2.5.
    /// Deco contribution is added on top, and the result never goes below 0.
    /// </summary>
    public override float getExcitementRating() {
        return Mathf.Max(0, excitementRating * (1 - (1 - getDurationRatingMultiplicator()) * 0.75f) * getExcitementBonusMultiplier() +
                            maxDecorationContributionExcitement * getDecoResultScore());
    }

    /// <summary>
    /// Same shape as excitement, with weight 0.5. Example: m = 0.5 gives a factor of 0.75.
    /// </summary>
    public override float getIntensityRating() {
        return Mathf.Max(0, intensityRating * (1 - (1 - getDurationRatingMultiplicator()) * 0.5f));
    }

    /// <summary>
    /// Weight 0.25. Example: m = 0.5 gives a factor of 0.875.
    /// </summary>
    public override float getNauseaRating() {
        return Mathf.Max(0, nauseaRating * (1 - (1 - getDurationRatingMultiplicator()) * 0.25f));
    }

    public override float getDuration() {
        return durationSettings.duration;
    }

    /// <summary>
    /// The UI getters return the same values as the rating getters, so the UI and the simulation
    /// agree.
    /// </summary>
    public override float getExcitementRatingForUI() {
        return getExcitementRating();
    }

    public override float getIntensityRatingForUI() {
        return getIntensityRating();
    }

    public override float getNauseaRatingForUI() {
        return getNauseaRating();
    }

    public override float getDurationForUI() {
        return getDuration();
    }

    /// <summary>
    /// Boats stop half a unit ahead of the front tile. This point also anchors the first
    /// station-end volume in GeometryProvider.
    /// </summary>
    public Vector3 getBoatStoppingPosition() {
        return transform.position + transform.forward * 0.5f;
    }

    public override StationController getNewStationControllerInstance() {
        return new BoatRideStationController();
    }

    /// <summary>
    /// The builder is given this ride so that entrance and exit placement can refer to it.
    /// </summary>
    public override Builder getNewEntranceBuilderInstance() {
        var boatRideEntranceBuilder = (BoatRideEntranceExitBuilder)Instantiate(entranceExitBuilderGO);
        boatRideEntranceBuilder.setBuiltObject(entranceGO);
        boatRideEntranceBuilder.boatRide = this;

        return boatRideEntranceBuilder;
    }

    public override Builder getNewExitBuilderInstance() {
        var boatRideExitBuilder = (BoatRideEntranceExitBuilder)Instantiate(entranceExitBuilderGO);
        boatRideExitBuilder.setBuiltObject(exitGO);
        boatRideExitBuilder.boatRide = this;

        return boatRideExitBuilder;
    }

    public override Builder instantiateBuilder() {
        var builder = Instantiate(ScriptableSingleton<AssetManager>.Instance.boatRideBuilderGO);
        builder.setBuiltObject(this);

        return builder;
    }

    /// <summary>
    /// Refreshes stats each time a boat comes back, since ride stats may have changed with the
    /// finished trip.
    /// </summary>
    public void onBoatReturnedToStation(Boat boat) {
        onStatsUpdated();
    }

    /// <summary>
    /// Previews never registered, so they are not unregistered. The tiles, entrances and exits are
    /// killed here because this ride spawned them and owns them.
    /// </summary>
    protected override void onKill() {
        base.onKill();
        if (!isPreview) {
            unregisterTileChangeListeners();
            unregisterCollidingBoatRides();
        }

        cleanupNavmeshData();

        durationSettings.OnValueChanged -= onDurationChanged;
        foreach (var platform in stationPlatformTiles) {
            platform?.Kill();
        }
        stationPlatformTiles.Clear();

        foreach (var stationController in stationControllers) {
            var entrance = stationController.getEntrance();
            if (entrance != null) entrance.Kill();
            var exit = stationController.getExit();
            if (exit != null) exit.Kill();
        }
    }

    /// <summary>
    /// Drops the nav mesh reference even when the object is destroyed without onKill.
    /// </summary>
    protected override void OnDestroy() {
        base.OnDestroy();
        cleanupNavmeshData();
    }

    private void cleanupNavmeshData() {
        navMesh = null;
    }
    
    /// <summary>
    /// Gathers the visibility trackers of every platform tile and scores them together. The foreach
    /// casts each tile to BoatRidePlatform, so each entry must be of that type.
    /// </summary>
    public void onDecoScoreChanged() {
        List<VisibilityGridCell> railwayDecoScoreTrackers = new List<VisibilityGridCell>(stationPlatformTiles.Count * 4);
        foreach (BoatRidePlatform boatRidePlatform in stationPlatformTiles) railwayDecoScoreTrackers.AddRange(boatRidePlatform.decoScoreTrackers);
        decoAttractionScore = gameController.park.visibilityGrid.getScore(railwayDecoScoreTrackers);
    }

    /// <summary>
    /// Placement on water is checked before the base rules. When the tile has water but the ride
    /// still doesn't count as placed on it, the message adds that the water must be raised in unit
    /// steps.
    /// </summary>
    public override BuildableObject.CanBuild canBuild() {
        if (!isPlacedOnWater()) {
            var result = new BuildableObject.CanBuild();
            result.result = false;
            result.message = I18N.GetString(GlobalStrings.OBJECT_MUST_PLACE_ON_WATER);

            var patch = gameController.park.getTerrain(transform.position);
            if (patch != null && patch.hasWater()) {
                result.message += "\n" + GlobalStrings.waterMustBeRaisedInUnitIncrement(patch.WaterHeight);
            }

            return result;
        }

        return base.canBuild();
    }

    /// <summary>
    /// The build runs on a worker through Task.Start, and the coroutine polls it each frame. The
    /// result, the checksum flag and the validity check are all applied back on the main thread.
    /// </summary>
    IEnumerator updateAndCheckIsValidAsync() {
        var updateNavMeshTask = updateNavMesh(instantiateGeometryProvider(), calculateLeavePosition());
        updateNavMeshTask.Start();
        yield return new WaitUntil(() => updateNavMeshTask.IsCompleted);
        navMesh = updateNavMeshTask.Result;
        updateNavmeshChecksum();
        if (!checkIsValid()) setState(State.CLOSED);
    }

    /// <summary>
    /// Any failure leaves isUsable false. Both points are snapped onto the mesh first, because
    /// pathfinding compares exact mesh positions, as the comment below says.
    /// </summary>
    private bool checkIsValid() {
        isUsable = false;
        
        if (!isPlacedOnWater()) return false;
        
        //for precise pathfinding we need exact navmesh positions. if they are offset a little bit the notion of success/failures drifts away. therefore we move them to navmesh positions in advance
        leavePosition = calculateLeavePosition();
        enterPosition = calculateEnterPosition();
        
        // A search radius of 0.15 means a point more than about 0.15 units from any usable polygon
        // fails.
        if (sampleNavMeshPosition(leavePosition, out Vector3 sampledLeavePosition, 0.15f)) {
            leavePosition = sampledLeavePosition;
        } else {
            Debug.LogError("No valid leavePosition on navmesh");
            return false;
        }
        
        if (sampleNavMeshPosition(enterPosition, out Vector3 sampledEnterPosition, 0.15f)) {
            enterPosition = sampledEnterPosition;
        } else {
            Debug.LogError("No valid enterPosition on navmesh");
            return false;
        }

        // With zero extents, FindNearestPoly only reports posOverPoly when the point lies directly
        // over a polygon the filter accepts. So both ends must sit on the flood-filled, usable
        // area.
        DtNavMeshQuery query = new DtNavMeshQuery(navMesh);

        DtStatus findNearestPolyStatus;
        bool findNearestPolyPosOverPoly;
        long ignoredLong;
        RcVec3f ignoredVec3;

        findNearestPolyStatus = query.FindNearestPoly((RcVec3f)leavePosition, new RcVec3f(0), navMeshQueryFilter, out ignoredLong, out ignoredVec3, out findNearestPolyPosOverPoly);
        if (!findNearestPolyPosOverPoly || findNearestPolyStatus.Failed()) return false;
        findNearestPolyStatus = query.FindNearestPoly((RcVec3f)enterPosition, new RcVec3f(0), navMeshQueryFilter, out ignoredLong, out ignoredVec3, out findNearestPolyPosOverPoly);
        if (!findNearestPolyPosOverPoly || findNearestPolyStatus.Failed()) return false;
        
        isUsable = true;
        return true;
    }

    /// <summary>
    /// Clears the mesh first, so a closed ride is left with no nav mesh at all.
    /// </summary>
    public void forceRebuildNavMeshCompletely() {
        cleanupNavmeshData();
        if (state == State.CLOSED) return;
            
        var lastNavMeshQuery = updateNavMesh(instantiateGeometryProvider(), calculateLeavePosition());
        lastNavMeshQuery.RunSynchronously();
        navMesh = lastNavMeshQuery.Result;
        updateNavmeshChecksum();
    }

    /// <summary>
    /// Scans the tiles of the navigation square and keeps the bounding rectangle of those sharing
    /// the center tile's water body. Other lakes inside the radius are left out. Example: a center
    /// x of 10 with r = 15 scans x from -5 to 25. A center with no water body yields a flat box of
    /// zero width.
    /// </summary>
    private Bounds calculateNavigationBounds() {
        var naviCenter = getNavigationCenter();
        int xMin = Mathf.FloorToInt(naviCenter.x - navigationRadius);
        int zMin = Mathf.FloorToInt(naviCenter.z - navigationRadius);
        int xMax = Mathf.FloorToInt(naviCenter.x + navigationRadius);
        int zMax = Mathf.FloorToInt(naviCenter.z + navigationRadius);

        var initialWaterBody = gameController.park.getTerrain(naviCenter).WaterBody;
        if (initialWaterBody == null) return new Bounds(naviCenter, new Vector3(0, 1, 0));

        int cornerXMin = Int32.MaxValue;
        int cornerXMax = Int32.MinValue;
        int cornerZMin = Int32.MaxValue;
        int cornerZMax = Int32.MinValue;
        for (var x = xMin; x <= xMax; x++) {
            for (var z = zMin; z <= zMax; z++) {
                if(gameController.park.getTerrain(x, z)?.WaterBody != initialWaterBody) continue;;
                cornerXMin = Mathf.Min(cornerXMin, x);
                cornerXMax = Mathf.Max(cornerXMax, x);
                cornerZMin = Mathf.Min(cornerZMin, z);
                cornerZMax = Mathf.Max(cornerZMax, z);
            }
        }
        // Tile-aligned size. Example: corners 3 and 7 give a size of 5, centered at 3 + 2.5 = 5.5.
        var sizeX = cornerXMax - cornerXMin + 1;
        var sizeZ = cornerZMax - cornerZMin + 1;
        return new Bounds((new Vector3(cornerXMin + sizeX / 2f, naviCenter.y, cornerZMin + sizeZ / 2f)), new Vector3(sizeX, 1, sizeZ));
    }

    /// <summary>
    /// Marks every polygon unusable, so only the later flood fill decides which polygons are
    /// usable.
    /// </summary>
    public static DtMeshData UpdateAreaAndFlags(DtMeshData meshData) {
        for (int i = 0; i < meshData.polys.Length; ++i) {
            meshData.polys[i].flags = AreaModifications.POLYFLAGS_UNUSABLE;
        }
        return meshData;
    }

    /// <summary>
    /// The horizontal bounds are pulled in by 0.25 plus the boat's obstacle radius. Vertically they
    /// run from one cell below the water surface (less 0.025) up to the boat height, rounded up to
    /// whole cells. Example: water at 2.0 and boat height 0.5 give 1.775 to 2.575.
    /// </summary>
    private GeometryProvider instantiateGeometryProvider() {
        Boat boatGO = getVehicleInstantiator().getVehicleGO(0, 1) as Boat;
        var meshBounds = calculateNavigationBounds();
        Vector3 min = gameController.park.clampToValidPosition(meshBounds.min, 0.25f + boatGO.obstacleCollisionRadius);
        Vector3 max = gameController.park.clampToValidPosition(meshBounds.max, 0.25f + boatGO.obstacleCollisionRadius);
        Vector3 center = getNavigationCenter();

        max.y = gameController.park.getTerrain(center).WaterHeight - 0.025f;
        min.y = max.y - cellHeight;
        max.y += Mathf.Ceil(boatGO.height / cellHeight) * cellHeight;
        meshBounds.SetMinMax(min, max);
        
        // The constructor collects all geometry right away, on the calling thread.
        var geometryProvider = new GeometryProvider(this, meshBounds);

        return geometryProvider;
    }

    /// <summary>
    /// Returns a Task that has not been started. Callers either Start it (coroutine and multiplayer
    /// path) or RunSynchronously (load, canOpen, forced rebuild). The boat prefab is fetched before
    /// the task, on the calling thread.
    /// </summary>
    private Task<DtNavMesh> updateNavMesh(GeometryProvider geometryProvider, Vector3 leavePosition) {
        Boat boatGO = getVehicleInstantiator().getVehicleGO(0, 1) as Boat;
        return new Task<DtNavMesh>(() => {
            float walkableHeight = boatGO.height;
            float walkableRadius = boatGO.obstacleCollisionRadius;
            float walkableClimb = 0.01f;
            int maxEdgeLen = 6;

            // Walkable height and radius come from the boat, so narrow or low gaps are cut away
            // from the mesh. The water area modification is applied to walkable spans.
            RcBuilderConfig bcfg = new RcBuilderConfig(
                new RcConfig(RcPartition.MONOTONE, cellSize, cellHeight, 0.1f, walkableHeight,
                    walkableRadius, walkableClimb, 8, 20, 12f,
                    1.3f, maxEdgeLen, 6f,
                    1f, false,
                    true, true,
                    AreaModifications.AREAMOD_WATER,
                false
                    ),
                geometryProvider.GetMeshBoundsMin(), geometryProvider.GetMeshBoundsMax());

            // Build the RcPolyMesh
            var mesh = new RcBuilder().Build(geometryProvider, bcfg).GetMesh();

            var navMeshData = DtNavMeshBuilder.CreateNavMeshData(new DtNavMeshCreateParams() {
                verts = mesh.verts,
                vertCount = mesh.nverts,
                polys = mesh.polys,
                polyAreas = mesh.areas,
                polyFlags = mesh.flags,
                polyCount = mesh.npolys,
                nvp = mesh.nvp,
                walkableHeight = walkableHeight,
                walkableRadius = walkableRadius,
                walkableClimb = walkableClimb,
                bmin = mesh.bmin,
                bmax = mesh.bmax,
                cs = cellSize,
                ch = cellHeight,
                buildBvTree = true
            });
            // A failed build returns null. The caller then stores a null navMesh, and checkIsValid
            // fails at its first sampling.
            if (navMeshData == null) {
                return null;
            }

            // All polygons are marked unusable, then flooded from the polygon nearest the leave
            // position. The search there uses extents of 1 and a filter that accepts every flag.
            // Water cut off from the leave point stays unusable, so a far end that can't be
            // reached fails checkIsValid.
            UpdateAreaAndFlags(navMeshData);

            var lNavMesh = new DtNavMesh(navMeshData, maxEdgeLen, 0);
            var lFilter = new DtQueryDefaultFilter(AreaModifications.POLYFLAGS_ALL, 4, new float[1]);
            var lQuery = new DtNavMeshQuery(lNavMesh);

            DtStatus lStatus;
            lStatus = lQuery.FindNearestPoly((RcVec3f)leavePosition, new RcVec3f(1), lFilter, out var startPolyRef, out var _, out _);
            if (lStatus.Failed()) return null;
            floodNavmesh(lNavMesh, AreaModifications.POLYFLAGS_USABLE, startPolyRef);

            return lNavMesh;
        }); 
    }

    /// <summary>
    /// Breadth-first walk over polygon links, setting polyFlag on each reachable polygon. Links
    /// with ref 0 have no neighbour and are skipped. A polygon that already carries the flag is not
    /// queued again, and that is what ends the walk on meshes with cycles.
    /// </summary>
    private void floodNavmesh(DtNavMesh navMesh, int polyFlag, long polyRef) {
        Queue<long> flaggingQueue = new Queue<long>();

        navMesh.SetPolyFlags(polyRef, polyFlag);
        flaggingQueue.Enqueue(polyRef);
        
        long currentPolyRef;
        while (flaggingQueue.Count > 0) {
            currentPolyRef = flaggingQueue.Dequeue();
            navMesh.GetTileAndPolyByRefUnsafe(currentPolyRef, out var currentTile, out var currentPoly);
            for (int i = currentTile.polyLinks[currentPoly.index]; i != -1; i = currentTile.links[i].next) {
                DtLink link = currentTile.links[i];
                if (link.refs == 0) continue;
                if(navMesh.GetPolyFlags(link.refs, out var alreadyFlagged).Failed()) continue;
                if (((alreadyFlagged & polyFlag) != polyFlag)) {
                    navMesh.SetPolyFlags(link.refs, polyFlag);
                    flaggingQueue.Enqueue(link.refs);
                }
            }
        }
    }
    
    /// <summary>
    /// The search box reaches searchRadius on each axis around the point. Success means some
    /// polygon accepted by navMeshQueryFilter was found, and the returned point is its closest
    /// point.
    /// </summary>
    public bool sampleNavMeshPosition(Vector3 position, out Vector3 sampledPosition, float searchRadius, int areaMask = NavMesh.AllAreas) {
        if (navMesh == null) {
            sampledPosition = default;
            return false;
        }
        
        DtNavMeshQuery query = new DtNavMeshQuery(navMesh);
        query.FindNearestPoly((RcVec3f)position, new RcVec3f(searchRadius), navMeshQueryFilter, out var sampledPolyRef, out var posOverPoly, out _);

        sampledPosition = (Vector3)posOverPoly;
        return sampledPolyRef != 0;
    }

    
    /// <summary>
    /// Only raises the shared flag; nothing is computed here.
    /// </summary>
    public void updateNavmeshChecksum() {
        navmeshChecksumDirty = true;
    }

    /// <summary>
    /// Terraforming waits 5 time units before rebuilding and object changes wait 10. Both delays
    /// apply only outside multiplayer.
    /// </summary>
    public void onTileTerraformed() {
        adaptNavMeshToExternalChanges(5.0f);
    }

    public void onTileObjectChanged() {
        adaptNavMeshToExternalChanges(10.0f);
    }

    /// <summary>
    /// In multiplayer the rebuild is a long-duration operation with a fixed 5.0 passed in, and at
    /// most one is started per logic tick. Elsewhere it is a delayed coroutine on this GameObject.
    /// Closed rides skip rebuilding entirely.
    /// </summary>
    private void adaptNavMeshToExternalChanges(float delay) {
        if (state == State.CLOSED) return;

        if (CommandController.Instance.isInMultiplayerMode()) {
            if (CommandController.Instance.logicTickCount() != lastNavMeshUpdateStartTick) {
                lastNavMeshUpdateStartTick = CommandController.Instance.logicTickCount();
                CommandController.Instance.multiplayerController.addLongDurationOperation(
                    new UpdateNavmeshLongDurationOperation(this), 5.0f);
            }
        } else {
            DelayedExecution.add(gameObject, adaptNavMeshToExternalChangesCoroutine, delay);
        }
    }
    
    private void adaptNavMeshToExternalChangesCoroutine() {
        StartCoroutine(updateAndCheckIsValidAsync());
    }

    /// <summary>
    /// Opening needs the base checks plus a fresh synchronous build in which both station ends are
    /// reachable over water.
    /// </summary>
    public override bool canOpen(out string errorMessage) {
        bool result = base.canOpen(out errorMessage);
        if (!result) return result;
        
        var lastNavMeshQuery = updateNavMesh(instantiateGeometryProvider(), calculateLeavePosition());
        lastNavMeshQuery.RunSynchronously();
        navMesh = lastNavMeshQuery.Result;
        updateNavmeshChecksum();
        if (!checkIsValid()) {
            errorMessage =
                I18N.GetString("There's not enough space on the water for boats to move from one end of the station to the other.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// The index is advanced before use, so repeated calls step through the boats. Example: with 3
    /// boats, the index goes 1, 2, 0, 1 and so on. With no boats the base behaviour is used.
    /// </summary>
    public override void followCamera() {
        if (boats.Count > 0) {
            lockedOntoBoatNumber = (lockedOntoBoatNumber + 1) % boats.Count;
            Boat boat = boats[lockedOntoBoatNumber];
            GameController.Instance.cameraController.lockOnto(boat.gameObject);
        } else
            base.followCamera();
    }

    protected override bool keepRunningRideEmptyIfStopRequiredAsLongAsPeopleAreRiding() {
        return false;
    }
    
    /// <summary>
    /// Boats return to the same station they left, so no transfer time is counted.
    /// </summary>
    public override float calculateRequiredTimeForTransportationBetweenStations(StationController fromStation, StationController toStation) {
        return 0;
    }
    
    /// <summary>
    /// Mesh sources fill vertices and triangles. Box sources leave them empty and use size with
    /// transform.
    /// </summary>
    struct NavBuildSource {
        public NavMeshBuildSourceShape shape;
        public Matrix4x4 transform;
        public Vector3 size;
        public Vector3[] vertices;
        public int[] triangles;
    }

    /// <summary>
    /// Gathers geometry in five groups: land colliders marked with area 1, a unit box per water
    /// block, supports, track meshes with their support boxes, deco meshes, and finally a flat
    /// floor at water level. GeometryProvider later turns each of them into triangles.
    /// </summary>
    private List<NavBuildSource> collectSources(Vector3 navigationCenter, Bounds collectionBounds) {
        List<NavBuildSource> buildSources = new List<NavBuildSource>();

        //land for exit paths
        List<NavMeshBuildMarkup> markupList = new List<NavMeshBuildMarkup>();
        NavMeshBuildMarkup navMeshBuildMarkup;
        navMeshBuildMarkup = default;
        navMeshBuildMarkup.area = 1; //flag land as buildable
        navMeshBuildMarkup.overrideArea = true;
        navMeshBuildMarkup.root = GameController.Instance.park.landChunksParent.transform;
        markupList.Add(navMeshBuildMarkup);

        List<NavMeshBuildSource> sources = new List<NavMeshBuildSource>();
        // Collects physics-collider geometry inside the bounds with the given layer mask. Each
        // source's sourceObject is read as a Mesh to copy its vertices and triangles.
        NavMeshBuilder.CollectSources(collectionBounds, 4096, NavMeshCollectGeometry.PhysicsColliders, 0, markupList, sources);
        foreach (var source in sources) {
            var mesh = (source.sourceObject as Mesh);
            buildSources.Add(new NavBuildSource() {
                shape = source.shape,
                size = source.size,
                transform = source.transform,
                vertices = mesh.vertices,
                triangles = mesh.triangles
            });
        }
        
        
        //water for water paths
        //this is needed because water is shared among patches, therefore mesh generation is not aligned to first view 
        
        var collidingTrackSegments = new HashSet<TrackSegment4>();
        
        // Tile coordinates of the bounds corners; both ends are included in the loops.
        var minTile = new TileVector3(collectionBounds.min);
        var maxTile = new TileVector3(collectionBounds.max);
        for (int x = minTile.x; x <= maxTile.x; x++) {
            for (int z = minTile.z; z <= maxTile.z; z++) {
                // Tiles without water add no water blocks and no track segments.
                if(!gameController.park.getTerrain(x, z).hasWater()) continue;
                
                var blocks = gameController.park.blockRegistry.getObjects(x, z);
                foreach (var block in blocks) {
                    var waterNavSource = new NavBuildSource();
                    // A unit box centered half a unit above the block's center position.
                    waterNavSource.transform = Matrix4x4.TRS(block.centerPosition + new Vector3(0, 0.5f, 0), Quaternion.identity, Vector3.one);
                    waterNavSource.shape = NavMeshBuildSourceShape.Box;
                    waterNavSource.size = Vector3.one;
                    buildSources.Add(waterNavSource);
                    
                    if (block.supports != null) {
                        foreach (var supportRoot in block.supports) { //root contains all supports on a Support Tile
                            foreach (var supportBase in supportRoot.boundingVolumes) {
                                if (supportBase is BoundingBox boundingBox) {
                                    // If the support is not active in the hierarchy, then skip it.
                                    if(boundingBox.serializedMonoBehaviour != null && boundingBox.serializedMonoBehaviour.isPreview) continue;
                                    if(!supportBase.gameObject.activeInHierarchy) continue;
                                    
                                    var source = new NavBuildSource();
                                    var bounds = boundingBox.getBounds();
                                    source.transform = Matrix4x4.TRS(bounds.center, Quaternion.identity, Vector3.one);
                                    source.shape = NavMeshBuildSourceShape.Box;
                                    source.size = bounds.size;
                                    buildSources.Add(source);
                                }
                            }
                        }
                    }
                }

                // A HashSet, because one track segment can sit on several tiles but should add its
                // geometry once.
                foreach (var trackSegment in gameController.park.trackSegmentRegistry.getObjects(x, z)) {
                    collidingTrackSegments.Add(trackSegment);
                }
            }
        }

        foreach (var trackSegment in collidingTrackSegments) {
            Mesh trimesh = trackSegment.meshFilter.sharedMesh;
            if (trimesh == null)
                continue;
            
            var source = new NavBuildSource() {
                transform = trackSegment.transform.localToWorldMatrix,
                shape = NavMeshBuildSourceShape.Mesh,
                vertices = trimesh.vertices,
                triangles = trimesh.triangles
            };
            buildSources.Add(source);
            
            //support tubes
            trackSegment.GetComponentsInChildren(false, boundingVolumeResultList);
            foreach (var boundingVolume in boundingVolumeResultList) {
                if(boundingVolume.serializedMonoBehaviour != null && boundingVolume.serializedMonoBehaviour.isPreview) continue;
                // Only box-shaped build-volume or support volumes become obstacles; other shapes
                // are dropped.
                if (boundingVolume.hasMask(BoundingVolume.Layers.Buildvolume) || boundingVolume.hasMask(BoundingVolume.Layers.Support)) {
                    //filter bounding volumes
                    if(!(boundingVolume is BoundingBox)) continue;
                    var boundingBox = (boundingVolume as BoundingBox);
                    var collisionSource = new NavBuildSource();
                    var bounds = boundingBox.getBounds();
                    collisionSource.transform = Matrix4x4.TRS(bounds.center, Quaternion.identity, Vector3.one);
                    collisionSource.shape = NavMeshBuildSourceShape.Box;
                    collisionSource.size = bounds.size; 
                    buildSources.Add(collisionSource);
                }
            }
        }

        //avoid colliding decos
        gameController.park.decoOctree.GetColliding(collidingDeco, collectionBounds);
        collidingDeco.Sort(((Deco deco1, Deco deco2) => deco1.objectID.CompareTo(deco2.objectID))); //this provides determanistic results for multiplayer sessions
        foreach (var item in collidingDeco) {
            //this is the actual visual part of the prefab that gets instantiated later
            var prefab = ScriptableSingleton<AssetManager>.Instance.getPrefab<Deco>(item.getReferenceName());

            //Find all visual parts for this deco
            prefab.GetComponentsInChildren(false, meshFilterResultList);
            foreach (var meshFilter in meshFilterResultList) {
                var mesh = meshFilter.sharedMesh;

                if (mesh == null)
                    continue;

                // Objects tagged as visible only in build mode don't block boats.
                if (meshFilter.gameObject.CompareTag(OnlyActiveInBuildMode.BuildModeTag))
                    continue;

                //We only want the layers that are actual decoration
                if (!((meshFilter.gameObject.layer == 9)
                    || (meshFilter.gameObject.layer == 15)
                    || (meshFilter.gameObject.layer == 26)
                    || (meshFilter.gameObject.layer == 13
                    || (meshFilter.gameObject.layer == 17)))) {
                    continue;
                }

                // The transform maps the mesh from prefab space onto the placed deco's logic
                // transform.
                var source = new NavBuildSource() {
                    // We know that item has no parent so this should be fine
                    transform = item.logicTransform.localToWorldMatrix * prefab.transform.worldToLocalMatrix * meshFilter.transform.localToWorldMatrix,
                    shape = NavMeshBuildSourceShape.Mesh,
                    vertices = mesh.vertices,
                    triangles = mesh.triangles
                };
                buildSources.Add(source);
            }
        }

        // A flat box, 2 * navigationRadius wide, lying 0.05 below the water height and turned with
        // the ride. It gives Recast a surface across the whole navigation square.
        var defaultSource = new NavBuildSource();
        var clampNearstWater = navigationCenter;
        clampNearstWater.y = gameController.park.getTerrain(clampNearstWater).WaterHeight - 0.05f; //monitor this, set it to less if it collides with the surface patches
        var transfrom = Matrix4x4.TRS(clampNearstWater, base.transform.rotation, Vector3.one);
        defaultSource.transform = transfrom;
        defaultSource.shape = NavMeshBuildSourceShape.Box;
        defaultSource.size = new Vector3(navigationRadius * 2, 0, navigationRadius * 2);
        buildSources.Add(defaultSource);

        return buildSources;
    }

    /// <summary>
    /// Midpoint of the station. Example: stationLength 4 puts it 2 units behind the transform.
    /// </summary>
    private Vector3 getNavigationCenter() {
        return transform.position - transform.forward * (stationLength / 2f);
    }

    /// <summary>
    /// At water height, 1.05 units ahead of the front tile.
    /// </summary>
    private Vector3 calculateLeavePosition() {
        Vector3 naviPosition = transform.position;
        naviPosition.y = gameController.park.getTerrain(naviPosition).WaterHeight;

        return naviPosition + transform.forward + transform.forward * 0.05f;
    }
    
    /// <summary>
    /// At water height, stationLength + 0.05 units behind the transform, just past the last tile.
    /// </summary>
    private Vector3 calculateEnterPosition() {
        Vector3 naviPosition = transform.position;
        naviPosition.y = gameController.park.getTerrain(naviPosition).WaterHeight;

        return naviPosition - transform.forward * stationLength - transform.forward * 0.05f;
    }

    /// <summary>
    /// Keeps the base duration in step with the setting.
    /// </summary>
    private void onDurationChanged() {
        duration = durationSettings.duration;
    }

    /// <summary>
    /// The color panel is inserted first in the unsorted group, and the boat panel is appended
    /// last.
    /// </summary>
    public override Dictionary<PanelGroup, List<RectTransform>> getSettingsUIPanels() {
        var panels = base.getSettingsUIPanels();

        panels[PanelGroup.UNSORTED].Insert(0, Instantiate(ScriptableSingleton<UIAssetManager>.Instance.boatRideColorsSettingsPanelGO));
        panels[PanelGroup.UNSORTED].Add(Instantiate(ScriptableSingleton<UIAssetManager>.Instance.boatRideBoatSettingsPanelGO));

        return panels;
    }
    
    /// <summary>
    /// Gives every seat of every current boat a happy bot; spawnVehicles calls this while testing.
    /// </summary>
    public override void addHappyBots() {
        foreach (var boat in boats) {
            foreach (Seat seat in boat.seats) {
                seat.addHappyBot();
            }
        }
    }

    public override void removeHappyBots() {
        foreach (var boat in boats) {
            foreach (Seat seat in boat.seats) {
                seat.removeHappyBot();
            }
        }
    }

    /// <summary>
    /// The constructor starts the build on a worker at once. isFinished is polled, and once the
    /// task completes it stores the mesh, flags the checksum and validates the ride. The null check
    /// uses Unity's destroyed-object check, so a ride destroyed during the build is left alone.
    /// </summary>
    private class UpdateNavmeshLongDurationOperation : ILongDurationOperation {
        private BoatRide boatRide;
        private Task<DtNavMesh> navmeshBuildTask;

        public UpdateNavmeshLongDurationOperation(BoatRide boatRide) {
            this.boatRide = boatRide;
            navmeshBuildTask = boatRide.updateNavMesh(boatRide.instantiateGeometryProvider(), boatRide.calculateLeavePosition());
            navmeshBuildTask.Start();
        }

        public bool isFinished() {
            bool completed = navmeshBuildTask.IsCompleted;
            if (completed && boatRide != null) {
                boatRide.navMesh = navmeshBuildTask.Result;
                boatRide.updateNavmeshChecksum();
                if(!boatRide.checkIsValid()) boatRide.setState(State.CLOSED);
            }

            return completed;
        }
    }

    /// <summary>
    /// Area types are values inside the 0x7 mask, while flags are separate bits that the query
    /// filters match against.
    /// </summary>
    public class AreaModifications {
        public const int POLYAREA_TYPE_MASK = 0x7;
        public const int POLYAREA_TYPE_WATER =          1;
        public const int POLYAREA_TYPE_STATIONEND =     2;
        
        public const int POLYFLAGS_UNUSABLE = 0x01;
        public const int POLYFLAGS_USABLE = 0x02;
        public const int POLYFLAGS_DISABLED = 0x04;
        public const int POLYFLAGS_ALL = 0xffff;
        
        public static readonly RcAreaModification AREAMOD_WATER = new RcAreaModification(POLYAREA_TYPE_WATER, POLYAREA_TYPE_MASK); //this only matters for computing navmesh
        public static readonly RcAreaModification AREAMOD_STATIONEND = new RcAreaModification(POLYAREA_TYPE_STATIONEND, POLYAREA_TYPE_MASK);
    }

    /// <summary>
    /// Snapshots the geometry when constructed. The build task only reads the stored arrays and
    /// lists afterwards. It also defines two station-end volumes that mark the polygons at each end
    /// of the station with the station-end area.
    /// </summary>
    private class GeometryProvider : IInputGeomProvider {
        /// <summary>
        /// Eight corners of a unit cube centered on the origin: the bottom four (A) and the top
        /// four (B).
        /// </summary>
        private static Vector3[] cubeVertices = new[] {
            // A
            new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(0.5f, -0.5f, -0.5f),
            new Vector3(0.5f, -0.5f, 0.5f), new Vector3(-0.5f, -0.5f, 0.5f),
            // B
            new Vector3(-0.5f, 0.5f, -0.5f), new Vector3(0.5f, 0.5f, -0.5f),
            new Vector3(0.5f, 0.5f, 0.5f), new Vector3(-0.5f, 0.5f, 0.5f)
        };

        /// <summary>
        /// A unit square at y = 0, used for the footprints of the station-end volumes.
        /// </summary>
        private static Vector3[] squareVertices = new[] {
            // A
            new Vector3(-0.5f, 0f, -0.5f), new Vector3(0.5f, 0f, -0.5f),
            new Vector3(0.5f, 0f, 0.5f), new Vector3(-0.5f, 0f, 0.5f)
        };

        /// <summary>
        /// Twelve triangles, two per cube face, as indexes into cubeVertices.
        /// </summary>
        private int[] cubeFaces = new[] {
            0, 1, 3, 1, 2, 3,
            0, 4, 1, 1, 4, 5,
            2, 1, 5, 2, 5, 6,
            3, 7, 4, 3, 4, 0,
            2, 6, 3, 6, 7, 3,
            5, 4, 7, 5, 7, 6
        };

        private Bounds meshBounds;
        private List<NavBuildSource> sources;

        public GeometryProvider(BoatRide boatRide, Bounds meshBounds) {
            this.meshBounds = meshBounds;
            sources = boatRide.collectSources(boatRide.getNavigationCenter(), meshBounds);

            // A 2.5 by 2.5 square around the stopping position, turned with the ride. Spans
            // between heights 0 and 100 inside it get the station-end area.
            Matrix4x4 transform = Matrix4x4.TRS(boatRide.getBoatStoppingPosition(), boatRide.transform.rotation, Vector3.one) * Matrix4x4.Scale(new Vector3(2.5f, 1, 2.5f));

            float[] verts = new float[squareVertices.Length * 3];
            for (int i = 0; i < squareVertices.Length; i++) {
                Vector3 transformedP = transform.MultiplyPoint(squareVertices[i]);
                verts[i * 3] = transformedP.x;
                verts[i * 3 + 1] = transformedP.y;
                verts[i * 3 + 2] = transformedP.z;
            }
            RcConvexVolume firstVolume = new RcConvexVolume();
            firstVolume.verts = verts;
            firstVolume.hmin = 0f;
            firstVolume.hmax = 100f;
            firstVolume.areaMod = AreaModifications.AREAMOD_STATIONEND;
            
            //other side
            transform = Matrix4x4.TRS(boatRide.transform.position - boatRide.transform.forward * (boatRide.stationLength - 0.5f), boatRide.transform.rotation, Vector3.one) * Matrix4x4.Scale(new Vector3(2.5f, 1, 2.5f));

            verts = new float[squareVertices.Length * 3];
            for (int i = 0; i < squareVertices.Length; i++) {
                Vector3 transformedP = transform.MultiplyPoint(squareVertices[i]);
                verts[i * 3] = transformedP.x;
                verts[i * 3 + 1] = transformedP.y;
                verts[i * 3 + 2] = transformedP.z;
            }
            RcConvexVolume secondVolume = new RcConvexVolume();
            secondVolume.verts = verts;
            secondVolume.hmin = 0f;
            secondVolume.hmax = 100f;
            secondVolume.areaMod = AreaModifications.AREAMOD_STATIONEND;
            
            convexVolumes = new[] { firstVolume, secondVolume };
        }

        public RcVec3f GetMeshBoundsMin() {
            return new RcVec3f(meshBounds.min.x, meshBounds.min.y, meshBounds.min.z);
        }

        public RcVec3f GetMeshBoundsMax() {
            Vector3 max = meshBounds.max;

            return new RcVec3f(max.x, max.y, max.z);
        }

        /// <summary>
        /// A lazy iterator: each source becomes a triangle mesh only when enumerated. Mesh sources
        /// keep their own triangles, and box sources reuse the unit cube scaled by size.
        /// </summary>
        public IEnumerable<RcTriMesh> Meshes() {
            foreach (var navBuildSource in sources) {
                if(navBuildSource.shape == NavMeshBuildSourceShape.Mesh) {
                    Matrix4x4 meshTransform = navBuildSource.transform;
                    float[] verts = new float[navBuildSource.vertices.Length * 3];
                    for (int i = 0; i < navBuildSource.vertices.Length; i++) {
                        Vector3 transformedP = meshTransform.MultiplyPoint(navBuildSource.vertices[i]);
                        verts[i * 3] = transformedP.x;
                        verts[i * 3 + 1] = transformedP.y;
                        verts[i * 3 + 2] = transformedP.z;
                    }

                    var mesh = new RcTriMesh(verts, navBuildSource.triangles);
                    yield return mesh;
                }
                
                if(navBuildSource.shape == NavMeshBuildSourceShape.Box) {
                    Matrix4x4 meshTransform = navBuildSource.transform * Matrix4x4.Scale(navBuildSource.size);
                    float[] verts = new float[cubeVertices.Length * 3];
                    for (int i = 0; i < cubeVertices.Length; i++) {
                        Vector3 transformedP = meshTransform.MultiplyPoint(cubeVertices[i]);
                        verts[i * 3] = transformedP.x;
                        verts[i * 3 + 1] = transformedP.y;
                        verts[i * 3 + 2] = transformedP.z;
                    }

                    var mesh = new RcTriMesh(verts, cubeFaces);
                    yield return mesh;
                }
            }
        }

        RcConvexVolume[] convexVolumes;

        /// <summary>
        /// Returns the two station-end volumes built in the constructor.
        /// </summary>
        public IList<RcConvexVolume> ConvexVolumes() {
            return convexVolumes;
        }
    }
}
