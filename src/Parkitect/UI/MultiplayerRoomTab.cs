/*
 * Drives the lobby room screen shown before a multiplayer game starts: room name and description,
 * player list, chat log, a ping refresh every two seconds and the start button. OnEnable
 * subscribes to the multiplayer controller's player, chat, system-message, load-game and
 * preparing-to-start events and to the room's property changes; OnDisable stops both coroutines
 * and removes those handlers. The room creator calls setIsHost with a savegame, then onStart
 * uploads it when others are present and queues a load command with its URL, while receiving
 * clients handle that in onLoadGame by downloading and loading the file. The start button and
 * spinner are shared state between onStart, resetStartGameUI and onLobbyPreparingToStart.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using static Jukebox;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class MultiplayerRoomTab : MonoBehaviour
    {
        [SerializeField] private MultiplayerLobbyChatMessage chatMessageGO;
        [SerializeField] private TextMeshProUGUI roomNameText;
        [SerializeField] private TextMeshProUGUI roomDescriptionText;
        [SerializeField] private TextMeshProUGUI playerCountText;
        [SerializeField] private RectTransform playerListContent;
        [SerializeField] private TMP_InputField chatInput;
        [SerializeField] private RectTransform chatContent;
        [SerializeField] private ScrollRect chatScrollView;
        [SerializeField] private RectTransform chatRoot;
        [SerializeField] private Button startButton;
        [SerializeField] private GameObject spinner;
        [SerializeField] private MultiplayerLobbyPlayerNameEntry playerNameEntryGO;
        [SerializeField] private Button inviteFriendsButton;

        /// <summary>
        /// Rebuilt from scratch by updatePlayerUI; the ping coroutine walks this list every two
        /// seconds.
        /// </summary>
        private List<MultiplayerLobbyPlayerNameEntry> playerEntries = new List<MultiplayerLobbyPlayerNameEntry>();

        /// <summary>
        /// Kept so OnDisable can stop them; null when not running.
        /// </summary>
        private Coroutine updatePingCoroutine;
        private Coroutine downloadSavegameCoroutine;

        /// <summary>
        /// Set only by setIsHost and read by onStart and loadGameAsHost, so setIsHost must be
        /// called before the start button is used.
        /// </summary>
        private SavegameFile selectedSavegameFile;
        private ParkSettings selectedParkSettings;

        private void Awake()
        {
            // Submitting the field sends the message; activating it puts the caret in the field so
            // typing can begin without a click.
            this.chatInput.onSubmit.AddListener(this.sendChatMessage);
            this.chatInput.ActivateInputField();
        }

        private void OnEnable()
        {
            // Each time the tab is shown, chat lines from the earlier showing are discarded.
            foreach (RectTransform child in this.chatContent)
            {
                GameObject.Destroy(child.gameObject);
            }

            CommandController.Instance.multiplayerController.OnPlayerStateCreated += this.onPlayerStateCreated;
            CommandController.Instance.multiplayerController.OnPlayerStateRemoved += this.onPlayerStateRemoved;

            CommandController.Instance.multiplayerController.OnChatMessageReceived += this.addChatMessage;
            CommandController.Instance.multiplayerController.OnSystemMessageReceived += this.addSystemMessage;

            CommandController.Instance.multiplayerController.OnLoadGameCommandReceived += this.onLoadGame;
            CommandController.Instance.multiplayerController.OnLobbyPreparingToStart += this.onLobbyPreparingToStart;

            var room = CommandController.Instance.multiplayerController.networkClient.getCurrentRoom();

            this.roomNameText.text = room.getCensoredName();
            this.roomDescriptionText.text = room.getCensoredDescription();

            // The join notice goes through the controller rather than straight into the log, after
            // the system-message handler has been attached above.
            CommandController.Instance.multiplayerController.addSystemMessage(I18N.GetString("You joined \"{0}\"", room.getCensoredName()));

            room.OnRoomPropertiesChanged += this.updateRoomOwnerUI;

            this.updatePingCoroutine = StartCoroutine(this.updatePing());

            this.updatePlayerUI();
            this.updateRoomOwnerUI();
            
            // Start begins disabled; either the preparing-to-start path keeps it so with the
            // spinner showing, or resetStartGameUI enables it after half a second.
            this.startButton.interactable = false;
            
            this.inviteFriendsButton.gameObject.SetActive(SteamManager.Initialized || DiscordManager.Instance != null);

            if (room.getIsRunning())
            {
                //already starting
                this.onLobbyPreparingToStart();
            }
            else{
                //a buffer of 500ms, to let the player see the state of the game
                Invoke("resetStartGameUI", 0.5f);
            }
        }
        

        /// <summary>
        /// Called by name through Invoke in OnEnable, so renaming it silently breaks that delayed
        /// call; also called after a failed upload or download so the user can retry.
        /// </summary>
        private void resetStartGameUI(){
            this.startButton.interactable = true;
            this.spinner.gameObject.SetActive(false);
        }

        private void updateRoomOwnerUI()
        {
            //find network player out of current networkclient
            var networkPlayer = CommandController.Instance.multiplayerController.networkClient.getOwnPlayer();

            // The start button is shown only to the room's creator, and this is re-evaluated on
            // every room property change.
            this.startButton.gameObject.SetActive(CommandController.Instance.multiplayerController.networkClient.getCurrentRoom().isCreator(networkPlayer));
        }

        private void OnDisable()
        {
            if(this.updatePingCoroutine != null)
            {
                StopCoroutine(this.updatePingCoroutine);
                this.updatePingCoroutine = null;
            }

            if(this.downloadSavegameCoroutine != null)
            {
                StopCoroutine(this.downloadSavegameCoroutine);
                this.downloadSavegameCoroutine = null;
            }

            // Coroutines are stopped in every case; the event removals are skipped outside
            // multiplayer mode.
            if (!CommandController.Instance.isInMultiplayerMode())
                return;

            CommandController.Instance.multiplayerController.OnPlayerStateCreated -= this.onPlayerStateCreated;
            CommandController.Instance.multiplayerController.OnPlayerStateRemoved -= this.onPlayerStateRemoved;

            CommandController.Instance.multiplayerController.OnChatMessageReceived -= this.addChatMessage;
            CommandController.Instance.multiplayerController.OnSystemMessageReceived -= this.addSystemMessage;

            CommandController.Instance.multiplayerController.OnLoadGameCommandReceived -= this.onLoadGame;
            CommandController.Instance.multiplayerController.OnLobbyPreparingToStart -= this.onLobbyPreparingToStart;

            var room = CommandController.Instance.multiplayerController.networkClient.getCurrentRoom();

            // When the room is already gone, its property handler is not removed here.
            if(room != null)
                room.OnRoomPropertiesChanged -= this.updateRoomOwnerUI;
        }

        private IEnumerator updatePing()
        {
            while (true)
            {
                // A realtime wait, so the refresh is not affected by the game's time scale.
                yield return new WaitForSecondsRealtime(2f);

                foreach (var playerEntry in this.playerEntries)
                {
                    playerEntry.updatePing();
                }
            }
        }

        public void setIsHost(SavegameFile savegameFile, ParkSettings parkSettings)
        {
            this.selectedSavegameFile = savegameFile;
            this.selectedParkSettings = parkSettings;
        }

        public void setRoom(AbstractNetworkClient.AbstractNetworkRoom room)
        {
        }

        private void onPlayerStateCreated(NetworkState state)
        {
            this.updatePlayerUI();

            // Each join or leave rechecks whether the room's creator is still among the players.
            this.checkRoomCreatorAbsence();
        }

        private void onPlayerStateRemoved(NetworkState state)
        {
            this.updatePlayerUI();

            this.checkRoomCreatorAbsence();
        }

        private void checkRoomCreatorAbsence()
        {
            var room = CommandController.Instance.multiplayerController.networkClient.getCurrentRoom();

            // A missing room or a closed one skips the check; only open rooms are tested.
            if(room == null || !room.getIsOpen())
                return;

            bool foundCreator = false;

            foreach (var player in CommandController.Instance.multiplayerController.networkClient.getPlayers())
            {
                if(room.isCreator(player))
                {
                    foundCreator = true;
                    break;
                }
            }

            // With no creator among the players, an error is shown and this client leaves the
            // room.
            if(!foundCreator)
            {
                ErrorMessageController.showErrorMessage(I18N.GetString("The host player has left the room."));
                CommandController.Instance.multiplayerController.networkClient.leaveRoom();
            }
        }

        private void updatePlayerUI()
        {
            // Destroy removes the old children only at the end of the frame, while playerEntries
            // is cleared at once, which is why the count below is taken from the list and not from
            // the children.
            foreach (RectTransform child in this.playerListContent)
            {
                GameObject.Destroy(child.gameObject);
            }

            this.playerEntries.Clear();

            foreach (var networkState in CommandController.Instance.multiplayerController.getNetworkStates())
            {
                var playerEntry = GameObject.Instantiate(this.playerNameEntryGO, this.playerListContent, false);
                playerEntry.setPlayer(networkState);

                this.playerEntries.Add(playerEntry);
            }

            // For example four player states in a room of eight shows "4/8".
            this.playerCountText.text = this.playerEntries.Count + "/" + CommandController.Instance.multiplayerController.networkClient.getCurrentRoom().getMaxPlayerCount();
        }

        private void addChatMessage(string playerName, string message, Color color)
        {
            // Name and message sit inside noparse so tags typed by players show as plain text; the
            // left margin with the negative pos pulls the name back out past the indent of the
            // wrapped text.
            instantiateMessage($"<margin-left=5%><pos=-5%><b><color=#{ColorUtility.ToHtmlStringRGB(color)}><noparse>{playerName}</noparse>:</color></b> <noparse>{message}</noparse>");
        }

        private void addSystemMessage(string message, Color color)
        {
            // System messages are not wrapped in noparse, so rich-text tags inside them take
            // effect.
            instantiateMessage($"<b><color=#{ColorUtility.ToHtmlStringRGB(color)}>{message}</color></b>");
        }

        private void instantiateMessage(string messageContent)
        {
            // no scrolling if not scrolled to bottom
            var currentNormalizedPosition = Mathf.Abs(this.chatScrollView.verticalNormalizedPosition);
            // A position near 0 means the view is at the bottom; only then does it jump to the new
            // line, e.g. at 0.005 it scrolls, at 0.3 the user's reading place is kept.
            bool shouldScrollDown = currentNormalizedPosition < 0.01f;

            var message = GameObject.Instantiate(this.chatMessageGO);

            message.transform.SetParent(this.chatContent, false);
            message.text.text = messageContent;

            ScriptableSingleton<SoundAssetManager>.Instance.uiMultiplayerMessage.play2D();

            // The layout is rebuilt before scrolling so the bottom position includes the new
            // message's height.
            LayoutRebuilder.ForceRebuildLayoutImmediate(this.chatRoot);

            if (shouldScrollDown)
                this.chatScrollView.verticalNormalizedPosition = 0f;
        }

        public void sendChatMessage(string message)
        {
            // If nothing is left after sanitizing, nothing is sent and the typed text stays; focus
            // returns to the field either way.
            message = TextUtility.sanitizeChatInput(message);

            if (message.Length > 0)
            {
                CommandController.Instance.addCommand(new ChatCommand(message));
                this.chatInput.text = string.Empty;
            }

            this.chatInput.ActivateInputField();
        }

        public void onStart()
        {
            // Button and spinner stay in this state until the game loads, or until
            // resetStartGameUI runs on the upload error path.
            this.startButton.interactable = false;
            this.spinner.gameObject.SetActive(true);
            CommandController.Instance.multiplayerController.networkClient.setGameRunning();
            CommandController.Instance.addCommand(new LobbyPreparingToStartCommand());

            // A scenario savegame starts a new park; any other savegame type continues an existing
            // one.
            var newPark = this.selectedSavegameFile.type == SavegameFile.SavegameType.SCENARIO;

            // upload savegame
            if (CommandController.Instance.multiplayerController.networkClient.getPlayers().Count > 1)
            {
                // command stuff doesnt need to be done when nobody will join
                CommandController.Instance.multiplayerController.uploadSavegame(this.selectedSavegameFile.path, savegameUrl =>
                {
                    // On success, the URL returned by the upload goes into LoadNewGameCommand for
                    // the other clients, and the host then loads from its local file path.
                    CommandController.Instance.addCommand(new LoadNewGameCommand(savegameUrl, newPark, this.selectedParkSettings));
                    loadGameAsHost(newPark);
                },
                    errorMessage =>
                    {
                        // A failed upload posts the error to the chat and re-enables the start
                        // button so the host can try again.
                        showErrorStartingGame(errorMessage);
                        resetStartGameUI();
                    });
            }
            else
            {
                // comand decorators
                if (CommandController.Instance.multiplayerController.captureCommands)
                {
                    // Alone in the room there is no upload; when commands are being captured, the
                    // load is still recorded, with an empty URL.
                    CommandController.Instance.multiplayerController.captureReplayCommand(
                        new LoadNewGameCommand(string.Empty, newPark, this.selectedParkSettings));
                }

                // load game locally
                loadGameAsHost(newPark);
            }
        }

        private void loadGameAsHost(bool newPark)
        {
            // Host and receiving clients both set NEW_GAME join mode before loading.
            CommandController.Instance.desyncHelper.setJoinMode(DesyncHelper.JoinMode.NEW_GAME);
                    
            // Once loaded, the host queues StartCommand and hands the savegame file to the desync
            // helper.
            Loader.Instance.loadSavegame(this.selectedSavegameFile.path, GameController.GameMode.NORMAL, this.selectedParkSettings, false, newPark, true, (park) =>
            {
                CommandController.Instance.addCommand(new StartCommand());
                CommandController.Instance.desyncHelper.storeSavegame(this.selectedSavegameFile);
            });
        }

        private void showErrorStartingGame(string errorMessage)
        {
            this.addSystemMessage(I18N.GetString("Starting the game failed. Please try again later (Error: {0})", errorMessage), Color.red);
        }

        private void onLobbyPreparingToStart()
        {
            this.addSystemMessage(I18N.GetString("The game will start soon!"), Color.green);

            this.spinner.gameObject.SetActive(true);
        }

        private void onLoadGame(string savegameUrl, bool newPark, ParkSettings parkSettings)
        {
            CommandController.Instance.desyncHelper.setJoinMode(DesyncHelper.JoinMode.NEW_GAME);
                            
            this.downloadSavegameCoroutine = StartCoroutine(this.downloadSavegameAndLoad(savegameUrl, newPark, parkSettings));
        }

        private IEnumerator downloadSavegameAndLoad(string savegameUrl, bool newPark, ParkSettings parkSettings)
        {
            using(UnityWebRequest webRequest = UnityWebRequest.Get(savegameUrl))
            {
                yield return webRequest.SendWebRequest();

                // A network or HTTP failure logs the details, posts an error to the chat,
                // re-enables start and ends the coroutine without loading.
                if (webRequest.isNetworkError || webRequest.isHttpError)
                {
                    Debug.LogError($"Error: {webRequest.error} when trying to download savegame from {savegameUrl}. NetworkError: {webRequest.isNetworkError} / HttpError: {webRequest.isHttpError} / ResponseCode: {webRequest.responseCode}");

                    this.showErrorStartingGame(webRequest.error);
                    this.resetStartGameUI();
                    yield break;
                }

                byte[] savegameData = webRequest.downloadHandler.data;
                // The downloaded bytes are loaded from memory, and the same byte array is handed
                // to the desync helper once loading finishes.
                Loader.Instance.loadSavegame(new MemoryStream(savegameData), GameController.GameMode.NORMAL, parkSettings, newPark, false, (park) =>
                {
                    CommandController.Instance.desyncHelper.storeSavegame(savegameData);
                });
            }
        }

        public void onInviteFriends()
        {
            var window = UIWindowsController.Instance.spawnWindowFromPrefab<InviteFriendsWindow>(ScriptableSingleton<UIAssetManager>.Instance.inviteFriendsWindowGO, null);
            window.windowFrame.centerToScreen();
        }
    }
}
