/*
 * Drives the main menu shown before a park is loaded. Awake wires up platform services, mods and
 * DLC-dependent buttons, and starts background checks: a version query when Steam is not running,
 * and a list of problematic mods whenever any mods are present. show and hide slide the panel in
 * and out by changing its anchors and x position, swap between splash music and map music, and
 * register show as the Escape fallback while the menu is hidden. Sub-menus, spawned windows and
 * the multiplayer lobby are each tracked in a single field, so opening a new one closes or
 * replaces the previous one.
 */
using UnityEngine;
using UnityEngine.UI;
using Steamworks;
using TMPro;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using Crosstales.BWF.Manager;
using MiniJSON;

namespace Parkitect.UI
{
    public class SplashMenu : MonoBehaviour
    {
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private TextMeshProUGUI versionNameText;
        [SerializeField] private RectTransform newestAvailableVersionPanel;
        [SerializeField] private TextMeshProUGUI newestAvailableVersionNameText;
        [SerializeField] private Button steamButton;
        [SerializeField] private RectTransform buildChallengePanel;
        [SerializeField] private GameObject playSubMenu;
        [SerializeField] private GameObject scenarioSubMenu;
        [SerializeField] private GameObject logoAnimator;

        [SerializeField] private CanvasGroup toggleMapButtonCanvasGroup;

        /// <summary>
        /// Starts true because the menu begins on screen; onHide clears it and show sets it again,
        /// and both show and hide return early when it already matches.
        /// </summary>
        public bool visible { get; private set; } = true;

        private RectTransform rectTransform;
        /// <summary>
        /// Holds the running slide animation so that show and hide can stop it before starting the
        /// opposite one; otherwise two coroutines would write the position on the same frames.
        /// </summary>
        private Coroutine showHideCoroutine;

        /// <summary>
        /// The splash track is paused and resumed rather than recreated, so one handle lasts for
        /// the menu's lifetime and is stopped only in OnDestroy.
        /// </summary>
        private MHandle backgroundMusicSplashInstance;
        public MHandle backgroundMusicMapInstance { get; private set; }
        public MHandle ambianceMapInstance { get; private set; }

        /// <summary>
        /// At most one sub-menu is open at a time; openSubMenu and closeSubMenu keep this field in
        /// step with which GameObject is active.
        /// </summary>
        private GameObject activeSubMenu;
        private MultiplayerLobbyWindow multiplayerLobbyWindow;
        private UIWindow openWindow;

        /// <summary>
        /// Runs before Start, so services created here already exist when Start subscribes to
        /// campaign map events and checks for a pending invitation.
        /// </summary>
        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            newestAvailableVersionPanel.gameObject.SetActive(false);

            playSubMenu.SetActive(false);
            scenarioSubMenu.SetActive(false);

            string versionName = "Version 1.9d";
            versionNameText.text = versionName;

            HotkeyManager.setup();

            // Without Steam the Steam button is hidden, and the build challenge panel is hidden
            // too unless running in the editor.
            if (SteamManager.Initialized)
            {
                SteamJoinGameHandler.listenForInvitations();
            }
            else
            {
                steamButton.gameObject.SetActive(false);
                
                if (!Application.isEditor)
                    buildChallengePanel.gameObject.SetActive(false);

                var unused2 = GogGalaxyManager.Initialized;
            }

            //should not be any need to subscribe to any events - this should be enough
            var discord = DiscordManager.Instance; 

            //should not be any need to subscribe to any events - this should be enough
            var unused3 = ContentProviderManager.Instance;
            var unused4 = GameSessionManager.Instance;
            var unused5 = BadWordManager.Instance;

            Settings.Instance.canBeReferenced();
            ExceptionWatcher.Instance.start();

            ModManager.Instance.loadMods();

            // The map toggle button is shown only when DLC1 is installed; the fade coroutines
            // below only change its alpha and interactable state and never re-activate it.
            bool hasDLC1 = ScriptableSingleton<AssetManager>.Instance.isDLCInstalled(DLC_ID.DLC1);

            toggleMapButtonCanvasGroup.gameObject.SetActive(hasDLC1);

            // Refrain from polling Parkitect servers when distributed through Steam
            if (!SteamManager.Initialized)
            {
                StartCoroutine(checkVersion());
            }

            // Always check for problematic mods
            if (ModManager.Instance.getModEntries().Count > 0)
            {
                StartCoroutine(checkProblematicMods());
            }
        }

        /// <summary>
        /// Subscribes to campaign map changes so the map toggle button fades out while the map is
        /// switching and fades back in once it is done; OnDestroy removes both handlers.
        /// </summary>
        private void Start()
        {
            Settings.Instance.updateAudioMix();
            CampaignMapController.Instance.OnStartChangingCampaignMap += onStartChangingCampaignMap;
            CampaignMapController.Instance.OnFinishedChangingCampaignMap += onFinishedChangingCampaignMap;

            // Runs after Awake has started listening for invitations, so an invite that arrived
            // before the menu existed is acted on now.
            connectToInvitedGame();
        }

        /// <summary>
        /// Clears the Escape fallback only if it still points at this menu's show, so a fallback
        /// set by other code is left as it is, and no reference to a destroyed menu is kept.
        /// </summary>
        private void OnDestroy()
        {
            if (EscapeHierarchy.Instance.fallbackAction == show)
                EscapeHierarchy.Instance.fallbackAction = null;

            // Checks for null first because CampaignMapController may already be gone during
            // teardown.
            if (CampaignMapController.Instance != null)
            {
                CampaignMapController.Instance.OnStartChangingCampaignMap -= onStartChangingCampaignMap;
                CampaignMapController.Instance.OnFinishedChangingCampaignMap -= onFinishedChangingCampaignMap;
            }

            Settings.Instance.save();

            if (backgroundMusicSplashInstance != null)
                backgroundMusicSplashInstance.Stop();
            stopMapMusic();
        }

        /// <summary>
        /// Puts the menu straight into its slid-out state with no animation: the same anchors, size
        /// and x of -Screen.width that animateSlideOut ends with, and the logo hidden. It does not
        /// switch the music or notify the campaign map.
        /// </summary>
        public void setHidden()
        {
            onHide();

            //hacky way to make sure everything is not dependable on calling setHidden within Awake where the right values are not immediately available
            rectTransform.anchorMax = new Vector2(0, 1);
            rectTransform.sizeDelta = new Vector2(GetComponentInParent<Canvas>().GetComponent<RectTransform>().sizeDelta.x, 0);
            Vector3 position = rectTransform.position;
            position.x = -Screen.width;
            rectTransform.position = position;

            logoAnimator.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shared by setHidden and hide. Hidden menus close their window and sub-menu and make
        /// Escape call show, which undoes this registration when it runs.
        /// </summary>
        private void onHide()
        {
            visible = false;
            closeOpenWindow();
            closeSubMenu();
            EscapeHierarchy.Instance.fallbackAction = show;
        }

        /// <summary>
        /// Acts only when the invitation flag is set and both the region and room connection
        /// strings are non-empty. The flag is cleared before opening the lobby, so a second call
        /// does not open it again.
        /// </summary>
        public void connectToInvitedGame()
        {
            if (!GameSessionManager.Instance.triggerInvitationToMultiplayerGame ||
                string.IsNullOrEmpty(GameSessionManager.Instance.regionConnectionString) ||
                string.IsNullOrEmpty(GameSessionManager.Instance.roomConnectionString))
                return;

            GameSessionManager.Instance.triggerInvitationToMultiplayerGame = false;
            launchMultiplayerLobbyWindow();
            // Set after launchMultiplayerLobbyWindow because that call destroys any earlier lobby
            // and returns a new instance, which is the one that has to receive the flag.
            this.multiplayerLobbyWindow.joinInvitedGame = true;
        }

        public void toggle()
        {
            if (visible)
                hide();
            else
                show();
        }

        public void toggleLoadedMap()
        {
            CampaignMapController.Instance.toggleLoadedMap();
        }

        private void onStartChangingCampaignMap()
        {
            StartCoroutine(fadeOutToggleMapButton());
        }

        private void onFinishedChangingCampaignMap()
        {
            StartCoroutine(fadeInToggleMapButton());
        }

        /// <summary>
        /// Speed 3 with unscaled time gives about one third of a second, even while the game is
        /// paused. Interaction is turned off at the start so the button can't be clicked while it
        /// fades.
        /// </summary>
        private System.Collections.IEnumerator fadeOutToggleMapButton()
        {
            toggleMapButtonCanvasGroup.interactable = false;
            float i = 0;
            while (i < 1)
            {
                i = Mathf.Clamp01(i + Time.unscaledDeltaTime * 3);
                toggleMapButtonCanvasGroup.alpha = 1 - i;
                yield return null;
            }
        }

        /// <summary>
        /// Same timing as the fade-out; interaction comes back at once while the alpha is still
        /// rising.
        /// </summary>
        private System.Collections.IEnumerator fadeInToggleMapButton()
        {
            toggleMapButtonCanvasGroup.interactable = true;
            float i = 0;
            while (i < 1)
            {
                i = Mathf.Clamp01(i + Time.unscaledDeltaTime * 3);
                toggleMapButtonCanvasGroup.alpha =  i;
                yield return null;
            }
        }

        /// <summary>
        /// Does nothing while canvasGroup is not interactable, which clickNewScenario sets while a
        /// scenario is loading, so Escape can't bring the menu back during that load.
        /// </summary>
        public void show()
        {
            if (visible || !canvasGroup.interactable)
                return;

            visible = true;
            if (EscapeHierarchy.Instance.fallbackAction == show)
                EscapeHierarchy.Instance.fallbackAction = null;

            playSplashMusic();

            if (showHideCoroutine != null)
                StopCoroutine(showHideCoroutine);
            showHideCoroutine = StartCoroutine(animateSlideIn());
        }

        /// <summary>
        /// Calls onHide first so that windows and sub-menus are closed and Escape is wired to show
        /// before the slide animation starts.
        /// </summary>
        public void hide()
        {
            if (!visible)
                return;

            onHide();

            playMapMusic();

            if (showHideCoroutine != null)
                StopCoroutine(showHideCoroutine);
            showHideCoroutine = StartCoroutine(animateSlideOut());
        }

        /// <summary>
        /// Takes about one second of unscaled time. Only when the slide finishes are the logo
        /// hidden and CampaignMapController.onStartPlaying called, so stopping this coroutine
        /// through show skips both.
        /// </summary>
        private System.Collections.IEnumerator animateSlideOut()
        {
            //reduce the vertical size to make sure we don't get invisible button, lurking in the left area of the screen
            rectTransform.anchorMax = new Vector2(0, 1);
            rectTransform.sizeDelta = new Vector2(GetComponentInParent<Canvas>().GetComponent<RectTransform>().sizeDelta.x, 0);


            float i = 0;
            while (i < 1)
            {
                i = Mathf.Clamp01(i + Time.unscaledDeltaTime);
                Vector3 position = rectTransform.position;
                position.x = Mathfx.Lerp(-Screen.width, 0, interp(i));
                rectTransform.position = position;
                yield return null;
            }

            logoAnimator.gameObject.SetActive(false);

            CampaignMapController.Instance.onStartPlaying(true);
        }

        /// <summary>
        /// Damped bounce curve: at x=0 the sine argument is -π/2, giving 1; at x=1 the factor (1-x)
        /// gives 0. The sine crosses zero near x≈0.56 (value 0), then rises again, e.g. x=0.8 gives
        /// about 0.16, before settling to 0. The panel therefore overshoots and springs back once
        /// before coming to rest.
        /// </summary>
        private float interp(float x)
        {
            return Mathf.Abs(Mathf.Sin(1.1f * (x + 1) * (x + 1) - 1.1f - Mathf.PI / 2) * (1 - x));
        }

        /// <summary>
        /// Each frame lerps from the current x toward 0 with a growing t, so the panel eases in and
        /// lands exactly on 0 once t reaches 1. It works from any start, including a slide-out that
        /// was cut short.
        /// </summary>
        private System.Collections.IEnumerator animateSlideIn()
        {
            logoAnimator.gameObject.SetActive(true);

            float i = 0;
            while (i < 1)
            {
                i = Mathf.Clamp01(i + Time.unscaledDeltaTime);
                Vector3 position = rectTransform.position;
                position.x = Mathfx.Lerp(position.x, 0, i);
                rectTransform.position = position;
                yield return null;
            }

            //set it back to fullscreen
            rectTransform.anchorMax = new Vector2(1, 1);
            rectTransform.sizeDelta = new Vector2(0, 0);
        }

        public void clickMail()
        {
            Utility.openURL("mailto:feedback@studio.example?subject=Pre-alpha%20feedback");
        }

        public void clickReddit()
        {
            Utility.openURL("http://www.reddit.com/r/ExampleGameCommunity");
        }

        public void clickDiscord()
        {
            Utility.openURL("https://discord.gg/DISCORD_INVITE_CODE");
        }

        public void clickHelpTranslate()
        {
            Utility.openURL("http://translate.studio.example/projects/game/strings/");
        }

        /// <summary>
        /// The forum address is built from the running app's id, which needs the Steam API to be
        /// up; Awake hides the Steam button when SteamManager is not initialized.
        /// </summary>
        public void clickSteamForums()
        {
            Utility.openURL("http://steamcommunity.com/app/" + SteamUtils.GetAppID() + "/discussions/");
        }

        /// <summary>
        /// Lists scenarios and loads the chosen one in NORMAL mode with the ParkSettings chosen in
        /// the window. The window is stored so that opening a sub-menu or hiding the menu closes
        /// it.
        /// </summary>
        public void clickNewPark()
        {
            var newGameWindow = UIWindowsController.Instance.spawnWindowFromPrefab<NewGameWindow>(ScriptableSingleton<UIAssetManager>.Instance.newGameWindowGO);
            newGameWindow.windowFrame.centerToScreen();
            newGameWindow.savegamePicker.setSavegameManager(SavegameManager.Scenarios);
            newGameWindow.OnStart += ((SavegameFile savegameFile, ParkSettings settings) =>
            {
                Loader.Instance.loadSavegame(
                    savegameFile.path,
                    GameController.GameMode.NORMAL,
                    settings,
                    false,
                    true
                );
            });

            this.openWindow = newGameWindow;
        }

        /// <summary>
        /// Like clickNewPark, but sandbox play is turned off, the list is fixed to date order, and
        /// null is passed for park settings, so the player's choices in the window are not applied.
        /// </summary>
        public void clickStartBuildChallenge()
        {
            var newGameWindow = UIWindowsController.Instance.spawnWindowFromPrefab<NewGameWindow>(ScriptableSingleton<UIAssetManager>.Instance.newGameWindowGO);
            newGameWindow.setCanPlayInSandboxMode(false);
            
            newGameWindow.windowFrame.centerToScreen();
            newGameWindow.savegamePicker.setSavegameManager(SavegameManager.BuildChallenges);
            newGameWindow.savegamePicker.setFixedSortOrder(Settings.SavegameSortOrder.DATE);
            newGameWindow.OnStart += ((SavegameFile savegameFile, ParkSettings settings) =>
            {
                Loader.Instance.loadSavegame(
                    savegameFile.path,
                    GameController.GameMode.NORMAL,
                    null,
                    false,
                    true
                );
            });

            this.openWindow = newGameWindow;
        }

        public void clickStartCommunityChallenge()
        {
            Utility.openURL("https://www.community.example");
        }

        public void clickPlay()
        {
            openSubMenu(playSubMenu);
        }

        public void clickScenarioEditor()
        {
            openSubMenu(scenarioSubMenu);
        }

        public void clickMultiplayer() {
            launchMultiplayerLobbyWindow();
        }

        /// <summary>
        /// Keeps only one lobby: an existing instance is destroyed before a new one is created from
        /// the prefab. The new instance is returned so callers such as connectToInvitedGame can
        /// configure it.
        /// </summary>
        public MultiplayerLobbyWindow launchMultiplayerLobbyWindow() {
            if (this.multiplayerLobbyWindow != null) {
                Destroy(this.multiplayerLobbyWindow.gameObject);
            }

            this.multiplayerLobbyWindow = Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.multiplayerLobbyWindowGO);
            return this.multiplayerLobbyWindow;
        }

        /// <summary>
        /// Clicking the button of a sub-menu that is already open keeps it open, because of the
        /// early return, while still closing any spawned window.
        /// </summary>
        private void openSubMenu(GameObject gameObject)
        {
            closeOpenWindow();

            if (gameObject.activeSelf)
                return;

            closeSubMenu();
            activeSubMenu = gameObject;
            activeSubMenu.SetActive(true);
        }

        private void closeSubMenu()
        {
            if (activeSubMenu != null)
            {
                activeSubMenu.SetActive(false);
                activeSubMenu = null;
            }
        }

        private void closeOpenWindow()
        {
            if (openWindow != null)
            {
                openWindow.windowFrame.close();
                openWindow = null;
            }
        }

        /// <summary>
        /// Turning off interaction stops both clicks and show while the editor loads.
        /// </summary>
        public void clickNewScenario()
        {
            Loader.Instance.load(GameController.GameMode.SCENARIO_EDITOR);

            canvasGroup.interactable = false;
        }

        public void clickLoadScenario()
        {
            // Opens a scenario in the editor; the fourth loader argument is true for any content
            // that is not built in.
            var window = UIWindowsController.Instance.spawnWindowFromPrefab<LoadGameWindow>(ScriptableSingleton<UIAssetManager>.Instance.loadGameWindowGO);
            window.windowFrame.centerToScreen();
            window.savegamePicker.setSavegameManager(SavegameManager.Scenarios);
            window.OnLoad += ((SavegameFile savegameFile) =>
            {
                Loader.Instance.loadSavegame(
                    savegameFile.path,
                    GameController.GameMode.SCENARIO_EDITOR,
                    null,
                    savegameFile.contentSource != AbstractGameContent.ContentSource.BUILT_IN,
                    false
                );
            });

            this.openWindow = window;
        }

        public void clickSettings()
        {
            closeSubMenu();
            // Not stored in openWindow, so hiding the menu or opening a sub-menu leaves it open;
            // its background is forced fully opaque so the menu doesn't show through.
            SettingsWindow settingsWindow = (SettingsWindow)Instantiate(
                ScriptableSingleton<UIAssetManager>.Instance.settingsWindowGO
            );
            Color color = settingsWindow.background.color;
            color.a = 1f;
            settingsWindow.background.color = color;
        }

        public void clickQuit()
        {
            Application.Quit();
        }

        /// <summary>
        /// Pauses rather than stops the map tracks so playMapMusic can resume them, and sets the
        /// world sound effects group's volume to 0 while the menu is up.
        /// </summary>
        public void playSplashMusic()
        {
            if (backgroundMusicMapInstance != null)
                backgroundMusicMapInstance.Pause();
            if (ambianceMapInstance != null)
                ambianceMapInstance.Pause();
            ScriptableSingleton<SoundAssetManager>.Instance.worldSoundEffectsMixerGroup.RuntimeVolume = 0;

            if (backgroundMusicSplashInstance != null)
                backgroundMusicSplashInstance.Play(0.5f, 0);
            else
                backgroundMusicSplashInstance = ScriptableSingleton<SoundAssetManager>.Instance.backgroundMusicSplashScreen.play2D();
        }

        /// <summary>
        /// Reverse of playSplashMusic. Map tracks are created lazily from the current campaign map
        /// the first time, then reused until stopMapMusic clears them.
        /// </summary>
        public void playMapMusic()
        {
            if (backgroundMusicSplashInstance != null)
                backgroundMusicSplashInstance.Pause();
            ScriptableSingleton<SoundAssetManager>.Instance.worldSoundEffectsMixerGroup.RuntimeVolume = 1;

            if (backgroundMusicMapInstance != null)
                backgroundMusicMapInstance.Play(0.5f, 0);
            else
                backgroundMusicMapInstance = CampaignMapController.Instance.campaignMap.getBackgroundMusic().play2D();

            if (ambianceMapInstance != null)
                ambianceMapInstance.Play(0.5f, 0);
            else
                ambianceMapInstance = CampaignMapController.Instance.campaignMap.getAmbiance().play2D();
        }

        /// <summary>
        /// Clearing the handles makes the next playMapMusic start fresh tracks from whatever
        /// campaign map is current at that time.
        /// </summary>
        public void stopMapMusic()
        {
            if (backgroundMusicMapInstance != null)
            {
                backgroundMusicMapInstance.Stop();
                backgroundMusicMapInstance = null;
            }
            if (ambianceMapInstance != null)
            {
                ambianceMapInstance.Stop();
                ambianceMapInstance = null;
            }
        }

        /// <summary>
        /// Loads a regular savegame with NO_OVERRIDE, so the game mode is not forced the way the
        /// scenario paths force it.
        /// </summary>
        public void clickLoad()
        {
            var window = UIWindowsController.Instance.spawnWindowFromPrefab<LoadGameWindow>(ScriptableSingleton<UIAssetManager>.Instance.loadGameWindowGO);
            window.windowFrame.centerToScreen();
            window.savegamePicker.setSavegameManager(SavegameManager.Savegames);
            window.OnLoad += ((SavegameFile savegameFile) =>
            {
                Loader.Instance.loadSavegame(
                    savegameFile.path,
                    GameController.GameMode.NO_OVERRIDE,
                    null,
                    savegameFile.contentSource != AbstractGameContent.ContentSource.BUILT_IN,
                    false
                );
            });

            this.openWindow = window;
        }


        /// <summary>
        /// Stops quietly on a network error, so the version panel stays hidden. Missing keys fall
        /// back to 0 and "?", and a number of 0 never exceeds the local constant, so it shows as up
        /// to date.
        /// </summary>
        private System.Collections.IEnumerator checkVersion()
        {
            var www = new WWW("https://www.studio.example/version.json");
            yield return www;
            if (!string.IsNullOrEmpty(www.error))
                yield break;

            var parsedData = (Dictionary<string, object>)Json.Deserialize(www.text);

            int newestVersionNumber = 0;
            if (parsedData.ContainsKey("newestVersionNumber"))
                newestVersionNumber = (int)(long)parsedData["newestVersionNumber"];

            string newestVersionName = "?";
            if (parsedData.ContainsKey("newestVersionName"))
                newestVersionName = (string)parsedData["newestVersionName"];

            const int currentVersionNumber = 167;

            if (newestVersionNumber > currentVersionNumber)
            {
                newestAvailableVersionNameText.text = I18N.GetString("{0} available!\n<size=9>Download it from the link you received after purchase</size>", newestVersionName);
            }
            else
            {
                newestAvailableVersionNameText.text = I18N.GetString("Game is up to date");
                newestAvailableVersionPanel.GetComponent<Image>().color = new Color(0.6f, 0.6f, 0.6f);
            }
            newestAvailableVersionPanel.gameObject.SetActive(true);
            // This local hides the class field of the same name; it is the panel's own
            // CanvasGroup, faded from 0 to 1 over about one second.
            var canvasGroup = newestAvailableVersionPanel.GetComponent<CanvasGroup>();
            float i = 0;
            while (i < 1)
            {
                i = Mathf.Clamp01(i + Time.unscaledDeltaTime);
                canvasGroup.alpha = i;
                yield return null;
            }
        }

        /// <summary>
        /// Builds a set of mod identifiers from the server list, disables each active local mod
        /// whose identifier is in it, and shows one popup that lists the mods disabled. Every
        /// failure is logged and ends the check without changing any mod.
        /// </summary>
        private System.Collections.IEnumerator checkProblematicMods()
        {
            var www = new WWW("https://www.studio.example/problematicMods.json");
            yield return www;
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogWarning("Failed to read problematic mods: " + www.error);
                yield break;
            }

            var parsedData = (Dictionary<string, object>)Json.Deserialize(www.text);
            if (!parsedData.ContainsKey("mods"))
            {
                Debug.LogWarning("Missing problematic mod information");
                yield break;
            }

            var problematicMods = parsedData["mods"] as List<object>;
            if (problematicMods == null)
            {
                Debug.LogWarning("No problematic mod information found");
                yield break;
            }

            var identifiers = new HashSet<string>();
            // Entries that are not objects, have no identifier, or whose identifier is not a
            // string are logged by index and skipped; the HashSet merges duplicate identifiers.
            for (int i = 0; i < problematicMods.Count; ++i)
            {
                var problematicModEntry = problematicMods[i] as Dictionary<string, object>;
                object identifier;
                if (problematicModEntry != null && problematicModEntry.TryGetValue("identifier", out identifier))
                {
                    string identifierString = identifier as string;
                    if (identifierString != null)
                    {
                        identifiers.Add(identifierString);
                    }
                    else
                    {
                        Debug.LogWarning("Invalid problematic mod entry #" + i +
                                         " identifier: " + identifier);
                    }
                }
                else
                {
                    Debug.LogWarning("Invalid problematic mod entry #" + i);
                }
            }

            var disabledMods = new List<ModManager.ModEntry>();
            foreach (var modEntry in ModManager.Instance.getModEntries())
            {
                // Inactive mods are skipped, so they are neither disabled again nor listed in the
                // popup.
                if (!modEntry.isActive())
                    continue;

                if (identifiers.Contains(modEntry.mod.getIdentifier()))
                {
                    Debug.LogWarning("Disabling problematic mod: " + modEntry.mod.getIdentifier());
                    modEntry.setActive(false);
                    disabledMods.Add(modEntry);
                }
                else
                {
                    Debug.Log("Validated mod: " + modEntry.mod.getIdentifier());
                }
            }

            if (disabledMods.Count > 0)
            {
                // Popup if we disabled some mods
                var builder = new StringBuilder();
                builder.Append(I18N.GetString("The following mods are known to cause problems with this version of the game and have been disabled:"));
                foreach (var disabledMod in disabledMods)
                {
                    builder.Append("\n • " + disabledMod.mod.getName());
                }

                ErrorWindow.launch(
                    builder.ToString(),
                    I18N.GetString("Disabled problematic mods")
                );
            }
        }
    }
}
