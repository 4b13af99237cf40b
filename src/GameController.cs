/*
 * Runs a park for the scene. Awake sets the static Instance and Start begins a default park. Each
 * frame, Update handles hotkeys, game speed, click picking and drag-deleting. Serializable objects
 * are tracked in a list, a set and an id map; saving walks them to write a header line plus one
 * JSON line per object, optionally gzip-compressed, through a temp file. Loading is a coroutine
 * that needs an empty registry: it reads, activates, initializes and upgrades objects, yields
 * whenever the frame budget is spent, then drains deferred work queues. Mouse tools form a stack
 * whose top entry is active; input and camera locks are counters; static cleanup runs on unload
 * and destroy.
 */
using Parkitect.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Steamworks;
using ICSharpCode.SharpZipLib.GZip;
using MiniJSON;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;

public class GameController : MonoBehaviour
{
    /// <summary>
    /// Written into every save header; when a loaded header carries a lower value,
    /// loadGameCoroutine calls upgradeSavegame on every loaded object.
    /// </summary>
    public const int savegameVersion = 55;
    public const int lastCompatibleSavegameVersion = 0;

    /// <summary>
    /// Stored in each savegame header together with versionName.
    /// </summary>
    public const int gameVersion = 167;
    public const string versionName = "Version 1.9d";

    public const string buildChallengeName = "March 2024 Challenge";

    /// <summary>
    /// Default file for the parameterless saveGame outside the scenario editor; its .txt extension
    /// means it is written uncompressed, since only .park and .scenario files are gzipped.
    /// </summary>
    public const string filename = "savegame.txt";
    /// <summary>
    /// Default file in the scenario editor; the .scenario extension makes saveGame gzip-compress
    /// it.
    /// </summary>
    public const string scenarioFilename = "savegame.scenario";

    public const string contactMailAddress = "contact@game-studio.example";

    /// <summary>
    /// Per-frame time budget in seconds (1/15 s, about 66.7 ms); loadGameCoroutine and the
    /// deferred-queue runners yield a frame once it is exceeded.
    /// </summary>
    private const float MAX_TIME_PER_FRAME = 0.06666667f;

    /// <summary>
    /// Assigned in Awake; a second instance logs an error but still replaces the reference.
    /// </summary>
    public static GameController Instance;

    public LightRig lightRig;
    public GameObject parkGO;

    /// <summary>
    /// Relative folders are resolved through FilePaths.getFolderPath, while the built-in folders
    /// below sit under Unity's StreamingAssets folder.
    /// </summary>
    public static string savegamesPathRelative => "Saves/Savegames/";
    public static string savegamesPath => FilePaths.getFolderPath(savegamesPathRelative);

    public static string scenariosPathRelative => "Saves/Scenarios/";
    public static string scenariosPath => FilePaths.getFolderPath(scenariosPathRelative);

    public static string blueprintsPathRelative => "Saves/Blueprints/";
    public static string blueprintsPath => FilePaths.getFolderPath(blueprintsPathRelative);

    public static string customMusicPathRelative => "My Music/";
    public static string customMusicPath => FilePaths.getFolderPath(customMusicPathRelative);

    public static string imagesPathRelative => "My Images/";
    public static string imagesPath => FilePaths.getFolderPath(imagesPathRelative);

    public static string modsPathRelative => "Mods/";
    public static string modsPath => FilePaths.getFolderPath(modsPathRelative);

    public static string builtInSavegamesPath => System.IO.Path.Combine(Application.streamingAssetsPath, "Savegames");
    public static string builtInScenariosPath => System.IO.Path.Combine(Application.streamingAssetsPath, "Scenarios");
    public static string builtInBuildChallengesPath => System.IO.Path.Combine(Application.streamingAssetsPath, "BuildChallenges");
    public static string builtInCampaignPath => System.IO.Path.Combine(Application.streamingAssetsPath, "Campaign");
    public static string builtInBlueprintsPath => System.IO.Path.Combine(Application.streamingAssetsPath, "Blueprints");

    /// <summary>
    /// Builds a new array on each access, with the user's blueprint folder listed before the
    /// built-in one.
    /// </summary>
    public static string[] allBlueprintsPaths => new[] {blueprintsPath, builtInBlueprintsPath};
    
    /// <summary>
    /// Only these three folders are moved by setupRequiredDirectories; scenarios, music and images
    /// are not part of that move.
    /// </summary>
    public static string[] allRelativePaths => new[]
    {
        savegamesPathRelative,
        blueprintsPathRelative,
        modsPathRelative
    };

    public bool isInScenarioEditor { get; set; }
    public bool modsBlocked { get; set; }
    public bool isCampaignScenario { get; set; }

    /// <summary>
    /// Runs from 0 to 1: reading the file fills 0 to 0.2 and initializing objects fills 0.2 to 1.
    /// </summary>
    public float loadingProgress { get; private set; }

    public Parkitect.UI.TimeSpeedControlButton[] timeSpeedControlButtons;

    public Lutify.Lutify rainImageEffect;

    /// <summary>
    /// Set by loadGameFromFile when the path is to be remembered, cleared for stream loads, and
    /// overwritten by saveGame when rememberAsCurrentlyLoadedSavegame is true.
    /// </summary>
    public string loadedSavegamePath { get; private set; }
    public bool isLoadedFromFile { get; private set; }

    public bool isPlayingPark { get; set; }
    
    public bool loadingHasBeenCompleted { get; set; }

    public CameraController cameraController { get; set; }

    public TerrainGridProjector terrainGridProjector { get; private set; }
    public TerrainGridBuilderProjector terrainGridBuilderProjector { get; private set; }


    private static NumberFormatInfo __currencyFormat;

    /// <summary>
    /// Built lazily from a fresh en-US culture, so changing the pattern below does not touch shared
    /// culture data; pattern 1 formats negative amounts as "-$n".
    /// </summary>
    public static NumberFormatInfo currencyFormat
    {
        get
        {
            if (__currencyFormat == null)
            {
                __currencyFormat = new CultureInfo("en-US").NumberFormat;
                __currencyFormat.CurrencyNegativePattern = 1;
            }

            return __currencyFormat;
        }
        // Assigning null makes the next read rebuild the default format.
        set { __currencyFormat = value; }
    }

    /// <summary>
    /// One of three views of the same registry, kept in step by addSerializedObject and
    /// removeSerializedObject: the list gives save order, the set gives fast membership, the
    /// dictionary resolves objectID.
    /// </summary>
    private List<SerializedMonoBehaviour> serializedObjects = new List<SerializedMonoBehaviour>();
    private HashSet<SerializedMonoBehaviour> serializedObjectsLookup = new HashSet<SerializedMonoBehaviour>();

    private Dictionary<uint, SerializedMonoBehaviour> idSerializedObjectAssoc =
        new Dictionary<uint, SerializedMonoBehaviour>();

    /// <summary>
    /// Used as a stack: the last entry is the active tool, and getActiveMouseTool returns null when
    /// it is empty.
    /// </summary>
    private List<IMouseTool> mouseTools = new List<IMouseTool>();

    /// <summary>
    /// A set, so registering the same window twice has no extra effect.
    /// </summary>
    private HashSet<UIWindow> activeBuilderWindows = new HashSet<UIWindow>();

    private List<UICanvas> uiCanvasObjects = new List<UICanvas>();

    public bool isSavingGame { get; private set; }
    public bool isLoadingGame { get; private set; }
    public bool isQuittingGame { get; private set; }

    /// <summary>
    /// Starts true and is false while at least one saveGame call is still running.
    /// </summary>
    public bool finishedSavingGame { get; private set; } = true;

    /// <summary>
    /// Incremented at the start of each saveGame and decremented in its finally block, so
    /// overlapping saves are counted.
    /// </summary>
    private int runningSaveProcesses = 0;


    public delegate void OnParkLoadedHandler(Park park);


    /// <summary>
    /// Realtime of the last successful non-temporary save or the end of the last load; saveGame
    /// adds the realtime elapsed since then to timePlayed.
    /// </summary>
    public float lastSaveTime { get; private set; }


    private int garbabeCollections = 0;
    private int lastGarbageCollectionFrameNr = 0;
    private long lastHeapSize = 0;
    [NonSerialized]
    public Park park;


    /// <summary>
    /// Accumulated realtime seconds; restored from the header on load and written back into the
    /// header on save.
    /// </summary>
    private float timePlayed;

    /// <summary>
    /// Drag-delete state for Update: the object and category hit when the delete key went down, and
    /// the mouse position that drag distance is measured from.
    /// </summary>
    private BuildableObject lastDeletedObject;
    private string lastDeletedObjectCategory;
    private Vector3 deleteDragStartMousePosition;
    private bool isDeleteDragging;

    private void Awake()
    {
        // Failed Unity assertions then log instead of throwing.
        Assert.raiseExceptions = false;

        float cpuTimeStart = Time.realtimeSinceStartup;
        // The error is only logged; this instance still takes over Instance below.
        if (Instance != null)
        {
            Debug.LogError("There already is an existing GameController instance!");
        }

        Instance = this;

        // When nothing else is on the escape hierarchy, Escape opens the options menu; OnDestroy
        // clears this action again.
        EscapeHierarchy.Instance.fallbackAction = () => { Parkitect.UI.OptionsMenu.launch(); };

        HotkeyManager.setup();

        // The value is discarded, so only what the getter does on access matters here.
        if (!SteamManager.Initialized)
        {
            _ = GogGalaxyManager.Initialized;
        }

        // signup for events
        ObjectEventManager objectEventManager = ObjectEventManager.Instance;
        ContentProviderManager contentManager = ContentProviderManager.Instance;
        GameSessionManager sessionManager = GameSessionManager.Instance;
        EventManager eventManager = EventManager.Instance;

        I18N i18N = I18N.GetInstance();

        CommandController commandController = CommandController.Instance;


        // Folders are created, and files from the folder above Application.dataPath are moved,
        // before mods, blueprints or saves get read.
        setupRequiredDirectories();

        // Every mod entry that recorded an error stacktrace gets its own error window at startup.
        foreach (var entry in ModManager.Instance.getModEntries())
        {
            if (entry.enableErrorStacktrace != null)
            {
                StacktraceErrorWindow.launch(
                    I18N.GetString(
                        "The mod \"{0}\" is causing errors that might result in the game not working properly. Please try restarting the game with this mod disabled.",
                        entry.mod.getName()), entry.enableErrorStacktrace);
            }
        }

        // Created in Awake so that Start's enableTerrainGrid call already finds
        // terrainGridProjector set.
        terrainGridProjector = Instantiate(ScriptableSingleton<AssetManager>.Instance.terrainGridProjectorGO);

        terrainGridBuilderProjector =
            Instantiate(ScriptableSingleton<AssetManager>.Instance.terrainGridBuilderProjectorGO);

        Debug.Log("GameController Awake: " + ((Time.realtimeSinceStartup - cpuTimeStart) * 1000f));

        // In multiplayer, command capturing on the multiplayer controller is switched off at the
        // end of Awake.
        if (commandController.isInMultiplayerMode())
        {
            commandController.multiplayerController.captureCommands = false;
        }
    }
    
    void Start()
    {
        // Order in Start: audio event subscription, grid state from settings, save controller,
        // audio mix, then startNewPark.
        EventManager.Instance.OnAudioMixChanged += onAudioMixChanged;

        enableTerrainGrid(Settings.Instance.showGrid);

        Instantiate(ScriptableSingleton<AssetManager>.Instance.saveControllerGo);

        Settings.Instance.updateAudioMix();

        startNewPark();
    }

    void Update()
    {
        CullingGroupManager.Instance.update();

        // Speed controls are usable in single player, or in multiplayer only for the master
        // player; the cached flag means the buttons are only touched when this result changes.
        bool shouldEnableTimeSpeedControls =
            !CommandController.Instance.isInMultiplayerMode() ||
            CommandController.Instance.multiplayerController.networkClient.getOwnPlayer().isMaster();

        if (shouldEnableTimeSpeedControls != timeSpeedControlButtonsEnabled)
        {
            timeSpeedControlButtonsEnabled = shouldEnableTimeSpeedControls;
            foreach (Parkitect.UI.TimeSpeedControlButton speedButton in timeSpeedControlButtons)
            {
                speedButton.button.interactable = timeSpeedControlButtonsEnabled;
            }
        }

        // Hotkeys are ignored while an input field has focus or any game input lock is held; the
        // else-if chain acts on at most one toggle per frame.
        if (!UIUtility.isInputFieldFocused() && !isGameInputLocked())
        {
            if (InputManager.getKeyDown("HotkeyToggleUI"))
            {
                toggleUICanvasVisibility(UICanvas.UICanvasTag.GameUI);
            }
            else if (InputManager.getKeyDown("HotkeyToggleUnderground"))
            {
                // Decided by the requested state, not by whether underground mode is already
                // visible.
                if (park.undergroundModeRequestEnabled)
                    park.userRequestDisableUndergroundMode();
                else
                    park.userRequestEnableUndergroundMode();
            }
            else if (InputManager.getKeyDown("HotkeyToggleScenery"))
            {
                park.userRequestSetHideScenery(!park.hideSceneryEnabled);
            }
            else if (InputManager.getKeyDown("HotkeyTogglePaths"))
            {
                park.userRequestSetHidePaths(!park.hidePathsEnabled);
            }
            else if (InputManager.getKeyDown("HotkeyToggleAttractions"))
            {
                park.userRequestSetHideAttractions(!park.hideAttractionsEnabled);
            }
            else if (InputManager.getKeyDown("HotkeyParkScreenshot"))
            {
                ParkScreenshotCamera.takeScreenshot();
            }

            // Speed hotkeys are skipped while the snap-to-grid or change-height key is held, and
            // are only read in single player or by the master.
            if (!InputManager.getKey("BuildingSnapToGrid") && !InputManager.getKey("BuildingChangeHeight"))
            {
                if (!CommandController.Instance.isInMultiplayerMode() ||
                    CommandController.Instance.multiplayerController.networkClient.getOwnPlayer().isMaster())
                {
                    if (InputManager.getKeyDown("RunSpeed1"))
                    {
                        triggerChangeGameSpeed(1f);
                    }
                    else if (InputManager.getKeyDown("RunSpeed2"))
                    {
                        triggerChangeGameSpeed(2f);
                    }
                    else if (InputManager.getKeyDown("RunSpeed3"))
                    {
                        triggerChangeGameSpeed(3f);
                    }
                    else if (InputManager.getKeyDown("RunSpeedPause"))
                    {
                        // Pause toggles: at speed 2, pausing stores 2 as previousGameSpeed and
                        // sets 0; pressing again calls setGameSpeed(2), which restores it.
                        if (Time.timeScale > 0.0f)
                        {
                            triggerChangeGameSpeed(0f);
                        }
                        else
                        {
                            triggerChangeGameSpeed(previousGameSpeed);
                        }
                    }
                }
            }
        }

        // Returns early so the same click is not also handled as a pick or a delete this frame.
        if (CommandController.Instance.isInMultiplayerMode() &&
            InputManager.getKey("MultiplayerSendPing") && Input.GetMouseButtonDown(0) && !UIUtility.isMouseOverUIElement())
        {
            var objectBelowMouseInfo = Utility.getObjectBelowMouse();
            CommandController.Instance.addCommand(new CursorPingCommand(objectBelowMouseInfo.hitPosition));
            return;
        }

        if (Input.GetMouseButtonDown(0))
        {
            // Returning here also skips all delete handling for this frame.
            if (!UIUtility.isMouseUsable(GameFeature.Picking))
            {
                return;
            }

            var objectBelowMouseInfo = Utility.getObjectBelowMouse();

            bool mouseEventHandled = false;
            if (objectBelowMouseInfo.hitObject != null)
            {
                // onClicked reports whether the object consumed the click.
                mouseEventHandled |= objectBelowMouseInfo.hitObject.onClicked();
            }

            // A click that hit something but was not consumed spawns a shockwave at the hit point.
            if (!mouseEventHandled && objectBelowMouseInfo.hitSomething)
            {
                ShockwaveController.Instance.addShockwave(objectBelowMouseInfo.hitPosition, 0.1f);
            }
        }

        // Without the Delete feature, neither single delete nor drag-delete runs.
        if (!(UIUtility.isMouseUsable(GameFeature.Delete))) return;

        // check delete button
        bool isInBuildMode = isInBuildTool();
        bool deleteButtonDown = InputManager.getKey("BuildingDeleteObject");
        bool deleteButtonHeld = InputManager.getKeyDown("BuildingDeleteObject");
        bool deleteButtonUp = InputManager.getKeyUp("BuildingDeleteObject");
        // deleteButtonHeld comes from getKeyDown, so it is true only on the frame the key is
        // pressed, while deleteButtonDown from getKey stays true as long as the key is held.
        if (deleteButtonHeld)
        {
            BuildableObject buildableObject = getBuildableObjectBelowMouse();
            // Cleared first, so pressing delete over empty ground leaves no remembered object or
            // category.
            lastDeletedObject = null;
            lastDeletedObjectCategory = null;
            if (buildableObject != null)
            {
                buildableObject.onContextClick(isInBuildMode);
                lastDeletedObject = buildableObject;
                lastDeletedObjectCategory = buildableObject.categoryTag;
                deleteDragStartMousePosition = Input.mousePosition;
            }
        }

        // Releasing the key always ends dragging, even outside build mode.
        if (deleteButtonUp)
        {
            isDeleteDragging = false;
        }

        // Drag-delete needs a build tool or builder window in front and the DragDelete feature
        // usable.
        if (!isInBuildMode || !UIUtility.isMouseUsable(GameFeature.DragDelete))
            return;

        // Threshold is 6 screen pixels: from (100,100) to (104,105) the distance is about 6.4, so
        // dragging starts.
        if (deleteButtonDown && (Input.mousePosition - deleteDragStartMousePosition).magnitude >= 6f)
        {
            isDeleteDragging = true;
        }

        if (deleteButtonDown && isDeleteDragging)
        {
            BuildableObject buildableObject = getBuildableObjectBelowMouse();
            // Only objects with the same categoryTag as the first one, and not that first object
            // itself, are deleted while dragging.
            if (buildableObject != null && buildableObject != lastDeletedObject &&
                buildableObject.categoryTag == lastDeletedObjectCategory)
            {
                buildableObject.onContextClick(isInBuildMode);
                // Resetting the start point and the drag flag means the mouse must move another 6
                // pixels before the next object is taken.
                deleteDragStartMousePosition = Input.mousePosition;
                isDeleteDragging = false;
            }
        }
    }

    [Obsolete("This method isn't needed anymore and any calls can be safely removed.")]
    public void enableVisibleMouseColliders()
    {
    }

    [Obsolete("This method isn't needed anymore and any calls can be safely removed.")]
    public void enableAllMouseColliders()
    {
    }

    [Obsolete("This method isn't needed anymore and any calls can be safely removed.")]
    public void disableMouseColliders()
    {
    }


    /// <summary>
    /// Only canvases registered here are affected by setUICanvasVisibility and
    /// toggleUICanvasVisibility.
    /// </summary>
    public void addUICanvas(UICanvas uiCanvas)
    {
        uiCanvasObjects.Add(uiCanvas);
    }

    /// <summary>
    /// True when the active mouse tool is a Builder or the foremost window is a builder window.
    /// </summary>
    public bool isInBuildTool()
    {
        return getActiveMouseTool() is Builder || UIWindowsController.Instance.foremostWindowIsBuilderWindow();
    }

    /// <summary>
    /// Tags are compared as bit flags, so a canvas matches when it shares any bit with canvasTag.
    /// </summary>
    public void setUICanvasVisibility(UICanvas.UICanvasTag canvasTag, bool visibility)
    {
        foreach (UICanvas uiCanvas in uiCanvasObjects)
        {
            if ((uiCanvas.uiCanvasTag & canvasTag) != 0)
            {
                uiCanvas.setIsVisible(visibility);
            }
        }
    }

    public void toggleUICanvasVisibility(UICanvas.UICanvasTag canvasTag)
    {
        // Stays true only if every matching canvas ends up hidden; it also stays true when no
        // canvas matches, which still pushes the handler.
        bool allCanvasesHidden = true;
        foreach (UICanvas uiCanvas in uiCanvasObjects)
        {
            if ((uiCanvas.uiCanvasTag & canvasTag) != 0)
            {
                uiCanvas.setIsVisible(!uiCanvas.isVisible);
                allCanvasesHidden &= !uiCanvas.isVisible;
            }
        }

        if (allCanvasesHidden)
        {
            // While the UI is hidden, Escape calls uiVisibilityEscapeHandler, which toggles GameUI
            // back on; the handler is removed once any matching canvas is visible again.
            EscapeHierarchy.Instance.push(uiVisibilityEscapeHandler);
        }
        else
        {
            EscapeHierarchy.Instance.remove(uiVisibilityEscapeHandler);
        }
    }

    private void uiVisibilityEscapeHandler()
    {
        toggleUICanvasVisibility(UICanvas.UICanvasTag.GameUI);
    }

    /// <summary>
    /// A counter, so each caller pushes and pops its own lock and input only unlocks after every
    /// push has been matched.
    /// </summary>
    private int gameInputLocks;

    public bool isGameInputLocked()
    {
        return gameInputLocks > 0;
    }

    public void pushGameInputLock()
    {
        gameInputLocks++;
    }

    public void popGameInputLock()
    {
        gameInputLocks--;
        // Extra pops clamp at zero, so a stray pop cannot leave the count negative and cancel a
        // later push.
        if (gameInputLocks < 0)
        {
            gameInputLocks = 0;
        }
    }

    /// <summary>
    /// Same counting and clamping scheme as gameInputLocks.
    /// </summary>
    private int cameraControlLocks;

    public bool isCameraControlLocked()
    {
        return cameraControlLocks > 0;
    }

    public void pushCameraControlLock()
    {
        cameraControlLocks++;
    }

    public void popCameraControlLock()
    {
        cameraControlLocks--;
        if (cameraControlLocks < 0)
        {
            cameraControlLocks = 0;
        }
    }

    private BuildableObject getBuildableObjectBelowMouse()
    {
        // Limits the raycast to BuildableObject; returns null when nothing or something else is
        // below the mouse.
        return Utility.getObjectBelowMouse<BuildableObject>().hitObject as BuildableObject;
    }

    /// <summary>
    /// Speed that was in effect before the last real change in setGameSpeed; the pause hotkey
    /// restores it.
    /// </summary>
    private float previousGameSpeed = 1f;

    /// <summary>
    /// Cached state of the speed buttons so Update only sets interactable when it changes.
    /// </summary>
    private bool timeSpeedControlButtonsEnabled = true;

    public float getGameSpeed()
    {
        return Time.timeScale;
    }

    /// <summary>
    /// In single player the speed changes at once; in multiplayer only the master sends a
    /// ChangeSpeedCommand through CommandController, and other players only get an error log.
    /// </summary>
    public void triggerChangeGameSpeed(float newSpeed)
    {
        if (!CommandController.Instance.isInMultiplayerMode())
        {
            setGameSpeed(newSpeed);
            return;
        }

        if (CommandController.Instance.multiplayerController.networkClient.getOwnPlayer().isMaster())
        {
            CommandController.Instance.addCommand(new ChangeSpeedCommand(newSpeed));
            return;
        }

        Debug.LogError("Tried to change game speed in multiplayer as non-master player.");
    }

    /// <summary>
    /// Does not check multiplayer; triggerChangeGameSpeed is the entry that does.
    /// </summary>
    public void setGameSpeed(float newSpeed, bool triggerSpeedChangeSounds = true, bool forcedSpeedChange = false, bool triggeredByUser = true)
    {
        // Requesting the current speed returns before previousGameSpeed is touched, so it keeps
        // its earlier value.
        if (newSpeed == Time.timeScale)
        {
            return;
        }

        previousGameSpeed = Time.timeScale;
        Time.timeScale = newSpeed;

        if (triggerSpeedChangeSounds)
        {
            // Checked from the top down, so speeds strictly between 0 and 1 play no sound.
            if (newSpeed >= 3f)
            {
                ScriptableSingleton<SoundAssetManager>.Instance.uiSpeed3.play2D();
            }
            else if (newSpeed >= 2f)
            {
                ScriptableSingleton<SoundAssetManager>.Instance.uiSpeed2.play2D();
            }
            else if (newSpeed >= 1f)
            {
                ScriptableSingleton<SoundAssetManager>.Instance.uiSpeed1.play2D();
            }
            else if (newSpeed <= 0f)
            {
                ScriptableSingleton<SoundAssetManager>.Instance.uiSpeedPause.play2D();
            }
        }

        // Listeners get the old speed, the new speed and whether the user caused it.
        EventManager.Instance.RaiseOnTimeSpeedChanged(previousGameSpeed, newSpeed, triggeredByUser);
    }

    void OnApplicationQuit()
    {
        quitGame();
    }

    void OnApplicationFocus(bool focus)
    {
        if (focus)
        {
            // changes on steamworkshop while the window was out of focus should be reflected when focus is back
            BlueprintManager.Instance.updateCache();
            Settings.Instance.updateAudioMix();
        }
    }

    /// <summary>
    /// Unloads the park and opens the campaign menu
    /// </summary>
    public void quitToCampaignMap()
    {
        // The null-conditional passes null when the park has no scenario; the flag is stored
        // before quitGame runs.
        bool finishedCampaignScenario = CampaignProgress.Instance.isCampaignScenario(park.scenario?.guid);
        GameSessionManager.Instance.hasQuitCampaignScenario = finishedCampaignScenario;

        quitGame();
        LoadingScreen.transitionToScene("campaignMenu");
    }

    /// <summary>
    /// Leaves the achievement tracking (saving its progress), synchronizes the cloud saves, stops multiplayer and disables mods
    /// </summary>
    public void quitGame()
    {
        // Achievement tracking is ended first, then cloud sync (only with Steam), then multiplayer
        // is marked not running and mods are disabled.
        AchievementsTracker.Instance.deInitialize();

        if (SteamManager.Initialized)
        {
            SteamSynchronizer.synchronize();
        }

        if (CommandController.Instance.isInMultiplayerMode())
        {
            CommandController.Instance.multiplayerController.gameRunning = false;
        }

        ModManager.Instance.triggerDisable();

        // Set only after all the steps above have run.
        isQuittingGame = true;
    }

    public void enableTerrainGrid(bool enabled)
    {
        // Also written into Settings, so the choice is kept with the other settings.
        Settings.Instance.showGrid = enabled;
        terrainGridProjector.setEnabledFromSettings(enabled);
    }
    
    /// <summary>
    /// Muted when master volume is zero or below, or when every single channel is. Example: master
    /// 1, every channel 0 except UI at 0.2, gives false.
    /// </summary>
    public bool isAllSoundMuted()
    {
        if (Settings.Instance.audioMasterVolume <= 0)
            return true;

        if (Settings.Instance.audioWorldSfxVolume > 0)
            return false;
        
        if (Settings.Instance.audioGlobalSfxVolume > 0)
            return false;
        
        if (Settings.Instance.audioBackgroundMusicVolume > 0)
            return false;
        
        if (Settings.Instance.audioRideMusicVolume > 0)
            return false;
        
        if (Settings.Instance.audioVoicesVolume > 0)
            return false;
        
        if (Settings.Instance.audioUIVolume > 0)
            return false;

        return true;
    }

    private void onAudioMixChanged()
    {
        // cameraController may still be null when the audio mix changes.
        if (cameraController != null)
        {
            cameraController.updateAudioMix();
        }
        
        // Runs only in single player, while the park is not closed and every sound is muted.
        if (!park.isClosed() && isAllSoundMuted() && !CommandController.Instance.isInMultiplayerMode())
        {
            // We don't want to spawn a guest if the park is closed yet because we need all guest data for the goals
            // of the objectives window. If the player have turned off all sound then he's getting the sqlip anyway
            // because he most likely decided to watch videos and podcasts meanwhile hes visiting the park :)
            UniquePersonManager uniquePersonManager = ScriptableSingleton<UniquePersonManager>.Instance;

            // A negative id means no unique person has that tag; the availability check keeps that
            // person from being spawned twice.
            int uniqueId = uniquePersonManager.getUniquePersonIdByTag(UniquePerson.Tag.GORDON);
            if (uniqueId >= 0 && uniquePersonManager.isUniquePersonIdAvailable(uniqueId))
            {
                // Spawned uninitialized so uniqueID is set before Initialize runs; happiness is
                // set afterwards to 0.15.
                var toilanderMaurice = park.spawnUnInitializedPerson(Prefabs.Guest);
                toilanderMaurice.uniqueID = uniqueId;
                toilanderMaurice.Initialize();
                toilanderMaurice.Happiness = 0.15f;
            }
        }
    }
    
    /// <summary>
    /// False for a null tool or an empty stack; otherwise compares with the top of the stack.
    /// </summary>
    public bool isActiveMouseTool(IMouseTool mouseTool)
    {
        if (mouseTool == null)
            return false;

        var activeMouseTool = getActiveMouseTool();
        if (activeMouseTool == null)
            return false;

        return activeMouseTool == mouseTool;
    }

    public IMouseTool getActiveMouseTool()
    {
        if (mouseTools.Count <= 0)
        {
            return null;
        }

        return mouseTools[mouseTools.Count - 1];
    }

    /// <summary>
    /// Example: stack [A,B] with B active, enabling A gives [B,A]; B gets onMouseToolDisable, A
    /// gets onMouseToolEnable and the change event fires. Enabling the tool already on top does
    /// nothing.
    /// </summary>
    public void enableMouseTool(IMouseTool mouseTool)
    {
        var activeMouseTool = getActiveMouseTool();
        if (mouseTool == activeMouseTool)
        {
            return;
        }

        mouseTools.Remove(mouseTool); // move to end of list if already in the list
        // A null tool is removed from the list if present and then ignored, so nothing is enabled
        // and no event fires.
        if (mouseTool == null)
        {
            return;
        }

        mouseTools.Add(mouseTool);

        // The new tool is already on the stack when the old one is disabled, then it is enabled.
        if (activeMouseTool != null)
        {
            activeMouseTool.onMouseToolDisable();
        }

        mouseTool.onMouseToolEnable();
        InternalEventManager.Instance.RaiseOnActiveMouseToolChanged();
    }

    /// <summary>
    /// Builder windows are tracked separately from the mouse-tool stack; hasActiveBuilderWindow
    /// reports whether any are registered.
    /// </summary>
    public void enableBuilderWindow(UIWindow window)
    {
        activeBuilderWindows.Add(window);
    }

    public void disableBuilderWindow(UIWindow window)
    {
        activeBuilderWindows.Remove(window);
    }

    public bool hasActiveBuilderWindow()
    {
        return activeBuilderWindows.Count > 0;
    }
    
    /// <summary>
    /// Example: [A,B,C] with C active, removing C disables and removes it, and B is then enabled.
    /// Removing B instead only calls its onMouseToolRemove, because C is still on top and the loop
    /// stops at it.
    /// </summary>
    public void removeMouseTool(IMouseTool mouseTool)
    {
        if (!mouseTools.Contains(mouseTool))
        {
            return;
        }

        var activeMouseTool = getActiveMouseTool();
        mouseTools.Remove(mouseTool);
        if (mouseTool != null)
        {
            if (activeMouseTool == mouseTool)
            {
                mouseTool.onMouseToolDisable();
            }

            mouseTool.onMouseToolRemove();
        }

        // Null entries on top of the stack are dropped; the first non-null entry is enabled unless
        // it was the active tool already.
        for (int i = mouseTools.Count - 1; i >= 0; i--)
        {
            var mouseTool2 = mouseTools[i];
            if (mouseTool2 == null)
            {
                mouseTools.RemoveAt(i);
            }
            else
            {
                if (mouseTool2 == activeMouseTool)
                {
                    break;
                }

                mouseTool2.onMouseToolEnable();
                break;
            }
        }

        // Fires even when the removed tool was not the active one.
        InternalEventManager.Instance.RaiseOnActiveMouseToolChanged();
    }

    /// <summary>
    /// Saves to a fixed file name in the current folder setup and remembers it as the loaded
    /// savegame.
    /// </summary>
    public void saveGame()
    {
        saveGame(isInScenarioEditor ? scenarioFilename : filename, rememberAsCurrentlyLoadedSavegame: true);
    }
    
    public delegate void OnSaveCompleted(string savegameFile, bool success);

    /// <summary>
    /// Builds a header, writes it as the first line, then one line per object in registry order.
    /// The onSaveCompleted callback receives the path and whether the write succeeded.
    /// </summary>
    public async void saveGame(string filePath, bool async = true, bool rememberAsCurrentlyLoadedSavegame = true, SerializationContext.Context context = SerializationContext.Context.Undefined, bool isTemporaryFile = false, OnSaveCompleted onSaveCompleted = null)
    {
        EventManager.Instance.OnGameSavingStarted.raise();
        SaveLog.Write(SaveLog.Initiator.MANUAL, SaveLog.Action.WRITE, filePath);
        runningSaveProcesses++;
        finishedSavingGame = false;
        if (rememberAsCurrentlyLoadedSavegame)
        {
            loadedSavegamePath = filePath;
        }

        // Adds realtime since the last save or load; lastSaveTime is reset only after a successful
        // non-temporary save.
        timePlayed += Time.realtimeSinceStartup - lastSaveTime;

        isSavingGame = true;
        string extension = System.IO.Path.GetExtension(filePath);
        // The extension check is case-sensitive, so only lowercase .park and .scenario are
        // gzipped.
        bool compressed = extension.Equals(".park") || extension.Equals(".scenario");

        // Savegame is always added to the context; Scenario is added in the editor.
        context |= SerializationContext.Context.Savegame;

        if (isInScenarioEditor)
        {
            context |= SerializationContext.Context.Scenario;
        }

        SerializationContext serializationContext = new SerializationContext(context);

        SavegameHeader savegameHeader = new SavegameHeader();
        savegameHeader.name = park.parkName;
        savegameHeader.savegameVersion = savegameVersion;
        savegameHeader.gameVersion = gameVersion;
        savegameHeader.gameVersionName = versionName;
        savegameHeader.date = System.DateTime.Now.Ticks;
        savegameHeader.parkDate = ParkInfo.ParkTime;
        savegameHeader.guestCount = park.getGuestCount();
        savegameHeader.money = park.parkInfo.money;
        savegameHeader.timePlayed = timePlayed;
        savegameHeader.parkRating = park.parkInfo.getOverallRating();
        savegameHeader.isScenario = isInScenarioEditor;
        savegameHeader.parkSettings = park.settings;
        savegameHeader.scenario = park.scenario;

        // The header is given every object that can currently be serialized before any object data
        // is produced.
        foreach (var serializedObject in serializedObjects)
        {
            if (serializedObject.canBeSerialized())
            {
                savegameHeader.addSerializedObject(serializedObject);
            }
        }

        bool success = false;
        // Tracks the object being serialized so a failure can name it and its mod; reset to null
        // after a successful write.
        SerializedMonoBehaviour currentObj = null;
        try
        {
            var serializedData = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>();
            serializedData.Add(Serializer.serialize(serializationContext, savegameHeader));

            for (int i = 0; i < serializedObjects.Count; i++)
            {
                currentObj = serializedObjects[i];

                // Null entries are logged and skipped instead of aborting the save.
                if (currentObj == null)
                {
                    Debug.LogError(
                        "Trying to serialize an object that is null! There has probably been some sort of error earlier befor this. Skipping." +
                        currentObj);
                    continue;
                }

                if (currentObj.canBeSerialized())
                {
                    serializedData.Add(currentObj.getSerializationData(serializationContext));
                }
            }

            storeSavegameData(serializedData, filePath, compressed, isTemporaryFile: isTemporaryFile);
            currentObj = null;
            success = true;
        }
        catch (UnauthorizedAccessException e)
        {
            ErrorWindow.launch(I18N.GetString("Your PC disallowed the game from writing to \"{0}\".", filePath), I18N.GetString("Whoops!"));
        }
        catch (IOException e)
        {
            StacktraceErrorWindow.launch(GlobalStrings.IO_WRITING_FILE_FAILED, e.ToString());
        }
        catch (Exception e)
        {
            spawnErrorMessageFor(I18N.GetString("Something went wrong with saving your game."), currentObj, e);
        }
        finally
        {
            // Runs on every path; finishedSavingGame becomes true only when the last overlapping
            // save has ended.
            isSavingGame = false;
            runningSaveProcesses--;
            finishedSavingGame = runningSaveProcesses <= 0;
        }

        if (success)
        {
            // Temporary files get no notification and leave lastSaveTime unchanged, but still
            // raise OnGameSaved.
            if (!isTemporaryFile)
            {
                lastSaveTime = Time.realtimeSinceStartup;
                NotificationBar.Instance.addNotification(new Notification(I18N.GetString("Game saved"),
                    I18N.GetString("Saved as {0}", System.IO.Path.GetFileName(filePath)), Notification.Type.SAVE));
            }

            EventManager.Instance.RaiseOnGameSaved();
        }

        // Called after success and failure alike.
        if (onSaveCompleted != null)
        {
            onSaveCompleted(filePath, success);
        }
    }

    /// <summary>
    /// Static, so only one savegame write runs at a time across all instances and threads.
    /// </summary>
    static readonly System.Object writeFileLocker = new System.Object();

    private void storeSavegameData(System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>> data, string filePath, bool compress, bool isTemporaryFile)
    {
        lock (writeFileLocker)
        {
            // Data goes to a .tmp file first, so a failure while writing leaves the existing save
            // untouched.
            string tempFilePath = filePath + ".tmp";
            using (FileStream fileStream = new FileStream(tempFilePath, FileMode.Create, FileAccess.Write))
            {
                Stream theStream = fileStream;
                // Disposing the StreamWriter closes the gzip stream too, which writes its trailer
                // before the file is swapped in.
                if (compress)
                {
                    theStream = new GZipOutputStream(fileStream);
                }

                using (StreamWriter streamWriter = new StreamWriter(theStream))
                {
                    foreach (var objectData in data)
                    {
                        string serialized = MiniJSON.Json.Serialize(objectData);
                        streamWriter.WriteLine(serialized);
                    }

                    streamWriter.Flush();
                }
            }

            // File.Replace swaps in the temp file and keeps the previous content as .bak, which is
            // deleted afterwards; any leftover .bak is removed first.
            if (File.Exists(filePath))
            {
                string backupFilePath = filePath + ".bak";
                File.Delete(backupFilePath);
                File.Replace(tempFilePath, filePath, backupFilePath, true);
                File.Delete(backupFilePath);
            }
            else
            {
                // With no existing save, the temp file is just renamed.
                File.Move(tempFilePath, filePath);
            }

            File.Delete(tempFilePath);

            // Non-temporary saves are also sent to Steam Remote Storage under the bare file name,
            // without the folder.
            if (!isTemporaryFile && SteamManager.Initialized)
            {
                byte[] fileBytes = File.ReadAllBytes(filePath);
                SteamRemoteStorage.FileWriteAsync(System.IO.Path.GetFileName(filePath), fileBytes, (uint)fileBytes.Length);
            }
        }
    }

    /// <summary>
    /// Settings and content caches are written, the escape fallback is cleared and time scale is
    /// reset to 1 before cleanup runs.
    /// </summary>
    void OnDestroy()
    {
        Settings.Instance.save();

        BlueprintManager.Instance.contentProviderLinker.writeCache();

        SavegameManager.Savegames.contentProviderLinker.writeCache();

        SavegameManager.Scenarios.contentProviderLinker.writeCache();

        EscapeHierarchy.Instance.fallbackAction = null;
        Time.timeScale = 1f;

        cleanup();
    }

    /// <summary>
    /// Returns the running coroutine, so callers can yield on it; rememberFilePath decides whether
    /// loadedSavegamePath keeps the name.
    /// </summary>
    public Coroutine loadGameFromFile(string filename, GameMode gameMode, ParkSettings settings, bool rememberFilePath, bool newPark, bool showNewParkUI = true, OnParkLoadedHandler onParkLoadedHandler = null, SerializationContext.Context context = SerializationContext.Context.Undefined)
    {
        loadedSavegamePath = rememberFilePath ? filename : null;
        isLoadedFromFile = filename != null;

        Debug.Log("Start loading file " + filename);

        // Uses isInScenarioEditor as it is before loading; the coroutine sets it from gameMode
        // afterwards.
        context |= SerializationContext.Context.Savegame;

        if (isInScenarioEditor)
        {
            context |= SerializationContext.Context.Scenario;
        }

        var deserializer = new SavegameDeserializer(filename, new SerializationContext(context));
        return loadGame(deserializer, gameMode, settings, newPark, showNewParkUI, onParkLoadedHandler);
    }

    /// <summary>
    /// Stream loads never add the Scenario context flag and never remember a path.
    /// </summary>
    public Coroutine loadGameFromStream(Stream stream, GameMode gameMode, ParkSettings settings, bool newPark, bool showNewParkUI = true, OnParkLoadedHandler onParkLoadedHandler = null, SerializationContext.Context context = SerializationContext.Context.Undefined)
    {
        loadedSavegamePath = null;
        isLoadedFromFile = false;

        Debug.Log("Start loading file from stream");

        context |= SerializationContext.Context.Savegame;

        var deserializer = new SavegameDeserializer(stream, new SerializationContext(context));
        return loadGame(deserializer, gameMode, settings, newPark, showNewParkUI, onParkLoadedHandler);
    }

    private Coroutine loadGame(SavegameDeserializer savegameDeserializer, GameMode gameMode, ParkSettings settings, bool newPark, bool showNewParkUI = true, OnParkLoadedHandler onParkLoadedHandler = null)
    {
        // Stops every coroutine on this component, including an earlier load that is still
        // running, before the new one starts.
        StopAllCoroutines();
        return StartCoroutine(loadGameCoroutine(savegameDeserializer, gameMode, settings, newPark, showNewParkUI, onParkLoadedHandler));
    }

    private IEnumerator loadGameCoroutine(SavegameDeserializer savegameDeserializer, GameMode gameMode, ParkSettings settings, bool newPark, bool showNewParkUI = true, OnParkLoadedHandler onParkLoadedHandler = null)
    {
        // Loading is refused while another load is running or while objects are still registered,
        // so unload must run first.
        if (isLoadingGame)
        {
            Debug.LogError("There already is a savegame being loaded!");
            yield break;
        }

        if (serializedObjects != null && serializedObjects.Count > 0)
        {
            Debug.LogError("There are still some objects loaded!");
            yield break;
        }

        serializedObjects = new List<SerializedMonoBehaviour>();
        isLoadingGame = true;
        bool loadedSuccessfully = false;

        isInScenarioEditor = gameMode == GameMode.SCENARIO_EDITOR;

        float timestamp = Time.realtimeSinceStartup;

        float loadStartTime = timestamp;

        float sleepTimestamp = Time.realtimeSinceStartup;

        // Time is stopped and input locked during the load; both are released in the finally
        // block.
        pushGameInputLock();
        Time.timeScale = 0f;

        // Thread time and random state are reset before any object is created.
        ThreadTime.reset(0);
        RandomGenerator.resetState();

        try
        {
            loadingProgress = 0;

            List<SerializedMonoBehaviour> objectsFromSavegame = new List<SerializedMonoBehaviour>();

            // The park is created before reading so the code below and the deserialized objects
            // find it in the park field.
            park = Instantiate(parkGO).GetComponent<Park>();

            Deserializer.Instance.start();

            Debug.Log("Reading savegame file...");
            int readLines = 0;

            using (savegameDeserializer)
            {
                foreach (var loadedObject in savegameDeserializer.loadNextObject())
                {
                    // Header settings are used only when the caller passed none.
                    if (loadedObject is SavegameHeader)
                    {
                        // only use savegame setting if there's no other settings (used in Trailer mod)
                        if (settings == null)
                        {
                            var header = loadedObject as SavegameHeader;
                            settings = header.parkSettings;
                        }
                    }
                    else if (loadedObject is Park)
                    {
                        // Uses the scenario on the park field; a campaign scenario needs a
                        // scenario, no sandbox mode and a guid known to CampaignProgress.
                        isCampaignScenario = park.scenario != null && !settings.isSandboxMode && CampaignProgress.Instance.isCampaignScenario(park.scenario.guid);

                        // Build challenge scenarios turn mods off; any other park turns them on.
                        modsBlocked = park.scenario is BuildChallengeScenario;

                        if (settings != null)
                        {
                            park.settings = settings;
                        }

                        if (modsBlocked)
                        {
                            ModManager.Instance.triggerDisable();
                        }
                        else
                        {
                            ModManager.Instance.triggerEnable();
                        }
                    }

                    SerializedMonoBehaviour serializedMonoBehaviour = loadedObject as SerializedMonoBehaviour;

                    if (serializedMonoBehaviour != null)
                    {
                        objectsFromSavegame.Add(serializedMonoBehaviour);
                    }


                    // Yields only when the budget is spent and more than 50 entries were read
                    // since the last yield; halfway through the file, progress shows 0.5 × 0.2 =
                    // 0.1.
                    float timeError = Time.realtimeSinceStartup - sleepTimestamp;

                    loadingProgress = savegameDeserializer.getProgress() * 0.2f;
                    readLines++;
                    if (timeError > MAX_TIME_PER_FRAME && readLines > 50)
                    {
                        readLines = 0;
                        yield return null;
                        sleepTimestamp = Time.realtimeSinceStartup;
                    }
                }
            }

            // New parks outside the scenario editor start opened.
            if (!isInScenarioEditor && newPark)
            {
                park.setState(Park.State.OPENED);
            }

            Debug.Log("Finished reading file.");

            bool errorsLoadingGame = false;
            // Objects are activated only after the whole file is read.
            foreach (var savegameObject in objectsFromSavegame)
            {
                try
                {
                    if (savegameObject != null)
                    {
                        savegameObject.gameObject.SetActive(true);
                    }
                }
                catch (Exception e)
                {
                    // NonFatalException is only logged; the first other error opens one window,
                    // and later ones are logged without more windows.
                    if (!(e is NonFatalException))
                    {
                        if (!errorsLoadingGame)
                        {
                            spawnErrorMessageFor(
                                I18N.GetString("There were problems loading this savegame."),
                                savegameObject,
                                e);
                        }

                        errorsLoadingGame = true;
                    }

                    Debug.LogError("Problem activating savegame entry (" + savegameObject.getDebugData() + "): " + e);
                }
            }

            // Deserializer post-processing runs after activation and before any Initialize call.
            Deserializer.Instance.onAfterDeserialization();
            Deserializer.Instance.Dispose();

            Debug.Log("Finished loading savegame in " +
                      TextUtility.formatNumber((Time.realtimeSinceStartup - timestamp) * 1000, 2) + " ms");

            timestamp = Time.realtimeSinceStartup;
            int initializedObjects = 0;
            readLines = 0;
            // readLines is reused as the object index. Example: yielding at 50 of 200 objects
            // shows 0.2 + 0.25 × 0.8 = 0.4.
            while (readLines < objectsFromSavegame.Count)
            {
                SerializedMonoBehaviour current = objectsFromSavegame[readLines];
                try
                {
                    // Objects already initialized or already killed are skipped.
                    if (!current.hasBeenInitialized && !current.hasBeenKilled)
                    {
                        current.Initialize();
                        initializedObjects++;
                    }
                }
                catch (Exception e)
                {
                    if (!(e is NonFatalException))
                    {
                        if (!errorsLoadingGame)
                        {
                            spawnErrorMessageFor(
                                I18N.GetString("There were problems loading this savegame."),
                                current,
                                e);
                        }

                        errorsLoadingGame = true;
                    }

                    Debug.Log(
                        "Problem initializing savegame entry (" + current.getDebugData() + ")\n" +
                        e,
                        current);
                }

                // Yields when the budget is spent and more than 30 objects were initialized since
                // the last yield.
                if (Time.realtimeSinceStartup - sleepTimestamp > MAX_TIME_PER_FRAME && initializedObjects > 30)
                {
                    initializedObjects = 0;
                    loadingProgress = 0.2f + ((float)readLines / objectsFromSavegame.Count) * 0.8f;
                    yield return null;
                    sleepTimestamp = Time.realtimeSinceStartup;
                }

                readLines++;
            }

            SavegameHeader savegameHeader = savegameDeserializer.serializationContext.header as SavegameHeader;

            // Upgrades run in reverse registry order, only for headers older than savegameVersion.
            if (savegameHeader.savegameVersion < savegameVersion)
            {
                Debug.Log("Upgrading from older savegame version");
                for (int i = objectsFromSavegame.Count - 1; i >= 0; i--)
                {
                    SerializedMonoBehaviour monoBehaviour = objectsFromSavegame[i];
                    monoBehaviour.upgradeSavegame(savegameDeserializer.serializationContext);

                    if (Time.realtimeSinceStartup - sleepTimestamp > MAX_TIME_PER_FRAME)
                    {
                        yield return null;
                        sleepTimestamp = Time.realtimeSinceStartup;
                    }
                }
            }

            // Three deferred queues are drained in this order, each stepping within the frame
            // budget and yielding between steps.
            var coroutine = DelayedExecution.Instance.runEntriesCoroutine(MAX_TIME_PER_FRAME);
            while (coroutine.MoveNext())
                yield return null;
            var coroutine2 = ExecuteOnceThisFrame.Instance.runEntriesCoroutine(MAX_TIME_PER_FRAME);
            while (coroutine2.MoveNext())
                yield return null;
            var coroutine3 = ExecuteOnceWhileLoading.Instance.runEntriesCoroutine(MAX_TIME_PER_FRAME);
            while (coroutine3.MoveNext())
                yield return null;
            ExecuteOnceWhileLoading.cleanup();

            // Play time is taken from the header only after a load that got this far.
            timePlayed = savegameHeader.timePlayed;

            loadedSuccessfully = true;

            yield return null;
        }
        finally
        {
            // Runs even if loading threw: input lock and speed are restored (speed always to 1)
            // and the handler is called.
            isLoadingGame = false;
            Debug.Log("Initialized objects in " +
                      TextUtility.formatNumber((Time.realtimeSinceStartup - timestamp) * 1000, 2) + " ms");
            timestamp = Time.realtimeSinceStartup;

            System.GC.Collect();

            lastSaveTime = Time.realtimeSinceStartup;

            popGameInputLock();
            Time.timeScale = 1f;

            // Called even after a failed load; startNewPark uses it to switch off money, research
            // and goals.
            if (onParkLoadedHandler != null)
                onParkLoadedHandler(park);

            // With goals disabled, every scenario goal reward is granted at once.
            if (!park.settings.goalsEnabled && park.scenario != null && park.scenario.goals != null)
                park.scenario.goals.receiveAllRewards();

            Debug.Log("Total load time: " +
                      TextUtility.formatNumber((Time.realtimeSinceStartup - loadStartTime) * 1000, 2) + " ms");
        }

        // Runs after the finally block; object updates are switched on only when loading finished
        // without an exception.
        if (newPark)
        {
            park.onNewPark(showNewParkUI);
        }

        if (loadedSuccessfully)
        {            
            ObjectEventManager.Instance.updateObjects = true;
        }

        yield return null;
    }

    public void startNewPark()
    {
        // Does nothing while a park exists or a load is running.
        if (park == null && !isLoadingGame)
        {
            if (!isInScenarioEditor)
            {
                // The concatenation already forms the full path, so Combine with one argument
                // returns it unchanged.
                string path = System.IO.Path.Combine(builtInScenariosPath + "/Flat Terrain (Small).scenario");
                bool rememberPath = false;
                bool showNewParkUI = true;

                // Note: This sets also settings that the user should be able to change. Setting them directly in
                //       the Park class later will cause the field to be overwritten again!
                loadGameFromFile(path, GameMode.NO_OVERRIDE, null, rememberPath, showNewParkUI, false,
                    (park) =>
                    {
                        park.settings.moneyEnabled = false;
                        park.settings.researchEnabled = false;
                        park.settings.goalsEnabled = false;
                    });
            }
            else
            {
                // In the scenario editor an empty park is created at once and stamped with the
                // current savegame version.
                park = Instantiate(parkGO).GetComponent<Park>();
                park.Initialize();
                park.createdWithSavegameVersion = GameController.savegameVersion;
                
                ModManager.Instance.triggerEnable();

                ObjectEventManager.Instance.updateObjects = true;
            }

            // Runs right after the load coroutine has started, not after it finishes.
            ObjectEventManager.Instance.enableStart();
        }
    }
    
    /// <summary>
    /// The window names the object and asks the user to contact either the game's support address
    /// or the author of the mod that owns the object.
    /// </summary>
    private void spawnErrorMessageFor(string errorMessage, SerializedMonoBehaviour smb, Exception e)
    {
        string errorContext = "Object: ";
        if (smb != null)
            errorContext += smb.getReferenceName();
        else
            errorContext += "null";

        string message;

        // Looks up which mod, if any, supplied the failing object; a null object is passed through
        // as is.
        var mod = AssetManager.Instance.getModForSerializedMonoBehaviour(smb);
        if (mod == null)
            message = Environment.NewLine + I18N.GetString("Please report this to {0}.", contactMailAddress);
        else
            message = Environment.NewLine +
                      I18N.GetString(
                          "This seems to be caused by the \"{0}\" mod. Please contact the author of that mod.",
                          mod.mod.getName());

        StacktraceErrorWindow.launch(errorMessage + message, e.ToString(), errorContext);
    }

    private void cleanup()
    {
        // The park cleans itself up first, then the static systems are reset.
        park?.cleanup();

        Collisions.cleanup();

        MouseCollisions.cleanup();

        MouseCollider.cleanup();

        CachedTransformSynchronizer.cleanup();

        CullingGroupManager.cleanup();

        Pathfinding.cleanup();
        park?.pathfindingScheduler?.cleanup();

        ConnectivityMapper.Instance.cleanup();

        ExecuteOnMainThread.cleanup();

        AudioController.CleanUp();

        ScriptableSingleton<UniquePersonManager>.Instance.reset();

        TerrainChangeTypeBatchCommand.cleanup();

        HighlightOverlayController.cleanup();

        ExecuteOnceThisFrame.cleanup();
        StacktraceContainer.cleanup();

        RandomGenerator.cleanup();

        // Remove NavMesh data manually, otherwise Unity will attempt to
        // recompute it as new ones get spawned into the new scene
        UnityEngine.AI.NavMesh.RemoveAllNavMeshData();
        BoatRide.navmeshChecksumDirty = false;

        EscapeHierarchy.Instance?.clear();

        MeshChunker.cleanup();

        BuildableObject.cleanup();

        WaterFlooding.cleanup();

        // Multiplayer is stopped unless it is only replaying; CommandController is cleaned up in
        // both cases.
        if (CommandController.Instance.isInMultiplayerMode() && !CommandController.Instance.multiplayerController.isReplayMode)
        {
            CommandController.Instance.stopMultiplayer();
        }
        CommandController.Instance.cleanup();

        // The forced default cursor replaces any cursor a tool left behind.
        ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.DEFAULT_FORCE);
    }

    /// <summary>
    /// Does nothing without a park; Unity carries out Destroy at the end of the frame, while
    /// cleanup runs immediately.
    /// </summary>
    public void unload()
    {
        if (park != null)
        {
            // Destroy Park/SavegameManager and all SerializedMonobehaviors (gameObjects are children of Park in most cases)
            // MonoBehaviors are already children of the SerializedMonoBehaviors
            Destroy(park);
            foreach (var serializedMonobehaviour in serializedObjects)
            {
                if (serializedMonobehaviour != null)
                {
                    Destroy(serializedMonobehaviour.gameObject);
                }
            }

            // Clearing the list lets the next loadGameCoroutine pass its check for still-loaded
            // objects.
            serializedObjects.Clear();

            cleanup();
        }
    }

    /// <summary>
    /// Objects that cannot be serialized are never registered. An objectID of 0 means none was
    /// assigned yet, so the park supplies one; Dictionary.Add throws if a different object already
    /// holds the same id.
    /// </summary>
    public void addSerializedObject(SerializedMonoBehaviour serializedObject)
    {
        if (serializedObject.canBeSerialized())
        {
            if (hasSerializedObject(serializedObject))
            {
                return;
            }

            if (serializedObject.objectID == 0)
            {
                serializedObject.objectID = park.getNextObjectID(serializedObject);
            }

            serializedObjects.Add(serializedObject);
            serializedObjectsLookup.Add(serializedObject);
            idSerializedObjectAssoc.Add(serializedObject.objectID, serializedObject);
            OnSerializedMonobehaviourAdded?.Invoke(serializedObject);
        }
    }

    public bool hasSerializedObject(SerializedMonoBehaviour serializedObject)
    {
        return serializedObjectsLookup.Contains(serializedObject);
    }

    /// <summary>
    /// The set decides membership, so removing an unknown object does nothing and raises no event.
    /// </summary>
    public void removeSerializedObject(SerializedMonoBehaviour serializedObject)
    {
        if (serializedObjectsLookup.Remove(serializedObject))
        {
            serializedObjects.Remove(serializedObject);
            idSerializedObjectAssoc.Remove(serializedObject.objectID);
            OnSerializedMonobehaviourRemoved?.Invoke(serializedObject);
        }
    }

    /// <summary>
    /// Returns the live list, so changes by callers affect the registry and what gets saved.
    /// </summary>
    public List<SerializedMonoBehaviour> getSerializedObjects()
    {
        return serializedObjects;
    }

    /// <summary>
    /// Null when the id is unknown or the object is not of type T.
    /// </summary>
    public T getSerializedObject<T>(uint objectID) where T : SerializedMonoBehaviour
    {
        if (idSerializedObjectAssoc.TryGetValue(objectID, out var serializedObject))
        {
            return serializedObject as T;
        }

        return null;
    }

    /// <summary>
    /// The debug viewer is added only when enabling while the flag is off and no viewer exists yet.
    /// </summary>
    public void setMouseInspectorEnabled(bool enabled)
    {
        if (!Global.DRAW_COORDS_AT_MOUSE & enabled && GetComponent<CursorDebugViewer>() == null)
        {
            gameObject.AddComponent<CursorDebugViewer>();
        }

        Global.DRAW_COORDS_AT_MOUSE = enabled;
    }

    public event OnSerializedMonobehaviourAddedHandler OnSerializedMonobehaviourAdded;
    public event OnSerializedMonobehaviourRemovedHandler OnSerializedMonobehaviourRemoved;
    
    public delegate void OnSerializedMonobehaviourAddedHandler(SerializedMonoBehaviour serializedMonoBehaviour);
    public delegate void OnSerializedMonobehaviourRemovedHandler(SerializedMonoBehaviour serializedMonoBehaviour);
    
    /// <summary>
    /// Shows the garbage-collection counter and how many frames have passed since the recorded
    /// collection frame.
    /// </summary>
    public virtual void drawDebugUI()
    {
        GUILayout.Label("GCs: " + garbabeCollections);
        GUILayout.Label("#Frames since last GC: " + (Time.frameCount - lastGarbageCollectionFrameNr));
    }

    /// <summary>
    /// Values are powers of two, so features can be combined as flags.
    /// </summary>
    [Flags]
    public enum GameFeature
    {
        Picking = 1,
        Delete = 2,
        DragDelete = 4,
    }

    /// <summary>
    /// loadGameCoroutine only tells SCENARIO_EDITOR apart, so NO_OVERRIDE and NORMAL both leave the
    /// editor off.
    /// </summary>
    public enum GameMode
    {
        NO_OVERRIDE,
        NORMAL,
        SCENARIO_EDITOR
    }
    
    /// <summary>
    /// Creates the savegame, scenario, blueprint and mod folders where they are missing.
    /// </summary>
    public static void setupRequiredDirectories()
    {
        // Create subfolders if they don't already exist
        if (!Directory.Exists(GameController.savegamesPath))
        {
            Directory.CreateDirectory(GameController.savegamesPath);
        }

        if (!Directory.Exists(GameController.scenariosPath))
        {
            Directory.CreateDirectory(GameController.scenariosPath);
        }

        if (!Directory.Exists(GameController.blueprintsPath))
        {
            Directory.CreateDirectory(GameController.blueprintsPath);
        }
        
        if (!Directory.Exists(GameController.modsPath))
        {
            Directory.CreateDirectory(GameController.modsPath);
        }

        // Any of the three folders found above Application.dataPath is moved into the location
        // from FilePaths.
        foreach (var relativePath in GameController.allRelativePaths)
        {
            var oldPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(UnityEngine.Application.dataPath + "/..", relativePath));
            if (Directory.Exists(oldPath))
            {
                Utility.MoveDirectory(oldPath, FilePaths.getFolderPath(relativePath));
            }
        }

        // settings upgrade
        var oldSettingsPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(UnityEngine.Application.dataPath + "/..", "settings.txt"));
        // settings.txt is moved only when no settings file exists yet at the new location.
        var newSettingsPath = FilePaths.getFolderPath("settings.txt");
        if (File.Exists(oldSettingsPath) && !File.Exists(newSettingsPath))
        {
            File.Move(oldSettingsPath, newSettingsPath);
        }
    }
}
