/*
 * Runs the in-game options menu, with at most one instance held in the static instance property.
 * Creating it locks game input and camera control, shows the stats and load buttons only where
 * they apply, and calls show, which registers hide with the escape hierarchy, hides the other UI
 * canvases, fades the menu in over a blurred scene and pauses the game outside multiplayer. hide
 * reverses these steps and ends its fade by destroying the menu, and OnDestroy releases the locks,
 * restores the cursor and unsubscribes. The save and load windows take hide off the escape
 * hierarchy while they are open and put it back when they close. updateButtonStates enables Save
 * and Quit depending on whether a save is running and whether the scenario can be saved.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

namespace Parkitect.UI
{
    public class OptionsMenu : MonoBehaviour
    {
        public Button quitButton;
        public Button saveButton;
        public Button statsButton;
        public Button loadButton;

        private RectTransform rectTransform;

        [SerializeField]
        private CanvasGroup canvasGroup;

        [SerializeField]
        private RectTransform stillSavingMessageContent;

        [SerializeField]
        private RectTransform saveWarningMessageContent;

        [SerializeField]
        private TextMeshProUGUI saveWarningMessage;

        /// <summary>
        /// Time scale captured before pausing in show and restored in hide; it is only written
        /// outside multiplayer.
        /// </summary>
        private float gameSpeed;

        /// <summary>
        /// Cursor in use before the menu opened; Awake replaces it with DEFAULT_FORCE and OnDestroy
        /// puts it back.
        /// </summary>
        private CursorType ingameCursorType;

        public static OptionsMenu instance { get; private set; }

        /// <summary>
        /// Creates the menu from its prefab only when none exists and otherwise returns the
        /// existing one. instance is assigned from Instantiate's return value, so it is still null
        /// while Awake runs.
        /// </summary>
        public static OptionsMenu launch()
        {
            if (instance == null)
            {
                instance = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.optionsMenuGO);
            }

            return instance;
        }

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();

            // These locks are popped in OnDestroy, so they are released only when the menu object
            // is destroyed, not when it is hidden.
            GameController.Instance.pushGameInputLock();
            GameController.Instance.pushCameraControlLock();

            rectTransform.SetParent(UIWindowsController.Instance.transform, false);

            // Stats need Steam to be initialized and achievements enabled for the park; loading is
            // offered only outside multiplayer.
            statsButton.gameObject.SetActive(SteamManager.Initialized &&
                                             GameController.Instance.park.achievementController.achievementsEnabled);
            loadButton.gameObject.SetActive(!CommandController.Instance.isInMultiplayerMode());

            show();

            ingameCursorType = ScriptableSingleton<CursorManager>.Instance.cursorType;
            ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.DEFAULT_FORCE);

            // A finished save changes finishedSavingGame and lastSaveTime, so the buttons and
            // warning are re-evaluated.
            EventManager.Instance.OnGameSaved += onGameSaved;
        }

        private void onGameSaved()
        {
            updateButtonStates();
        }

        private void Start()
        {
            updateButtonStates();
        }

        /// <summary>
        /// Save needs a finished previous save and, in the scenario editor, a passing scenario
        /// check whose error is shown on the Save button. Quit only needs the previous save to have
        /// finished. While a save is still running the stale-save warning is left as it is.
        /// </summary>
        private void updateButtonStates()
        {
            bool canSave = true;
            bool canServe = true;
            if (GameController.Instance.isInScenarioEditor)
            {
                ScenarioSaveChecker.ScenarioSaveResult result = ScenarioSaveChecker.check();
                if (!result.canSave)
                {
                    canSave = false;
                    FormValidation.showError(saveButton.GetComponent<RectTransform>(), result.error, false);
                }
            }

            if (!GameController.Instance.finishedSavingGame)
            {
                canSave = false;
                canServe = false;
            }

            stillSavingMessageContent.gameObject.SetActive(!GameController.Instance.finishedSavingGame);

            if (canServe)
            {
                // Real seconds since the last save go through floorToNearest with 60 and are
                // divided by 60 and rounded to give minutes; for example 18,000 s gives 300, which
                // reaches the 5 * 60 minute threshold of five hours and shows the warning.
                int minutesSinceLastSave = Mathf.RoundToInt(MathUtility.floorToNearest(Time.realtimeSinceStartup - GameController.Instance.lastSaveTime, 60) / 60f);

                if (minutesSinceLastSave >= 5 * 60)
                {
                    saveWarningMessageContent.gameObject.SetActive(true);
                    saveWarningMessage.text = I18N.GetString("The last time this park has been saved is {0} ago",
                        TextUtility.formatTimeMinutes(minutesSinceLastSave));
                }
                else
                {
                    saveWarningMessageContent.gameObject.SetActive(false);
                }
            }

            saveButton.interactable = canSave;
            quitButton.interactable = canServe;
        }
        
        private void OnDestroy()
        {
            // Removing hide here as well covers a menu destroyed without going through hide; the
            // pops pair with the pushes in Awake.
            EscapeHierarchy.Instance.remove(hide);
            GameController.Instance.popGameInputLock();
            GameController.Instance.popCameraControlLock();

            ScriptableSingleton<CursorManager>.Instance.setCursorType(ingameCursorType);
            
            // The handler is removed only while an EventManager still exists.
            if (EventManager.Exists)
                EventManager.Instance.OnGameSaved -= onGameSaved;
            instance = null;
        }

        private void show()
        {
            EscapeHierarchy.Instance.push(hide);
            // false hides these canvas groups; hide passes the same tags with true to show them
            // again.
            GameController.Instance.setUICanvasVisibility(UICanvas.UICanvasTag.Menu | UICanvas.UICanvasTag.Notification
                                                           | UICanvas.UICanvasTag.WorldOverlay |
                                                           UICanvas.UICanvasTag.WorldSpace |
                                                           UICanvas.UICanvasTag.Tutorial, false);
            // Any running fade is stopped so the fade-in starts cleanly.
            StopAllCoroutines();
            StartCoroutine(animateShow());

            if (!CommandController.Instance.isInMultiplayerMode())
            {
                // The current time scale is saved before pausing so hide can restore the same
                // speed.
                gameSpeed = Time.timeScale;
                GameController.Instance.setGameSpeed(0);
            }
        }

        public void hide()
        {
            EscapeHierarchy.Instance.remove(hide);
            GameController.Instance.setUICanvasVisibility(UICanvas.UICanvasTag.Menu | UICanvas.UICanvasTag.Notification
                                                           | UICanvas.UICanvasTag.WorldOverlay |
                                                           UICanvas.UICanvasTag.WorldSpace |
                                                           UICanvas.UICanvasTag.Tutorial, true);
            // The hide animation finishes by destroying the menu, which is what runs OnDestroy.
            StartCoroutine(animateHide());

            if (!CommandController.Instance.isInMultiplayerMode())
            {
                GameController.Instance.setGameSpeed(gameSpeed);
            }
        }

        public void onSave()
        {
            // While the save window is open, hide is off the escape hierarchy; the close handler
            // below pushes it back.
            EscapeHierarchy.Instance.remove(hide);

            var window = UIWindowsController.Instance.spawnWindowFromPrefab<SaveGameWindow>(
                ScriptableSingleton<UIAssetManager>.Instance.saveGameWindowGO);

            window.windowFrame.centerToScreen();

            window.windowFrame.OnClose += delegate(UIWindowFrame windowFrame)
            {
                EscapeHierarchy.Instance.push(hide);
            };
        }

        public void onLoad()
        {
            EscapeHierarchy.Instance.remove(hide);

            var window = UIWindowsController.Instance.spawnWindowFromPrefab<LoadGameWindow>(
                ScriptableSingleton<UIAssetManager>.Instance.loadGameWindowGO);

            window.windowFrame.centerToScreen();

            // The scenario editor lists scenarios and normal play lists savegames, and the load
            // below keeps the same game mode.
            SavegameManager sgm = GameController.Instance.isInScenarioEditor
                ? SavegameManager.Scenarios
                : SavegameManager.Savegames;
            window.savegamePicker.setSavegameManager(sgm);

            window.OnLoad += delegate(SavegameFile savegameFile)
            {
                GameController.GameMode gameMode = GameController.Instance.isInScenarioEditor
                    ? GameController.GameMode.SCENARIO_EDITOR
                    : GameController.GameMode.NORMAL;
                // A nonzero contentSource is passed on as rememberFilePath.
                Loader.Instance.loadSavegame(savegameFile.path, gameMode, null, savegameFile.contentSource != 0, false);
            };

            window.windowFrame.OnClose += delegate(UIWindowFrame windowFrame)
            {
                EscapeHierarchy.Instance.push(hide);
            };
        }

        public void openSettings()
        {
            Instantiate(ScriptableSingleton<UIAssetManager>.Instance.settingsWindowGO);
        }

        public void onOpenStatsWindow()
        {
            UIWindowsController.Instance.spawnWindowFromPrefab<StatWindow>(
                ScriptableSingleton<UIAssetManager>.Instance.statWindowGO);
            hide();
        }

        public void onOpenAchievementsWindow()
        {
            UIWindowsController.Instance.spawnWindowFromPrefab<UIWindow>(
                ScriptableSingleton<UIAssetManager>.Instance.achievementWindowGO);
            hide();
        }

        public void onOpenContentManager()
        {
            UIWindowsController.Instance.spawnWindowFromPrefab<ContentManagerWindow>(
                    ScriptableSingleton<UIAssetManager>.Instance.contentManagerWindowGO)
                .windowFrame.centerToScreen();
        }

        public void onQuit()
        {
            // Quitting goes to the campaign map only after the player confirms in a bubble
            // anchored to the Quit button.
            ConfirmationBubble.launch(quitButton.transform as RectTransform, delegate
            {
                GameController.Instance.quitToCampaignMap();
            });
        }

        /// <summary>
        /// Fades the menu in over about 0.2 s, as t rises by five times the unscaled frame time,
        /// which Time.timeScale does not affect; at 60 fps that is about 0.083 per frame, or 12
        /// frames. Each open window's alpha is capped at 1 - t, so windows fade out as the menu
        /// fades in, and the blur grows from 0 to 3. The window list is read once, before the loop.
        /// </summary>
        private IEnumerator animateShow()
        {
            BlurOptimized blur = Camera.main.gameObject.GetComponent<BlurOptimized>();
            blur.enabled = true;
            var windows = UIWindowsController.Instance.getWindows();
            float t = 0;
            while (t < 1)
            {
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 5f);
                canvasGroup.alpha = t;

                for (int i = 0; i < windows.Count; i++)
                {
                    var windowFrame = windows[i];
                    windowFrame.canvasGroup.alpha = Mathf.Min(windowFrame.canvasGroup.alpha, 1 - t);
                }

                blur.blurSize = t * 3;
                yield return null;
            }
        }

        /// <summary>
        /// Mirrors animateShow: the menu fades from 1 to 0, each window rises toward t but never
        /// above its target alpha, and the blur shrinks from 3 to 0.
        /// </summary>
        private IEnumerator animateHide()
        {
            BlurOptimized blur = Camera.main.gameObject.GetComponent<BlurOptimized>();

            var windows = UIWindowsController.Instance.getWindows();

            float t = 0;
            while (t < 1)
            {
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 5f);
                canvasGroup.alpha = 1 - t;
                for (int i = 0; i < windows.Count; i++)
                {
                    var windowFrame = windows[i];
                    windowFrame.canvasGroup.alpha = Mathf.Min(windowFrame.getTargetAlpha(),
                        Mathf.Max(t, windowFrame.canvasGroup.alpha));
                }

                blur.blurSize = 3 - 3 * t;
                yield return null;
            }

            // After the loop every window is set exactly to its target alpha, so none is left
            // partly faded.
            for (int i = 0; i < windows.Count; i++)
            {
                var windowFrame = windows[i];
                windowFrame.canvasGroup.alpha = windowFrame.getTargetAlpha();
            }

            blur.enabled = false;

            // Destroying the object here is what finally closes the menu and triggers OnDestroy's
            // cleanup.
            Destroy(gameObject);
            instance = null;
        }
    }
}
