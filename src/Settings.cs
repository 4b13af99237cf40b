/*
 * Holds the player's options as [Serialized] fields of one lazily made instance that the whole
 * game reaches through Instance. The first read of Instance runs load(), which applies the file's
 * JSON lines over the field initializers and then makes an id if none came from the file. The
 * change methods set a field and, for some options (VSync, LOD bias, cursor, anti-aliasing,
 * post-processing, audio mix, background running), push it to the engine at once. onStartGame
 * pushes the stored values of those options together. Nothing is written to disk until save() is
 * called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// The player's options (the game's, not a park's). Kept as one JSON line in settings.txt in the
/// game's folder, read on first use and written by save().
/// </summary>
public class Settings : SerializedRawObject
{
    public enum CameraRotationMode
    {
        SNAP,
        FREE
    }

    public enum BulldozerMode
    {
        INDIVIDUAL_SELECTION,
        BOX_SELECTION
    }

    /// <summary>
    /// In the order of the options menu's dropdown.
    /// </summary>
    public enum UnitSystem
    {
        METRIC,
        IMPERIAL
    }

    /// <summary>
    /// In the order of the graphics tab's dropdown.
    /// </summary>
    public enum AntiAliasing
    {
        NONE,
        FXAA,
        TAA
    }

    public enum SavegameSortOrder
    {
        DATE,
        FILE_NAME
    }

    private static Settings instance;

    /// <summary>
    /// The first read pays for reading and parsing the file. Every later read returns the same
    /// object, so changes made through it are seen everywhere.
    /// </summary>
    public static Settings Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new Settings();
                instance.load();
            }

            return instance;
        }
    }

    /// <summary>
    /// Resolved through FilePaths on each read, so load and save use the same path.
    /// </summary>
    public static string filePath
    {
        get { return FilePaths.getFolderPath("settings.txt"); }
    }

    /// <summary>
    /// Made once per installation; its hash identifies the player in multiplayer, e.g. for bans.
    /// </summary>
    [Serialized] public string id;
    [Serialized] public int totalPlayTime;
    [Serialized] public string localeIsoCode;
    [Serialized] public bool tutorialEnabled = true;
    [Serialized] public bool runInBackground;
    [Serialized] public UnitSystem unitSystem = UnitSystem.METRIC;
    [Serialized] public float uiScale = 1f;
    [Serialized] public bool sandboxMoney;
    [Serialized] public bool colorBlindnessMode;
    [Serialized] public bool advancedColorPicker;
    [Serialized] public List<SerializedColorPalette> colorPalettes = new List<SerializedColorPalette>();

    /// <summary>
    /// Seconds between autosaves; 0 turns them off.
    /// </summary>
    [Serialized] public int autosaveInterval = 900;

    [Serialized] public bool showGrid;
    [Serialized] public float gridLineIntensity = 0.5f;
    [Serialized] public float seeThroughObjectsAlpha = 0.3f;
    [Serialized] public bool sideMenuIsHidden;
    [Serialized] public bool trackBuilderShowHeightmarks = true;
    [Serialized] public bool trackBuilderShowGhostStats = true;
    [Serialized] public BulldozerMode bulldozerMode = BulldozerMode.INDIVIDUAL_SELECTION;
    [Serialized] public string blueprintManufacturerName;
    [Serialized] public string lastLoadedCampaignMap;
    [Serialized] public List<string> filteredThemes = new List<string>();
    [Serialized] public List<string> collapsedDecoCategories = new List<string>();
    [Serialized] public List<string> collapsedBlueprintsCategories = new List<string>();
    [Serialized] public List<MonthlyTransactions.Group> closedFinanceGroups = new List<MonthlyTransactions.Group>();

    /// <summary>
    /// Dropdown indices of the overview tabs' sort orders.
    /// </summary>
    [Serialized] public int shopSortOrder;
    [Serialized] public int employeeSortOrder;
    [Serialized] public int attractionSortOrder;
    [Serialized] public SavegameSortOrder savegameSortOrder = SavegameSortOrder.DATE;

    [Serialized] public float cameraPanSpeed = 1f;
    [Serialized] public float cameraZoomSpeed = 1f;
    [Serialized] public float cameraRotationSpeed = 1f;
    [Serialized] public bool cameraAcceleration = true;
    [Serialized] public CameraRotationMode cameraRotationMode = CameraRotationMode.FREE;
    [Serialized] public float cameraRotationSnapAngle = 45f;

    /// <summary>
    /// 1, or -1 for an inverted vertical axis.
    /// </summary>
    [Serialized] public int cameraVerticalAxisDirection = 1;

    [Serialized] public bool controlsEdgeScrolling = true;
    [Serialized] public bool controlsLockCursor;

    [Serialized] public float audioMasterVolume = 1f;
    [Serialized] public float audioWorldSfxVolume = 1f;
    [Serialized] public float audioGlobalSfxVolume = 1f;
    [Serialized] public float audioAmbianceVolume = 1f;
    [Serialized] public float audioUIVolume = 1f;
    [Serialized] public float audioBackgroundMusicVolume = 1f;
    [Serialized] public float audioRideMusicVolume = 1f;
    [Serialized] public float audioVoicesVolume = 1f;

    [Serialized] public AntiAliasing antiAliasing = AntiAliasing.FXAA;
    [Serialized] public bool graphicsVSync = true;

    /// <summary>
    /// The framerate cap: a frame every n-th screen refresh, 0 for none.
    /// </summary>
    [Serialized] public int graphicsVSyncCount = 1;

    [Serialized] public float graphicsTiltShiftIntensity = 0.4f;
    [Serialized] public bool graphicsBloom = true;
    [Serialized] public bool graphicsScreenSpaceReflections;
    [Serialized] public bool graphicsRainEffect = true;
    [Serialized] public string graphicsColorCorrectionFilterIdentifier;

    /// <summary>
    /// 0 to 1; 1 keeps shadows at any distance.
    /// </summary>
    [Serialized] public float graphicsShadowFadeoutDistance = 0.5f;

    [Serialized] public float graphicsLODBias = 2f;
    [Serialized] public float graphicsPeopleAnimationQuality = 0.5f;
    [Serialized] public float graphicsAmbientOcclusionIntensity = 0.5f;

    [Serialized] public bool multiplayerFilterPublicRooms = true;
    [Serialized] public bool multiplayerFilterPrivateRooms = true;
    [Serialized] public bool multiplayerFilterFullRooms = true;
    [Serialized] public string multiplayerNickname;
    [Serialized] public string multiplayerBestRegionSummaryCache;

    [Serialized] public bool disableAllMods;
    [Serialized] private List<string> activeMods = new List<string>();

    /// <summary>
    /// Key codes the player bound, by key identifier; unbound keys use InputManager's defaults.
    /// </summary>
    [Serialized] private Dictionary<string, int> keyMappings = new Dictionary<string, int>();

    [SerializedObjectDictionary] private Dictionary<string, WindowSettings> windowSettings =
        new Dictionary<string, WindowSettings>();

    /// <summary>
    /// Each line of the file is parsed on its own and handed to Serializer in file order, and a
    /// line that isn't a JSON object is skipped. Any exception, such as an unreadable file or bad
    /// data, ends the reading and is only logged. Whatever earlier lines already set is kept, and
    /// the fields not set keep their initial values.
    /// </summary>
    private void load()
    {
        try
        {
            if (File.Exists(filePath))
            {
                // Savegame passes through the constructor unchanged because it lacks the Blueprint
                // flag; save() builds the same context, so reading and writing judge members
                // alike.
                SerializationContext context = new SerializationContext(SerializationContext.Context.Savegame);
                foreach (string line in File.ReadAllLines(filePath))
                {
                    if (Json.Deserialize(line) is Dictionary<string, object> values)
                    {
                        Serializer.deserialize(context, this, values);
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Couldn't load settings file! " + e);
        }

        // This sits after the try, so a missing, empty or broken file still leaves an id. The new
        // id only reaches disk with the next save(), so until then each start makes another.
        if (string.IsNullOrEmpty(id))
        {
            id = Guid.NewGuid().ToString();
        }
    }

    /// <summary>
    /// Replaces the whole file with every serialized member on a single line, which load() reads
    /// back line by line. A failed write is logged and not thrown, so callers get no sign of it.
    /// </summary>
    public void save()
    {
        try
        {
            SerializationContext context = new SerializationContext(SerializationContext.Context.Savegame);
            File.WriteAllText(filePath, Json.Serialize(Serializer.serialize(context, this)) + "\n");
        }
        catch (Exception e)
        {
            Debug.LogError("Couldn't save settings file! " + e);
        }
    }

    /// <summary>
    /// Applies the stored options to the engine once the game starts.
    /// </summary>
    public void onStartGame()
    {
        Application.runInBackground = runInBackground;
        applyLockCursor();
        applyVSync();
        QualitySettings.lodBias = graphicsLODBias;
        setAntiAliasingState();
        // Without a controller these three options stay only stored; the matching change methods
        // check again and apply them once one exists.
        if (PostProcessingController.Instance != null)
        {
            PostProcessingController.Instance.enableBloom(graphicsBloom);
            PostProcessingController.Instance.enableScreenSpaceReflections(graphicsScreenSpaceReflections);
            PostProcessingController.Instance.setAmbientOcclusionIntensity(graphicsAmbientOcclusionIntensity);
        }

        updateAudioMix();
    }

    /// <summary>
    /// The player's binding wins; otherwise the default from the InputManager asset is used, and
    /// KeyCode.None for an identifier the asset doesn't know. ScriptableSingleton.Instance never
    /// returns null, so only the mapping lookup needs a check.
    /// </summary>
    public KeyCode getKeyMapping(string keyIdentifier)
    {
        if (keyMappings.TryGetValue(keyIdentifier, out int keyCode))
        {
            return (KeyCode)keyCode;
        }

        KeyMapping keyMapping = ScriptableSingleton<InputManager>.Instance.getKeyMapping(keyIdentifier);
        return keyMapping != null ? keyMapping.defaultKeyCode : KeyCode.None;
    }

    /// <summary>
    /// Overwrites any earlier binding for the identifier; a binding equal to the default is still
    /// stored, and it persists only once save() runs.
    /// </summary>
    public void setKeyMapping(string keyIdentifier, KeyCode keyCode)
    {
        keyMappings[keyIdentifier] = (int)keyCode;
    }

    public bool isModActive(string modIdentifier)
    {
        return activeMods.Contains(modIdentifier);
    }

    /// <summary>
    /// Removing first means activating twice leaves one entry and deactivating drops the entry; a
    /// list loaded with duplicates loses only one per call.
    /// </summary>
    public void setModActive(string modIdentifier, bool active)
    {
        activeMods.Remove(modIdentifier);
        if (active)
        {
            activeMods.Add(modIdentifier);
        }
    }

    /// <summary>
    /// The stored place of the named window, created empty on first use.
    /// </summary>
    public WindowSettings getWindowSettings(string windowName)
    {
        // The returned object is the one held in the dictionary, so callers edit it in place and
        // the next save() writes those edits.
        if (!windowSettings.TryGetValue(windowName, out WindowSettings settings))
        {
            settings = new WindowSettings();
            windowSettings.Add(windowName, settings);
        }

        return settings;
    }

    /// <summary>
    /// Sets every audio mixer's group volumes from the volume options (0 to 1, as decibels) and
    /// tells listeners that the mix changed.
    /// </summary>
    public void updateAudioMix()
    {
        // For every mixer the eight exposed parameters are set by name. AudioMixer.SetFloat
        // returns false rather than throwing when a mixer lacks one, so such a mixer keeps its own
        // value. The event is raised after all mixers are set.
        foreach (UnityEngine.Audio.AudioMixer audioMixer in ScriptableSingleton<SoundAssetManager>.Instance.getAudioMixers())
        {
            audioMixer.SetFloat("MasterVolume", toDecibel(audioMasterVolume));
            audioMixer.SetFloat("WorldSfxVolume", toDecibel(audioWorldSfxVolume));
            audioMixer.SetFloat("GlobalSfxVolume", toDecibel(audioGlobalSfxVolume));
            audioMixer.SetFloat("AmbianceVolume", toDecibel(audioAmbianceVolume));
            audioMixer.SetFloat("UIVolume", toDecibel(audioUIVolume));
            audioMixer.SetFloat("BackgroundMusicVolume", toDecibel(audioBackgroundMusicVolume));
            audioMixer.SetFloat("RideMusicVolume", toDecibel(audioRideMusicVolume));
            audioMixer.SetFloat("VoicesVolume", toDecibel(audioVoicesVolume));
        }

        EventManager.Instance.RaiseOnAudioMixChanged();
    }

    /// <summary>
    /// 1 gives 0 dB, 0.5 about -6 dB, 0 silence (-80 dB).
    /// </summary>
    private static float toDecibel(float volume)
    {
        // Below 0.0001 the log is not taken, because log10(0) is negative infinity. The cutoff
        // meets the floor, since 20 × log10(0.0001) = 20 × -4 = -80. For example, 0.1 gives 20 ×
        // -1 = -20 dB, and values above 1 give gain: 2 gives about +6 dB.
        return volume > 0.0001f ? 20f * Mathf.Log10(volume) : -80f;
    }

    /// <summary>
    /// Puts the main camera's anti-aliasing back to the chosen mode (overlays change it while
    /// shown).
    /// </summary>
    public void setAntiAliasingState()
    {
        // With no main camera, or no PostProcessLayer on it, the mode stays as it was; the field
        // still holds the choice for the next call.
        PostProcessLayer postProcessLayer = Camera.main != null ? Camera.main.GetComponent<PostProcessLayer>() : null;
        if (postProcessLayer == null)
        {
            return;
        }

        switch (antiAliasing)
        {
            case AntiAliasing.FXAA:
                postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.FastApproximateAntialiasing;
                break;
            case AntiAliasing.TAA:
                postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.TemporalAntialiasing;
                break;
            // NONE, and any int outside the enum that was loaded into the field, turns
            // anti-aliasing off.
            default:
                postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.None;
                break;
        }
    }

    public void changeAntiAliasing(AntiAliasing antiAliasing)
    {
        this.antiAliasing = antiAliasing;
        setAntiAliasingState();
    }

    public void changeGraphicsVSync(bool value)
    {
        graphicsVSync = value;
        applyVSync();
    }

    public void changeGraphicsVSyncCount(int value)
    {
        graphicsVSyncCount = value;
        applyVSync();
    }

    private void applyVSync()
    {
        // With VSync on, the count is at least 1, so a stored 0 still syncs every refresh; on with
        // 2 gives a frame every second refresh. With VSync off, the count is ignored and 0 is set.
        QualitySettings.vSyncCount = graphicsVSync ? Mathf.Max(1, graphicsVSyncCount) : 0;
    }

    /// <summary>
    /// This change method, like the others that have no apply step, only stores the value; nothing
    /// in this class pushes it further.
    /// </summary>
    public void changeGraphicsTiltShiftIntensity(float value)
    {
        graphicsTiltShiftIntensity = value;
    }

    public void changeGraphicsBloom(bool value)
    {
        graphicsBloom = value;
        if (PostProcessingController.Instance != null)
        {
            PostProcessingController.Instance.enableBloom(value);
        }
    }

    public void changeGraphicsScreenSpaceReflections(bool value)
    {
        graphicsScreenSpaceReflections = value;
        if (PostProcessingController.Instance != null)
        {
            PostProcessingController.Instance.enableScreenSpaceReflections(value);
        }
    }

    public void changeGraphicsAmbientOcclusionIntensity(float value)
    {
        graphicsAmbientOcclusionIntensity = value;
        if (PostProcessingController.Instance != null)
        {
            PostProcessingController.Instance.setAmbientOcclusionIntensity(value);
        }
    }

    public void changeRainEffect(bool value)
    {
        graphicsRainEffect = value;
    }

    public void changeGraphicsColorCorrectionFilter(string identifier)
    {
        graphicsColorCorrectionFilterIdentifier = identifier;
    }

    public void changeShadowFadeoutDistance(float value)
    {
        graphicsShadowFadeoutDistance = value;
    }

    /// <summary>
    /// Applies the value to QualitySettings at once, as onStartGame does with the stored value.
    /// </summary>
    public void changeLODBios(float value)
    {
        graphicsLODBias = value;
        QualitySettings.lodBias = value;
    }

    public void changePeopleAnimationQuality(float value)
    {
        graphicsPeopleAnimationQuality = value;
    }

    public void changeTutorialEnabled(bool value)
    {
        tutorialEnabled = value;
    }

    public void changeRunInBackground(bool value)
    {
        runInBackground = value;
        // Set on Application at once, so whether the game keeps running without focus changes
        // without a restart.
        Application.runInBackground = value;
    }

    public void changeSandboxMoney(bool value)
    {
        sandboxMoney = value;
    }

    public void changeLockCursor(bool value)
    {
        controlsLockCursor = value;
        applyLockCursor();
    }

    private void applyLockCursor()
    {
        // Confined keeps the cursor inside the game window without hiding or centring it; turning
        // the option off sets None.
        Cursor.lockState = controlsLockCursor ? CursorLockMode.Confined : CursorLockMode.None;
    }

    public void changeCameraRotationSnapAngle(float angle)
    {
        cameraRotationSnapAngle = angle;
    }

    /// <summary>
    /// Every volume change sets all eight parameters again on every mixer and raises the
    /// mix-changed event, not just the one that changed.
    /// </summary>
    public void changeMasterVolume(float value)
    {
        audioMasterVolume = value;
        updateAudioMix();
    }

    public void changeAudioWorldSfxVolume(float value)
    {
        audioWorldSfxVolume = value;
        updateAudioMix();
    }

    public void changeAudioGlobalSfxVolume(float value)
    {
        audioGlobalSfxVolume = value;
        updateAudioMix();
    }

    public void changeAudioAmbianceVolume(float value)
    {
        audioAmbianceVolume = value;
        updateAudioMix();
    }

    public void changeAudioUIVolume(float value)
    {
        audioUIVolume = value;
        updateAudioMix();
    }

    public void changeAudioBackgroundMusicVolume(float value)
    {
        audioBackgroundMusicVolume = value;
        updateAudioMix();
    }

    public void changeAudioRideMusicVolume(float value)
    {
        audioRideMusicVolume = value;
        updateAudioMix();
    }

    public void changeAudioVoicesVolume(float value)
    {
        audioVoicesVolume = value;
        updateAudioMix();
    }
}
