/*
 * Backs the host's create-room tab. It builds one set of DLC and mod toggle entries from locally
 * installed, multiplayer-relevant content, guarded so this happens once. Picking a savegame or
 * scenario stores it with its park settings and preselects the toggles from the savegame header
 * and settings. onCreate validates the form, rewrites the settings' enabled DLC and mods to match
 * exactly the ticked entries, and passes them to the network client as parallel arrays. It then
 * hands the savegame and settings to the room tab as host. While the tab is enabled, region
 * connect and disconnect events swap the create button for a spinner.
 */
using System.Collections.Generic;
using Parkitect.Mods;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Parkitect.UI {
    public class MultiplayerRoomCreateTab : MonoBehaviour {

        /// <summary>
        /// In bytes; the error message divides by 1024 * 1024, so 20971520 is reported as 20 MB.
        /// </summary>
        private const long maxSavegameSize = 20971520L;
        
        private List<MultiplayerLobbyRequiredDLCEntry> requiredDLCEntries = new List<MultiplayerLobbyRequiredDLCEntry>();
        private List<MultiplayerLobbyRequiredModEntry> requiredModEntries = new List<MultiplayerLobbyRequiredModEntry>();
        
        [SerializeField] private MultiplayerLobbyRequiredDLCEntry requiredDlcEntryGO;
        [SerializeField] private MultiplayerLobbyRequiredModEntry requiredModEntryGO;
        [SerializeField] private MultiplayerLobbyRequiredContentHeaderEntry requiredContentHeaderEntryGO;
        [SerializeField] private MultiplayerRoomTab roomTab;
        
        [SerializeField] private TMP_InputField nameInput;
        [SerializeField] private TMP_InputField descriptionInput;
        [SerializeField] private UIUnitInputField playerCountInput;
        [SerializeField] private TMP_InputField passwordInput;
        [SerializeField] private TextMeshProUGUI savegameNameText;
        [SerializeField] private RawImage savegameImage;
        [SerializeField] private RectTransform requiredContentParent;
        [SerializeField] private Button createRoomButton;
        [SerializeField] private GameObject spinner;

        private SavegameFile selectedSavegameFile;
        private ParkSettings selectedParkSettings;

        /// <summary>
        /// Lets both Awake and selectSavegame call initializeContent while the entries are built
        /// only once.
        /// </summary>
        private bool initialized;

        private void initializeContent() {
            if (initialized)
                return;
            initialized = true;
            
            savegameImage.gameObject.SetActive(false);
            savegameNameText.text = string.Empty;
            // Default player limit; onCreate casts the field's value to byte when creating the
            // room.
            playerCountInput.setValue(8);
            
            var dlcHeader = Instantiate(requiredContentHeaderEntryGO, requiredContentParent, false);
            dlcHeader.setLabelText(I18N.GetString("DLC"));
            dlcHeader.headerText.margin = Vector3.zero;
            
            foreach (DLC dlc in ScriptableSingleton<AssetManager>.Instance.availableDLCs) {
                // Only DLC that is installed in the correct version can be required, since the
                // host must be able to load it.
                if (!dlc.isInstalled || !dlc.isCorrectVersionInstalled)
                    continue;

                var entry = Instantiate(requiredDlcEntryGO, requiredContentParent, false);
                entry.setLabelText(dlc.dlcName);
                entry.setIdentifier(dlc.dlcNameInternal);
                requiredDLCEntries.Add(entry);
            }
            
            var modHeader = Instantiate(requiredContentHeaderEntryGO, requiredContentParent, false);
            modHeader.setLabelText(I18N.GetString("Mods"));
            
            foreach (ModManager.ModEntry mod in ModManager.Instance.getModEntries()) {
                // Only mods that work in multiplayer and must be present on every player's machine
                // are listed as requirements.
                if (!mod.mod.isMultiplayerModeCompatible() || !mod.mod.isRequiredByAllPlayersInMultiplayerMode())
                    continue;

                var entry = Instantiate(requiredModEntryGO, requiredContentParent, false);
                entry.setLabelText(mod.mod.getName());
                entry.setMod(mod.mod);
                requiredModEntries.Add(entry);
            }
        }
        
        private void Awake() {
            initializeContent();
        }

        private void OnEnable() {
            // Subscribed on every enable and removed in OnDisable; re-enabling the button here
            // undoes the lock set after a successful create.
            CommandController.Instance.multiplayerController.networkClient.OnRoomCreateFailed += onRoomCreateFailed;
            CommandController.Instance.multiplayerController.networkClient.onConnectedToRegion += hideLoadingUI;
            CommandController.Instance.multiplayerController.networkClient.onDisconnectedFromRegion += showLoadingUI;
            createRoomButton.interactable = true;
        }

        private void OnDisable() {
            // Skips cleanup when multiplayer mode is no longer active, as after the lobby's close
            // has stopped it.
            if (!CommandController.Instance.isInMultiplayerMode())
                return;
            hideLoadingUI();
            CommandController.Instance.multiplayerController.networkClient.OnRoomCreateFailed -= onRoomCreateFailed;
            CommandController.Instance.multiplayerController.networkClient.onConnectedToRegion -= hideLoadingUI;
            CommandController.Instance.multiplayerController.networkClient.onDisconnectedFromRegion -= showLoadingUI;
        }

        private void showLoadingUI() {
            createRoomButton.gameObject.SetActive(false);
            spinner.gameObject.SetActive(true);
        }

        private void hideLoadingUI() {
            createRoomButton.gameObject.SetActive(true);
            spinner.gameObject.SetActive(false);
        }

        public void onPickSavegame() {
            var loadGameWindow = UIWindowsController.Instance.spawnWindowFromPrefab<LoadGameWindow>(ScriptableSingleton<UIAssetManager>.Instance.loadGameWindowGO);
            loadGameWindow.windowFrame.centerToScreen();

            loadGameWindow.savegamePicker.setSavegameManager(SavegameManager.Savegames);
            loadGameWindow.OnLoad += selectSavegame;
        }

        public void onPickScenario() {
            NewGameWindow newGameWindow = UIWindowsController.Instance.spawnWindowFromPrefab<NewGameWindow>(ScriptableSingleton<UIAssetManager>.Instance.newGameWindowGO);
            newGameWindow.windowFrame.centerToScreen();

            newGameWindow.savegamePicker.setSavegameManager(SavegameManager.Scenarios);
            newGameWindow.OnStart += onScenarioSelected;
        }

        private void onScenarioSelected(SavegameFile savegameFile, ParkSettings settings) {
            onSavegameSelected(savegameFile, settings);
        }

        public void selectSavegame(SavegameFile savegameFile) {
            // Builds the entries first, since this method can be called from the lobby window and
            // not only from this tab's own buttons.
            initializeContent();

            // Works on a new ParkSettings filled from the header rather than the header's own
            // object, since onCreate clears and rewrites its DLC and mod lists.
            var parkSettings = new ParkSettings();
            parkSettings.copyFrom(savegameFile.savegameHeader.parkSettings);

            onSavegameSelected(savegameFile, parkSettings);
        }
        
        private void onSavegameSelected(SavegameFile savegameFile, ParkSettings parkSettings) {
            // Oversized files are rejected before anything is stored, so the previous selection
            // stays in place.
            if (savegameFile.diskSize > maxSavegameSize) {
                ErrorMessageController.showErrorMessage(I18N.GetString("The selected file is too big (maximum file size: {0} MB)", (maxSavegameSize / (1024 * 1024))));
                return;
            }
            
            selectedSavegameFile = savegameFile;
            selectedParkSettings = parkSettings;
            updateSavegameUI(savegameFile);

            // A name the host already typed is kept; only an empty field is filled with the
            // savegame's name.
            if (string.IsNullOrEmpty(nameInput.text)) {
                nameInput.text = selectedSavegameFile.getName();
            }

            foreach (var entry in requiredDLCEntries) {
                DLC dlc = ScriptableSingleton<AssetManager>.Instance.getDLC(entry.getIdentifier());
                // A DLC is preselected if the savegame already uses it or the park settings enable
                // it.
                if (selectedSavegameFile.savegameHeader.containsDLC(dlc.dlcID) || parkSettings.enabledDLC.Contains(dlc.dlcID)) {
                    entry.setSelected();
                }
                if (dlc.dlcID == DLC_ID.DLC1 && savegameFile != null) {
                    // Scenarios from the DLC campaign always need DLC1, so its entry is forced on
                    // and locked; every other entry is made interactable again, undoing a lock
                    // from an earlier pick.
                    if (savegameFile.savegameHeader?.scenario?.guid != null && ScriptableSingleton<AssetManager>.Instance.isDLCCampaignScenario(savegameFile.savegameHeader.scenario.guid)) {
                        entry.setSelected();
                        entry.setInteractable(false);
                        continue;
                    }
                }
                entry.setInteractable(true);
            }

            foreach (MultiplayerLobbyRequiredModEntry entry in requiredModEntries) {
                // Mods are preselected the same way as DLC, by savegame content or enabled park
                // settings; nothing is locked.
                if (selectedSavegameFile.savegameHeader.containsMod(entry.getMod().getIdentifier()) || parkSettings.enabledMods.Contains(entry.getMod().getIdentifier())) {
                    entry.setSelected();
                }
            }
        }
        
        private void updateSavegameUI(SavegameFile savegameFile) {
            savegameNameText.text = savegameFile.getName();

            Texture2D previewTexture = savegameFile.getPreviewImage();
            if (previewTexture != null) {
                savegameImage.texture = previewTexture;
                savegameImage.gameObject.SetActive(true);
            }
            else {
                // Without a preview the placeholder texture is assigned, but the image stays
                // hidden.
                savegameImage.texture = ScriptableSingleton<UIAssetManager>.Instance.noImageTexture;
                savegameImage.gameObject.SetActive(false);
            }
        }

        public void onCreate() {
            if (selectedSavegameFile == null) {
                ErrorMessageController.showErrorMessage(I18N.GetString("You have to select a savegame or scenario."));
                return;
            }

            string roomName = nameInput.text?.Trim();
            if (string.IsNullOrEmpty(roomName)) {
                ErrorMessageController.showErrorMessage(I18N.GetString("You have to give the room a name."));
                return;
            }

            // Enabled DLC and mods are cleared and then rebuilt from the ticked entries, so the
            // settings the host starts with match what joining players are required to have.
            selectedParkSettings.clearEnabledDLC();
            
            var requiredDLCNames = new List<string>();
            foreach(MultiplayerLobbyRequiredDLCEntry entry in requiredDLCEntries) {
                if (entry.isSelected()) {
                    string dlcName = entry.getIdentifier();
                    requiredDLCNames.Add(dlcName);
                    DLC dlc = ScriptableSingleton<AssetManager>.Instance.getDLC(dlcName);
                    if (dlc != null && !selectedParkSettings.enabledDLC.Contains(dlc.dlcID)) {
                        selectedParkSettings.addEnabledDLC(dlc.dlcID);
                    }
                }
            }
            
            selectedParkSettings.clearEnabledMods();
            var requiredModIds = new List<string>();
            var requiredModNames = new List<string>();
            var requiredModVersionIds = new List<string>();
            var requiredModVersionNames = new List<string>();
            foreach (MultiplayerLobbyRequiredModEntry entry in requiredModEntries) {
                if (entry.isSelected()) {
                    // Null values become empty strings so the four mod arrays stay the same length
                    // and index-aligned, which joinRoom relies on when reading them by position.
                    requiredModIds.Add(entry.getMod().getIdentifier() ?? string.Empty);
                    requiredModNames.Add(entry.getMod().getName() ?? string.Empty);
                    requiredModVersionIds.Add(entry.getMod().getVersionIdentifier() ?? string.Empty);
                    requiredModVersionNames.Add(entry.getMod().getVersionNumber() ?? string.Empty);
                    if (!selectedParkSettings.enabledMods.Contains(entry.getMod().getIdentifier())) {
                        selectedParkSettings.addEnabledMod(entry.getMod().getIdentifier());
                    }
                }
            }

            string password = passwordInput.text;
            // An empty field means no password; null is what is passed to createRoom and later
            // stored.
            if (string.IsNullOrEmpty(password)) {
                password = null;
            }

            if (!CommandController.Instance.multiplayerController.networkClient.createRoom(roomName, descriptionInput.text, (byte) playerCountInput.getValue(), requiredDLCNames.ToArray(), requiredModIds.ToArray(), requiredModNames.ToArray(), requiredModVersionIds.ToArray(), requiredModVersionNames.ToArray(), out AbstractNetworkClient.AbstractNetworkRoom _, password)) {
                // A synchronous refusal goes through the same handler as the asynchronous
                // OnRoomCreateFailed event, so both show the same message and re-enable the
                // button.
                onRoomCreateFailed(AbstractNetworkClient.RoomCreateFailure.Unknown);
                return;
            }
            CommandController.Instance.multiplayerController.setPassword(password);
            
            roomTab.setIsHost(selectedSavegameFile, selectedParkSettings);

            // Blocks a second create request; the button comes back after a failure or when the
            // tab is enabled again.
            createRoomButton.interactable = false;
            CommandController.Instance.multiplayerController.updateBannedPlayers(selectedParkSettings.bannedPlayers);
        }

        private void onRoomCreateFailed(AbstractNetworkClient.RoomCreateFailure failure) {
            ErrorMessageController.showErrorMessage(I18N.GetString("Could not create room. Please try a different room name or try again later."));
            createRoomButton.interactable = true;
        }
    }
}
