/*
 * Persistent singleton that switches the game into a park. It shows a loading screen, quits the
 * running game, loads the main scene and may run a supplied park-loading routine while driving a
 * progress slider. It adds the scenario editor scene when needed, catches up a multiplayer
 * session, and starts queued objects in time-sliced batches before hiding the loading screen. load
 * and the two loadSavegame overloads, one for a file path and one for a stream, differ only in
 * which loading routine, if any, they hand to loadAsync.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Loader : MonoBehaviour
{
    /// <summary>
    /// Lets the park-loading call be put off until the main scene has loaded; the caller keeps the
    /// returned Coroutine to wait on.
    /// </summary>
    private delegate Coroutine LoadGameCoroutine();

    private static Loader __instance;

    /// <summary>
    /// The first access creates a GameObject carrying a Loader, and its Awake keeps that object
    /// alive across scene loads.
    /// </summary>
    public static Loader Instance
    {
        get
        {
            if (__instance == null)
            {
                var go = new GameObject("Loader");
                __instance = go.AddComponent<Loader>();
            }

            return __instance;
        }
    }

    private void Awake()
    {
        DontDestroyOnLoad(this);
    }

    private void OnDestroy()
    {
        // Clearing the field lets the next access create a new loader.
        __instance = null;
    }


    public void load(GameController.GameMode gameMode)
    {
        StartCoroutine(loadAsync(null, gameMode));
    }

    public void loadSavegame(string filePath, GameController.GameMode gameMode, ParkSettings settings, bool rememberFilePath, bool newPark, bool showNewParkUI = true, GameController.OnParkLoadedHandler onParkLoadedHandler = null, SerializationContext.Context context = SerializationContext.Context.LocalSave)
    {
        // The lambda captures the arguments. GameController.Instance is read only when loadAsync
        // invokes it, after the main scene is loaded, not at call time.
        StartCoroutine(loadAsync(() => GameController.Instance.loadGameFromFile(filePath, gameMode, settings, rememberFilePath, newPark, showNewParkUI, onParkLoadedHandler, context), gameMode));
    }

    public void loadSavegame(System.IO.Stream stream, GameController.GameMode gameMode, ParkSettings settings, bool newPark, bool showNewParkUI = true, GameController.OnParkLoadedHandler onParkLoadedHandler = null, SerializationContext.Context context = SerializationContext.Context.LocalSave)
    {
        StartCoroutine(loadAsync(() => GameController.Instance.loadGameFromStream(stream, gameMode, settings, newPark, showNewParkUI, onParkLoadedHandler, context), gameMode));
    }


    private IEnumerator loadAsync(LoadGameCoroutine loadGameCoroutine, GameController.GameMode gameMode)
    {
        InternalEventManager.Instance.RaiseOnBeforeLoadPark();
        
        // Start loading the new scenes
        GameController gameController = GameController.Instance;

        Debug.Log("Switching into park...");
        // The loading screen is loaded additively, found by its tag and kept alive so the
        // single-mode main scene load below does not remove it.
        var loadRecyclableSceneAsync = SceneManager.LoadSceneAsync("loadingScreen", LoadSceneMode.Additive);
        yield return loadRecyclableSceneAsync;

        GameObject loadingScreen = GameObject.FindGameObjectWithTag("LoadingScreen");
        DontDestroyOnLoad(loadingScreen);
        var loadingScreenAnimationController = loadingScreen.GetComponentInChildren<LoadingScreenAnimationController>();
        var loadingProgressSlider = loadingScreen.GetComponentInChildren<Slider>();
        var loadingProgressStateText = loadingScreen.GetComponentInChildren<TextMeshProUGUI>();

        // The old scene is torn down only after the screen has fully faded in.
        yield return StartCoroutine(loadingScreenAnimationController.animateIn());
        ObjectEventManager.cleanup();

        // This is the controller captured before the main scene loads, that is, the running
        // game's.
        if (gameController != null)
            gameController.quitGame();

        var loadMainSceneAsync = SceneManager.LoadSceneAsync("main");
        yield return loadMainSceneAsync;
        SceneManager.SetActiveScene(SceneManager.GetSceneByName("main"));
        Debug.Log("Main scene loaded...");

        Camera mainCamera = Camera.main;
        // The camera and object updates stay off during loading; they are switched back on after
        // the multiplayer catch-up and after object start-up.
        mainCamera.enabled = false;
        ObjectEventManager.Instance.updatesEnabled = false;

        // Catch-up is needed in multiplayer unless in replay mode, and in replay mode only when
        // the player joined on this network tick.
        var needsToCatchUp = CommandController.Instance.isInMultiplayerMode() && (!CommandController.Instance.multiplayerController.isReplayMode || CommandController.Instance.multiplayerController.joinedThisNetworkTick);

        if (loadGameCoroutine != null) {
            var loadingCoroutine = loadGameCoroutine.Invoke();
            var loadingProgressTarget = 0.8f;
            // When a catch-up follows, loading fills the whole slider, and the catch-up phase then
            // refills it from 0 to 0.8; otherwise loading fills it to 0.8.
            if (needsToCatchUp)
                loadingProgressTarget = 1;
            // The game's own loading flag is polled once per frame for progress, and then the
            // routine's coroutine is awaited to its end.
            while (GameController.Instance.isLoadingGame) {
                loadingProgressSlider.value = GameController.Instance.loadingProgress * loadingProgressTarget;

                yield return null;
            }
            yield return loadingCoroutine;
        }

        if (gameMode == GameController.GameMode.SCENARIO_EDITOR) {
            GameController.Instance.isInScenarioEditor = true;

            var loadScenarioEditorAsync = SceneManager.LoadSceneAsync("scenarioEditor", LoadSceneMode.Additive);
            yield return loadScenarioEditorAsync;

            Debug.Log("Scenario editor scene loaded...");
        }

        var unloadAssetsHandle = Resources.UnloadUnusedAssets();
        yield return unloadAssetsHandle;
        Debug.Log("Unloaded unused assets...");

        GameController.Instance.loadingHasBeenCompleted = true;

        // Start or join multiplayer game if in MP.
        if (CommandController.Instance.isInMultiplayerMode() && CommandController.Instance.multiplayerController.connectedToNetwork && needsToCatchUp) {
            // this will make the menu buttons enabled so that QuickSave is possible
            CommandController.Instance.multiplayerController.RaiseOnParkLoadingCompleted();

            // The fixed catch-up speed applies only during this wait and is cleared right after
            // the loop.
            CommandController.Instance.multiplayerController.setFixedCatchupSpeed(5);
            loadingProgressStateText.text = I18N.GetString("Joining game");
            // await first tick catchup. This might take a while as we may receive a lot of commands in the early beginning.
            var initialDeltaLogicTicks = CommandController.Instance.multiplayerController.getDeltaLogicTickCount();
            var deltaTicks = initialDeltaLogicTicks;
            var loadingProgressTarget = 0f;
            bool stopLoadingOnDesync = false;
            // The wait lasts until fewer than 11 ticks remain. stopLoadingOnDesync stays false, so
            // only the tick gap ends the loop.
            while (deltaTicks > 10 && (!stopLoadingOnDesync || (CommandController.Instance.isInMultiplayerMode() && !CommandController.Instance.multiplayerController.ownState.desynced))) {
                // InverseLerp maps the gap onto progress: an initial gap of 110 and a current one
                // of 60 give 0.5. Max keeps the bar from moving back if the gap grows again.
                loadingProgressTarget = Mathf.Max(loadingProgressTarget, Mathf.InverseLerp(initialDeltaLogicTicks, 10f, deltaTicks));
                loadingProgressSlider.value = loadingProgressTarget * 0.8f;
                yield return null;
                deltaTicks = CommandController.Instance.multiplayerController.getDeltaLogicTickCount();
            }
            CommandController.Instance.multiplayerController.clearFixedCatchupSpeed();
            CommandController.Instance.multiplayerController.onFinishedCatchingUp();
        }

        mainCamera.enabled = true;
        var startTotalCount = ObjectEventManager.Instance.objectsInStartQueue;
        var startCoroutine = ObjectEventManager.Instance.enableStartAsync();
        int startedObjects = 0;
        float startTime = Time.realtimeSinceStartup;
        while (startCoroutine.MoveNext()){
            ++startedObjects;
            var elapsedTime = Time.realtimeSinceStartup - startTime;
            // Object start-up fills the last fifth of the slider: starting half of the queue shows
            // 0.8 + 0.5 × 0.2 = 0.9.
            loadingProgressSlider.value = 0.8f + (startTotalCount - ObjectEventManager.Instance.objectsInStartQueue) / (float) startTotalCount * 0.2f;
            // A frame is yielded only once more than 1/15 s has passed and more than 50 objects
            // have started since the last yield, so large start queues still let frames draw.
            if (elapsedTime > 1f / 15f && startedObjects > 50) {
                startedObjects = 0;
                yield return null;
                startTime = Time.realtimeSinceStartup;
            }
        }
        
        EventManager.Instance.RaiseOnStartPlayingPark();
        GameController.Instance.isPlayingPark = true;
        AchievementsTracker.Instance.initialize();

        ObjectEventManager.Instance.updatesEnabled = true;

        // Four frames are rendered with the park running before the loading screen is removed.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        loadingScreenAnimationController.Kill();

        Debug.Log("Done switching.");
    }
}
