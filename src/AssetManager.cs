/*
 * Keeps the game's central registry of prefabs and assets. It holds inspector-assigned references
 * plus lookup tables keyed by reference name, which OnEnable rebuilds from the serialized prefab
 * containers, the default themes and the default color filters. Each registered
 * SerializedMonoBehaviour goes into the main registry and into every category list its type
 * matches, and the getters return read-only views that wrap those lists live. loadDLC runs once:
 * it scans a DLC folder for asset bundles, marks matching DLCs installed, registers their prefabs
 * under a DLC context, and then unregisters objects whose DLC is not installed. Enum-based lookups
 * resolve through enum-name maps, and names that are not registered fall back to a table of
 * deprecated names.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using LlockhamIndustries.Decals;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.Profiling;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

public class AssetManager : ScriptableSingleton<AssetManager>, IExtractString {
    /// <summary>
    /// Starts with a fixed value and is not serialized into the asset; onStartGame replaces it with
    /// the ambient light of the scene current at that point.
    /// </summary>
    [NonSerialized]
    public Color defaultAmbientColor = new Color(0.6470588f, 0.6039216f, 0.854902f);

    /// <summary>
    /// Every DLC the game knows of, installed or not. OnEnable indexes it by ID, and loadDLC and
    /// getDLC(string) scan it directly.
    /// </summary>
    [SerializeField]
    internal DLC[] availableDLCs;

    /// <summary>
    /// Inspector-assigned prefab and asset references that other code reads directly. Of these,
    /// this class itself uses only the pooled items, the info pips, the special segments and the
    /// sources scanned by extractString.
    /// </summary>
    public AttractionRepairBox attractionRepairBoxGO;
    public BirdFlockSpawner birdSpawnerGO;
    public BlockBuilder blockBuilderGO;
    public BlueprintBuilder blueprintBuilderGO;
    public BlueprintRenderer blueprintCameraGO;
    public BlueprintBuilderDepthVisualizer blueprintBuilderDepthVisualizerGO;
    public BlueprintScreenshotCamera blueprintScreenshotCameraGO;
    public BoatRideBuilder boatRideBuilderGO;
    public Item broomGO;
    public BuildAreaIndicator buildAreaIndicatorGO;
    public BuilderHeightMarker builderHeightMarkerGO;
    public GameObject builderSnapIndicatorGO;
    public GameObject coasterFrictionWheelsGO;
    public CommandController commandController;
    public CustomColorsUtility.UVColorsShaderMap[] customColorsUVColorsShaderMap;
    public Material dataViewMaterial;
    public Material dataViewMaterialInstanced;
    public DecoBuilder decoBuilderGO;
    public ColorCorrectionFilter[] defaultColorCorrectionFilters;
    public MeshAnimationCollection defaultPersonMeshAnimations;
    public PathTextSign defaultQueueSignGO;
    public DeliveriesPad deliveriesPadGo;
    public DeliveryPalette deliveryPaletteGO;
    public DestructManager destructManagerGO;
    public Material diffuseMaterial;
    public ParticleSystem drowningSplashdownGO;
    public ParticleSystem drowningSplashdownLavaGO;
    public ParticleSystem drowningSplashesGO;
    public ParticleSystem drowningSplashesLavaGO;
    public EffectsTargetSelectionArea effectsTargetSelectionArea;
    public GameObject employeeLevelUpParticlesGO;
    public PathStyleContainer employeePathStyles;
    public ExceptionWatcher exceptionWatcher;
    public FadeTransitionBlackIn fadeTransitionBlackInGO;
    public FadeTransitionBlackOut fadeTransitionBlackOutGO;
    public BodyPartsContainer femaleGuestBodyparts;
    public FenceBuilder fenceBuilderGO;

    /// <summary>
    /// getFont indexes this array and falls back to element 0, so it needs at least one entry.
    /// </summary>
    [SerializeField]
    public FontContainer[] fonts;

    public FireworksPreviewRenderer fireworksPreviewRendererGO;
    public FlatRideBuilder flatRideBuilderGO;
    public BakedDurations flyingCoasterBakedDurations;
    public FlySwarm flySwarmGO;
    public GameObject footDustParticlesGO;
    public NameList forenamesFemale;
    public NameList forenamesMale;
    public GameObject glassPathTunnelEndCapGO;
    public GameObject glassPathTunnelFrameGO;
    public GameObject glassPathTunnelTransitionFrameGO;
    public PathTileMapper glassTunnelTileMapper;
    public GameObject gridCellDiagonalProjectorGO;
    public GameObject gridCellProjectorGO;
    public ParticleSystem grossFoodGO;
    public Mesh guestSittingMesh;
    public GameObject handRailGO;
    public HappyBot happyBot;
    public Material highlightOverlayMaterial;
    public Material highlightOverlayStencilMaterial;
    public Texture2D imageSignDefaultTextureOneOne;
    public Texture2D imageSignDefaultTextureOneTwo;
    public Texture2D imageSignDefaultTextureTwoOne;
    public Material imageSignMaterial;
    public InfoPip infoPipBroken;
    public InfoPip infoPipEntertainer;
    public InfoPip infoPipHauler;
    public InfoPip infoPipJanitor;
    public InfoPip infoPipMechanic;
    public InfoPip infoPipNoConnection;
    public InfoPip infoPipNoPath;
    public InfoPip infoPipNoResources;
    public InfoPip infoPipNoShopsConnected;
    public InfoPip infoPipSecurity;
    public InfoPip infoPipThunderstorm;
    public Material jumpFloodOutlineMaterial;
    public LayeredTextBuilder layeredTextBuilder;
    public LightningBolt lightningBoltGO;
    public LightningImpact lightningImpactGO;
    public ParticleSystem lightningStrikeGO;
    public Material limitedBuildPositionsMaterial;
    public BodyPartsContainer maleGuestBodyparts;
    public BakedDurations motionSimulatorBakedDurations;
    public Material multiplayerBuildPreviewGhostMaterial;
    public Material multiplayerCursorObjectGhostMaterial;

    public Material decoVisibilityHighlightOverlayMaterial;
    public Material collidingObjectsHighlightOverlayMaterial;

    [ScenarioGUIDProperty]
    public string moonScenarioGUID;

    public MultiplayerController multiplayerController;
    public PaletteGradient negativeToMediumColorPalette;
    public PaletteGradient negativeToPositiveColorPalette;
    public JumpFloodOutlineRenderer objectOutlineRenderer;
    public GameObject overhangCornerGO;
    public GameObject[] overhangFlatGOs;
    public GameObject overhangSlopeLeftGO;
    public GameObject overhangSlopeLeftHalfGO;
    public GameObject overhangSlopeRightGO;
    public GameObject overhangSlopeRightHalfGO;
    public ParticleSystem paintBlobsGO;
    public ParkEntranceBuilder parkEntranceBuilderGO;
    public Buoy[] parkFenceBuoyBuyLandGOs;
    public Buoy parkFenceBuoyGO;
    public Fence[] parkFenceBuyLandGOs;
    public Fence parkFenceGO;
    public ParkScreenshotCamera parkScreenshotCameraGO;
    public PathAttachmentBuilder pathAttachmentBuilderGO;
    public GameObject pathAttachmentRepairParticlesGO;
    public PathStyleContainer pathStyles;
    public PathTileMapper pathTileMapper;
    public GameObject pathTunnelFrameGO;
    public BakedDurations peepBakedDurations;
    public GameObject peopleFacePartsGO;
    public ParticleSystem personDeathGhostGO;
    public PersonPickUpTool personPickUpToolGO;
    public PathTileMapper platformTileMapper;
    public GameObject plopParticlesGO;
    public GameObject plopParticlesSmallGO;
    public GameObject plopParticlesRideGO;
    public PreviewRenderer previewRendererGO;
    public PathStyleContainer queueStyles;
    public PathTileMapper queueTileMapper;
    public RainController rainControllerGO;
    public ParticleSystem rainSheetsGO;
    public RideCameraBuilder rideCameraBuilderGO;
    public RideFenceStyleContainer rideFenceStyles;
    public Material rideLightMaterial;
    public Mesh rideLightMesh;
    public RiverRapidsBumperBuilder riverRapidsBumperBuilderGO;
    public Palette rocksPalette;
    public RuntimeBatcher runtimeBatcherGO;
    public SaveController saveControllerGo;
    public GameObject scenarioCompleteSparklesGO;
    public ParticleSystem scenarioConnectionUnlockFinishedParticlesGO;
    public GameObject scenarioConnectionUnlockParticlesGO;
    public Material scenarioMarkerCompletedMaterial;
    public Material scenarioMarkerFullyCompletedMaterial;
    public Material scenarioMarkerUncompletedMaterial;
    public Material sceneViewGhostMaterial;
    public Material seeThroughMaterial;
    public Material selectedObjectMaterial;
    public Material selectedObjectMaterialWindSway;
    public Material deletedObjectMaterial;
    public GameObject selectedScenarioMarkerHighlightGO;
    public GameObject selectionCubeGO;
    public WireCube selectionOutlineGO;
    public ShaderVariantCollection shaderVariants;
    public ShaderVariantCollection shaderVariantsExceptMacOS;
    public Material simpleBlitMaterial;
    public Palette skinColorPalette;
    public Item smartphoneGO;
    public SpecialSegmentSettings[] specialSegments;
    public Material specularMaterial;
    public BakedDurations spiralSlideBakedDurations;
    public SplashBattleTargetBuilder splashBattleTargetBuilderGO;
    public Shader standardShader;
    public SupportRightsLandHighlight supportRightsLandHighlightGO;
    public NameList surnames;
    public TerrainAreaHighlight terrainAreaHighlightGO;
    public TerrainAreaHighlightRectangleDecal terrainAreaHighlightRectangleDecalGO;
    public TerrainAreaHighlightRectangle terrainAreaHighlightRectangleGO;
    public TerrainGridBuilderProjector terrainGridBuilderProjectorGO;
    public TerrainGridProjector terrainGridProjectorGO;
    public Projector terrainHighlightProjectorGO;
    public Material terrainMaterial;
    public TerrainQuad terrainQuadGO;
    public TerrainType[] terrainTypes;
    public GameObject tokenFlashGO;
    public GameObject tokenGetGO;
    public TrackAttachmentBuilder trackAttachmentBuilderGO;
    public GameObject trackElevatorCarGO;
    public GameObject trackElevatorHalfGO;
    public GameObject trackElevatorTileGO;
    public GameObject trackElevatorTopGO;
    public TrackedRideBuilder trackedRideBuilderGO;
    public Material trackedRideStatVisualizerMaterial;
    public TiltSupport trackSeesawGO;
    public GameObject trackTurntableGO;
    public GameObject transportSystemEndCapGO;
    public TransportSystemDepthVisualizer transportSystemDepthVisualizerGO;
    public PathTileMapper transportSystemTileMapper;
    public GameObject[] trashBinFillStateGOs;
    public TrashDump trashDumpGO;
    public Palette treesPalette;
    public PathTileMapper tunnelTileMapper;

    [ScenarioGUIDProperty]
    public string tutorialGUID;

    [ScenarioGUIDProperty]
    public string bonus1GUID;

    public Material tvImageBrokenMaterial;
    public Material tvImageMaterial;
    public Material undergroundViewTerrainMaterial;

    public UtilityBuildingBuilder utilityBuildingBuilderGO;
    public Material vertexColorDiffuseMaterial;
    public Material vertexColorSpecularMaterial;
    public Material vertexColorsTransparentMaterial;
    public Vomit[] vomit;
    public VomitFootprint vomitFootprintGO;
    public GameObject vomitParticlesGO;
    public WaterBodyType[] waterBodyTypes;
    public WaterParticleEffect waterRainSplashGO;
    public WaterParticleEffect waterStormWaveGO;
    public Item wrenchGO;
    public ParticleSystem zappedSmokeGO;
    public ProjectionRenderer zoneMarkerBorderGO;
    public ProjectionRenderer zoneMarkerGO;

    /// <summary>
    /// Main registry from reference name to registered prefab. The category lists below are kept as
    /// subsets of it: adds go here first, and unregistering removes from all of them together.
    /// </summary>
    [System.NonSerialized]
    private Dictionary<string, SerializedMonoBehaviour> serializeableMonoBehaviours =
        new Dictionary<string, SerializedMonoBehaviour>();

    /// <summary>
    /// Reference name to scriptable object. A second registration under the same name replaces the
    /// first.
    /// </summary>
    [System.NonSerialized]
    private Dictionary<string, ReferenceableScriptableObject> referenceableScriptableObjects =
        new Dictionary<string, ReferenceableScriptableObject>();

    /// <summary>
    /// Reference name to referenceable behaviour. Fireworks and launch visualizers are mirrored
    /// into their own sorted lists as well.
    /// </summary>
    [System.NonSerialized]
    private Dictionary<string, ReferenceableMonoBehaviour> referenceableMonoBehaviours =
        new Dictionary<string, ReferenceableMonoBehaviour>();

    /// <summary>
    /// Filled in OnEnable from each prefab's position in serializablePrefabs, mapping the enum
    /// value to its member name. That name must equal the prefab's reference name for
    /// getPrefab(Prefabs) to find it directly.
    /// </summary>
    [System.NonSerialized]
    private Dictionary<Prefabs, string> prefabNameAssoc = new Dictionary<Prefabs, string>(PrefabsComparer.Instance);

    /// <summary>
    /// Same enum-to-name scheme for scriptableObjectPrefabs, used by resolveScriptableObjectName.
    /// </summary>
    [System.NonSerialized]
    private Dictionary<ScriptableObjectPrefab, string> scriptableObjectPrefabNameAssoc =
        new Dictionary<ScriptableObjectPrefab, string>(ScriptableObjectPrefabComparer.Instance);

    /// <summary>
    /// Records which mod registered a prefab. It is filled only while modContext is set.
    /// </summary>
    [System.NonSerialized]
    private Dictionary<string, ModManager.ModEntry> serializeableMonoBehaviourModAssoc =
        new Dictionary<string, ModManager.ModEntry>();

    /// <summary>
    /// Records which DLC a prefab belongs to. The value comes either from dlcContext during loadDLC
    /// or from a buildable's own dlcID.
    /// </summary>
    [System.NonSerialized]
    private Dictionary<string, DLC> serializeableMonoBehaviourDLCAssoc = new Dictionary<string, DLC>();

    /// <summary>
    /// DLC of referenceable behaviours registered outside a DLC context whose dlcID is not NONE.
    /// </summary>
    [System.NonSerialized]
    private Dictionary<string, DLC> referenceableMonoBehaviourDLCAssoc = new Dictionary<string, DLC>();

    /// <summary>
    /// Tag lookup for themes, kept in step with the themes list by registerTheme and
    /// unregisterTheme.
    /// </summary>
    [System.NonSerialized]
    private Dictionary<string, ThemeContainer> themeTagThemeContainerAssoc = new Dictionary<string, ThemeContainer>();

    [SerializeField]
    private ThemeContainer[] defaultThemes;

    /// <summary>
    /// Category lists, each ordered by reference name. A prefab whose type passes several of the
    /// checks in registerSerializedMonoBehaviour sits in several lists at once. The getters expose
    /// these lists through wrappers made in OnEnable.
    /// </summary>
    [System.NonSerialized]
    private readonly SortedList<string, BuildableObject> buildableObjects = new SortedList<string, BuildableObject>();

    [System.NonSerialized]
    private readonly SortedList<string, Deco> decoObjects = new SortedList<string, Deco>();

    [System.NonSerialized]
    private readonly SortedList<string, Structure> structureObjects = new SortedList<string, Structure>();

    [System.NonSerialized]
    private readonly SortedList<string, Shop> shopObjects = new SortedList<string, Shop>();

    [System.NonSerialized]
    private readonly SortedList<string, Attraction> attractionObjects = new SortedList<string, Attraction>();

    [System.NonSerialized]
    private readonly SortedList<string, UtilityBuilding> utilityBuildingObjects =
        new SortedList<string, UtilityBuilding>();

    [System.NonSerialized]
    private readonly SortedList<string, PathAttachment> pathAttachmentObjects =
        new SortedList<string, PathAttachment>();

    [System.NonSerialized]
    private readonly SortedList<string, Product> productObjects = new SortedList<string, Product>();

    [System.NonSerialized]
    private readonly SortedList<string, Item> itemObjects = new SortedList<string, Item>();

    /// <summary>
    /// Attractions that report themselves uncategorized, or whose category tag starts with none of
    /// attractionCategoryTags.
    /// </summary>
    [System.NonSerialized]
    private readonly SortedList<string, Attraction> uncategorizedAttractions = new SortedList<string, Attraction>();

    [System.NonSerialized]
    private readonly SortedList<string, Fireworks> fireworksObjects = new SortedList<string, Fireworks>();

    [System.NonSerialized]
    private readonly SortedList<string, FireworksLaunchVisualizer> fireworksLaunchVisualizerObjects =
        new SortedList<string, FireworksLaunchVisualizer>();

    /// <summary>
    /// Themes in registration order; getThemes wraps this list.
    /// </summary>
    [System.NonSerialized]
    private readonly List<ThemeContainer> themes = new List<ThemeContainer>();

    /// <summary>
    /// Order matters here, because getColorCorrectionFilter falls back to the first entry.
    /// </summary>
    [System.NonSerialized]
    private readonly List<ColorCorrectionFilter> colorCorrectionFilters = new List<ColorCorrectionFilter>();

    /// <summary>
    /// Employee prefab to the info pip shown for it, filled at the end of OnEnable.
    /// </summary>
    [System.NonSerialized]
    public readonly Dictionary<Prefabs, InfoPip> employeeTypePips = new Dictionary<Prefabs, InfoPip>();

    /// <summary>
    /// Extra car types registered per vehicle ride reference name, yielded after the ride prefab's
    /// own carTypes.
    /// </summary>
    [System.NonSerialized]
    private Dictionary<string, SortedList<string, CoasterCarInstantiator>> vehicleRideCoasterCarInstantiatorsAssoc =
        new Dictionary<string, SortedList<string, CoasterCarInstantiator>>();

    /// <summary>
    /// Built from availableDLCs in OnEnable before any prefab is registered, because registration
    /// calls getDLC(DLC_ID), which reads this map.
    /// </summary>
    [System.NonSerialized]
    private Dictionary<DLC_ID, DLC> dlcIDDlcAssoc = new Dictionary<DLC_ID, DLC>();

    /// <summary>
    /// Campaign scenario GUIDs of every DLC in availableDLCs, filled by loadDLC whether or not that
    /// DLC is installed.
    /// </summary>
    [System.NonSerialized]
    private HashSet<string> dlcCampaignScenarioGUIDs = new HashSet<string>();

    /// <summary>
    /// Campaign scenarios of DLCs whose bundle loadDLC found and matched.
    /// </summary>
    [System.NonSerialized]
    private HashSet<string> ownedDLCCampaignScenarioGUIDs = new HashSet<string>();

    /// <summary>
    /// The tutorial plus the first scenario of each DLC that names one, rebuilt in OnEnable.
    /// </summary>
    [System.NonSerialized]
    private HashSet<string> defaultUnlockedScenariosGUIDs = new HashSet<string>();

    /// <summary>
    /// Maps an old prefab name to its replacement. getPrefab reads it only when the old name is not
    /// registered. OnEnable rewrites each value to the end of its chain, so a lookup needs just one
    /// hop.
    /// </summary>
    [System.NonSerialized]
    private Dictionary<string, string> deprecatedPrefabMapping = new Dictionary<string, string> {
        {"RideEntrance", "AttractionEntrance"},
        {"RideExit", "AttractionExit"},
        {"StationEntrance", "AttractionEntrance"},
        {"StationExit", "AttractionExit"},
        {"HauntedMansionRide", "GhostMansionRide"},
        {"HauntedMansionRideCar", "GhostMansionRideCar"},
        {"RoofCastleFlat", "RoofGenericFlat"},
        {"WallCastleBottom2Nobrick", "WallGeneric"},
        {"WallCastleBottomBrick", "WallCastleMiddleBrick"},
        {"WallCastleBottomNobrick", "WallGeneric"},
        {"WallCastleCornerBottom2Nobrick", "WallGenericCorner"},
        {"WallCastleCornerBottomBrick", "WallCastleCornerMiddleBrick"},
        {"WallCastleCornerBottomNobrick", "WallGenericCorner"},
        {"WallCastleDoorBottom2Nobrick", "WallCastleDoorMiddleNobrick"},
        {"WallCastleDoorBottomBrick", "WallCastleDoorMiddleBrick"},
        {"WallCastleDoorBottomNobrick", "WallCastleDoorMiddleNobrick"},
        {"WallCastleRoundcornerBottom2Nobrick", "WallGenericCornerRound"},
        {"WallCastleRoundcornerBottomNobrick", "WallGenericCornerRound"},
        {"WallCastleWindowBottom2Nobrick", "WallCastleWindowMiddleNobrick"},
        {"WallCastleWindowBottomBrick", "WallCastleWindowMiddleBrick"},
        {"WallCastleWindowBottomNobrick", "WallCastleWindowMiddleNobrick"},
        {"WallCastleCornerMiddleNobrick", "WallGenericCorner"},
        {"WallCastleMiddleNobrick", "WallGeneric"},
        {"WallCastleRoundcornerMiddleNobrick", "WallGenericCornerRound"},
        {"RoofCastleFlatRoundcorner", "RoofGenericFlatRound"},
        {"RoofCastleFlatAnglecorner", "RoofGenericFlatCorner"},
        {"WallCastleCornerTopNobrick", "WallGenericCorner"},
        {"WallCastleCornerTopBrick", "WallCastleCornerMiddleBrick"},
        {"WallCastleDoorTopBrick", "WallCastleDoorMiddleBrick"},
        {"WallCastleDoorTopNobrick", "WallCastleDoorMiddleNobrick"},
        {"WallCastleRoundcornerTopNobrick", "WallGenericCornerRound"},
        {"WallCastleTopBrick", "WallCastleMiddleBrick"},
        {"WallCastleTopNobrick1", "WallGeneric"},
        {"WallCastleWindowTopBrick", "WallCastleWindowMiddleBrick"},
        {"WallCastleWindowTopNobrick", "WallCastleWindowMiddleNobrick"},
        {"RoofCastleBlock", "BlockGenericQuarter"},
        {"FloorCastle", "RoofGenericFlat"},
        {"Deliveries", "DeliveriesPadStandalone"},
        {"TrashDump", "TrashDumpStandalone"},
        {"AdventurelandWall", "AdventureWallFull"},
        {"AdventurelandWallHalf", "AdventureWallHalf"},
        {"CandylandWall", "CandylandWallFull"},
    };

    /// <summary>
    /// Fixed palette read by getDistinctColor; indices past its end get generated colors instead.
    /// </summary>
    [HeaderAttribute("Colors")]
    [SerializeField]
    private Color[] distinctColors;

    [HeaderAttribute("Object references for mods")]
    public Material[] objectMaterials;
    public Material signTextMaterial;
    public Material tvMaterial;
    public Entrance attractionEntranceGO;
    public Exit attractionExitGO;
    public GameObject rideFenceGO;
    public FlatRideEntranceExitBuilder flatRideEntranceExitBuilderGO;

    /// <summary>
    /// An entry's position in this list defines its Prefabs enum value, so reordering the list
    /// changes which prefab each enum member resolves to.
    /// </summary>
    [SerializeField]
    private GameObjectContainer serializablePrefabs;

    [SerializeField]
    private GameObjectContainer particleSystemPrefabs;

    [SerializeField]
    private ReferenceableObjectContainer referenceablePrefabs;

    /// <summary>
    /// An entry's position here defines its ScriptableObjectPrefab enum value, in the same way as
    /// serializablePrefabs.
    /// </summary>
    [SerializeField]
    private ScriptableObjectContainer scriptableObjectPrefabs;

    /// <summary>
    /// Prefixes that an attraction's category tag must start with, compared ordinally and ignoring
    /// case, for the attraction to count as categorized.
    /// </summary>
    private string[] attractionCategoryTags = {
        "Attractions/Calm Rides",
        "Attractions/Thrill Rides",
        "Attractions/Coasters",
        "Attractions/Transport Rides",
        "Attractions/Water Rides"
    };

    /// <summary>
    /// Records the current scene's ambient light as the default, then pre-creates object pools for
    /// items and effects spawned during play.
    /// </summary>
    public void onStartGame() {
        defaultAmbientColor = RenderSettings.ambientLight;

        // pool objects a scene uses to avoid allocation during gameplay

        ObjectPoolExtensions.CreatePool(broomGO);
        ObjectPoolExtensions.CreatePool(wrenchGO);
        ObjectPoolExtensions.CreatePool(smartphoneGO);
        ObjectPoolExtensions.CreatePool(vomitFootprintGO);
        ObjectPoolExtensions.CreatePool(footDustParticlesGO);
        ObjectPoolExtensions.CreatePool(waterStormWaveGO);
        ObjectPoolExtensions.CreatePool(waterRainSplashGO);
        ObjectPoolExtensions.CreatePool(terrainQuadGO);
        ObjectPoolExtensions.CreatePool(zoneMarkerGO);
        ObjectPoolExtensions.CreatePool(zoneMarkerBorderGO);
    }

    /// <summary>
    /// Rebuilds every runtime registry from the serialized containers. The lookup tables are
    /// NonSerialized and the Add calls below throw on existing keys, so each table is cleared
    /// first. DLCs are indexed before any prefab is registered, because registration resolves DLC
    /// IDs through getDLC.
    /// </summary>
    public void OnEnable() {
        colorCorrectionFilters.Clear();
        themeTagThemeContainerAssoc.Clear();
        themes.Clear();
        employeeTypePips.Clear();
        referenceableMonoBehaviours.Clear();
        fireworksObjects.Clear();
        fireworksLaunchVisualizerObjects.Clear();
        dlcIDDlcAssoc.Clear();
        defaultUnlockedScenariosGUIDs.Clear();

        prefabNameAssoc.Clear();
        scriptableObjectPrefabNameAssoc.Clear();

        referenceableScriptableObjects.Clear();
        referenceableMonoBehaviourDLCAssoc.Clear();

        serializeableMonoBehaviours.Clear();
        serializeableMonoBehaviourModAssoc.Clear();
        serializeableMonoBehaviourDLCAssoc.Clear();

        // Objects
        buildableObjects.Clear();
        decoObjects.Clear();
        structureObjects.Clear();
        shopObjects.Clear();
        attractionObjects.Clear();
        uncategorizedAttractions.Clear();
        utilityBuildingObjects.Clear();
        pathAttachmentObjects.Clear();
        productObjects.Clear();
        itemObjects.Clear();

        // SortedList.Values is a live view, so these wrappers reflect later register and
        // unregister calls without being rebuilt. The getters hand out these same instances every
        // time.
        buildableObjectsReadOnly = new ReadOnlyCollection<BuildableObject>(buildableObjects.Values);
        decoObjectsReadOnly = new ReadOnlyCollection<Deco>(decoObjects.Values);
        fireworksObjectsReadOnly = new ReadOnlyCollection<Fireworks>(fireworksObjects.Values);
        fireworksLaunchVisualizerObjectsReadOnly =
            new ReadOnlyCollection<FireworksLaunchVisualizer>(fireworksLaunchVisualizerObjects.Values);
        structureObjectsReadOnly = new ReadOnlyCollection<Structure>(structureObjects.Values);
        shopObjectsReadOnly = new ReadOnlyCollection<Shop>(shopObjects.Values);
        attractionObjectsReadOnly = new ReadOnlyCollection<Attraction>(attractionObjects.Values);
        uncategorizedAttractionsReadOnly = new ReadOnlyCollection<Attraction>(uncategorizedAttractions.Values);
        utilityBuildingObjectsReadOnly = new ReadOnlyCollection<UtilityBuilding>(utilityBuildingObjects.Values);
        pathAttachmentObjectsReadOnly = new ReadOnlyCollection<PathAttachment>(pathAttachmentObjects.Values);
        productObjectsReadOnly = new ReadOnlyCollection<Product>(productObjects.Values);
        itemObjectsReadOnly = new ReadOnlyCollection<Item>(itemObjects.Values);

        themesReadOnly = themes.AsReadOnly();
        colorCorrectionFiltersReadOnly = colorCorrectionFilters.AsReadOnly();

        // The tutorial is unlocked by default, and the loop below adds each DLC's first scenario.
        defaultUnlockedScenariosGUIDs.Add(tutorialGUID);

        // dlcs
        foreach (DLC dlc in availableDLCs) {
            // Uses indexer assignment, so a DLC ID listed twice keeps the later entry instead of
            // throwing.
            dlcIDDlcAssoc[dlc.dlcID] = dlc;
            if (!string.IsNullOrEmpty(dlc.firstScenarioGUID))
                defaultUnlockedScenariosGUIDs.Add(dlc.firstScenarioGUID);
        }

        // deprecated prefabs
        foreach (
            KeyValuePair<string, string> deprecatedPair in
            new Dictionary<string, string>(deprecatedPrefabMapping)
        ) {
            // Follows the chain from this entry's value through further mappings, so if A maps to
            // B and B maps to C, A is rewritten to map to C. The loop enumerates a copy of the
            // dictionary because it writes to the original, and writing during enumeration would
            // invalidate the enumerator.
            var deprecatedValue = deprecatedPair.Value;
            string newValue;
            while (deprecatedPrefabMapping.TryGetValue(deprecatedValue, out newValue) &&
                   newValue != deprecatedPair.Value) {
                deprecatedValue = newValue;
            }

            if (deprecatedValue != deprecatedPair.Value)
                deprecatedPrefabMapping[deprecatedPair.Key] = deprecatedValue;
        }

        // Prefab setup
        var curPrefab = 0;
        // curPrefab is cast to the Prefabs enum, so the container's order must match the enum's
        // order. The counter also advances past entries without a SerializedMonoBehaviour, which
        // keeps later entries aligned with their enum values.
        foreach (GameObject gameObject in serializablePrefabs.gameObjects) {
            if (gameObject == null) {
                // The missing entry is logged, and the rest of the list still registers.
                Debug.LogWarning("Prefab doesn't exist anymore. Rebuild prefab list!");
                continue;
            }

            var smb = gameObject.GetComponent<SerializedMonoBehaviour>();
            if (smb != null) {
                // Registration happens regardless of ownership while loadedDlc is false; loadDLC
                // later unregisters the prefabs of DLCs that are not installed.
                registerObject(smb);

                var prefab = (Prefabs) curPrefab;
                // Only entries with a SerializedMonoBehaviour get a name, so resolvePrefabName
                // returns null for the enum values of the others.
                prefabNameAssoc.Add(prefab, prefab.ToString());
            }

            ++curPrefab;
        }

        curPrefab = 0;
        // Every entry advances the counter here, including entries that are not referenceable.
        foreach (ScriptableObject scriptableObject in scriptableObjectPrefabs.scriptableObjects) {
            if (scriptableObject is ReferenceableScriptableObject) {
                registerObject(scriptableObject);

                var scriptableObjectPrefab = (ScriptableObjectPrefab) curPrefab;
                scriptableObjectPrefabNameAssoc.Add(scriptableObjectPrefab, scriptableObjectPrefab.ToString());
            }

            ++curPrefab;
        }

        // While loadedDlc is false, these register without the ownership check in
        // registerReferenceableMonoBehaviour.
        foreach (ReferenceableMonoBehaviour referenceableMonoBehaviour in referenceablePrefabs.referenceableObjects) {
            registerReferenceableMonoBehaviour(referenceableMonoBehaviour);
        }

        foreach (ColorCorrectionFilter colorFilter in defaultColorCorrectionFilters) {
            registerColorCorrectionFilter(colorFilter);
        }

        foreach (ThemeContainer theme in defaultThemes) {
            registerTheme(theme);
        }

        employeeTypePips.Add(Prefabs.Janitor, infoPipJanitor);
        employeeTypePips.Add(Prefabs.Handyman, infoPipHauler);
        employeeTypePips.Add(Prefabs.Mechanic, infoPipMechanic);
        employeeTypePips.Add(Prefabs.Security, infoPipSecurity);
        employeeTypePips.Add(Prefabs.Entertainer, infoPipEntertainer);
    }

    /// <summary>
    /// Set on the first loadDLC call and never reset in this class. Once it is set, unowned
    /// buildables stay out of the category lists and unowned referenceable behaviours are not
    /// registered at all.
    /// </summary>
    [System.NonSerialized]
    private bool loadedDlc = false;

    /// <summary>
    /// Not set in this class; callers assign it around their registrations. While it is non-null,
    /// each registered prefab is recorded as belonging to this mod, and it takes precedence over
    /// dlcContext.
    /// </summary>
    [System.NonSerialized]
    public ModManager.ModEntry modContext;

    /// <summary>
    /// Set only inside loadDLC around one bundle's prefab registrations, then cleared again.
    /// </summary>
    [System.NonSerialized]
    private DLC dlcContext;

    /// <summary>
    /// Later calls return at once. The method records every DLC campaign scenario and looks for a
    /// DLC folder. It then loads each top-level .dlc bundle in that folder. A bundle counts only if
    /// it holds a DLCBundleInfo whose ID matches an entry in availableDLCs; that DLC is marked
    /// installed, its scenarios become owned, its audio mixer is registered and its prefabs are
    /// registered under dlcContext.
    /// </summary>
    internal void loadDLC() {
        if (loadedDlc)
            return;
        loadedDlc = true;

        foreach (DLC dlc in availableDLCs) {
            foreach (string scenarioGUID in dlc.campaignScenarioGUIDs) {
                dlcCampaignScenarioGUIDs.Add(scenarioGUID);
            }
        }

        // Application.dataPath plus "/.." is the folder above the data folder, so this resolves to
        // a directory named DLC beside the data folder.
        string basePath = System.IO.Path.GetFullPath(System.IO.Path.Combine(Application.dataPath + "/..", "DLC"));
        var possibleDLCPaths = new List<string>();
        possibleDLCPaths.Add(basePath);
        string foundPath = null;

        // The candidate list holds one path; the first directory that exists is used.
        foreach (string possibleDLCPath in possibleDLCPaths) {
            Debug.Log("Looking for DLC at " + possibleDLCPath);
            if (Directory.Exists(possibleDLCPath)) {
                foundPath = possibleDLCPath;
                break;
            }
        }

        Debug.Log("Loading DLC from " + foundPath);

        // Without a folder no bundle is loaded, but pruning still runs and removes objects whose
        // DLC is not marked installed.
        if (foundPath == null) {
            unregisterReferencedOrSerializedMonoBehavioursWithoutDLCInstalled();
            return;
        }

        string[] assetBundlesPaths = Directory.GetFiles(foundPath, "*.dlc", SearchOption.TopDirectoryOnly);
        foreach (string assetBundlePath in assetBundlesPaths) {
            var assetBundle = AssetBundle.LoadFromFile(assetBundlePath);
            // A file that Unity cannot load as an asset bundle is skipped.
            if (assetBundle == null) {
                continue;
            }

            DLCBundleInfo bundleInfo = null;
            // If a bundle holds several DLCBundleInfo assets, the last one enumerated is the one
            // used.
            foreach (DLCBundleInfo bundleInfoTmp in assetBundle.LoadAllAssets<DLCBundleInfo>()) {
                bundleInfo = bundleInfoTmp;
            }

            if (bundleInfo != null) {
                DLC dlc = getDLC(bundleInfo.dlcID);
                // A bundle whose ID matches no entry in availableDLCs is loaded but otherwise
                // ignored.
                if (dlc != null) {
                    dlc.isInstalled = true;
                    // Records whether the bundle's build number equals the game's asset bundle
                    // build number. Loading continues whether or not they match.
                    dlc.isCorrectVersionInstalled =
                        BuildArtefacts.Instance.assetBundleBuildNumber == bundleInfo.buildNumber;

                    Debug.Log("Found DLC: " + dlc.dlcID + " (correct version: " + dlc.isCorrectVersionInstalled + ")");

                    foreach (string scenarioGUID in dlc.campaignScenarioGUIDs) {
                        ownedDLCCampaignScenarioGUIDs.Add(scenarioGUID);
                    }

                    SoundAssetManager.Instance.registerAudioMixer(bundleInfo.audioMixer);

                    // Registrations inside this loop pick up dlcContext, which tags each prefab
                    // with this DLC and marks blueprint associations dirty.
                    dlcContext = dlc;
                    foreach (GameObject gameObject in assetBundle.LoadAllAssets<GameObject>()) {
                        SerializedMonoBehaviour smb = gameObject.GetComponent<SerializedMonoBehaviour>();
                        if (smb != null) {
                            registerSerializedMonoBehaviour(smb);
                        }
                    }

                    dlcContext = null;
                }
            }
        }

        // Runs after all bundles are processed, so objects of any DLC found in a bundle are kept.
        unregisterReferencedOrSerializedMonoBehavioursWithoutDLCInstalled();
    }

    /// <summary>
    /// Removes buildable objects and referenceable behaviours whose DLC is not installed. Objects
    /// with DLC_ID.NONE always count as installed and stay.
    /// </summary>
    public void unregisterReferencedOrSerializedMonoBehavioursWithoutDLCInstalled() {
        // Walks backwards by index because each unregister call removes from buildableObjects,
        // which shifts the later indices and would break a forward loop.
        for (int i = buildableObjects.Count - 1; i >= 0; --i) {
            BuildableObject buildableObject = buildableObjects.Values[i];
            if (!isDLCInstalled(buildableObject.dlcID)) {
                unregisterSerializedMonoBehaviour(buildableObject);
            }
        }

        // Names are collected first and removed afterwards, because removing from a dictionary
        // while enumerating it invalidates the enumerator.
        var referenceableMonoBehavioursToRemove = new List<string>();
        foreach (KeyValuePair<string, ReferenceableMonoBehaviour> referenceableMonoBehaviour in referenceableMonoBehaviours) {
            if (!isDLCInstalled(referenceableMonoBehaviour.Value.dlcID)) {
                referenceableMonoBehavioursToRemove.Add(referenceableMonoBehaviour.Key);
            }
        }

        foreach (string referenceName in referenceableMonoBehavioursToRemove) {
            unregisterReferenceableMonoBehaviour(referenceName);
        }
    }

    /// <summary>
    /// Finds the entry in serializablePrefabs with this reference name and registers it again,
    /// which replaces any existing entry under that name. For a tracked ride it also registers the
    /// prefab of each special segment the ride uses. The method stops at the first match, and a
    /// name that matches nothing does nothing.
    /// </summary>
    internal void temporaryUnlock(string referenceName) {
        foreach (GameObject gameObject in serializablePrefabs.gameObjects) {
            var smb = gameObject.GetComponent<SerializedMonoBehaviour>();
            if (smb != null && smb.getReferenceName() == referenceName) {
                registerObject(smb);
                var track = smb as TrackedRide;
                if (track != null) {
                    foreach (SpecialSegmentSettings segmentSettings in specialSegments) {
                        if (track.specialSegments.hasSpecialSegment(segmentSettings)) {
                            registerObject(segmentSettings.segmentPrefab);
                        }
                    }
                }

                break;
            }
        }
    }

    /// <summary>
    /// Dispatches by runtime type; an object of any other type is ignored without a message.
    /// </summary>
    public void registerObject(Object obj) {
        if (obj is SerializedMonoBehaviour) {
            registerSerializedMonoBehaviour((SerializedMonoBehaviour) obj);
        }
        else if (obj is ReferenceableScriptableObject) {
            registerReferenceableScriptableObject((ReferenceableScriptableObject) obj);
        }
    }

    /// <summary>
    /// Creates the per-ride list on first use. SortedList.Add throws if this ride already has an
    /// instantiator with the same reference name.
    /// </summary>
    public void registerCoasterCarInstantiator(string vehicleRideReferenceName,
        CoasterCarInstantiator coasterCarInstantiator) {
        SortedList<string, CoasterCarInstantiator> coasterCarInstantiatorSortedList = null;
        if (!vehicleRideCoasterCarInstantiatorsAssoc.TryGetValue(vehicleRideReferenceName,
            out coasterCarInstantiatorSortedList)) {
            coasterCarInstantiatorSortedList = new SortedList<string, CoasterCarInstantiator>();
            vehicleRideCoasterCarInstantiatorsAssoc.Add(vehicleRideReferenceName, coasterCarInstantiatorSortedList);
        }

        coasterCarInstantiatorSortedList.Add(coasterCarInstantiator.getReferenceName(), coasterCarInstantiator);
    }

    /// <summary>
    /// This is a lazy iterator, so the prefab lookup runs on the first MoveNext rather than at the
    /// call. It yields the ride prefab's own carTypes first, then the registered extras in
    /// reference-name order. The name must resolve to a VehicleRide prefab, because the lookup
    /// result is dereferenced without a null check.
    /// </summary>
    public IEnumerable<CoasterCarInstantiator> getCoasterCarInstantiatorsFor(string vehicleRideReferenceName) {
        VehicleRide vehicleRidePrefab = getPrefab<VehicleRide>(vehicleRideReferenceName);

        foreach (CoasterCarInstantiator coasterCarInstantiator in vehicleRidePrefab.carTypes) {
            yield return coasterCarInstantiator;
        }

        SortedList<string, CoasterCarInstantiator> coasterCarInstantiatorSortedList = null;
        if (vehicleRideCoasterCarInstantiatorsAssoc.TryGetValue(vehicleRideReferenceName,
            out coasterCarInstantiatorSortedList)) {
            foreach (CoasterCarInstantiator coasterCarInstantiator in coasterCarInstantiatorSortedList.Values) {
                yield return coasterCarInstantiator;
            }
        }
    }

    /// <summary>
    /// Registering a name that is already present first fully unregisters the old prefab, so no
    /// entries for it remain in the category lists. The new prefab then enters the main registry,
    /// its mod or DLC association, and each category list its type matches. A null reference name
    /// is logged and nothing is registered.
    /// </summary>
    private void registerSerializedMonoBehaviour(SerializedMonoBehaviour smb) {
        var referenceName = smb.getReferenceName();
        if (referenceName == null) {
            Debug.LogError("Can't register object " + smb.name + ": referenceName is null");
            return;
        }

        if (serializeableMonoBehaviours.ContainsKey(referenceName)) {
            unregisterSerializedMonoBehaviour(referenceName);
        }

        serializeableMonoBehaviours.Add(referenceName, smb);

        // A mod context takes precedence over a DLC context. Either one marks the blueprint type
        // associations dirty.
        if (modContext != null) {
            serializeableMonoBehaviourModAssoc.Add(referenceName, modContext);
            BlueprintManager.Instance.setTypeBlueprintFileAssocDirtyDirty();
        }
        else if (dlcContext != null) {
            serializeableMonoBehaviourDLCAssoc.Add(referenceName, dlcContext);
            BlueprintManager.Instance.setTypeBlueprintFileAssocDirtyDirty();
        }

        if (smb is BuildableObject) {
            // After loadDLC, an unowned buildable stays in the main registry, so getPrefab still
            // finds it, but the early return keeps it out of every category list below.
            if (loadedDlc && !(smb is BuildableObject && ((BuildableObject) smb).isOwned())) {
                return;
            }

            BuildableObject buildable = smb as BuildableObject;
            buildableObjects.Add(buildable.getReferenceName(), buildable);

            // Prefabs that declare a DLC get their association from dlcID here when no bundle is
            // being loaded; prefabs loaded from a bundle got it from dlcContext above.
            if (dlcContext == null && buildable.dlcID != DLC_ID.NONE) {
                serializeableMonoBehaviourDLCAssoc.Add(referenceName, getDLC(buildable.dlcID));
            }
        }

        if (smb is Deco) {
            decoObjects.Add(smb.getReferenceName(), (Deco) smb);
        }

        if (smb is Structure) {
            structureObjects.Add(smb.getReferenceName(), (Structure) smb);
        }

        if (smb is Shop) {
            shopObjects.Add(smb.getReferenceName(), (Shop) smb);
        }

        if (smb is Attraction) {
            Attraction attraction = (Attraction) smb;
            attractionObjects.Add(smb.getReferenceName(), attraction);

            // For example, the tag "Attractions/Coasters/Wooden" starts with
            // "Attractions/Coasters" and counts as categorized, while "Attractions/Other" matches
            // no prefix and goes to uncategorizedAttractions. An attraction that reports
            // isUncategorized goes there without its tag being checked.
            var isUncategorizedAttraction = true;
            if (!attraction.isUncategorized()) {
                string attractionCategoryTag = attraction.getCategoryTag();
                foreach (string attractionCategory in attractionCategoryTags) {
                    if (attractionCategoryTag.StartsWith(attractionCategory,
                        StringComparison.OrdinalIgnoreCase)) {
                        isUncategorizedAttraction = false;
                        break;
                    }
                }
            }

            if (isUncategorizedAttraction) {
                uncategorizedAttractions.Add(smb.getReferenceName(), attraction);
            }
        }

        if (smb is UtilityBuilding) {
            utilityBuildingObjects.Add(smb.getReferenceName(), (UtilityBuilding) smb);
        }

        if (smb is PathAttachment) {
            pathAttachmentObjects.Add(smb.getReferenceName(), (PathAttachment) smb);
        }

        if (smb is Product) {
            productObjects.Add(smb.getReferenceName(), (Product) smb);
        }

        if (smb is Item) {
            itemObjects.Add(smb.getReferenceName(), (Item) smb);
        }
    }

    /// <summary>
    /// Follows the same replace-on-duplicate rule as prefab registration. A null reference name is
    /// logged and the object is not registered.
    /// </summary>
    private void registerReferenceableScriptableObject(
        ReferenceableScriptableObject referenceableScriptableObject
    ) {
        var referenceName = referenceableScriptableObject.getReferenceName();
        if (referenceName == null) {
            Debug.LogError("Can't register object " + referenceableScriptableObject.name + ": referenceName is null");
            return;
        }

        if (referenceableScriptableObjects.ContainsKey(referenceName)) {
            unregisterReferenceableScriptableObject(referenceName);
        }

        referenceableScriptableObjects.Add(referenceName, referenceableScriptableObject);
    }

    /// <summary>
    /// Dispatches by runtime type like registerObject; an object of any other type is ignored.
    /// </summary>
    public void unregisterObject(Object obj) {
        if (obj is SerializedMonoBehaviour) {
            unregisterSerializedMonoBehaviour((SerializedMonoBehaviour) obj);
        }
        else if (obj is ReferenceableScriptableObject) {
            unregisterReferenceableScriptableObject((ReferenceableScriptableObject) obj);
        }
    }

    /// <summary>
    /// The indexer throws KeyNotFoundException for a name that is not registered, so the caller in
    /// this class checks ContainsKey first.
    /// </summary>
    private void unregisterSerializedMonoBehaviour(string referenceName) {
        unregisterSerializedMonoBehaviour(serializeableMonoBehaviours[referenceName]);
    }

    /// <summary>
    /// Removes entries by the prefab's own reference name. Whatever is registered under that name
    /// is dropped from the main registry, from both associations and from each category list the
    /// passed prefab's type matches.
    /// </summary>
    private void unregisterSerializedMonoBehaviour(SerializedMonoBehaviour smb) {
        if (smb == null)
            return;

        var referenceName = smb.getReferenceName();
        serializeableMonoBehaviours.Remove(referenceName);
        serializeableMonoBehaviourModAssoc.Remove(referenceName);
        serializeableMonoBehaviourDLCAssoc.Remove(referenceName);

        if (smb is BuildableObject) {
            buildableObjects.Remove(smb.getReferenceName());
        }

        if (smb is Deco) {
            decoObjects.Remove(smb.getReferenceName());
        }

        if (smb is Structure) {
            structureObjects.Remove(smb.getReferenceName());
        }

        if (smb is Shop) {
            shopObjects.Remove(smb.getReferenceName());
        }

        // An attraction is removed from both attraction lists; Remove on an absent name simply
        // returns false.
        if (smb is Attraction) {
            attractionObjects.Remove(smb.getReferenceName());
            uncategorizedAttractions.Remove(smb.getReferenceName());
        }

        if (smb is UtilityBuilding) {
            utilityBuildingObjects.Remove(smb.getReferenceName());
        }

        if (smb is PathAttachment) {
            pathAttachmentObjects.Remove(smb.getReferenceName());
        }

        if (smb is Product) {
            productObjects.Remove(smb.getReferenceName());
        }

        if (smb is Item) {
            itemObjects.Remove(smb.getReferenceName());
        }
    }

    /// <summary>
    /// The indexer throws KeyNotFoundException for a name that is not registered, so the caller in
    /// this class checks ContainsKey first.
    /// </summary>
    private void unregisterReferenceableScriptableObject(string referenceName) {
        unregisterReferenceableScriptableObject(referenceableScriptableObjects[referenceName]);
    }

    private void unregisterReferenceableScriptableObject(
        ReferenceableScriptableObject referenceableScriptableObject
    ) {
        if (referenceableScriptableObject == null)
            return;

        referenceableScriptableObjects.Remove(referenceableScriptableObject.getReferenceName());
        referenceableMonoBehaviourDLCAssoc.Remove(referenceableScriptableObject.getReferenceName());

        // An instantiator is also dropped from every ride's list of extra cars, so
        // getCoasterCarInstantiatorsFor no longer yields it.
        var coasterCarInstantiator = referenceableScriptableObject as CoasterCarInstantiator;
        if (coasterCarInstantiator != null) {
            foreach (SortedList<string, CoasterCarInstantiator> coasterCarInstantiatorSortedList in
                vehicleRideCoasterCarInstantiatorsAssoc.Values) {
                coasterCarInstantiatorSortedList.Remove(coasterCarInstantiator.getReferenceName());
            }
        }
    }

    /// <summary>
    /// Returns null for a null prefab or for one registered without a mod context.
    /// </summary>
    public ModManager.ModEntry getModForSerializedMonoBehaviour(SerializedMonoBehaviour smb) {
        if (smb == null)
            return null;

        ModManager.ModEntry modEntry;
        serializeableMonoBehaviourModAssoc.TryGetValue(smb.getReferenceName(), out modEntry);
        return modEntry;
    }

    /// <summary>
    /// Returns null for a null prefab or for one with no DLC association.
    /// </summary>
    internal DLC getDLCForSerializedMonoBehaviour(SerializedMonoBehaviour smb) {
        if (smb == null)
            return null;

        DLC dlc;
        serializeableMonoBehaviourDLCAssoc.TryGetValue(smb.getReferenceName(), out dlc);
        return dlc;
    }

    /// <summary>
    /// Returns the filter whose identifier matches exactly. A null or unmatched identifier falls
    /// back to the first registered filter, and the result is null only when no filter is
    /// registered.
    /// </summary>
    public ColorCorrectionFilter getColorCorrectionFilter(string identifier) {
        if (colorCorrectionFilters.Count <= 0) return null;

        if (identifier != null) {
            foreach (ColorCorrectionFilter colorCorrectionFilter in colorCorrectionFilters) {
                if (colorCorrectionFilter.identifier == identifier) {
                    return colorCorrectionFilter;
                }
            }
        }

        return colorCorrectionFilters[0];
    }

    /// <summary>
    /// Registers a ReferenceableMonoBehaviour to the asset manager. If there is already a registered reference
    /// behaviour with the same referenceName, it will be unregistered.
    /// </summary>
    /// <param name="referenceableMonoBehaviour">The behaviour to register.</param>
    public void registerReferenceableMonoBehaviour(
        ReferenceableMonoBehaviour referenceableMonoBehaviour
    ) {
        var referenceName = referenceableMonoBehaviour.getReferenceName();
        if (referenceName == null) {
            Debug.LogError("Can't register referencable behaviour " + referenceableMonoBehaviour.name +
                           ": referenceName is null");
            return;
        }

        // Unlike prefab registration, an unowned behaviour is not registered at all once loadDLC
        // has run.
        if (loadedDlc && !referenceableMonoBehaviour.isOwned()) {
            return;
        }

        // Records the DLC of a behaviour that declares one, but only when no bundle is being
        // loaded.
        if (dlcContext == null && referenceableMonoBehaviour.dlcID != DLC_ID.NONE) {
            referenceableMonoBehaviourDLCAssoc.Add(referenceName,
                getDLC(referenceableMonoBehaviour.dlcID));
        }

        if (referenceableMonoBehaviours.ContainsKey(referenceName)) {
            unregisterReferenceableMonoBehaviour(referenceName);
        }

        referenceableMonoBehaviours.Add(referenceName, referenceableMonoBehaviour);

        if (referenceableMonoBehaviour is Fireworks) {
            fireworksObjects.Add(referenceableMonoBehaviour.getReferenceName(),
                (Fireworks) referenceableMonoBehaviour);
        }

        if (referenceableMonoBehaviour is FireworksLaunchVisualizer) {
            fireworksLaunchVisualizerObjects.Add(referenceableMonoBehaviour.getReferenceName(),
                (FireworksLaunchVisualizer) referenceableMonoBehaviour);
        }
    }

    /// <summary>
    /// The indexer throws for an unknown name, so the caller in this class checks ContainsKey
    /// first.
    /// </summary>
    private void unregisterReferenceableMonoBehaviour(string referenceName) {
        unregisterReferenceableMonoBehaviour(referenceableMonoBehaviours[referenceName]);
    }

    private void unregisterReferenceableMonoBehaviour(ReferenceableMonoBehaviour referenceableMonoBehaviour) {
        if (referenceableMonoBehaviour == null)
            return;
        referenceableMonoBehaviours.Remove(referenceableMonoBehaviour.getReferenceName());

        if (referenceableMonoBehaviour is Fireworks) {
            fireworksObjects.Remove(referenceableMonoBehaviour.getReferenceName());
        }

        if (referenceableMonoBehaviour is FireworksLaunchVisualizer) {
            fireworksLaunchVisualizerObjects.Remove(referenceableMonoBehaviour.getReferenceName());
        }
    }

    /// <summary>
    /// A filter whose identifier is already present replaces the old one, and the new filter goes
    /// to the end of the list. The loop enumerates a copy because it removes from the list. A null
    /// identifier is logged and rejected.
    /// </summary>
    public void registerColorCorrectionFilter(ColorCorrectionFilter colorCorrectionFilter) {
        if (colorCorrectionFilter.identifier == null) {
            Debug.LogError("Can't register color correction filter - identifier property is null.");
            return;
        }

        foreach (ColorCorrectionFilter tmpList in colorCorrectionFilters.ToArray()) {
            if (tmpList.identifier == colorCorrectionFilter.identifier) {
                unregisterColorCorrectionFilter(tmpList);
            }
        }

        colorCorrectionFilters.Add(colorCorrectionFilter);
    }

    /// <summary>
    /// Resolves the filter through getColorCorrectionFilter, with its fallback, and removes
    /// whatever that returns.
    /// </summary>
    public void unregisterColorCorrectionFilter(string identifier) {
        unregisterColorCorrectionFilter(getColorCorrectionFilter(identifier));
    }

    /// <summary>
    /// List.Remove drops the first occurrence and does nothing for a filter that is not present.
    /// </summary>
    public void unregisterColorCorrectionFilter(ColorCorrectionFilter colorCorrectionFilter) {
        colorCorrectionFilters.Remove(colorCorrectionFilter);
    }

    /// <summary>
    /// Returns null when no theme has this tag. The tag must not be null, because Dictionary
    /// rejects null keys.
    /// </summary>
    public ThemeContainer getTheme(string themeTag) {
        ThemeContainer theme;
        if (themeTagThemeContainerAssoc.TryGetValue(themeTag, out theme)) {
            return theme;
        }

        return null;
    }

    /// <summary>
    /// Unlike the other registries, a duplicate tag is logged and rejected rather than replacing
    /// the existing theme.
    /// </summary>
    public void registerTheme(ThemeContainer theme) {
        if (theme == null) {
            Debug.LogError("Can't register theme - is null");
            return;
        }

        if (themeTagThemeContainerAssoc.ContainsKey(theme.themeTag)) {
            Debug.LogError("Can't register theme - a theme with tag " + theme.themeTag + " already exists.");
            return;
        }

        themes.Add(theme);
        themeTagThemeContainerAssoc.Add(theme.themeTag, theme);
    }

    /// <summary>
    /// The tag entry is removed only when this theme instance was in the list, so passing a
    /// different theme with the same tag leaves the registered one intact.
    /// </summary>
    public void unregisterTheme(ThemeContainer theme) {
        if (themes.Remove(theme)) {
            themeTagThemeContainerAssoc.Remove(theme.themeTag);
        }
    }

    /// <summary>
    /// Returns null for an enum value whose container entry had no SerializedMonoBehaviour.
    /// </summary>
    public string resolvePrefabName(Prefabs prefab) {
        string prefabName;
        prefabNameAssoc.TryGetValue(prefab, out prefabName);
        return prefabName;
    }

    public string resolveScriptableObjectName(ScriptableObjectPrefab scriptableObjectPrefab) {
        string scriptableObjectName;
        scriptableObjectPrefabNameAssoc.TryGetValue(scriptableObjectPrefab, out scriptableObjectName);
        return scriptableObjectName;
    }

    /// <summary>
    /// Tries a direct lookup first and consults the deprecated table only for names that are not
    /// registered; one hop is enough because OnEnable flattened the chains. For example, if
    /// "RideEntrance" is not registered, it maps to "AttractionEntrance", a warning is logged, and
    /// that prefab is returned, or null if it is absent too.
    /// </summary>
    public SerializedMonoBehaviour getPrefab(string prefabName) {
        if (prefabName == null)
            return null;

        SerializedMonoBehaviour prefab;
        if (!serializeableMonoBehaviours.TryGetValue(prefabName, out prefab)) {
            string deprecatedPrefab;
            if (!deprecatedPrefabMapping.TryGetValue(prefabName, out deprecatedPrefab)) {
                return null;
            }

            Debug.LogWarning("Deprecated prefab " + prefabName + " - using " + deprecatedPrefab);
            prefabName = deprecatedPrefab;
            serializeableMonoBehaviours.TryGetValue(prefabName, out prefab);
        }

        return prefab;
    }

    /// <summary>
    /// Returns null when the name is unknown or the prefab is not a T.
    /// </summary>
    public T getPrefab<T>(string prefabName) where T : SerializedMonoBehaviour {
        return getPrefab(prefabName) as T;
    }

    public SerializedMonoBehaviour getPrefab(Prefabs prefab) {
        return getPrefab(resolvePrefabName(prefab));
    }

    public T getPrefab<T>(Prefabs prefab) where T : SerializedMonoBehaviour {
        return getPrefab(prefab) as T;
    }

    /// <summary>
    /// Resolves the enum to its name first; an unmapped value gives null.
    /// </summary>
    public T getReferenceableScriptableObject<T>(ScriptableObjectPrefab scriptableObjectPrefab)
        where T : ReferenceableScriptableObject {
        return getReferenceableScriptableObject<T>(resolveScriptableObjectName(scriptableObjectPrefab));
    }

    public T getReferenceableScriptableObject<T>(string scriptableObjectPrefabName)
        where T : ReferenceableScriptableObject {
        if (scriptableObjectPrefabName == null)
            return null;

        ReferenceableScriptableObject scriptableObject;
        referenceableScriptableObjects.TryGetValue(scriptableObjectPrefabName, out scriptableObject);
        return scriptableObject as T;
    }

    public T getReferenceableMonoBehaviour<T>(string referenceableMonoBehaviourName)
        where T : ReferenceableMonoBehaviour {
        if (referenceableMonoBehaviourName == null)
            return null;

        ReferenceableMonoBehaviour referenceableMonoBehaviour;
        referenceableMonoBehaviours.TryGetValue(referenceableMonoBehaviourName, out referenceableMonoBehaviour);
        return referenceableMonoBehaviour as T;
    }

    /// <summary>
    /// Spawns the prefab at the origin with identity rotation.
    /// </summary>
    public T instantiatePrefab<T>(Prefabs prefab) where T : SerializedMonoBehaviour {
        return instantiatePrefab<T>(prefab, Vector3.zero, Quaternion.identity);
    }

    /// <summary>
    /// Returns null without instantiating anything when the enum value has no name.
    /// </summary>
    public T instantiatePrefab<T>(Prefabs prefab, Vector3 position, Quaternion rotation)
        where T : SerializedMonoBehaviour {
        var prefabName = resolvePrefabName(prefab);

        if (prefabName != null)
            return instantiatePrefab<T>(prefabName, position, rotation);

        return null;
    }

    public T instantiatePrefab<T>(string prefabName) where T : SerializedMonoBehaviour {
        return instantiatePrefab<T>(prefabName, Vector3.zero, Quaternion.identity);
    }

    /// <summary>
    /// Unlike getPrefab&lt;T&gt;, the cast here throws when the prefab is not a T. Unity's
    /// Object.Instantiate throws when the name resolves to no prefab.
    /// </summary>
    public T instantiatePrefab<T>(string prefabName, Vector3 position, Quaternion rotation)
        where T : SerializedMonoBehaviour {
        return (T) Object.Instantiate(getPrefab(prefabName), position, rotation);
    }

    /// <summary>
    /// Built in OnEnable over the live lists, so the getters below return the same wrappers every
    /// time and never copy.
    /// </summary>
    private ReadOnlyCollection<BuildableObject> buildableObjectsReadOnly;
    private ReadOnlyCollection<Deco> decoObjectsReadOnly;
    private ReadOnlyCollection<Structure> structureObjectsReadOnly;
    private ReadOnlyCollection<Shop> shopObjectsReadOnly;
    private ReadOnlyCollection<Attraction> attractionObjectsReadOnly;
    private ReadOnlyCollection<UtilityBuilding> utilityBuildingObjectsReadOnly;
    private ReadOnlyCollection<PathAttachment> pathAttachmentObjectsReadOnly;
    private ReadOnlyCollection<Product> productObjectsReadOnly;
    private ReadOnlyCollection<Item> itemObjectsReadOnly;
    private ReadOnlyCollection<Attraction> uncategorizedAttractionsReadOnly;
    private ReadOnlyCollection<Fireworks> fireworksObjectsReadOnly;
    private ReadOnlyCollection<FireworksLaunchVisualizer> fireworksLaunchVisualizerObjectsReadOnly;
    private ReadOnlyCollection<ThemeContainer> themesReadOnly;
    private ReadOnlyCollection<ColorCorrectionFilter> colorCorrectionFiltersReadOnly;

    /// <summary>
    /// Once loadDLC has run, unowned buildables are missing here even though getPrefab still finds
    /// them.
    /// </summary>
    public ReadOnlyCollection<BuildableObject> getBuildableObjects() {
        return buildableObjectsReadOnly;
    }

    public ReadOnlyCollection<Deco> getDecoObjects() {
        return decoObjectsReadOnly;
    }

    public ReadOnlyCollection<Structure> getStructureObjects() {
        return structureObjectsReadOnly;
    }

    public ReadOnlyCollection<Shop> getShopObjects() {
        return shopObjectsReadOnly;
    }

    public ReadOnlyCollection<Attraction> getAttractionObjects() {
        return attractionObjectsReadOnly;
    }

    /// <summary>
    /// Holds a subset of getAttractionObjects: only the attractions that failed the category-prefix
    /// check.
    /// </summary>
    public ReadOnlyCollection<Attraction> getUncategorizedAttractions() {
        return uncategorizedAttractionsReadOnly;
    }

    public ReadOnlyCollection<UtilityBuilding> getUtilityBuildingObjects() {
        return utilityBuildingObjectsReadOnly;
    }

    public ReadOnlyCollection<PathAttachment> getPathAttachmentObjects() {
        return pathAttachmentObjectsReadOnly;
    }

    public ReadOnlyCollection<Product> getProductObjects() {
        return productObjectsReadOnly;
    }

    public ReadOnlyCollection<Item> getItemObjects() {
        return itemObjectsReadOnly;
    }

    public ReadOnlyCollection<Fireworks> getFireworksObjects() {
        return fireworksObjectsReadOnly;
    }

    public ReadOnlyCollection<FireworksLaunchVisualizer> getFireworksLaunchVisualizerObjects() {
        return fireworksLaunchVisualizerObjectsReadOnly;
    }

    /// <summary>
    /// Wraps the live list, so its order follows registration, and a replaced filter moves to the
    /// end.
    /// </summary>
    public ReadOnlyCollection<ColorCorrectionFilter> getColorCorrectionFilters() {
        return colorCorrectionFiltersReadOnly;
    }

    public ReadOnlyCollection<ThemeContainer> getThemes() {
        return themesReadOnly;
    }

    /// <summary>
    /// Returns null for an ID that no entry in availableDLCs carries.
    /// </summary>
    internal DLC getDLC(DLC_ID dlcID) {
        DLC dlc = null;
        dlcIDDlcAssoc.TryGetValue(dlcID, out dlc);
        return dlc;
    }

    /// <summary>
    /// Scans availableDLCs linearly by internal name; the first match wins, and the result is null
    /// if none matches.
    /// </summary>
    internal DLC getDLC(string internalName) {
        foreach (DLC dlc in availableDLCs) {
            if (dlc.dlcNameInternal == internalName) {
                return dlc;
            }
        }

        return null;
    }

    /// <summary>
    /// DLC_ID.NONE means the object belongs to no DLC, so it always counts as installed.
    /// </summary>
    internal bool isDLCInstalled(DLC_ID dlcID) {
        if (dlcID == DLC_ID.NONE)
            return true;

        // An ID with no matching DLC entry counts as not installed.
        var dlc = getDLC(dlcID);
        return dlc != null && dlc.isInstalled;
    }

    /// <summary>
    /// An out-of-range index, for example -1 or fonts.Length, falls back to the first font.
    /// </summary>
    public FontContainer getFont(int index) {
        if (index >= 0 && index < AssetManager.Instance.fonts.Length) {
            return AssetManager.Instance.fonts[index];
        }

        return AssetManager.Instance.fonts[0];
    }

    /// <summary>
    /// A scenario is owned unless it belongs to a DLC campaign whose bundle loadDLC did not find.
    /// Before loadDLC both sets are empty, so every GUID counts as owned.
    /// </summary>
    internal bool isOwnedScenario(string guid) {
        return !dlcCampaignScenarioGUIDs.Contains(guid) || ownedDLCCampaignScenarioGUIDs.Contains(guid);
    }

    internal bool isDLCCampaignScenario(string guid) {
        return dlcCampaignScenarioGUIDs.Contains(guid);
    }

    /// <summary>
    /// True for the tutorial and for each DLC's first scenario, as collected in OnEnable.
    /// </summary>
    public bool isScenarioUnlockedByDefault(string guid) {
        return defaultUnlockedScenariosGUIDs.Contains(guid);
    }

    /// <summary>
    /// Compares the Unity object name exactly and case-sensitively; returns the first match, or
    /// null if none matches.
    /// </summary>
    public SpecialSegmentSettings getSpecialSegmentSettings(string specialSegmentSettingsName) {
        foreach (SpecialSegmentSettings settings in specialSegments) {
            if (settings.name.Equals(specialSegmentSettingsName)) {
                return settings;
            }
        }

        return null;
    }

    /// <summary>
    /// This is a lazy iterator. It yields theme display names; the object names of terrain types,
    /// color filters, path, queue and employee path styles, and water body types; then each
    /// campaign savegame's scenario description. The campaign cache is refreshed only when
    /// enumeration reaches that last part, so a caller that stops early skips the refresh.
    /// </summary>
    public IEnumerable<object> extractString() {
        foreach (ThemeContainer theme in themes) {
            yield return theme.displayName;
        }

        foreach (TerrainType terrainType in terrainTypes) {
            yield return terrainType.name;
        }

        foreach (ColorCorrectionFilter colorCorrectionFilter in colorCorrectionFilters) {
            yield return colorCorrectionFilter.name;
        }

        foreach (PathStyle pathStyle in pathStyles.pathStyles) {
            yield return pathStyle.name;
        }

        foreach (PathStyle queueStyle in queueStyles.pathStyles) {
            yield return queueStyle.name;
        }

        foreach (PathStyle employeePathStyle in employeePathStyles.pathStyles) {
            yield return employeePathStyle.name;
        }

        foreach (WaterBodyType waterBodyType in waterBodyTypes) {
            yield return waterBodyType.name;
        }

        SavegameManager.Campaign.updateCache();
        foreach (SavegameFile savegameFile in SavegameManager.Campaign.getFiles()) {
            yield return savegameFile.savegameHeader.scenario.description;
        }
    }

    /// <summary>
    /// Indices inside the palette return its fixed colors. Beyond it, a System.Random seeded with
    /// the index generates the color, so the same index yields the same color on every call. A
    /// negative index passes the check, reaches the array access and throws.
    /// </summary>
    public Color getDistinctColor(int colorIndex) {
        if (colorIndex >= distinctColors.Length) {
            var rand = new System.Random(colorIndex);
            return new Color(rand.NextFloat(0f, 1f), rand.NextFloat(0f, 1f), rand.NextFloat(0f, 1f));
        }

        return distinctColors[colorIndex];
    }
}
