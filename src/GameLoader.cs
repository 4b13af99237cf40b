/*
 * Runs game startup as a single coroutine. Awake reads an optional -savedatafolder=... launch
 * argument to override the base data path, then starts loadAsync. loadAsync checks write access to
 * each data folder, then loads assets, scenarios, campaign, savegames, blueprints, UI, shaders and
 * custom music in a fixed order, setting the loading-screen status text before each stage. For
 * each failure it catches, it shows an error window whose closing quits the application, marks the
 * status as failed through onFailedLoading, and stops the coroutine. After the title scene loads
 * additively, it sends analytics, copies a Steam join-game launch option into GameSessionManager
 * and waits for the loading screen to fade out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Crosstales.BWF;
using I2.Loc;
using Parkitect.UI;
using Steamworks;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using Random = System.Random;

public class GameLoader : MonoBehaviour
{
    /// <summary>
    /// Resolved once, when the instance is created, and shared by every generic error window below.
    /// </summary>
    private string genericLoadingErrorMessage = I18N.GetString("There was an error when loading the game.");

    /// <summary>
    /// Shows the status text and reports readyToLoad and fadedOut, which the end of loadAsync waits
    /// on.
    /// </summary>
    public LoadingScreenAnimator loadingScreenAnimator;
    /// <summary>
    /// Passed to MSetup.Initialize before any other loading step.
    /// </summary>
    public global::Caldavo.MConfig Config;

    /// <summary>
    /// Destroyed once the title scene has loaded; eventSystemObject is destroyed just before that
    /// scene starts loading.
    /// </summary>
    public Camera loadingScreenCamera;
    public GameObject eventSystemObject;


    void Awake()
    {
        // Any exception while reading arguments is swallowed, so startup continues with the
        // default base path.
        try
        {
            string[] startupArguments = Environment.GetCommandLineArgs();

            foreach (string argument in startupArguments)
            {
                // Example: "-saveDataFolder=D:\Saves" gives group 1 "saveDataFolder", which
                // matches after lowercasing, and group 2 "D:\Saves", kept as written. Keys
                // containing characters other than letters and digits, or arguments without "=",
                // do not match.
                Match match = Regex.Match(argument, @"^\-([a-zA-Z0-9]+)\=(.+)$");
                if (match.Success && match.Groups[1].Value.ToLower(CultureInfo.InvariantCulture) == "savedatafolder")
                {
                    // If the argument appears more than once, the last one wins.
                    FilePaths.overrideBasePath = match.Groups[2].ToString();
                }
            }
        }
        catch (Exception) { }

        // Keeps this object alive across the scene load below; the coroutine destroys it itself at
        // the end.
        DontDestroyOnLoad(this);
        load();
    }

    public void load()
    {
        StartCoroutine(loadAsync());
    }

    private IEnumerator loadAsync()
    {
        global::Caldavo.MSetup.Initialize(Config, null);

        // The asset load starts here so it runs while the directory checks proceed; it is awaited
        // only at the "Loading assets" stage.
        ResourceRequest assetManagerLoader = ScriptableSingleton<AssetManager>.LoadAsync();
        // Used at the end to enforce a minimum total loading time of one second.
        float loadStartTime = Time.realtimeSinceStartup;

        // The base folder is checked before setupRequiredDirectories, which creates the other
        // folders inside it.
        if (!testDirectoryPermissions(FilePaths.getFolderPath("")))
        {
            ErrorWindow.launch(GlobalStrings.getUnauthorizedAccessErrorMessage(FilePaths.getFolderPath("")))
                .windowFrame.OnClose += (_) => Application.Quit();

            onFailedLoading();

            yield break;
        }

        try
        {
            Debug.Log("Setting up required directories...");
            GameController.setupRequiredDirectories();

            // A fixed German culture keeps the logged date format the same whatever the user's
            // locale.
            Debug.Log("Date: " + DateTime.Now.ToString(new CultureInfo("de-DE")));
            Debug.Log("Operating System: " + SystemInfo.operatingSystem);
            Debug.Log("Graphics device: " + SystemInfo.graphicsDeviceName + " (" + SystemInfo.graphicsDeviceID + ")");
            Debug.Log("Graphics device vendor: " + SystemInfo.graphicsDeviceVendor + " (" +
                      SystemInfo.graphicsDeviceVendorID + ")");
            Debug.Log("Resolution: " + Screen.currentResolution.width + "x" + Screen.currentResolution.height + "; " +
                      Screen.dpi + "dpi");

            Debug.Log("Starting to load Version 1.9d (v" +
                      167 + " / " + ScriptableSingleton<BuildArtefacts>.Instance.buildNumber + ")..."
            );
        }
        catch (Exception e)
        {
            StacktraceErrorWindow
                .launch(genericLoadingErrorMessage, e.ToString(), "Failed setting up required game directories.")
                .windowFrame.OnClose += (_) => Application.Quit();

            onFailedLoading();

            yield break;
        }
        
        // The subfolder paths come from GameController and are checked only after
        // setupRequiredDirectories has run; each check uses the same fail-and-quit pattern as the
        // base folder check.
        Debug.Log("Testing permissions for " + GameController.savegamesPath);
        if (!testDirectoryPermissions(GameController.savegamesPath))
        {
            ErrorWindow.launch(GlobalStrings.getUnauthorizedAccessErrorMessage(GameController.savegamesPath))
                .windowFrame.OnClose += (_) => Application.Quit();

            onFailedLoading();

            yield break;
        }

        Debug.Log("Testing permissions for " + GameController.scenariosPath);
        if (!testDirectoryPermissions(GameController.scenariosPath))
        {
            ErrorWindow.launch(GlobalStrings.getUnauthorizedAccessErrorMessage(GameController.scenariosPath))
                .windowFrame.OnClose += (_) => Application.Quit();

            onFailedLoading();

            yield break;
        }

        Debug.Log("Testing permissions for " + GameController.blueprintsPath);
        if (!testDirectoryPermissions(GameController.blueprintsPath))
        {
            ErrorWindow.launch(GlobalStrings.getUnauthorizedAccessErrorMessage(GameController.blueprintsPath))
                .windowFrame.OnClose += (_) => Application.Quit();

            onFailedLoading();

            yield break;
        }

        Debug.Log("Testing permissions for " + GameController.customMusicPath);
        if (!testDirectoryPermissions(GameController.customMusicPath))
        {
            ErrorWindow.launch(GlobalStrings.getUnauthorizedAccessErrorMessage(GameController.customMusicPath))
                .windowFrame.OnClose += (_) => Application.Quit();

            onFailedLoading();

            yield break;
        }

        Debug.Log("Testing permissions for " + GameController.imagesPath);
        if (!testDirectoryPermissions(GameController.imagesPath))
        {
            ErrorWindow.launch(GlobalStrings.getUnauthorizedAccessErrorMessage(GameController.imagesPath))
                .windowFrame.OnClose += (_) => Application.Quit();

            onFailedLoading();

            yield break;
        }

        // Yields one frame before the asset stage begins.
        yield return null;
        
        loadingScreenAnimator.setLoadingStatusText(I18N.GetString("Loading assets..."));
        Debug.Log("Loading assets...");
        float assetsLoadTime = Time.realtimeSinceStartup;

        // Polled once per frame until the request started at the top completes.
        while (!assetManagerLoader.isDone)
            yield return null;
        
        // DLC is loaded only after the main asset manager has finished loading.
        ScriptableSingleton<AssetManager>.Instance.loadDLC();

        // Durations are in milliseconds: an elapsed 0.25 s in real time is logged as 250.
        Debug.Log("Loaded assets in " + (Time.realtimeSinceStartup - assetsLoadTime) * 1000);


        Debug.Log("Loading scenarios...");
        loadingScreenAnimator.setLoadingStatusText((I18N.GetString("Loading scenarios...")));
        IEnumerator loadingEnumerator = SavegameManager.Scenarios.loadFilesAsync();
        // hasBeenLoaded advances the enumerator one step per frame and returns true once it ends;
        // if a step throws, it shows the error and rethrows, which ends this coroutine.
        while (!hasBeenLoaded(loadingEnumerator, GameController.scenariosPath, "Failed loading scenario cache."))
            yield return null;

        loadingEnumerator = SavegameManager.Campaign.loadFilesAsync();

        // The built-in campaign path only decides whether the storage-location hint appears in an
        // IO error message.
        while (!hasBeenLoaded(loadingEnumerator, GameController.builtInCampaignPath, "Failed loading campaign cache."))
            yield return null;

        // Waiting for the end of the frame lets the current status text render before the next
        // stage starts.
        yield return new WaitForEndOfFrame();

        Debug.Log("Loading savegames...");
        loadingScreenAnimator.setLoadingStatusText(I18N.GetString("Loading savegames..."));
        yield return new WaitForEndOfFrame();

        loadingEnumerator = SavegameManager.Savegames.loadFilesAsync();
        while (!hasBeenLoaded(loadingEnumerator, GameController.savegamesPath, "Failed loading savegame cache."))
            yield return null;

        yield return new WaitForEndOfFrame();

        Debug.Log("Loading blueprints...");
        loadingScreenAnimator.setLoadingStatusText(I18N.GetString("Loading blueprints..."));
        loadingEnumerator = BlueprintManager.InstanceNotInitialized.loadFilesAsync();
        while (!hasBeenLoaded(loadingEnumerator, GameController.blueprintsPath, "Failed loading blueprint cache."))
            yield return null;

        yield return new WaitForEndOfFrame();

        loadingScreenAnimator.setLoadingStatusText((I18N.GetString("Loading UI...")));
        Debug.Log("Loading UI assets...");
        float uiLoadTime = Time.realtimeSinceStartup;
        // Yielding the load request suspends until the UI assets have finished loading.
        yield return ScriptableSingleton<UIAssetManager>.LoadAsync();
        Debug.Log("Loaded UI assets in " + (Time.realtimeSinceStartup - uiLoadTime) * 1000);

        loadingScreenAnimator.setLoadingStatusText((I18N.GetString("Loading shaders...")));
        // One frame passes so "Loading shaders..." is drawn before the warm-up, which runs
        // synchronously and blocks.
        yield return null;

        Debug.Log("Loading shaders...");
        float shaderLoadTime = Time.realtimeSinceStartup;
        try
        {
            ScriptableSingleton<AssetManager>.Instance.shaderVariants.WarmUp();
            ScriptableSingleton<AssetManager>.Instance.shaderVariantsExceptMacOS.WarmUp();
        }
        catch (Exception e)
        {
            StacktraceErrorWindow.launch(genericLoadingErrorMessage, e.ToString()).windowFrame.OnClose +=
                (_) => Application.Quit();

            onFailedLoading();

            // Rethrowing after the window opens ends the coroutine here.
            throw;
        }

        Debug.Log("Loaded shaders assets in " + (Time.realtimeSinceStartup - shaderLoadTime) * 1000);

        loadingScreenAnimator.setLoadingStatusText((I18N.GetString("Loading custom music...")));
        Debug.Log("Loading custom music...");
        float customMusicLoadTime = Time.realtimeSinceStartup;
        loadingEnumerator = ScriptableSingleton<SoundAssetManager>.Instance.rideJukebox.loadCustomMusic();
        while (!hasBeenLoaded(loadingEnumerator, GameController.customMusicPath, "Failed loading custom music."))
            yield return null;

        Debug.Log("Loaded custom music in " + (Time.realtimeSinceStartup - customMusicLoadTime) * 1000);

        // Removed before the title scene is loaded additively.
        Destroy(eventSystemObject);

        loadingScreenAnimator.setLoadingStatusText(I18N.GetString("Loading title screen..."));
        Debug.Log("Load title screen...");
        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync("campaignMenu", LoadSceneMode.Additive);
        yield return asyncLoad;
        Debug.Log("Title screen loaded.");

        Destroy(loadingScreenCamera.gameObject);

        // Enforces a one-second minimum in real time, unaffected by time scale. Example: if 0.4 s
        // has passed, it waits 0.6 s; if 1.2 s has passed, it does not wait.
        if (Time.realtimeSinceStartup - loadStartTime < 1f)
            yield return new WaitForSecondsRealtime(1f - (Time.realtimeSinceStartup - loadStartTime));

        // Loading is not marked done until the BWFManager singleton reports it is ready.
        while (!Crosstales.Common.Util.Singleton<BWFManager>.Instance.isReady)
        {
            yield return null;
        }

        loadingScreenAnimator.setLoadingStatusText(I18N.GetString("Done!"));

        //determinism test
        {
            // Random is seeded with 100, so every run produces the same inputs; the results differ
            // only through how this machine performs float arithmetic. Each of the five stages
            // starts from the previous stage's result.
            float randomMultiplies = 10_000;
            Random random = new Random(100);
            for (int i = 0; i < 1000; i++)
            {
                // Multiplies and then divides by factors in [0, 10).
                randomMultiplies *= (float) random.NextDouble() * 10;
                randomMultiplies /= (float) random.NextDouble() * 10;
            }

            float sqrs = randomMultiplies;
            for (int i = 0; i < 1000; i++)
            {
                sqrs = Mathf.Sqrt(sqrs) * (float) random.NextDouble();
            }

            float sinCos = sqrs;
            for (int i = 0; i < 1000; i++)
            {
                sinCos = Mathf.Sin(sinCos) + Mathf.Cos((float) random.NextDouble() * Mathf.PI);
            }

            float additions = sinCos;
            for (int i = 0; i < 1000; i++)
            {
                additions += (float) random.NextDouble() - (float) random.NextDouble() - (float) random.NextDouble() +
                             (float) random.NextDouble();
            }

            float floorCeilRound = additions;
            for (int i = 0; i < 1000; i++)
            {
                // Random.Next returns a non-negative int; it is cast to float and rounded before
                // being added.
                floorCeilRound += Mathf.Round((float) random.Next());
            }

            AnalyticsEvent.Custom("gameStart", new Dictionary<string, object>
            {
                {"operatingSystem", SystemInfo.operatingSystem},
                {"graphicsDeviceType", SystemInfo.graphicsDeviceType},
                {"graphicsDeviceID", SystemInfo.graphicsDeviceID},
                {"graphicsDeviceName", SystemInfo.graphicsDeviceName},
                {"processorCount", SystemInfo.processorCount},
                {"processorType", SystemInfo.processorType},
                {"supports2DArrayTextures", SystemInfo.supports2DArrayTextures},
                {"supportsInstancing", SystemInfo.supportsInstancing},
                {"steam", SteamManager.Initialized}
            });

            // The "R" round-trip format with the invariant culture keeps every float bit-exact and
            // independent of locale, so values from different machines can be compared directly.
            AnalyticsEvent.Custom("gameStartDeterminism", new Dictionary<string, object>
            {
                {"operatingSystem", SystemInfo.operatingSystem},
                {"processorType", SystemInfo.processorType},
                {
                    "determinismTestRandomMultiplies",
                    randomMultiplies.ToString("R", CultureInfo.InvariantCulture)
                },
                {"determinismTestSqrs", sqrs.ToString("R", CultureInfo.InvariantCulture)},
                {"determinismTestSinCos", sinCos.ToString("R", CultureInfo.InvariantCulture)},
                {"determinismTestAdditions", additions.ToString("R", CultureInfo.InvariantCulture)},
                {"determinismTestRounding", floorCeilRound.ToString("R", CultureInfo.InvariantCulture)}
            });
        }

        if (SteamManager.Initialized)
        {
            string launchCommandLine;
            // Reads at most 128 characters of the launch command line.
            SteamApps.GetLaunchCommandLine(out launchCommandLine, 128);
            // Only a command line that starts with exactly "-joinGame=" is parsed; the comparison
            // is case-sensitive.
            if (launchCommandLine.StartsWith("-joinGame="))
            {
                if (SteamJoinGameHandler.parseConnectionString(launchCommandLine, out var region,
                    out var roomConnectionString, out _))
                {
                    // The invitation is stored on GameSessionManager because that object survives
                    // scene changes; the third parsed output is discarded.
                    GameSessionManager.Instance.triggerInvitationToMultiplayerGame = true;
                    GameSessionManager.Instance.regionConnectionString = region;
                    GameSessionManager.Instance.roomConnectionString = roomConnectionString;
                }
            }
        }

        // Waits until the animator signals it is ready for the scene change.
        while (!loadingScreenAnimator.readyToLoad)
            yield return null;

        // Four end-of-frame waits pass before the fade starts.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        loadingScreenAnimator.fadeOut();

        while (!loadingScreenAnimator.fadedOut)
            yield return null;

        gameObject.SetActive(false);
        Destroy(gameObject);


        yield return SceneManager.UnloadSceneAsync(0);
    }

    private void onFailedLoading()
    {
        // Logs the status text of the stage that failed before replacing it with the failure
        // message.
        Debug.Log("Failed to load during step: " + loadingScreenAnimator.getLoadingStatusText());
        loadingScreenAnimator.setLoadingStatusText(I18N.GetString("Failed to load!"));
    }

    /**
     * testDirectoryPermissions creates the directory if needed and writes and deletes a temporary file in it
     * @return true if testing the directory went fine, false otherwise
     */
    private bool testDirectoryPermissions(string path)
    {
        // Missing-folder, access and other IO errors return false; other exceptions propagate to
        // the caller.
        try
        {
            // CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(path)) 
                Directory.CreateDirectory(path);

            // A one-byte file is written and then deleted, which proves both write and delete
            // access. An existing file with this name is overwritten and then removed.
            string tempFile = System.IO.Path.Combine(path, "tempfile.tmp");
            File.WriteAllBytes(
                tempFile,
                new byte[1]
            );
            File.Delete(tempFile);

            return true;
        }
        catch (DirectoryNotFoundException e)
        {
            Debug.LogError(e);
            return false;
        }
        catch (UnauthorizedAccessException e)
        {
            Debug.LogError(e);
            return false;
        }
        catch (IOException e)
        {
            Debug.LogError(e);
            return false;
        }
    }

    /// <summary>
    /// Advances the enumerator by one step and checks whether it has finished,
    /// showing an error window should advancing fail
    /// </summary>
    /// <param name="enumerator">enumerator to run</param>
    /// <param name="path">path this might be accessing, used to figure out if it might be OneDrive related</param>
    /// <param name="failAdditionalInfo">additional info shown should everything fail</param>
    /// <returns>true if the enumerator has finished, false otherwise</returns>
    private bool hasBeenLoaded(IEnumerator enumerator, string path, string failAdditionalInfo = null)
    {
        // Stays false if MoveNext throws; every catch block rethrows, so that false value is never
        // returned.
        bool ret = false;
        try
        {
            ret = !enumerator.MoveNext();
        }
        catch (UnauthorizedAccessException e)
        {
            // The message names the base data folder, not the path argument.
            StacktraceErrorWindow.launch(GlobalStrings.getUnauthorizedAccessErrorMessage(FilePaths.getFolderPath("")),
                e.ToString(), failAdditionalInfo).windowFrame.OnClose += (_) => Application.Quit();

            onFailedLoading();

            throw;
        }
        catch (IOException e)
        {
            string message = genericLoadingErrorMessage;
            // Only an IO error on a path containing "OneDrive" adds the hint about keeping the
            // data folder stored locally.
            if (path != null && path.Contains("OneDrive"))
            {
                message += "\n" + I18N.GetString(
                    "This might be caused by your OneDrive configuration. Please make sure the \"My Documents/Parkitect\" folder is marked as \"Always keep on this device\" or excluded from OneDrive.");
            }

            StacktraceErrorWindow.launch(message, e.ToString(), failAdditionalInfo)
                .windowFrame.OnClose += (_) => Application.Quit();

            onFailedLoading();

            throw;
        }
        catch (Exception e)
        {
            StacktraceErrorWindow.launch(genericLoadingErrorMessage, e.ToString(), failAdditionalInfo).windowFrame
                .OnClose += (_) => Application.Quit();

            onFailedLoading();

            throw;
        }

        return ret;
    }
}
