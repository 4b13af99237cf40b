/*
 * Runs the multiplayer lobby window. On creation it runs a float determinism check, and only if
 * the check passes does it prepare multiplayer and subscribe to the network client's events. It
 * then fills the region dropdown and connects to a region. Those events drive the UI: connecting
 * versus connected panels, room joined versus left, and a single delayed reconnect after failures
 * or disconnects. Joining a room is gated on required DLC, DLC versions, mods and an optional
 * password, checked in that order. OnDestroy stops the reconnect coroutine, closes any password
 * prompt and removes the handlers added in startMultiplayerMode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Parkitect.Mods;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
    public class MultiplayerLobbyWindow : MonoBehaviour {

        [SerializeField] private Button joinButton;
        [SerializeField] private Button createButton;
        [SerializeField] private Button lobbyButton;
        [SerializeField] private Transform connectedContentPanel;
        [SerializeField] private Transform connectingPanel;
        [SerializeField] private TMP_InputField nicknameInput;
        [SerializeField] private Transform nicknamePanel;
        [SerializeField] private TMP_Dropdown regionListDropdown;
        [SerializeField] private TextMeshProUGUI regionNameText;
        [SerializeField] private TextMeshProUGUI buildVersionText;
        [SerializeField] private MultiplayerRoomCreateTab createRoomTab;
        /// <summary>
        /// When set, updateRegionListUI preselects the region whose connection string matches the
        /// invited session instead of the client's best region.
        /// </summary>
        [NonSerialized] public bool joinInvitedGame;
        
        private UITabGroup tabGroup;
        /// <summary>
        /// Non-null only while a delayed reconnect is pending; tryReconnect uses it to allow at
        /// most one at a time.
        /// </summary>
        private Coroutine reconnectCoroutine;

        /// <summary>
        /// Index of the region last passed to the client; -1 means none, so the next
        /// connectToRegion call for any valid index goes through.
        /// </summary>
        private int selectedRegionIndex = -1;

        /// <summary>
        /// Kept so OnDestroy can close a password prompt that is still open.
        /// </summary>
        private EnterPasswordWindow enterPasswordWindow;

        private void Awake() {
            tabGroup = GetComponentInParent<UITabGroup>();
            nicknameInput.text = Settings.Instance.multiplayerNickname;
            // Shows a fixed version label plus the build number from BuildArtefacts.
            buildVersionText.text = "Version 1.9d | Build " + ScriptableSingleton<BuildArtefacts>.Instance.buildNumber;

            regionNameText.gameObject.SetActive(false);
            
            // Passing false keeps the window's local position, rotation and scale relative to the
            // overlay instead of preserving its world position.
            transform.SetParent(UIScaledOverlayController.Instance.rectTransform, false);

            // Starts in the connecting state; the connected panel only appears once the client
            // raises onConnected, or immediately below if it is already connected.
            showDisconnectedUI();

            // If this machine's float results differ from the expected value, an error window is
            // shown and Awake stops here: multiplayer is not prepared, no client events are
            // subscribed and the region list stays empty.
            if (!floatingPointDetermininsmTestPassed(out float actualResult)) {
                Debug.LogError("Float determinism test not passed. Result was: " + actualResult.ToString("R", CultureInfo.InvariantCulture));
                StacktraceErrorWindow.launch(I18N.GetString("Multiplayer mode is not supported for your hardware configuration."), string.Empty, actualResult.ToString("R", CultureInfo.InvariantCulture));
                return;
            }
            
            startMultiplayerMode();
            
            // Covers a client that was already connected before this window subscribed, so the
            // onConnected event it would have waited for has already passed.
            if (CommandController.Instance.multiplayerController.connectedToNetwork) {
                showConnectedUI();
            }
            updateRegionListUI();
        }

        private void Start() {
            tabGroup.hideTab(lobbyButton);
        }

        private void OnDestroy() {
            if (reconnectCoroutine != null) {
                StopCoroutine(reconnectCoroutine);
            }
            if (enterPasswordWindow != null) {
                enterPasswordWindow.close();
                enterPasswordWindow = null;
            }

            if (CommandController.Instance.multiplayerController?.networkClient == null)
                return;
            CommandController.Instance.multiplayerController.networkClient.onConnected -= showConnectedUI;
            CommandController.Instance.multiplayerController.networkClient.onConnectedToRegion -= updateRegionUI;
            CommandController.Instance.multiplayerController.networkClient.onFailedConnecting -= tryReconnect;
            CommandController.Instance.multiplayerController.networkClient.onDisconnected -= onDisconnected;
            CommandController.Instance.multiplayerController.networkClient.onJoinedRoom -= onJoinedRoom;
            CommandController.Instance.multiplayerController.networkClient.onLeftRoom -= onLeftRoom;
        }
        
        private void startMultiplayerMode() {
            // Must run before the subscriptions below, which read networkClient from the
            // multiplayer controller it prepares.
            CommandController.Instance.prepareDefaultMultiplayer();
            CommandController.Instance.multiplayerController.networkClient.onConnected += showConnectedUI;
            CommandController.Instance.multiplayerController.networkClient.onConnectedToRegion += updateRegionUI;
            CommandController.Instance.multiplayerController.networkClient.onFailedConnecting += tryReconnect;
            CommandController.Instance.multiplayerController.networkClient.onDisconnected += onDisconnected;
            CommandController.Instance.multiplayerController.networkClient.onJoinedRoom += onJoinedRoom;
            CommandController.Instance.multiplayerController.networkClient.onLeftRoom += onLeftRoom;
            CommandController.Instance.desyncHelper.setup();
        }
        
        /// <summary>
        /// Rebuilds the dropdown from the client's regions and connects to the preselected one. If
        /// no region matches, index 0 is used. Example: with three regions and bestRegion second,
        /// the dropdown shows index 1 and connectToRegion(1) runs.
        /// </summary>
        private void updateRegionListUI() {
            regionListDropdown.ClearOptions();

            int optionIndex = 0, selectedOptionIndex = 0;
            foreach (AbstractNetworkClient.AbstractNetworkRegion region in CommandController.Instance.multiplayerController.networkClient.getRegions()) {
                var option = new TMP_Dropdown.OptionData();
                option.text = region.name;
                regionListDropdown.options.Add(option);

                if (joinInvitedGame) {
                    if (region.getConnectionString() == GameSessionManager.Instance.regionConnectionString) {
                        selectedOptionIndex = optionIndex;
                    }
                } else if (region == CommandController.Instance.multiplayerController.networkClient.bestRegion) {
                    selectedOptionIndex = optionIndex;
                }
                
                optionIndex++;
            }

            regionListDropdown.RefreshShownValue();
            regionListDropdown.value = selectedOptionIndex;
            // Called explicitly after setting the value; if the dropdown also reports the change,
            // connectToRegion's guard turns the repeated index into a no-op.
            onRegionSelected(selectedOptionIndex);
        }

        public void onRegionSelected(int index) {
            connectToRegion(index);
        }
        
        private void connectToRegion(int index) {
            // Repeated selection of the current region does nothing; onDisconnected resets the
            // index to -1 so reconnecting to the same region is not skipped.
            if (selectedRegionIndex == index)
                return;
                
            ReadOnlyCollection<AbstractNetworkClient.AbstractNetworkRegion> regions = CommandController.Instance.multiplayerController.networkClient.getRegions();
            // Out-of-range indexes, including any index when the list is empty, are ignored and
            // leave selectedRegionIndex unchanged.
            if (index < 0 || index >= regions.Count)
                return;

            selectedRegionIndex = index;
            var region = regions[index];
            CommandController.Instance.multiplayerController.networkClient.connectToRegion(region);
        }
        
        /// <summary>
        /// Validates that this client can play in the room and then joins, either directly or after
        /// the password prompt confirms. Each failed check shows one error listing the offending
        /// items as indented bullets and stops.
        /// </summary>
        public void joinRoom(AbstractNetworkClient.AbstractNetworkRoom room) {
            var missingDLCs = new List<DLC>();
            var conflictingDLCs = new List<DLC>();
            
            string[] requiredDLCIds = room.getRequiredDLC();
            if (requiredDLCIds != null) {
                foreach (string dlcName in requiredDLCIds) {
                    // DLC ids the asset manager does not know (null result) are skipped and never
                    // block joining.
                    DLC dlc = ScriptableSingleton<AssetManager>.Instance.getDLC(dlcName);
                    if (dlc != null) {
                        if (!dlc.isInstalled)
                            missingDLCs.Add(dlc);
                        if (!dlc.isCorrectVersionInstalled)
                            conflictingDLCs.Add(dlc);
                    }
                }
            }

            // Missing DLC is reported first, so a DLC that is both missing and outdated appears
            // only in this message.
            if (missingDLCs.Count > 0) {
                string missingDLCNames = string.Empty;
                foreach (DLC dlc in missingDLCs) {
                    missingDLCNames += "\n• <indent=0.7em>" + dlc.dlcName + "</indent>";
                }
                ErrorMessageController.showErrorMessage(I18N.GetString("You can't join this game because it requires DLC that you don't have installed: {0}", missingDLCNames));
                return;
            }

            if (conflictingDLCs.Count > 0) {
                string conflictingDLCNames = string.Empty;
                foreach (DLC dlc in conflictingDLCs) {
                    conflictingDLCNames += "\n• <indent=0.7em>" + dlc.dlcName + "</indent>";
                }
                ErrorMessageController.showErrorMessage(I18N.GetString("You can't join this game because DLC that you have installed needs to be updated: {0}", conflictingDLCNames));
                return;
            }
            
            var missingModsNames = new List<string>();
            string[] requiredModIds = room.getRequiredModIds();
            if (requiredModIds != null && requiredModIds.Length > 0) {
                string[] modNames = room.getRequiredModNames();
                string[] modVersionNames = room.getRequiredModVersionNames();
                // The four mod arrays are parallel, indexed by the same i; a mod counts as present
                // only if both its id and version id match locally.
                string[] modVersionIds = room.getRequiredModVersionIds();

                for (int i = 0; i < requiredModIds.Length; i++) {
                    if (!ModManager.Instance.hasMod(requiredModIds[i], modVersionIds[i])) {
                        // Displayed as name and version, e.g. a mod named Foo with version name
                        // 1.2 becomes "Foo 1.2".
                        missingModsNames.Add(modNames[i] + " " + modVersionNames[i]);
                    }
                }
            }

            if (missingModsNames.Count > 0) {
                string missingModsNamesString = string.Empty;
                foreach (string modName in missingModsNames) {
                    missingModsNamesString += "\n• <indent=0.7em>" + modName + "</indent>";
                }
                ErrorMessageController.showErrorMessage(I18N.GetString("You can't join this game because it requires mods that you don't have installed: {0}", missingModsNamesString));
                return;
            }

            if (room.hasPassword()) {
                enterPasswordWindow = UIWindowsController.Instance.spawnWindowFromPrefab<EnterPasswordWindow>(ScriptableSingleton<UIAssetManager>.Instance.enterPasswordWindowGO);
                // The prompt validates input by hashing the typed password with the client's hash
                // function and comparing it to the room's stored hash, so the plain password is
                // never compared directly.
                enterPasswordWindow.setPasswordChecker(password => {
                    return room.matchesPasswordHash(CommandController.Instance.multiplayerController.networkClient.getPasswordHash(password));
                });
                enterPasswordWindow.OnConfirmed += (password) => {
                    // The plain password is stored on the multiplayer controller before the join
                    // request is sent.
                    CommandController.Instance.multiplayerController.setPassword(password);
                    onJoinRoomConfirmed(room);
                };
                enterPasswordWindow.windowFrame.centerToScreen();
                // Joining continues asynchronously in OnConfirmed; without this return the room
                // would be joined without a password.
                return;
            }
            
            onJoinRoomConfirmed(room);
        }

        private void onJoinRoomConfirmed(AbstractNetworkClient.AbstractNetworkRoom room) {
            CommandController.Instance.multiplayerController.networkClient.joinRoom(room);
        }

        public void onBackClicked() {
            // Inside a room, Back only leaves it, and the UI is restored when onLeftRoom fires;
            // outside a room it shuts down multiplayer and destroys the window.
            if (CommandController.Instance.multiplayerController?.networkClient?.getCurrentRoom() != null) {
                CommandController.Instance.multiplayerController.networkClient.leaveRoom();
            }
            else {
                close();
            }
        }

        public void close() {
            CommandController.Instance.stopMultiplayer();
            Destroy(gameObject);
        }
        
        private void showConnectedUI() {
            connectingPanel.gameObject.SetActive(false);
            connectedContentPanel.gameObject.SetActive(true);
            updateRegionListUI();
        }
        
        private void updateRegionUI() {
            regionNameText.text = CommandController.Instance.multiplayerController.networkClient.getCurrentRegion().name;
        }

        private void onDisconnected() {
            // Clears the region so the updateRegionListUI run after reconnecting will connect
            // again instead of treating the index as already selected.
            selectedRegionIndex = -1;
            if (CommandController.Instance.multiplayerController?.networkClient?.getCurrentRoom() != null) {
                // Restores the join-side UI (nickname, region dropdown, join/create tabs) when the
                // disconnect happened while still in a room.
                onLeftRoom();
            }
            showDisconnectedUI();
            tryReconnect();
        }

        private void showDisconnectedUI() {
            regionNameText.text = " ";
            connectingPanel.gameObject.SetActive(true);
            connectedContentPanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// In a room the nickname and region picker are hidden, the current region name is shown,
        /// and only the room tab stays reachable.
        /// </summary>
        private void onJoinedRoom(AbstractNetworkClient.AbstractNetworkRoom networkRoom) {
            nicknamePanel.gameObject.SetActive(false);
            regionNameText.gameObject.SetActive(true);
            regionListDropdown.gameObject.SetActive(false);
            tabGroup.hideTab(joinButton);
            tabGroup.hideTab(createButton);
            openTabByTag(UITabSettings.TabTag.MULTIPLAYER_ROOM);
        }

        private void onLeftRoom() {
            nicknamePanel.gameObject.SetActive(true);
            regionNameText.gameObject.SetActive(false);
            regionListDropdown.gameObject.SetActive(true);
            tabGroup.unhideTab(joinButton);
            tabGroup.unhideTab(createButton);
            openTabByTag(UITabSettings.TabTag.MULTIPLAYER_JOIN);
        }

        public void createRoomForSavegame(SavegameFile savegameFile) {
            tabGroup.openTab(createRoomTab.transform);
            createRoomTab.selectSavegame(savegameFile);
        }
        
        public void openTabByTag(UITabSettings.TabTag tag) {
            // Includes inactive children, since tabs that are not open are usually inactive; the
            // first tab with the tag wins and an unknown tag opens nothing.
            var tabSettings = GetComponentsInChildren<UITabSettings>(true);
            foreach (UITabSettings tab in tabSettings) {
                if (tab.tabTag == tag) {
                    tabGroup.openTab(tab.transform);
                    return;
                }
            }
        }

        public void onNicknameChanged(string nickname) {
            Settings.Instance.multiplayerNickname = nickname;
        }
        
        private void tryReconnect() {
            // Ignores further failures while a reconnect is already scheduled, so a burst of
            // failure events produces a single attempt.
            if (reconnectCoroutine != null)
                return;
            reconnectCoroutine = StartCoroutine(delayedTryReconnect());
        }

        IEnumerator delayedTryReconnect() {
            // Real-time wait, so the 5 second delay holds even if the game's time scale is 0.
            yield return new WaitForSecondsRealtime(5);

            // If multiplayer was stopped or the client is gone, everything is rebuilt and
            // resubscribed; otherwise the existing client just reopens its connection.
            if (!CommandController.Instance.isInMultiplayerMode() || CommandController.Instance.multiplayerController?.networkClient == null) {
                startMultiplayerMode();
            }
            else {
                CommandController.Instance.multiplayerController.networkClient.initializeConnection();
            }

            // Cleared only after the attempt so a later failure can schedule a new one.
            reconnectCoroutine = null;
        }

        /// <summary>
        /// Runs a fixed chain of multiply, divide, sqrt, sin, cos, add and round steps. The inputs
        /// come from System.Random seeded with 100, which yields the same sequence on every run.
        /// Any difference in how this hardware rounds floats changes the final value. The exact
        /// result is returned for the error report.
        /// </summary>
        private bool floatingPointDetermininsmTestPassed(out float actualResult) {
            var someFloat = 10000f;

            var random = new System.Random(100);
            for (int i = 0; i < 1000; i++) {
                someFloat *= (float) random.NextDouble() * 10;
                someFloat /= (float) random.NextDouble() * 10;
            }

            for (int i = 0; i < 1000; i++) {
                someFloat = Mathf.Sqrt(someFloat) * (float) random.NextDouble();
            }

            for (int i = 0; i < 1000; i++) {
                someFloat = Mathf.Sin(someFloat) +
                            Mathf.Cos((float) random.NextDouble() * Mathf.PI);
            }

            for (int i = 0; i < 1000; i++) {
                someFloat += (float) random.NextDouble() - (float) random.NextDouble() -
                            (float) random.NextDouble() + (float) random.NextDouble();
            }

            for (int i = 0; i < 1000; i++) {
                someFloat += Mathf.Round(random.Next());
            }

            actualResult = someFloat;
            // Exact equality on purpose: a single differing bit means lockstep simulation would
            // drift between players.
            return actualResult == 1.0870416E+12F;
        }
    } 
}
