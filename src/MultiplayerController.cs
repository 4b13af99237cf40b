/*
 * Runs a lockstep multiplayer session on top of an AbstractNetworkClient: it tracks a NetworkState
 * per player, routes incoming commands by kind, and advances logic ticks that are grouped into
 * network ticks. The host queues ordered commands and closes each network tick with a
 * NetworkTickCommand that carries a checksum of park state. Clients hold at the end of each
 * network tick until that command is queued, then sync() runs the queued commands and compares
 * checksums to detect desyncs. Admission runs from hello, through an optional password challenge
 * and a welcome that assigns a playerID, to register/confirm, ready and joined. Cursor updates are
 * throttled, some commands are buffered, tick length grows while idle, and savegames and desync
 * reports are moved over HTTP.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using MiniJSON;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Lives on its own GameObject: Kill destroys that GameObject, and the resulting OnDestroy calls
/// Kill again, which the hasBeenKilled flag turns into a no-op.
/// </summary>
public class MultiplayerController : MonoBehaviour
{
    /// <summary>
    /// Pairs a long-running operation with the first network tick at which its completion is
    /// polled; logicTicksNeedToWait ignores the entry until networkTickCount reaches endNetworkTick
    /// and then blocks logic ticks while isFinished() is false.
    /// </summary>
    private struct LongDurationOperationData
    {
        private ILongDurationOperation longDurationOperation;

        public int endNetworkTick
        {
            get; private set;
        }

        public LongDurationOperationData(ILongDurationOperation longDurationOperation, int endNetworkTick)
        {
            this.longDurationOperation = longDurationOperation;
            this.endNetworkTick = endNetworkTick;
        }

        public bool isFinished()
        {
            return longDurationOperation.isFinished();
        }
    }

    public delegate void OnNewNetworkTickStartedHandler();
    /// <summary>
    /// Raised from onNewNetworkTickStarted right after OnBeforeNewNetworkTickStarted, once
    /// synchronized object updates have run, so both events fire at the same point of every network
    /// tick on every peer.
    /// </summary>
    public event OnNewNetworkTickStartedHandler OnNewNetworkTickStarted;

    public delegate void OnBeforeNewNetworkTickStartedHandler();
    public event OnBeforeNewNetworkTickStartedHandler OnBeforeNewNetworkTickStarted;

    public delegate void OnChatMessageReceivedHandler(string playerName, string message, Color color);
    public event OnChatMessageReceivedHandler OnChatMessageReceived;

    public delegate void OnSystemMessageReceivedHandler(string message, Color color);
    public event OnSystemMessageReceivedHandler OnSystemMessageReceived;

    public delegate void OnPlayerStateCreatedHandler(NetworkState state);
    public event OnPlayerStateCreatedHandler OnPlayerStateCreated;

    public delegate void OnPlayerStateRemovedHandler(NetworkState state);
    public event OnPlayerStateRemovedHandler OnPlayerStateRemoved;

    public delegate void OnLoadGameCommandReceivedHandler(string savegameUrl, bool newPark, ParkSettings parkSettings);
    public event OnLoadGameCommandReceivedHandler OnLoadGameCommandReceived;

    public delegate void OnParkLoadingCompletedHandler();
    public event OnParkLoadingCompletedHandler OnParkLoadingCompleted;

    public delegate void OnLobbyPreparingToStartHandler();
    public event OnLobbyPreparingToStartHandler OnLobbyPreparingToStart;

    public delegate void OnDesyncedHandler();
    public event OnDesyncedHandler OnDesynced;

    /// <summary>
    /// Seconds of unscaled time between cursor position sends; Update resets its countdown to this
    /// after a send and sends at once when more than twice this span has passed since the last one.
    /// Rotation uses the slower 0.25 s interval the same way.
    /// </summary>
    public const float deltaCursorPositionTime = .1f;
    public const float deltaCursorRotationTime = .25f;

    /// <summary>
    /// When true, sent and received commands are serialized into the desync helper for replays and
    /// reports, and the host builds per-tick checksums even when it is the only player.
    /// </summary>
    [NonSerialized]
    public bool captureCommands = true;
    private int replayPlayerId = -1;

    /// <summary>
    /// Set by the connected callback and cleared on disconnect; Update sends RTT reports only while
    /// it is true.
    /// </summary>
    public bool connectedToNetwork { get; private set; } = false;
    public bool connectedToRegion { get; private set; } = false;
    /// <summary>
    /// True between joining a room and leaving it; the disconnect handler checks it to run the
    /// left-room teardown first.
    /// </summary>
    private bool networkRoomConnectionEstablished = false;
    private bool hasBeenKilled = false;

    public string roomName { get; private set; } = "NewRoom";

    public ReplayCommands replayCommandsAsset;

    [NonSerialized]
    public bool ignoreReplayChecksums = false;
    private AbstractNetworkClient.AbstractNetworkRoom createdNetworkRoom = null;
    private AbstractNetworkClient.AbstractNetworkRoom joinedNetworkRoom = null;
    private ReadOnlyCollection<AbstractNetworkClient.AbstractNetworkRoom> networkRooms;
    private string password;

    private int sentBytes = 0;
    private float sentBytesTimer = 0f;
    private float bytesPerSecond = 0f;
    /// <summary>
    /// Seconds until the next RTT report; it starts at zero so the first report goes out on the
    /// first eligible frame, then every 10 seconds.
    /// </summary>
    private float rttSendCountdown = 0f;
    /// <summary>
    /// Pending cursor state written by the send* methods and flushed by Update; a false
    /// "HasBeenSent" flag means a newer value than the last one sent is waiting.
    /// </summary>
    private CursorType cursorType = CursorType.DEFAULT;
    private bool cursorSendVisible = false;
    private bool cursorSendHide = false;
    private float sendCursorPositionCountdown = -1f;
    private float lastCursorPositionSendTime = 0f;
    private Vector3 cursorWorldPosition = Vector3.zero;
    private bool cursorPositionHasBeenSent = true;
    private float sendCursorRotationCountdown = -1f;
    private float lastCursorRotationSendTime = 0f;
    private Quaternion cursorRotation = Quaternion.identity;
    private bool cursorRotationHasBeenSent = true;

    /// <summary>
    /// Number of times the idle logic can double the tick length, so it tops out at 2 × 2^4 = 32
    /// logic ticks per network tick.
    /// </summary>
    private const int maxAdaptiveTickIncreases = 4;
    /// <summary>
    /// Tick length the host returns to whenever an adaptive-tick-relevant command is seen or the
    /// adaptive feature is turned off.
    /// </summary>
    private const int baseLogicTicksPerNetworkTick = 2;
    public int adaptiveLogicTicksPerNetworkTick { get; private set; } = baseLogicTicksPerNetworkTick;
    /// <summary>
    /// Network tick of the last adaptive-relevant command; updateAdaptiveTickLength measures idle
    /// time from here, and onLoadingComplete sets it to the start tick so a fresh game does not
    /// count as long idle.
    /// </summary>
    private int lastAdaptiveOrderedCommandAtNetworkTickCount = 0;
    /// <summary>
    /// Limits resetAdaptiveTickLength to one ChangeNetworkTickLengthCommand per network tick;
    /// onNewNetworkTickStarted clears it again.
    /// </summary>
    private bool adaptiveTickLengthResetThisTick = false;

    /// <summary>
    /// Ordered commands waiting for the next network tick boundary. The host enqueues its own sends
    /// and every relayed receive, clients enqueue what the master forwards, and each
    /// NetworkTickCommand in it marks where one network tick's commands end.
    /// </summary>
    private Queue<OrderedCommand> orderedCommandsQueue = new Queue<OrderedCommand>();

    /// <summary>
    /// The same NetworkState objects indexed three ways: a list for iteration, by network
    /// connection ID and by byte playerID. A client's own state enters playerIDStateAssoc only when
    /// onWelcome gives it a playerID.
    /// </summary>
    private List<NetworkState> networkStates = new List<NetworkState>();
    private ReadOnlyCollection<NetworkState> networkStatesReadOnly;
    private Dictionary<int, NetworkState> networkIDStateAssoc = new Dictionary<int, NetworkState>();
    private Dictionary<byte, NetworkState> playerIDStateAssoc = new Dictionary<byte, NetworkState>();

    public const int commandNetworkTickSendAheadDelta = 2;

    private List<LongDurationOperationData> longDurationOperations = new List<LongDurationOperationData>();

    private bool pauseVisibilityGrid = false;

    private bool syncing = false;
    [NonSerialized]
    public bool gameRunning = false;
    [NonSerialized]
    public bool gameInterrupted = false;
    private bool savegameLoaded = false;

    /// <summary>
    /// Network ticks around which deep stacktrace capture is switched on; tick() turns
    /// Global.MULTIPLAYER_STORE_STACKTRACES_DEEP on within 3 network ticks of any entry.
    /// </summary>
    private List<int> storeStacktracesAroundNetworkTickCounts = new List<int>();

    public AbstractNetworkClient networkClient { get; private set; }

    public NetworkState ownState { get; private set; }

    public float gameSpeed { get; private set; } = 1f;
    /// <summary>
    /// A negative value means tick() derives the client's catch-up speed from how far it lags;
    /// otherwise this value is used as is.
    /// </summary>
    private int fixedCatchupSpeed = -1;
    public float catchupSpeed { get; private set; } = 1f;

    public bool multiplayerGameIsPaused
    {
        get
        {
            // Paused only means a running, uninterrupted game at speed zero; before start or while
            // interrupted this is false even when gameSpeed is 0.
            return this.gameRunning && !this.gameInterrupted && this.gameSpeed == 0;
        }
    }

    public int fixedUpdateTickCount { get; private set; } = 0;

    /// <summary>
    /// Logic ticks per network tick scaled by game speed, so a faster game packs more logic ticks
    /// into each network tick. Example: adaptive length 2 at speed 3 gives CeilToInt(6) = 6; at
    /// speed 0.5 it gives CeilToInt(1) = 1. At speed zero or below the unscaled adaptive length is
    /// returned.
    /// </summary>
    public int logicTicksPerNetworkTick
    {
        get
        {
            if (this.gameSpeed <= 0)
            {
                return this.adaptiveLogicTicksPerNetworkTick;
            }
            else
            {
                return Mathf.CeilToInt(this.adaptiveLogicTicksPerNetworkTick * this.gameSpeed);
            }
        }
    }

    public int logicTickCount { get; private set; } = 0;

    public int networkTickCount { get; private set; } = 0;

    public int startedRunningAtNetworkTickCount { get; private set; } = 0;

    /// <summary>
    /// Host's logic tick count taken from the most recent NetworkTickCommand a client received;
    /// getDeltaLogicTickCount compares it with logicTickCount to drive catch-up speed.
    /// </summary>
    private int targetLogicTickCount;

    /// <summary>
    /// Next ID given to a recyclable outgoing command; as a byte it wraps after 256 commands, and
    /// the entry under a reused ID is overwritten.
    /// </summary>
    private byte recycledCommandID = 0;
    /// <summary>
    /// Keeps the local instance of each recyclable command sent, so when the host relays it back
    /// the receive handler swaps in this instance instead of the deserialized copy.
    /// </summary>
    private Dictionary<byte, OrderedCommand> recycledCommands = new Dictionary<byte, OrderedCommand>();

    /// <summary>
    /// Set by prepareJoinRunningGame; the first tick() after it only starts the network tick, since
    /// the counters were copied from the host's snapshot.
    /// </summary>
    [NonSerialized]
    public bool joinedThisNetworkTick;

    /// <summary>
    /// Counter for handing out player IDs on the host, which takes 1 itself; sendWelcomeMessage
    /// advances it past any ID in use.
    /// </summary>
    private byte nextPlayerID = 1;

    /// <summary>
    /// AsReadOnly returns a wrapper over the same list, so the collection handed out by
    /// getNetworkStates tracks every later add and remove.
    /// </summary>
    private void Awake()
    {
        this.networkStatesReadOnly = this.networkStates.AsReadOnly();
        this.roomName = System.Environment.MachineName;
    }

    private void OnDestroy()
    {
        this.Kill();
    }

    /// <summary>
    /// Order matters: state is cleared before the network client disconnects, CommandController
    /// leaves multiplayer mode, and only then is the GameObject destroyed.
    /// </summary>
    public void Kill()
    {
        if (this.hasBeenKilled)
        {
            return;
        }

        this.hasBeenKilled = true;

        this.cleanup();
        this.disconnect();

        if (CommandController.Instance.isInMultiplayerMode())
        {
            CommandController.Instance.stopMultiplayer();
        }

        Destroy(this.gameObject);
    }

    public bool isSyncing
    {
        get
        {
            return this.syncing;
        }
    }

    /// <summary>
    /// Only closes the network connection; session state is not cleared here.
    /// </summary>
    private void OnApplicationQuit()
    {
        this.networkClient?.disconnect();
    }

    /// <summary>
    /// Passing the current client again does nothing. The old client's handlers are detached before
    /// it is disconnected, so a disconnect event it raises no longer reaches this controller; the
    /// new client is wired up before initializeConnection so none of its early events are missed.
    /// </summary>
    public void setNetworkClient(AbstractNetworkClient networkClient)
    {
        if (this.networkClient == networkClient)
        {
            return;
        }

        this.unregisterNetworkClientEvents();
        this.disconnect();
        this.networkClient = networkClient;
        this.registerNetworkClientEvents();
        networkClient.initializeConnection();
    }

    private void registerNetworkClientEvents()
    {
        this.networkClient.onConnected += this.onNetworkClientConnected;
        this.networkClient.onConnectedToRegion += this.onNetworkClientConnectedToRegion;
        this.networkClient.onDisconnected += this.onNetworkClientDisconnected;
        this.networkClient.onJoinedRoom += this.onNetworkClientJoinedRoom;
        this.networkClient.onLeftRoom += this.onNetworkClientLeftRoom;
        this.networkClient.onRawCommandReceived += this.onNetworkClientRawCommandReceived;
        this.networkClient.onConnectionCommandReceived += this.onNetworkClientConnectionCommandReceived;
        this.networkClient.onOrderedCommandReceived += this.onNetworkClientOrderedCommandReceived;
        this.networkClient.onImmediateCommandReceived += this.onNetworkClientImmediateCommandReceived;
        this.networkClient.onPlayerJoined += this.onNetworkClientPlayerJoined;
        this.networkClient.onPlayerLeft += this.onNetworkClientPlayerLeft;
    }

    /// <summary>
    /// Null check covers the first call, when no client has been set yet.
    /// </summary>
    private void unregisterNetworkClientEvents()
    {
        if (this.networkClient != null)
        {
            this.networkClient.onConnected -= this.onNetworkClientConnected;
            this.networkClient.onConnectedToRegion -= this.onNetworkClientConnectedToRegion;
            this.networkClient.onDisconnected -= this.onNetworkClientDisconnected;
            this.networkClient.onJoinedRoom -= this.onNetworkClientJoinedRoom;
            this.networkClient.onLeftRoom -= this.onNetworkClientLeftRoom;
            this.networkClient.onRawCommandReceived -= this.onNetworkClientRawCommandReceived;
            this.networkClient.onConnectionCommandReceived -= onNetworkClientConnectionCommandReceived;
            this.networkClient.onOrderedCommandReceived -= onNetworkClientOrderedCommandReceived;
            this.networkClient.onImmediateCommandReceived -= onNetworkClientImmediateCommandReceived;
            this.networkClient.onPlayerJoined -= onNetworkClientPlayerJoined;
            this.networkClient.onPlayerLeft -= onNetworkClientPlayerLeft;
        }
    }

    /// <summary>
    /// True as soon as any state runs on a different RuntimePlatform than our own; desync uploads
    /// are prefixed with "CROSSPLAY" in that case. A session with only our own state returns false.
    /// </summary>
    private bool isCrossPlay()
    {
        RuntimePlatform ownPlatform = this.ownState.runtimePlatform;
        foreach (NetworkState state in this.networkStatesReadOnly)
        {
            if (state.runtimePlatform != ownPlatform)
            {
                return true;
            }
        }
        return false;
    }

    #region NetworkAdapter

    private void onNetworkClientConnected()
    {
        Debug.Log($"[MULTIPLAYER] Network connected");
        this.connectedToNetwork = true;
    }

    /// <summary>
    /// The room list is cached here once the region connection is made.
    /// </summary>
    private void onNetworkClientConnectedToRegion()
    {
        Debug.Log($"[MULTIPLAYER] Region connected");
        this.networkRooms = this.networkClient.getRooms();
        this.connectedToRegion = true;
    }

    /// <summary>
    /// A disconnect while inside a room runs the left-room teardown first, so a running game is
    /// stopped before the connection flags are cleared and the red system message appears.
    /// </summary>
    private void onNetworkClientDisconnected()
    {
        Debug.Log($"[MULTIPLAYER] Network disconnected");
        if (this.networkRoomConnectionEstablished)
        {
            this.onNetworkClientLeftRoom();
        }

        this.clearState();
        this.createdNetworkRoom = null;
        this.connectedToNetwork = false;
        this.connectedToRegion = false;

        this.addSystemMessage(I18N.GetString("You have been disconnected"), Color.red);
    }

    /// <summary>
    /// Every room join builds a fresh own NetworkState. In replay mode only the network player is
    /// attached; otherwise the master becomes host with playerID 1 and is ready at once, while
    /// other players start as clients without a playerID and wait for a WelcomeCommand.
    /// </summary>
    private void onNetworkClientJoinedRoom(AbstractNetworkClient.AbstractNetworkRoom networkRoom)
    {
        Debug.Log($"[MULTIPLAYER] Joined network room: {networkRoom.getName()}");

        this.ownState = new NetworkState();
        this.ownState.Initialize();

        this.joinedNetworkRoom = networkRoom;
        this.networkRoomConnectionEstablished = true;
        var ownNetworkPlayer = this.networkClient.getOwnPlayer();

        if (this.isReplayMode)
        {
            this.ownState.player = ownNetworkPlayer;
        }
        else
        {
            if (ownNetworkPlayer.isMaster())
            {
                this.setupHostState(ownNetworkPlayer);
            }
            else
            {
                this.setupClientState(ownNetworkPlayer);
            }

            // Replay capture records our own setup, and a client also records each player already
            // in the room, so a replay can rebuild the roster that existed when we joined.
            if (this.captureCommands)
            {
                this.captureReplayCommand(new ReplayPlayerSetupCommand(ownNetworkPlayer.getID(),
                    this.ownState.playerName, this.getPlayerIDHash(Settings.Instance.id),
                    this.ownState.playerID));

                if (!ownNetworkPlayer.isMaster())
                {
                    foreach (AbstractNetworkClient.INetworkPlayer networkPlayer in this.networkClient.getPlayers())
                    {
                        if (networkPlayer.getID() != ownNetworkPlayer.getID())
                        {
                            this.captureReplayCommand(new ReplayPlayerJoinedCommand(networkPlayer.getID()));
                        }
                    }
                }
            }
        }
        RichPresenceManager.setStatusLobby();

        // The hello goes out with no target player and carries only the salted hash of the local
        // settings ID; the host checks that hash against its ban list in onNewPlayerSaysHello.
        this.sendCommand(new HelloCommand(this.getPlayerIDHash(Settings.Instance.id)), null);
    }

    /// <summary>
    /// SHA-256 over the UTF-8 bytes of the input with a fixed suffix appended;
    /// BitConverter.ToString renders the 32 bytes as hyphen-separated uppercase hex pairs, 95
    /// characters in all. The same input always gives the same hash, so it can be matched against
    /// the ban list across sessions.
    /// </summary>
    private string getPlayerIDHash(string str)
    {
        using (SHA256 sha256 = SHA256.Create())
        {
            return BitConverter.ToString(sha256.ComputeHash(Encoding.UTF8.GetBytes(str + "<PLAYER_ID_HASH_SALT>")));
        }
    }

    /// <summary>
    /// Multiplayer mode is only stopped when a game was actually running; leaving a lobby just
    /// clears state and presence.
    /// </summary>
    private void onNetworkClientLeftRoom()
    {
        Debug.Log($"[MULTIPLAYER] Left network room");
        this.clearState();
        this.networkRoomConnectionEstablished = false;
        if (this.gameRunning && CommandController.Instance.isInMultiplayerMode())
        {
            CommandController.Instance.stopMultiplayer();
        }
        this.gameRunning = false;
        RichPresenceManager.clear();
    }

    /// <summary>
    /// Raw bytes are recorded as they arrived, keyed by the sender's network ID, independent of how
    /// the command is later parsed.
    /// </summary>
    private void onNetworkClientRawCommandReceived(AbstractNetworkClient.INetworkPlayer sender, byte[] data)
    {
        if (this.captureCommands)
        {
            this.captureCommand(sender, data);
        }
    }

    /// <summary>
    /// Connection commands from kicked players are dropped. The rest run at once with
    /// isCalledFromSync set; an exception is logged and swallowed so it does not escape into the
    /// network client's callback.
    /// </summary>
    private void onNetworkClientConnectionCommandReceived(ConnectionCommand connectionCommand)
    {
        if (this.kickedPlayerNetworkTickCounts.ContainsKey(connectionCommand.sender.getID()))
        {
            Debug.LogWarning($"Ignoring ConnectionCommand {connectionCommand} from kicked network player #{connectionCommand.sender.getID()}");
            return;
        }

        try
        {
            this.triggerCommandNow(connectionCommand);
        }
        catch (Exception err)
        {
            Debug.LogError($"Failed executing ConnectionCommand ({connectionCommand})");
            Debug.LogException(err);
        }
    }

    /// <summary>
    /// Validates an incoming ordered command, runs it early if it asks to, queues it for the next
    /// sync, and on the host relays it to everyone else. Order of checks: own state and player
    /// present, command and sender present, then sender authority, readiness and a known
    /// senderPlayerID.
    /// </summary>
    private void onNetworkClientOrderedCommandReceived(OrderedCommand orderedCommand)
    {
        if (this.ownState == null)
        {
            Debug.LogError($"Received command {orderedCommand} but got no ownState!");
            return;
        }
        if (this.ownState.player == null)
        {
            Debug.LogError($"Received command {orderedCommand} but got no ownState.player!");
            return;
        }
        if (orderedCommand == null)
        {
            Debug.LogError($"Received NULL orderedCommand");
            return;
        }
        if (orderedCommand.sender == null)
        {
            Debug.LogError($"Received command {orderedCommand} with no sender set!");
            return;
        }

        // Clients accept ordered commands only from the master, because every ordered command
        // reaches clients through the host's relay; replay mode skips this check.
        if (!this.ownState.player.isMaster() && !orderedCommand.sender.isMaster() && !this.isReplayMode)
        {
            Debug.LogWarning($"Ignoring OrderedCommand {orderedCommand} from non master player #{orderedCommand.sender.getID()}");
            return;
        }

        // Ordered commands that arrive before ownState.isReady are dropped, not queued.
        if (!this.ownState.isReady)
        {
            Debug.Log($"Ignoring OrderedCommand {orderedCommand}. Own state is not ready yet.");
            return;
        }

        NetworkState senderState;
        // The originator is looked up by the playerID carried in the command, not by the
        // connection it came from, since for clients that connection is always the master.
        if (!this.playerIDStateAssoc.TryGetValue(orderedCommand.senderPlayerID, out senderState))
        {
            Debug.LogError("Unknown sender (Player #" + orderedCommand.senderPlayerID +
                ", Connection #" + orderedCommand.sender.getID()
                + ") of OrderedCommand: " + orderedCommand);
            return;
        }

        // When the host relays one of our own recyclable commands back to us, the instance kept in
        // sendCommand replaces the received copy and its ID slot is freed.
        if (senderState == this.ownState)
        {
            IRecycledCommand recycledCommand = orderedCommand as IRecycledCommand;
            if (recycledCommand != null && this.recycledCommands.TryGetValue(recycledCommand.commandID, out OrderedCommand localCommand))
            {
                orderedCommand = localCommand;
                this.recycledCommands.Remove(recycledCommand.commandID);
            }
        }

        // On the host any received ordered command sends the tick length back to the base value,
        // at most once per network tick.
        if (this.networkClient.getOwnPlayer().isMaster() && this.ownState.isHost && this.adaptiveLogicTicksPerNetworkTick != baseLogicTicksPerNetworkTick)
        {
            this.resetAdaptiveTickLength();
        }

        // sender is replaced by the originating player's object, so later handlers see the real
        // author rather than the relaying master.
        orderedCommand.sender = senderState.player;
        orderedCommand.isOwnCommand = senderState == this.ownState;

        // Commands that trigger on receive run right away with isCalledFromSync false, but are
        // still enqueued below so they also pass through sync at the network tick boundary.
        if (orderedCommand.triggerOnReceive())
        {
            if (this.kickedPlayerNetworkTickCounts.ContainsKey(orderedCommand.sender.getID()))
            {
                Debug.LogWarning($"Not triggering OrderedCommand on receive {orderedCommand} from kicked network player #{orderedCommand.sender.getID()}");
                return;
            }

            try
            {
                orderedCommand.isCalledFromSync = false;
                orderedCommand.onBeforeRun();
                orderedCommand.run();
                orderedCommand.onAfterRun();
            }
            catch (Exception err)
            {
                Debug.LogError($"Failed executing OrderedCommand ({orderedCommand}) on receive: {err}");
            }
        }

        this.orderedCommandsQueue.Enqueue(orderedCommand);

        // The host forwards each accepted ordered command through the network client; a client
        // instead records the host's logic tick from each NetworkTickCommand to measure how far
        // behind it is.
        if (this.ownState.player.isMaster())
        {
            this.networkClient.sendCommand(orderedCommand);
        }
        else if (orderedCommand is NetworkTickCommand networkTickCommand)
        {
            this.targetLogicTickCount = networkTickCommand.logicTickCount;
        }
    }

    private void onNetworkClientImmediateCommandReceived(ImmediateCommand immediateCommand)
    {
        if (this.kickedPlayerNetworkTickCounts.ContainsKey(immediateCommand.sender.getID()))
        {
            Debug.LogWarning($"Ignoring ImmediateCommand {immediateCommand} from kicked network player #{immediateCommand.sender.getID()}");
            return;
        }

        try
        {
            this.triggerCommandNow(immediateCommand);
        }
        catch (Exception err)
        {
            Debug.LogError($"Failed executing ImmediateCommand ({immediateCommand}): {err}");
        }
    }

    private void onNetworkClientPlayerJoined(AbstractNetworkClient.INetworkPlayer networkPlayer)
    {
    }

    /// <summary>
    /// Picks a free playerID by advancing the byte counter, which wraps from 255 to 0; 0 and IDs
    /// already in playerIDStateAssoc are skipped, for at most 255 tries. Example: with nextPlayerID
    /// at 1 and IDs 2 and 3 taken, it stops at 4. Freed IDs are only reached again after the
    /// counter wraps.
    /// </summary>
    private void sendWelcomeMessage(AbstractNetworkClient.INetworkPlayer networkPlayer)
    {
        for (byte i = 0; i < 255; i++)
        {
            this.nextPlayerID += 1;
            if (this.nextPlayerID != 0 && !this.playerIDStateAssoc.ContainsKey(this.nextPlayerID))
            {
                break;
            }
        }

        if (this.captureCommands && !this.isReplayMode)
        {
            this.captureReplayCommand(new ReplayPlayerJoinedCommand(networkPlayer.getID()));
        }

        if (!this.isReplayMode)
        {
            // The WelcomeCommand is addressed only to the new player, carrying the chosen ID.
            CommandController.Instance.addCommand(new WelcomeCommand(this.nextPlayerID), networkPlayer);
        }
    }

    /// <summary>
    /// A leaving player no longer counts toward our pending registration confirmations. Players
    /// that never got a state stop here; the state itself stays registered until onDisconnectPlayer
    /// removes it.
    /// </summary>
    private void onNetworkClientPlayerLeft(AbstractNetworkClient.INetworkPlayer networkPlayer)
    {
        Debug.Log($"Player #{networkPlayer.getID()} disconnected  ({(networkPlayer.isMaster() ? "master" : "client")})");
        this.waitingForRegisterConfirmationPlayers.Remove(networkPlayer);
        this.waitingForRegisterConfirmationResponsePlayers.Add(networkPlayer);

        NetworkState networkState;
        if (!this.networkIDStateAssoc.TryGetValue(networkPlayer.getID(), out networkState))
        {
            Debug.LogWarning($"Unknown player disconnected. Network #{networkPlayer.getID()}");
            return;
        }

        this.logPlayerDisconnected(networkState);

        if (this.captureCommands && !this.isReplayMode)
        {
            this.captureReplayCommand(new ReplayPlayerLeftCommand(networkPlayer.getID()));
        }

        // Only the master announces the departure, choosing the running-game variant of the
        // disconnect command when the room's game is running and the lobby variant otherwise.
        if (this.networkClient.getOwnPlayer().isMaster())
        {
            if (this.networkClient.getCurrentRoom().getIsRunning())
            {
                CommandController.Instance.addCommand(new DisconnectPlayerRunningGameCommand(networkState.playerID));
            }
            else
            {
                CommandController.Instance.addCommand(new DisconnectPlayerCommand(networkState.playerID));
            }
        }
    }

    /// <summary>
    /// isConnected ensures the disconnect message is shown once, though both the network callback
    /// and onDisconnectPlayer call this.
    /// </summary>
    private void logPlayerDisconnected(NetworkState state)
    {
        if (state.isConnected)
        {
            this.addSystemMessage(I18N.GetString("{0} disconnected", state.formattedPlayerName));
            state.isConnected = false;
        }
    }
    #endregion

    #region GameController

    /// <summary>
    /// Runs on every peer when the master announces a departure: releases the player's locks,
    /// removes the state from all three indexes, destroys its cursor and raises
    /// OnPlayerStateRemoved. If the departed player was the host, the session ends here.
    /// </summary>
    public void onDisconnectPlayer(AbstractNetworkClient.INetworkPlayer sender, byte playerID)
    {
        if (!sender.isMaster())
        {
            Debug.LogError("Ignoring disconnect player command from non-master player!");
            return;
        }

        NetworkState networkState;
        if (!this.tryGetStateForPlayerID(playerID, out networkState))
        {
            Debug.LogWarning($"Unknown player disconnected. Player #{playerID}");
            return;
        }

        this.logPlayerDisconnected(networkState);

        GameController.Instance?.park?.lockManager.clearPlayerLocks(networkState.player);

        this.networkIDStateAssoc.Remove(networkState.player.getID());
        this.playerIDStateAssoc.Remove(networkState.playerID);
        this.networkStates.Remove(networkState);
        networkState.cursorData?.destroy();

        this.OnPlayerStateRemoved?.Invoke(networkState);
        RichPresenceManager.updatePlayerCount();

        if (networkState.isHost)
        {
            this.addSystemMessage(I18N.GetString("The host has left the game. Multiplayer session ended."));
            CommandController.Instance.stopMultiplayer();
        }
    }

    /// <summary>
    /// Closes the connection and clears registration and kick bookkeeping plus both ID indexes, but
    /// not the networkStates list, which clearState handles. Removing onLoadingComplete keeps a
    /// park that finishes loading later from starting a game.
    /// </summary>
    public void disconnect()
    {
        this.networkClient?.disconnect();

        this.newPlayerChallenges.Clear();
        this.waitingForRegisterConfirmationPlayers.Clear();
        this.kickedPlayerNetworkTickCounts.Clear();
        this.playerIDStateAssoc.Clear();
        this.networkIDStateAssoc.Clear();

        StacktraceContainer.cleanup();

        if (GameController.Instance != null && GameController.Instance.park != null)
        {
            GameController.Instance.park.lockManager.cleanup();
        }

        this.OnParkLoadingCompleted -= this.onLoadingComplete;
    }

    #endregion

    #region OwnState

    /// <summary>
    /// The host always takes playerID 1.
    /// </summary>
    public void setupHostState(AbstractNetworkClient.INetworkPlayer player)
    {
        this.setupHostState(player, Settings.Instance.multiplayerNickname, 1);
    }

    /// <summary>
    /// The host is ready, joined and fully joined immediately and goes into all three indexes,
    /// since nobody has to confirm it.
    /// </summary>
    public void setupHostState(AbstractNetworkClient.INetworkPlayer player, string playerName, byte playerID)
    {
        this.ownState.setPlayerName(playerName);
        this.ownState.player = player;
        this.ownState.playerID = playerID;
        this.ownState.isReady = true;
        this.ownState.isJoined = true;
        this.ownState.isFullyJoined = true;
        this.ownState.isHost = true;
        this.ownState.runtimePlatform = Application.platform;

        this.networkStates.Add(this.ownState);
        this.playerIDStateAssoc.Add(this.ownState.playerID, this.ownState);
        this.networkIDStateAssoc.Add(player.getID(), this.ownState);

        this.addSystemMessage(I18N.GetString("Hosting..."));
    }

    public void setupClientState(AbstractNetworkClient.INetworkPlayer player)
    {
        this.setupClientState(player, Settings.Instance.multiplayerNickname);
    }

    /// <summary>
    /// A client starts without a playerID and without isReady; it sits only in the list and the
    /// network-ID index until onWelcome supplies an ID.
    /// </summary>
    public void setupClientState(AbstractNetworkClient.INetworkPlayer player, string playerName)
    {
        this.ownState.setPlayerName(playerName);
        this.ownState.player = player;
        this.ownState.isJoined = true;
        this.ownState.runtimePlatform = Application.platform;

        this.networkStates.Add(this.ownState);
        this.networkIDStateAssoc.Add(player.getID(), this.ownState);

        this.addSystemMessage(I18N.GetString("Connecting..."));
    }

    #endregion

    #region NetworkStates

    public bool tryGetStateForNetworkID(int networkID, out NetworkState networkState)
    {
        return this.networkIDStateAssoc.TryGetValue(networkID, out networkState);
    }

    public bool tryGetStateForPlayerID(byte playerID, out NetworkState networkState)
    {
        return this.playerIDStateAssoc.TryGetValue(playerID, out networkState);
    }

    public ReadOnlyCollection<NetworkState> getNetworkStates()
    {
        return this.networkStatesReadOnly;
    }

    /// <summary>
    /// Builds and registers the state of a remote player. If the game is already running the state
    /// starts playing at once. Dictionary.Add throws on an existing key, so callers first look the
    /// player up by network ID and call this only when the lookup fails.
    /// </summary>
    private NetworkState createNewPlayerState(AbstractNetworkClient.INetworkPlayer networkPlayer, byte playerID, string playerName)
    {
        NetworkState state = new NetworkState
        {
            player = networkPlayer,
            playerID = playerID,
            isHost = networkPlayer.isMaster(),
        };

        state.setPlayerName(playerName);
        state.Initialize();

        if (this.gameRunning)
        {
            state.onStartPlaying();
        }

        this.networkIDStateAssoc.Add(networkPlayer.getID(), state);
        this.networkStates.Add(state);
        this.playerIDStateAssoc.Add(playerID, state);
        Debug.Log($"Created network state for network player #{networkPlayer.getID()}");

        this.OnPlayerStateCreated?.Invoke(state);

        return state;
    }

    /// <summary>
    /// Only joined players count; with no joined states the result is true.
    /// </summary>
    public bool isVisibilityGridSynchronized(int myVisibilityGridTickCount)
    {
        foreach (NetworkState state in this.networkStates)
        {
            if (state.isJoined && state.visibilityGridTickCount != myVisibilityGridTickCount)
            {
                return false;
            }
        }
        return true;
    }

    #endregion
    /// <summary>
    /// Only records the position and marks it unsent; Update performs the throttled send, and an
    /// unchanged position is ignored.
    /// </summary>
    public void sendCursorPosition(Vector3 worldPosition)
    {
        if (worldPosition == this.cursorWorldPosition)
        {
            return;
        }

        this.cursorWorldPosition = worldPosition;
        this.cursorPositionHasBeenSent = false;
    }

    public void sendCursorRotation(Quaternion rotation)
    {
        if (rotation == this.cursorRotation)
        {
            return;
        }

        this.cursorRotation = rotation;
        this.cursorRotationHasBeenSent = false;
    }

    /// <summary>
    /// Setting the visible flag makes Update send a StartMouseToolCommand carrying both the type
    /// and this position, which also counts as the position send.
    /// </summary>
    public void sendCursorType(CursorType cursorType, Vector3 worldPosition)
    {
        this.cursorType = cursorType;
        this.cursorWorldPosition = worldPosition;
        this.cursorSendVisible = true;
    }

    public void sendHideCursor()
    {
        this.cursorSendHide = true;
    }

    public void updateCursor(AbstractNetworkClient.INetworkPlayer player, Vector3 worldPosition)
    {
        NetworkState state;
        if (this.networkIDStateAssoc.TryGetValue(player.getID(), out state))
        {
            state.updateCursorPosition(worldPosition);
        }
        else
        {
            Debug.LogWarning($"Ignored cursor position from unknown network player #{player.getID()}");
        }
    }

    /// <summary>
    /// Logic ticks must wait while the game is interrupted or not running, after our own desync, or
    /// during a pause when called from the fixed update; since &amp;&amp; binds tighter than ||,
    /// the condition reads as those four alternatives. Otherwise they wait only while an operation
    /// whose end tick has passed is still unfinished; finished ones are removed as they are found.
    /// </summary>
    public bool logicTicksNeedToWait(bool isInFixedUpdate)
    {
        if (this.gameInterrupted || !this.gameRunning || this.ownState != null && this.ownState.desynced || isInFixedUpdate && CommandController.Instance.gameIsPaused)
        {
            return true;
        }

        bool stillRunning = false;
        for (int i = 0; i < this.longDurationOperations.Count; i++)
        {
            LongDurationOperationData longDurationOperationData = this.longDurationOperations[i];
            if (this.networkTickCount >= longDurationOperationData.endNetworkTick)
            {
                bool hasFinished = longDurationOperationData.isFinished();
                if (hasFinished)
                {
                    this.longDurationOperations.RemoveAt(i);
                    i = Mathf.Max(0, i - 1);
                }

                stillRunning |= !hasFinished;
            }
        }
        return stillRunning;
    }

    public bool hasRunningLongDurationOperations()
    {
        return this.longDurationOperations.Count > 0;
    }

    /// <summary>
    /// Converts seconds into network ticks at the current tick length. Example: with 2 logic ticks
    /// per network tick and a fixedDeltaTime of 0.02 s, a network tick lasts 0.04 s, so a 1 s
    /// operation ends CeilToInt(25) = 25 network ticks from now.
    /// </summary>
    public void addLongDurationOperation(ILongDurationOperation longDurationOperation, float duration)
    {
        float networkTickLength = this.logicTicksPerNetworkTick * Time.fixedDeltaTime;
        int endNetworkTick = this.networkTickCount + Mathf.CeilToInt(duration / networkTickLength);
        this.longDurationOperations.Add(new LongDurationOperationData(longDurationOperation, endNetworkTick));
    }

    public void addCursorPing(AbstractNetworkClient.INetworkPlayer player, Vector3 worldPosition)
    {
        NetworkState state;
        if (networkIDStateAssoc.TryGetValue(player.getID(), out state))
        {
            state.addCursorPing(worldPosition);
        }
    }

    #region Checksums

    /// <summary>
    /// Condenses park state into a Checksums value that peers compare. Float fields are plain sums,
    /// and the other fields fold hash codes with "× 397 XOR", which depends on iteration order, so
    /// peers must visit people, attractions and blocks in the same order to agree.
    /// </summary>
    private Checksums buildChecksum()
    {
        Checksums checksums = new Checksums();

        foreach (Person person in GameController.Instance.park.getPeople())
        {
            checksums.peoplePositions += person.currentPosition.x;
            checksums.peoplePositions += person.currentPosition.y;
            checksums.peoplePositions += person.currentPosition.z;
            checksums.happiness += person.Happiness;
            checksums.tiredness += person.Tiredness;
            checksums.hunger += person.Hunger;
            checksums.thirst += person.Thirst;
            checksums.immersion += person.Immersion;
            checksums.behaviour = (checksums.behaviour * 397) ^ person.currentBehaviour.getReferenceName().GetHashCode();
            checksums.itemInHand = (checksums.itemInHand * 397) ^ person.objectID.GetHashCode();
            // Each hand adds its item's reference name and objectID only when it holds something,
            // so an empty hand leaves the fold unchanged.
            if (person.leftHand.ItemInHand != null)
            {
                checksums.itemInHand = (checksums.itemInHand * 397) ^
                    person.leftHand.ItemInHand.getReferenceName().GetHashCode();
                checksums.itemInHand = (checksums.itemInHand * 397) ^
                    person.leftHand.ItemInHand.objectID.GetHashCode();
            }
            if (person.rightHand.ItemInHand != null)
            {
                checksums.itemInHand = (checksums.itemInHand * 397) ^
                    person.rightHand.ItemInHand.getReferenceName().GetHashCode();
                checksums.itemInHand = (checksums.itemInHand * 397) ^
                    person.rightHand.ItemInHand.objectID.GetHashCode();
            }

            Guest guest = person as Guest;
            if (guest != null)
            {
                checksums.guestPriceSatisfaction += guest.getPriceSatisfactionRating();
                checksums.guestUmbrellaOpened = (checksums.guestUmbrellaOpened * 397) ^ guest.objectID.GetHashCode();
                checksums.guestUmbrellaOpened = (checksums.guestUmbrellaOpened * 397) ^ guest.umbrellaOpened.GetHashCode();
            }
        }

        foreach (Attraction attraction in GameController.Instance.park.getAttractions())
        {
            checksums.rideDuration += attraction.getDuration();
            checksums.rideExcitement += attraction.getExcitementRating();
            checksums.rideIntensity += attraction.getIntensityRating();
            checksums.rideNausea += attraction.getNauseaRating();
            checksums.rideDecoScore += attraction.getDecoResultScore();
            checksums.rideRainProtection += attraction.getRainProtection();

            // Train positions count only while the ride is open, whereas track segment lengths and
            // gravitation values count whether it is open or closed.
            if (attraction is TrackedRide trackedRide)
            {
                if (!trackedRide.isClosed())
                {
                    foreach (Train train in trackedRide.Track.trains)
                    {
                        checksums.trainPositions += train.currentTrackPosition;
                    }
                }
                foreach (TrackSegment4 trackSegment in trackedRide.Track.trackSegments)
                {
                    checksums.trackSegmentLengths += trackSegment.getLength(0);
                    checksums.gravitationValues += trackSegment.gravitationValuesChecksum;
                }
            }
            else if (attraction is BoatRide boatRide)
            {
                foreach (Boat boat in boatRide.boats)
                {
                    checksums.boatPositions += boat.currentPosition.x;
                    checksums.boatPositions += boat.currentPosition.y;
                    checksums.boatPositions += boat.currentPosition.z;
                    checksums.boatRotations = (checksums.boatRotations * 397) ^ boat.currentRotation.GetHashCode();
                }
            }

            // Station controller states are folded in only for attractions that are not closed.
            if (!attraction.isClosed())
            {
                foreach (StationController stationController in attraction.getStationControllers())
                {
                    checksums.stationControllerStates = (checksums.stationControllerStates * 397)
                        ^ stationController.getState().GetHashCode();
                }
            }
        }

        foreach (Block block in GameController.Instance.park.blockData.getAllBlocks())
        {
            if (block is Path path)
            {
                checksums.pathDecoScore += path.decoScore;

                // Dirt enters only for paths with dirt, but every path's cover state enters the
                // fold.
                if (path.dirtCount > 0)
                {
                    checksums.pathDirt = (checksums.pathDirt * 397) ^ path.objectID.GetHashCode();
                    checksums.pathDirt = (checksums.pathDirt * 397) ^ path.dirtCount.GetHashCode();
                }

                checksums.pathSolidCovers = (checksums.pathSolidCovers * 397) ^ path.objectID.GetHashCode();
                checksums.pathSolidCovers = (checksums.pathSolidCovers * 397) ^ path.isDirectlyCovered().GetHashCode();
            }

            if (block is Entrance entrance)
            {
                checksums.guestsHeadingForRides = (checksums.guestsHeadingForRides * 397) ^ entrance.centerPosition.GetHashCode();
                checksums.guestsHeadingForRides = (checksums.guestsHeadingForRides * 397) ^ entrance.getGuestsHeadingForEntranceCount().GetHashCode();
            }

        }

        checksums.ratingPriceSatisfaction = GameController.Instance.park.parkInfo.RatingPriceSatisfaction;
        checksums.ratingExperiences = GameController.Instance.park.parkInfo.RatingExperiences;
        checksums.ratingDecoration = GameController.Instance.park.parkInfo.RatingDecoration;
        checksums.ratingCleanliness = GameController.Instance.park.parkInfo.RatingCleanliness;
        checksums.logicTickCount = this.logicTickCount;
        checksums.networkTickCount = this.networkTickCount;
        checksums.parkTime = ParkInfo.ParkTimeDouble;
        checksums.money = GameController.Instance.park.parkInfo.money;
        checksums.objectID = GameController.Instance.park.objectIDCount;
        checksums.objectIDHash = GameController.Instance.park.objectIdHashCode;
        checksums.randomGeneratorMainA = RandomGenerator.__main._seed1;
        checksums.randomGeneratorMainB = RandomGenerator.__main._seed2;
        // The caller hash and call counts of each random generator stay at their defaults in
        // replay mode; only the seeds are compared there.
        if (!this.isReplayMode)
        {
            checksums.randomGeneratorMainCallerHashCode = RandomGenerator.__main.callersHashCode;
            checksums.randomGeneratorMainRandomMethodCalls = RandomGenerator.__main.randomMethodCalls;
        }
        checksums.randomGeneratorAIA = RandomGenerator.__ai._seed1;
        checksums.randomGeneratorAIB = RandomGenerator.__ai._seed2;
        if (!this.isReplayMode)
        {
            checksums.randomGeneratorAICallerHashCode = RandomGenerator.__ai.callersHashCode;
            checksums.randomGeneratorAIRandomMethodCalls = RandomGenerator.__ai.randomMethodCalls;
        }
        checksums.randomGeneratorPathfindingA = RandomGenerator.__pathfinding._seed1;
        checksums.randomGeneratorPathfindingB = RandomGenerator.__pathfinding._seed2;
        if (!this.isReplayMode)
        {
            checksums.randomGeneratorPathfindingCallerHashCode = RandomGenerator.__pathfinding.callersHashCode;
            checksums.randomGeneratorPathfindingRandomMethodCalls = RandomGenerator.__pathfinding.randomMethodCalls;
        }
        // The navmesh is hashed only when BoatRide marks it dirty, and the flag is cleared here,
        // so only the first checksum built after a change carries the navmesh value; otherwise the
        // field keeps the value a new Checksums gives it.
        if (BoatRide.navmeshChecksumDirty)
        {
            BoatRide.navmeshChecksumDirty = false;
            int navMeshChecksum = 0;
            foreach (Attraction attraction in GameController.Instance.park.getAttractions())
            {
                if (attraction is BoatRide boatRide)
                {
                    for (int i = 0; i < boatRide.navMesh.GetTileCount(); i++)
                    {
                        DotRecast.Detour.DtMeshData dt = boatRide.navMesh.GetTile(i).data;
                        int v = 0;
                        foreach (var vert in dt.verts)
                        {
                            navMeshChecksum = navMeshChecksum * 397 ^ vert.GetHashCode();
                            navMeshChecksum = navMeshChecksum * 397 ^ i;
                            v++;
                        }
                    }
                }
            }
            checksums.navmesh = navMeshChecksum;
        }
        checksums.paymentProcessorAccumulatedDebt = PaymentProcessorManager.Instance.calculateHashCode();
        return checksums;
    }

    /// <summary>
    /// Adds the collected stacktraces to the checksum when storing is enabled. A first pass sizes
    /// the array: each non-empty list needs its entries plus one header. Example: one container
    /// with 2 previous and 3 current entries gives 3 + 4 = 7 slots: header, 2 entries, header, 3
    /// entries. All previous blocks are written before all current ones.
    /// </summary>
    public ChecksumData calculateCurrentChecksumData()
    {
        ChecksumData checksumData = new ChecksumData();
        checksumData.checksums = this.buildChecksum();

        if (Global.MULTIPLAYER_STORE_STACKTRACES)
        {
            int i = 0;
            int j = 0;
            foreach (var pair in StacktraceContainer.all)
            {
                if (pair.Value.current.Count > 0)
                {
                    j += pair.Value.current.Count + 1;
                }

                if (pair.Value.previous.Count > 0)
                {
                    j += pair.Value.previous.Count + 1;
                }
            }
            var stacktraces = new string[j];
            foreach (var pair in StacktraceContainer.all)
            {
                if (pair.Value.previous.Count == 0)
                {
                    continue;
                }

                // Each slot starts as null, and += with a null string in C# yields just the
                // appended text.
                stacktraces[i++] += $"\nPREVIOUS STACKTRACE {pair.Key}\n";
                foreach (var entry in pair.Value.previous)
                {
                    stacktraces[i++] += $"{entry}\n";
                }
            }
            foreach (var pair in StacktraceContainer.all)
            {
                if (pair.Value.current.Count == 0)
                {
                    continue;
                }

                stacktraces[i++] += $"\nCURRENT STACKTRACE {pair.Key}\n";
                foreach (var entry in pair.Value.current)
                {
                    stacktraces[i++] += $"{entry}\n";
                }
            }
            // Every call rotates and empties the containers, so each report covers what was
            // collected since the previous checksum build.
            foreach (var stacktraceContainer in StacktraceContainer.all.Values)
            {
                stacktraceContainer.flip();
                stacktraceContainer.clear();
            }
            checksumData.stacktraces = stacktraces;
        }

        return checksumData;
    }
    #endregion

    #region Sending
    /// <summary>
    /// Sends an ordered command toward execution in every peer's queue. A desynced player sends
    /// nothing and gets the command back unchanged. Recyclable commands get an ID and are kept
    /// locally so the echo can be matched. The host sends with no target player; a client sends
    /// only to the master, which relays it.
    /// </summary>
    public T sendCommand<T>(T orderedCommand) where T : OrderedCommand
    {
        if (this.ownState.desynced)
        {
            Debug.LogWarning($"Tried to send OrderedCommand {orderedCommand} but did desync at network tick #{this.ownState.desyncedAtNetworkTickCount}");
            return orderedCommand;
        }

        orderedCommand.senderPlayerID = this.ownState.playerID;

        IRecycledCommand recycledCommand = orderedCommand as IRecycledCommand;
        if (recycledCommand != null)
        {
            recycledCommand.commandID = this.recycledCommandID;
            this.recycledCommands[this.recycledCommandID] = orderedCommand;
            this.recycledCommandID++;
        }

        var masterPlayer = this.networkClient.getMasterPlayer();
        if (masterPlayer == this.ownState.player)
        {
            this.sendCommand(orderedCommand, null);
        }
        else
        {
            this.sendCommand(orderedCommand, masterPlayer);
        }

        return orderedCommand;
    }

    /// <summary>
    /// Common send path. Before the welcome (playerID 0) or before the game runs, only ordered
    /// commands allowed by canSendBeforeStartedAndJoined pass. Buffered commands may run locally
    /// and are parked instead of sent. Otherwise the command is captured, put on the wire when
    /// another player is present or in replay mode, run locally if it triggers on send, and the
    /// host queues its own ordered commands for sync.
    /// </summary>
    public void sendCommand(AbstractCommand command, AbstractNetworkClient.INetworkPlayer toPlayer = null, bool reliable = true)
    {
        if (this.ownState.desynced && !command.maySendIfDesynced())
        {
            Debug.LogWarning($"Tried to send Command {command} but did desync at network tick #{this.ownState.desyncedAtNetworkTickCount}");
            return;
        }

        if (this.ownState.playerID == 0 || !this.gameRunning)
        {
            OrderedCommand orderedCommand = command as OrderedCommand;
            if (orderedCommand != null && !orderedCommand.canSendBeforeStartedAndJoined())
            {
                Debug.LogError($"Cannot send OrderedCommands before game has started and player has received welcome command: {command}");
                return;
            }
        }

        command.isOwnCommand = true;
        command.sender = this.ownState.player;

        // A buffered command that has not yet timed out may run locally now, but its network send
        // waits for sendBufferedCommands; a newer command with the same type, target and context
        // replaces it in the meantime.
        if (!command.isReplayCommand && command is IBufferedCommand bufferedCommand && !bufferedCommand.hasTimedOut)
        {
            if (command.triggerOnSend())
            {
                command.onBeforeRun();
                command.run();
                command.onAfterRun();
            }
            this.addBufferedCommand(bufferedCommand, toPlayer);
            return;
        }

        command.onBeforeSend();

        if (!this.isReplayMode && this.captureCommands)
        {
            this.captureCommand(command);
        }

        // With nobody else in the room nothing goes on the wire, but the command still runs
        // locally and the host still queues it.
        if (this.networkClient.getPlayers().Count > 1 || this.isReplayMode)
        {
            if (reliable)
            {
                this.networkClient.sendCommand(command, toPlayer);
            }
            else
            {
                this.networkClient.sendCommandUnreliable(command, toPlayer);
            }
        }

        if (command.triggerOnSend())
        {
            command.isCalledFromSync = false;
            command.onBeforeRun();
            command.run();
            command.onAfterRun();
        }

        // Only the host queues its own ordered commands at send time; a client's command enters
        // its queue when the host relays it back.
        if (this.ownState.player.isMaster() && command is OrderedCommand)
        {
            this.orderedCommandsQueue.Enqueue(command as OrderedCommand);
        }

        command.onAfterSend();
    }

    /// <summary>
    /// Runs a command in sync context (isCalledFromSync true); used for connection and immediate
    /// commands and for ordered commands during sync.
    /// </summary>
    private T triggerCommandNow<T>(T command) where T : AbstractCommand
    {
        command.isCalledFromSync = true;
        command.onBeforeRun();
        command.run();
        command.onAfterRun();

        return command;
    }
    #endregion

    #region ReplayCommands

    /// <summary>
    /// Replay setup entries are recorded under sender ID 0 rather than a network player's ID.
    /// </summary>
    public void captureReplayCommand(AbstractCommand command)
    {
        byte[] commandData = CommandController.Instance.commandSerializer.serialize(command);
        CommandController.Instance.desyncHelper.captureCommand(0, commandData);
    }

    /// <summary>
    /// Uses command.sender, which must be set first; sendCommand sets it before capturing.
    /// </summary>
    public void captureCommand(AbstractCommand command)
    {
        var commandData = CommandController.Instance.commandSerializer.serialize(command);
        CommandController.Instance.desyncHelper.captureCommand(command.sender.getID(), commandData);
    }

    public void captureCommand(AbstractNetworkClient.INetworkPlayer player, byte[] data)
    {
        CommandController.Instance.desyncHelper?.captureCommand(player.getID(), data);
    }

    #endregion

    #region LocalState

    public bool isReplayMode { get; private set; } = false;

    public void setReplayMode(bool replayMode)
    {
        this.isReplayMode = replayMode;
    }

    #endregion

    /// <summary>
    /// Returns the first queued command of type T without removing it, or null when none is queued;
    /// checkNeedsToWaitForSync uses it to see whether the host has closed the current network tick.
    /// </summary>
    public T getNextOrderedCommand<T>() where T : OrderedCommand
    {
        foreach (OrderedCommand cammand in this.orderedCommandsQueue)
        {
            if (cammand is T)
            {
                return (cammand as T);
            }
        }
        return default(T);
    }

    #region BufferedCommands

    /// <summary>
    /// Scratch list reused by sendBufferedCommands; it is cleared at the start of each call.
    /// </summary>
    private List<KeyValuePair<BufferedCommandKey, BufferedCommandData>> timedOutBufferedCommands = new List<KeyValuePair<BufferedCommandKey, BufferedCommandData>>();
    /// <summary>
    /// One pending command per type, target player and context. A newer command replaces the older
    /// one and resets lastChange, so the timeout runs from the last change: with a 0.5 s timeout
    /// and updates every 0.1 s, nothing is sent until 0.5 s after the updates stop, unless
    /// requiresForceFlush asks for it.
    /// </summary>
    private Dictionary<BufferedCommandKey, BufferedCommandData> bufferedCommands = new Dictionary<BufferedCommandKey, BufferedCommandData>();

    private void addBufferedCommand(IBufferedCommand command, AbstractNetworkClient.INetworkPlayer toNetworkPlayer)
    {
        var commandKey = new BufferedCommandKey();
        commandKey.commandType = command.GetType();
        commandKey.toNetworkPlayer = toNetworkPlayer;
        commandKey.context = command.getContextId();

        var commandData = new BufferedCommandData();
        commandData.lastChange = Time.unscaledTime;
        commandData.command = command;

        this.bufferedCommands[commandKey] = commandData;
    }

    /// <summary>
    /// Due entries are collected first and removed in a second pass, since a Dictionary must not be
    /// modified while it is being enumerated. Called once per logic tick from tick().
    /// </summary>
    private void sendBufferedCommands()
    {
        this.timedOutBufferedCommands.Clear();
        foreach (var bufferedCommandPair in this.bufferedCommands)
        {
            if (bufferedCommandPair.Value.lastChange + bufferedCommandPair.Value.command.getTimeout() < Time.unscaledTime
                || bufferedCommandPair.Value.command.requiresForceFlush())
            {
                this.timedOutBufferedCommands.Add(bufferedCommandPair);
            }
        }

        foreach (var timedOutBufferedCommandPair in this.timedOutBufferedCommands)
        {
            this.bufferedCommands.Remove(timedOutBufferedCommandPair.Key);
        }

        foreach (var timedOutBufferedCommandPair in this.timedOutBufferedCommands)
        {
            // setTimedOut comes first so that, if the command comes back through sendCommand, the
            // hasTimedOut check lets it past the buffer and onto the network.
            timedOutBufferedCommandPair.Value.command.setTimedOut();
            CommandController.Instance.addCommand(timedOutBufferedCommandPair.Value.command.getCommand(), timedOutBufferedCommandPair.Key.toNetworkPlayer);
        }
    }

    #endregion

    public void cleanup()
    {
        this.clearState();
    }

    /// <summary>
    /// Clears per-session collections and the joined room; ownState and the tick counters are not
    /// reset here.
    /// </summary>
    private void clearState()
    {
        this.kickedPlayerNetworkTickCounts.Clear();
        this.newPlayerChallenges.Clear();
        this.waitingForRegisterConfirmationPlayers.Clear();
        this.networkStates.Clear();

        this.timedOutBufferedCommands.Clear();
        this.bufferedCommands.Clear();
        this.orderedCommandsQueue.Clear();
        this.longDurationOperations.Clear();

        this.storeStacktracesAroundNetworkTickCounts.Clear();

        this.playerIDStateAssoc.Clear();
        this.networkIDStateAssoc.Clear();
        this.joinedNetworkRoom = null;

        RichPresenceManager.clear();
    }

    #region UI
    private void OnGUI()
    {
    }

    public void createLocalTestRoom()
    {
    }

    public void connectToLocalTestRegion()
    {
    }

    /// <summary>
    /// Each frame, while the game runs with a playerID and someone else is present (or in replay
    /// mode), flushes pending cursor changes and interpolates other players' cursors; it then sends
    /// an RTT report every 10 seconds and pumps the network client outside replay mode.
    /// </summary>
    private void Update()
    {
        if (this.networkClient == null)
        {
            return;
        }

        if (this.gameRunning && this.ownState.playerID > 0)
        {
            if (this.networkStates.Count > 1 || this.isReplayMode)
            {
                if (this.cursorSendVisible)
                {
                    this.cursorSendVisible = false;
                    CommandController.Instance.addCommand(new StartMouseToolCommand(this.cursorType, this.cursorWorldPosition));
                    this.cursorPositionHasBeenSent = true;
                }

                // Throttle: after more than twice the interval without a send, the countdown is
                // zeroed and the position goes out at once; otherwise it waits for the countdown.
                // Example: a move after a long idle goes out immediately, and moves 30 ms later
                // are held until the 100 ms countdown runs out, then only the newest position is
                // sent.
                if (!this.cursorPositionHasBeenSent)
                {
                    this.sendCursorPositionCountdown -= Time.unscaledDeltaTime;
                    if (Time.unscaledTime - this.lastCursorPositionSendTime > deltaCursorPositionTime * 2)
                    {
                        this.sendCursorPositionCountdown = 0f;
                    }

                    if (this.sendCursorPositionCountdown <= 0)
                    {
                        this.sendCursorPositionCountdown = deltaCursorPositionTime;
                        this.lastCursorPositionSendTime = Time.unscaledTime;
                        this.cursorPositionHasBeenSent = true;
                        CommandController.Instance.addCommand(new CursorUpdatePositionCommand(this.cursorWorldPosition), null, false);
                    }
                }

                if (!this.cursorRotationHasBeenSent)
                {
                    this.sendCursorRotationCountdown -= Time.unscaledDeltaTime;
                    if (Time.unscaledTime - this.lastCursorRotationSendTime > deltaCursorRotationTime * 2)
                    {
                        this.sendCursorRotationCountdown = 0f;
                    }

                    if (this.sendCursorRotationCountdown <= 0)
                    {
                        this.sendCursorRotationCountdown = deltaCursorRotationTime;
                        this.lastCursorRotationSendTime = Time.unscaledTime;
                        this.cursorRotationHasBeenSent = true;
                        CommandController.Instance.addCommand(new CursorUpdateRotationCommand(this.cursorRotation));
                    }
                }

                if (this.cursorSendHide)
                {
                    this.cursorSendHide = false;
                    CommandController.Instance.addCommand(new StopMouseToolCommand());
                }

                // Remote cursors are interpolated toward their received positions; the local
                // player's cursor is included only in replay mode.
                foreach (NetworkState state in this.networkStates)
                {
                    if (state != this.ownState || this.isReplayMode)
                    {
                        state.updateCursor();
                    }
                }
            }
        }

        if (this.networkClient != null && !this.isReplayMode)
        {
            if (this.connectedToNetwork && this.ownState != null && this.ownState.playerID > 0)
            {
                this.rttSendCountdown -= Time.deltaTime;
                if (this.rttSendCountdown < 0)
                {
                    // The round-trip time goes out with no target player; receivers store it per
                    // state through onRTT.
                    this.sendCommand(new RTTCommand(this.networkClient.getRoundTripTime()), null);
                    this.rttSendCountdown += 10f;
                }
            }

            // The network client is pumped from this frame update, so received commands are
            // dispatched on the main thread; replay mode skips it.
            this.networkClient.update();
        }
    }
    #endregion

    #region Syncing

    /// <summary>
    /// Logic ticks the client lags behind the host, normalised by game speed. Example: target 120,
    /// current 100 at speed 2 gives RoundToInt(10) = 10.
    /// </summary>
    public int getDeltaLogicTickCount()
    {
        return Mathf.RoundToInt((this.targetLogicTickCount - this.logicTickCount) / this.gameSpeed);
    }

    public void setFixedCatchupSpeed(int catchupSpeed)
    {
        this.fixedCatchupSpeed = catchupSpeed;
    }

    public void clearFixedCatchupSpeed()
    {
        this.fixedCatchupSpeed = -1;
    }

    /// <summary>
    /// A client joining a running game announces that it has caught up, unless it is already fully
    /// joined.
    /// </summary>
    public void onFinishedCatchingUp()
    {
        if (this.networkRoomConnectionEstablished && !this.ownState.isFullyJoined)
        {
            CommandController.Instance.addCommand(new PlayerJoinedRunningGameCommand(this.ownState.playerID));
        }
    }

    /// <summary>
    /// Work done at every network tick boundary on every peer, in a fixed order. RNG caller hashes
    /// and call counts are reset so the next checksum covers only this network tick's calls;
    /// pathfinding jobs started here are awaited in tick() before the next boundary.
    /// </summary>
    private void onNewNetworkTickStarted()
    {
        this.adaptiveTickLengthResetThisTick = false;

        ObjectEventManager.Instance.triggerSynchronizedUpdates();

        OnBeforeNewNetworkTickStarted?.Invoke();
        OnNewNetworkTickStarted?.Invoke();

        foreach (Attraction attraction in GameController.Instance.park.getAttractions())
        {
            attraction.updateQueueCanBeEnteredThisNetworkTick();
        }
        if (!this.pauseVisibilityGrid)
        {
            GameController.Instance.park.visibilityGrid.synchronize();
        }

        RandomGenerator.__main.resetMethodCallsAndHashCode();
        RandomGenerator.__ai.resetMethodCallsAndHashCode();
        RandomGenerator.__pathfinding.resetMethodCallsAndHashCode();

        if (!CommandController.Instance.gameIsPaused)
        {
            GameController.Instance.park.pathfindingScheduler.triggerJobs();
        }
    }

    /// <summary>
    /// Advances one logic tick. Clients first adapt Time.timeScale to how far they lag. At the last
    /// logic tick of a network tick a client waits until the host's NetworkTickCommand is queued.
    /// Completing a network tick makes the host emit checksums and a NetworkTickCommand and then
    /// runs sync().
    /// </summary>
    public void tick()
    {
        if (!gameRunning)
        {
            return;
        }

        // The first tick after joining only starts the network tick, because the counters were
        // copied from the host.
        if (this.joinedThisNetworkTick)
        {
            this.joinedThisNetworkTick = false;
            this.onNewNetworkTickStarted();
            return;
        }

        if (!this.ownState.player.isMaster() && !isReplayMode)
        {
            var deltaLogicTickCount = this.getDeltaLogicTickCount();

            // Catch-up grows by 1% per tick of lag beyond the first, capped at 10×. Example: 51
            // ticks behind gives 50/100 + 1 = 1.5; 1001 behind gives 11, capped to 10. A fixed
            // catch-up speed replaces this when set.
            catchupSpeed = fixedCatchupSpeed;
            if (this.fixedCatchupSpeed < 0)
            {
                catchupSpeed = Mathf.Min(Mathf.Max(deltaLogicTickCount - 1, 0) / 100f + 1, 10);
            }

            if (this.multiplayerGameIsPaused)
            {
                Time.timeScale = 0;
            }
            else
            {
                Time.timeScale = this.gameSpeed * this.catchupSpeed;
            }
        }

        // With no ticks listed the deep-capture flag is left as it was.
        if (this.storeStacktracesAroundNetworkTickCounts.Count > 0)
        {
            var store = false;
            foreach (int networkTickCount in this.storeStacktracesAroundNetworkTickCounts)
            {
                if (Mathf.Abs(this.networkTickCount - networkTickCount) <= 3)
                {
                    store = true;
                    break;
                }
            }
            Global.MULTIPLAYER_STORE_STACKTRACES_DEEP = store;
        }

        // The sync check happens only before the logic tick that would close a network tick.
        // Example: with 2 logic ticks per network tick, a call with fixedUpdateTickCount 0 runs
        // freely, and one with 1 checks first. While waiting, nothing advances, so each call
        // repeats the check until the host's tick command arrives.
        if (this.fixedUpdateTickCount + 1 >= this.logicTicksPerNetworkTick)
        {
            this.checkNeedsToWaitForSync(out this.syncing);
        }

        if (this.syncing)
        {
            return;
        }
        {
            this.logicTickCount++;
            this.fixedUpdateTickCount++;

            this.sendBufferedCommands();

            if (this.fixedUpdateTickCount >= this.logicTicksPerNetworkTick)
            {
                // Pathfinding jobs started at the previous boundary must finish before the network
                // tick is closed.
                GameController.Instance.park.pathfindingScheduler.wait();

                this.fixedUpdateTickCount = 0;
                this.networkTickCount++;

                if (this.ownState.player.isMaster())
                {
                    // The host keeps each tick's checksums in the desync helper so a later
                    // DesyncCommand naming this tick can be diffed against them.
                    if (this.networkStates.Count > 1 || this.captureCommands)
                    {
                        ChecksumData checksumData = this.calculateCurrentChecksumData();
                        CommandController.Instance.desyncHelper.storeNetworkTickChecksums(this.networkTickCount, checksumData);
                        if (!this.isReplayMode)
                        {
                            NetworkTickCommand networkTickCommand = new NetworkTickCommand(this.logicTickCount, checksumData.checksums);

                            int networkRTT = int.MaxValue;
                            foreach (NetworkState state in this.networkStates)
                            {
                                if (state != this.ownState)
                                {
                                    networkRTT = Mathf.Min(networkRTT, state.getRTT());
                                }
                            }

                            if (this.captureCommands)
                            {
                                this.captureReplayCommand(new ReplayNetworkTickChecksumsCommand(checksumData.checksums));
                            }

                            // The host's own NetworkTickCommand, once queued, marks the end of
                            // this tick's commands in sync.
                            CommandController.Instance.addCommand(networkTickCommand);
                        }
                    }
                }

                // Runs the commands queued for the network tick that just ended.
                this.sync();

                if (Global.MULTIPLAYER_INTERRUPT_AT_TICK >= 0 && this.networkTickCount == Global.MULTIPLAYER_INTERRUPT_AT_TICK && this.ownState.isHost)
                {
                    Debug.Log($"Interrupting at network tick {this.networkTickCount}");
                    Global.MULTIPLAYER_INTERRUPT_EACH_TICK = true;
                }

                if (Global.MULTIPLAYER_INTERRUPT_EACH_TICK)
                {
                    this.gameInterrupted = true;
                }
            }
        }
    }

    /// <summary>
    /// The host never waits outside replay mode; any other player waits until a NetworkTickCommand
    /// is in the queue, and everyone waits while the game is not running.
    /// </summary>
    private void checkNeedsToWaitForSync(out bool waitForSync)
    {
        if (!this.gameRunning)
        {
            waitForSync = true;
            return;
        }

        waitForSync = false;

        if (this.ownState.player.isMaster() && !this.isReplayMode)
        {
            return;
        }

        if (this.getNextOrderedCommand<NetworkTickCommand>() == null)
        {
            waitForSync = true;
        }
    }

    /// <summary>
    /// The checksum is computed before any queued command runs, so it describes state at the end of
    /// the network tick, the same point at which the host built the checksum it sends. Commands are
    /// dequeued until a NetworkTickCommand stops the loop, leaving later ticks' commands queued.
    /// </summary>
    public void sync()
    {
        ChecksumData checkSumData = this.calculateCurrentChecksumData();

        bool hasAdaptiveTickLengthRelevantCommand = false;

        while (this.orderedCommandsQueue.Count > 0)
        {
            OrderedCommand orderedCommand = this.orderedCommandsQueue.Dequeue();

            if (!(orderedCommand is NetworkTickCommand))
            {
                Debug.Log("[FIXED UPDATE] " + (orderedCommand.isOwnCommand ? ">>" : "<<") + " "
                    + orderedCommand + " at network tick " + this.networkTickCount + ", logic tick " + this.logicTickCount);
            }

            hasAdaptiveTickLengthRelevantCommand |= orderedCommand.isAdaptiveTickLengthRelevant();

            if (!this.tryExecuteOrderedCommand(orderedCommand, checkSumData, out bool breakExecution))
            {
                if (breakExecution)
                {
                    break;
                }
            }
        }

        // Only the hosting master adjusts tick length: a relevant command resets it to the base,
        // and a tick without one lets it grow with idle time.
        if (this.networkClient.getOwnPlayer().isMaster() && this.ownState != null && this.ownState.isHost)
        {
            if (hasAdaptiveTickLengthRelevantCommand)
            {
                this.lastAdaptiveOrderedCommandAtNetworkTickCount = this.networkTickCount;
                if (this.adaptiveLogicTicksPerNetworkTick != baseLogicTicksPerNetworkTick)
                {
                    this.resetAdaptiveTickLength();
                }
            }
            else
            {
                this.updateAdaptiveTickLength();
            }
        }

        this.onNewNetworkTickStarted();
    }

    /// <summary>
    /// Sends the base tick length at most once per network tick; the length itself changes when
    /// onChangeAdaptiveTickLength runs.
    /// </summary>
    private void resetAdaptiveTickLength()
    {
        if (this.adaptiveTickLengthResetThisTick)
        {
            return;
        }
        this.adaptiveTickLengthResetThisTick = true;
        CommandController.Instance.addCommand(new ChangeNetworkTickLengthCommand(baseLogicTicksPerNetworkTick));
    }

    /// <summary>
    /// Doubles the tick length for each stage of idleness, needing 750, 375, 187 and 93 more idle
    /// network ticks in turn. Example: 1200 idle ticks exceed 750 (leaving 450) and then 375
    /// (leaving 75), which is short of 187, giving 2 × 2 × 2 = 8. Full length 32 needs 1405 idle
    /// ticks.
    /// </summary>
    private void updateAdaptiveTickLength()
    {
        if (!Global.MULTIPLAYER_ADAPTIVE_NETWORK_TICK_LENGTH_ENABLED)
        {
            if (this.adaptiveLogicTicksPerNetworkTick != baseLogicTicksPerNetworkTick)
            {
                this.resetAdaptiveTickLength();
            }
            return;
        }

        int networkTicksSinceLast = (this.networkTickCount - this.lastAdaptiveOrderedCommandAtNetworkTickCount);
        int tickLength = baseLogicTicksPerNetworkTick;
        for (int ticksSinceLastIndex = 0; ticksSinceLastIndex < maxAdaptiveTickIncreases; ticksSinceLastIndex++)
        {
            int ticksSinceLastForNextIncrease = 750 / (int)Mathf.Pow(2, ticksSinceLastIndex);
            if (networkTicksSinceLast < ticksSinceLastForNextIncrease)
            {
                break;
            }

            tickLength *= 2;
            networkTicksSinceLast -= ticksSinceLastForNextIncrease;
        }

        // A command goes out only when the computed length differs from the current one, and the
        // once-per-tick guard is cleared so a later reset in this tick can still be sent.
        if (tickLength != this.adaptiveLogicTicksPerNetworkTick)
        {
            this.adaptiveTickLengthResetThisTick = false;
            CommandController.Instance.addCommand(new ChangeNetworkTickLengthCommand(tickLength));
        }
    }

    /// <summary>
    /// Runs one queued command. Once the network tick count reaches the tick recorded for a kicked
    /// sender, that sender's commands are skipped and the loop goes on. A NetworkTickCommand always
    /// ends the loop: the host's own one is just the marker, while one received from the host is
    /// checked against the local checksum.
    /// </summary>
    private bool tryExecuteOrderedCommand(OrderedCommand command, ChecksumData nextExpectedChecksumData, out bool breakExecution)
    {
        if (this.kickedPlayerNetworkTickCounts.TryGetValue(command.sender.getID(), out int maxNetworkTickCount))
        {
            if (this.networkTickCount >= maxNetworkTickCount)
            {
                Debug.LogWarning($"Ignoring OrderedCommand {command} from kicked network player #{command.sender.getID()}");
                breakExecution = false;
                return false;
            }
        }

        NetworkTickCommand networkTickCommand = command as NetworkTickCommand;
        if (networkTickCommand != null)
        {
            networkTickCommand.onBeforeRun();

            if (networkTickCommand.isOwnCommand && !this.isReplayMode)
            {
                breakExecution = true;
                return false;
            }

            if (!nextExpectedChecksumData.checksums.getCombinedChecksum().Equals(networkTickCommand.combinedChecksum))
            {
                this.triggerDesync(nextExpectedChecksumData, networkTickCommand);
            }

            networkTickCommand.onAfterRun();
            breakExecution = true;
            return false;
        }
        else
        {
            // A failing ordered command is logged and counted as executed, so the rest of the tick
            // still runs.
            try
            {
                this.triggerCommandNow(command);
            }
            catch (Exception err)
            {
                Debug.LogError($"Failed executing OrderedCommand ({command}) on sync: {err.Message}\n{err.StackTrace}");
            }
        }

        breakExecution = false;
        return true;
    }

    #endregion

    #region GameInfo

    /// <summary>
    /// Whatever finishes loading the park raises this; onStart subscribes onLoadingComplete to it.
    /// </summary>
    public void RaiseOnParkLoadingCompleted()
    {
        this.OnParkLoadingCompleted?.Invoke();
    }

    /// <summary>
    /// Used by runChallenge on both sides; host and client must hold the same password for the
    /// hashes to match.
    /// </summary>
    public void setPassword(string password)
    {
        this.password = password;
    }
    #endregion

    #region PlayerRegistration

    /// <summary>
    /// Host-side challenge string per player. An entry stays until a response arrives, and
    /// onRegisterPlayer kicks anyone who registers while it is still present.
    /// </summary>
    private Dictionary<AbstractNetworkClient.INetworkPlayer, string> newPlayerChallenges = new Dictionary<AbstractNetworkClient.INetworkPlayer, string>();
    /// <summary>
    /// Players that registered before we had a playerID; onWelcome sends them our confirmation
    /// later.
    /// </summary>
    private List<AbstractNetworkClient.INetworkPlayer> waitingForRegisterConfirmationResponsePlayers = new List<AbstractNetworkClient.INetworkPlayer>();
    /// <summary>
    /// Other players whose ConfirmRegisterPlayerCommand we still await; when it empties our own
    /// state becomes ready.
    /// </summary>
    private List<AbstractNetworkClient.INetworkPlayer> waitingForRegisterConfirmationPlayers = new List<AbstractNetworkClient.INetworkPlayer>();
    /// <summary>
    /// Network ID mapped to the network tick from which that player's ordered commands are skipped;
    /// the key alone blocks its connection and immediate commands and the on-receive run of its
    /// ordered commands.
    /// </summary>
    private Dictionary<int, int> kickedPlayerNetworkTickCounts = new Dictionary<int, int>();
    private List<BannedPlayer> bannedPlayers = new List<BannedPlayer>();

    /// <summary>
    /// Only the master may challenge; the answer is the hash of challenge and password, sent back
    /// to the master.
    /// </summary>
    public void onChallenge(AbstractNetworkClient.INetworkPlayer sender, string challenge)
    {
        if (!sender.isMaster())
        {
            Debug.LogWarning("Ignoring challenge command from a non-master sender");
            return;
        }
        Debug.Log("Solving challenge");
        if (!this.isReplayMode)
        {
            CommandController.Instance.addCommand(new ChallengeResponseCommand(this.runChallenge(challenge)), this.networkClient.getMasterPlayer());
        }
    }

    /// <summary>
    /// A response with no outstanding challenge gets the player kicked. The challenge is removed
    /// before checking, so each gets one attempt. The response must match the expected hash in
    /// length and in every byte; success leads to the welcome.
    /// </summary>
    public void onChallengeResponse(AbstractNetworkClient.INetworkPlayer sender, byte[] response)
    {
        string challenge;
        if (!this.newPlayerChallenges.TryGetValue(sender, out challenge))
        {
            Debug.LogWarning($"Got invalid challenge response from network player #{sender.getID()} - kicking!");
            this.kickPlayer(sender);
            return;
        }
        this.newPlayerChallenges.Remove(sender);
        byte[] expectedChallengeResult = this.runChallenge(challenge);

        bool isValid = true;
        isValid &= expectedChallengeResult.Length == response.Length;
        if (isValid)
        {
            for (int i = 0; i < expectedChallengeResult.Length; i++)
            {
                if (expectedChallengeResult[i] != response[i])
                {
                    isValid = false;
                    break;
                }
            }
        }

        if (!isValid)
        {
            Debug.LogWarning($"Got bad challenge response from network player #{sender.getID()} - kicking!");
            this.kickPlayer(sender);
            return;
        }

        Debug.Log($"Challenge from network player #{sender.getID()} accepted");
        this.sendWelcomeMessage(sender);
    }

    /// <summary>
    /// SHA-256 over the challenge, a fixed prefix, the password and a fixed suffix, giving 32
    /// bytes; only the hash travels, not the password. A null password concatenates as an empty
    /// string in C#.
    /// </summary>
    private byte[] runChallenge(string challenge)
    {
        byte[] result;
        using (SHA256 sha256 = SHA256.Create())
        {
            result = sha256.ComputeHash(Encoding.UTF8.GetBytes(challenge + "<CHALLENGE_SALT_PREFIX>" + this.password + "<CHALLENGE_SALT_SUFFIX>"));
        }
        return result;
    }

    /// <summary>
    /// Only the master may change tick length; logicTicksPerNetworkTick uses the new value from its
    /// next read.
    /// </summary>
    public void onChangeAdaptiveTickLength(AbstractNetworkClient.INetworkPlayer sender, int tickLength)
    {
        if (!sender.isMaster())
        {
            Debug.LogError("Ignoring change adaptive tick length command from non-master player!");
            return;
        }

        Debug.Log($"Changed adaptive tick length to: " + tickLength);
        this.adaptiveLogicTicksPerNetworkTick = tickLength;
    }

    /// <summary>
    /// Kicking is master-only. The ignore tick is the next network tick, so commands already queued
    /// for the current tick still run.
    /// </summary>
    public void kickPlayer(AbstractNetworkClient.INetworkPlayer networkPlayer)
    {
        if (!this.ownState.player.isMaster())
        {
            Debug.LogError("Can only kick as master player!");
            return;
        }

        if (!this.isReplayMode)
        {
            CommandController.Instance.addCommand(new KickCommand(networkPlayer, this.networkTickCount + 1));
        }
    }

    /// <summary>
    /// The ban list in park settings gains an entry when the master sends this, settings exist, the
    /// player is known and not yet banned; the kick handling runs in every case.
    /// </summary>
    public void onBan(AbstractNetworkClient.INetworkPlayer sender, int networkPlayerID, int ignoreOrderedCommandsNetworkTickCount)
    {
        NetworkState state;
        if (sender.isMaster() && GameController.Instance?.park?.settings != null && this.tryGetStateForNetworkID(networkPlayerID, out state))
        {
            if (!this.isPlayerBanned(state.playerIdentifierHash))
            {
                GameController.Instance.park.settings.addBannedPlayer(new BannedPlayer(state.playerName, state.playerIdentifierHash));
            }
        }

        this.onKick(sender, networkPlayerID, ignoreOrderedCommandsNetworkTickCount);
    }

    /// <summary>
    /// Kicks are applied only from the master. When we are the target the session ends. Otherwise
    /// only the first kick for a network ID records its ignore tick; later kicks for the same ID do
    /// not move it.
    /// </summary>
    public void onKick(AbstractNetworkClient.INetworkPlayer sender, int networkPlayerID, int ignoreOrderedCommandsNetworkTickCount)
    {
        if (!sender.isMaster())
        {
            Debug.LogError("Ignoring kick command from non-master player!");
            return;
        }

        if (networkPlayerID == this.networkClient.getOwnPlayer().getID())
        {
            Debug.Log("Got kicked from master player!");
            this.addSystemMessage(I18N.GetString("You got kicked by the host player!"), Color.red);
            CommandController.Instance.stopMultiplayer();
            return;
        }

        // The system message appears only on the first kick, and only if the player has a state.
        if (!this.kickedPlayerNetworkTickCounts.ContainsKey(networkPlayerID))
        {
            NetworkState state;
            if (this.tryGetStateForNetworkID(networkPlayerID, out state))
            {
                this.addSystemMessage(I18N.GetString("{0} has been kicked!", state.formattedPlayerName));
            }
            this.kickedPlayerNetworkTickCounts[networkPlayerID] = ignoreOrderedCommandsNetworkTickCount;
        }
    }

    /// <summary>
    /// An empty or banned identifier hash gets the player kicked, which only takes effect on the
    /// master. The master then either sends a 12-character challenge, drawn from the
    /// non-synchronized random generator so the synchronized ones stay in step, or welcomes the
    /// player directly when the room has no password.
    /// </summary>
    public void onNewPlayerSaysHello(string playerIdentifierHash, AbstractNetworkClient.INetworkPlayer networkPlayer)
    {
        if (this.isPlayerBanned(playerIdentifierHash))
        {
            this.kickPlayer(networkPlayer);
            return;
        }

        if (this.ownState.player.isMaster())
        {
            if (this.networkClient.getCurrentRoom().hasPassword())
            {
                string challenge = UUID.generate(RandomGenerator.NonSynchronized, 12);
                this.newPlayerChallenges[networkPlayer] = challenge;

                if (!this.isReplayMode)
                {
                    CommandController.Instance.addCommand(new ChallengeCommand(challenge), networkPlayer);
                }
            }
            else
            {
                this.sendWelcomeMessage(networkPlayer);
            }
        }
    }

    public void updateBannedPlayers(List<BannedPlayer> bannedPlayers)
    {
        this.bannedPlayers = bannedPlayers;
    }

    /// <summary>
    /// A null or empty hash counts as banned; otherwise the list is scanned for an exact match.
    /// </summary>
    public bool isPlayerBanned(string playerIdentifierHash)
    {
        if (string.IsNullOrEmpty(playerIdentifierHash))
        {
            return true;
        }

        foreach (BannedPlayer bannedPlayer in this.bannedPlayers)
        {
            if (bannedPlayer.playerIdentifierHash == playerIdentifierHash)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A client receives its playerID and enters playerIDStateAssoc (Add throws if the ID is
    /// already mapped). Every other player connected right now is awaited for confirmation, our
    /// registration is broadcast, and confirmations held back before the ID existed are sent.
    /// </summary>
    public void onWelcome(byte playerID)
    {
        this.ownState.playerID = playerID;
        this.playerIDStateAssoc.Add(playerID, this.ownState);
        this.waitingForRegisterConfirmationPlayers.Clear();
        foreach (AbstractNetworkClient.INetworkPlayer networkPlayer in this.networkClient.getPlayers())
        {
            if (networkPlayer != this.networkClient.getOwnPlayer())
            {
                this.waitingForRegisterConfirmationPlayers.Add(networkPlayer);
            }
        }
        Debug.Log($"New playerID assigned: {this.ownState.playerID}");
        if (!this.isReplayMode)
        {
            CommandController.Instance.addCommand(new RegisterPlayerCommand(Application.platform, this.ownState.playerName, this.getPlayerIDHash(Settings.Instance.id), this.ownState.playerID));
            foreach (AbstractNetworkClient.INetworkPlayer networkPlayer in this.waitingForRegisterConfirmationResponsePlayers)
            {
                Debug.Log($"Sending delayed registration confirmation to network player #{networkPlayer.getID()}");
                CommandController.Instance.addCommand(new ConfirmRegisterPlayerCommand(this.ownState.playerName, this.ownState.playerID, this.ownState.isJoined, this.ownState.isFullyJoined), networkPlayer);
            }
            this.waitingForRegisterConfirmationResponsePlayers.Clear();
        }
    }

    /// <summary>
    /// Registration of another player. On the master, a player with an outstanding challenge is
    /// kicked and not registered. The state is updated or created and marked ready; our
    /// confirmation is sent at once if we have a playerID, otherwise it is held until onWelcome.
    /// </summary>
    public void onRegisterPlayer(RuntimePlatform runtimePlatform, AbstractNetworkClient.INetworkPlayer networkPlayer, byte playerID, string playerName, string playerIdentifierHash)
    {
        if (this.networkClient.getOwnPlayer().isMaster() && this.newPlayerChallenges.ContainsKey(networkPlayer))
        {
            Debug.LogWarning($"Not registering player: {playerID} ({playerName}) network player #{networkPlayer.getID()} did not solve challenge. Kicking!");
            this.kickPlayer(networkPlayer);
            return;
        }

        if (this.isPlayerBanned(playerIdentifierHash))
        {
            this.kickPlayer(networkPlayer);
        }

        NetworkState state;
        if (this.tryGetStateForNetworkID(networkPlayer.getID(), out state))
        {
            state.playerID = playerID;
            state.setPlayerName(playerName);
        }
        else
        {
            state = this.createNewPlayerState(networkPlayer, playerID, playerName);
        }

        state.isReady = true;
        state.runtimePlatform = runtimePlatform;
        state.playerIdentifierHash = playerIdentifierHash;
        Debug.Log($"Player registered: {playerID} ({playerName})");

        if (!this.isReplayMode)
        {
            if (this.ownState.playerID > 0)
            {
                CommandController.Instance.addCommand(new ConfirmRegisterPlayerCommand(this.ownState.playerName, this.ownState.playerID, this.ownState.isJoined, this.ownState.isFullyJoined), networkPlayer);
            }
            else
            {
                Debug.Log($"Player registered: {playerID} ({playerName}) but no WelcomeCommand received yet. Delaying registration confirmation.");
                this.waitingForRegisterConfirmationResponsePlayers.Add(networkPlayer);
            }
        }
    }

    /// <summary>
    /// Join flags are OR-ed, so a confirmation can set them but never clear them. When the last
    /// awaited confirmation arrives our own state becomes ready and a ReadyCommand goes to the
    /// master.
    /// </summary>
    public void onConfirmRegisterPlayer(AbstractNetworkClient.INetworkPlayer networkPlayer, byte playerID, string playerName, bool isJoined, bool isFullyJoined)
    {
        Debug.Log($"Registration confirmed from #{playerID} ({playerName})");
        NetworkState state;
        if (this.tryGetStateForNetworkID(networkPlayer.getID(), out state))
        {
            state.playerID = playerID;
            state.setPlayerName(playerName);
        }
        else
        {
            state = this.createNewPlayerState(networkPlayer, playerID, playerName);
        }

        state.isReady = true;
        state.isJoined |= isJoined;
        state.isFullyJoined |= isFullyJoined;

        this.waitingForRegisterConfirmationPlayers.Remove(networkPlayer);
        if (this.waitingForRegisterConfirmationPlayers.Count == 0)
        {
            this.ownState.isReady = true;
            Debug.Log($"All confirmations received");
            if (!this.isReplayMode)
            {
                CommandController.Instance.addCommand(new ReadyCommand(), this.networkClient.getMasterPlayer());
            }
        }
        else
        {
            Debug.Log($"Waiting for {this.waitingForRegisterConfirmationPlayers.Count} more confirmations");
        }
    }

    public void uploadSavegame(string savegameFilePath, Action<string> onSavegameUploaded, Action<string> onSavegameUploadFailed)
    {
        this.StartCoroutine(this.uploadSavegameAsync(savegameFilePath, onSavegameUploaded, onSavegameUploadFailed));
    }

    /// <summary>
    /// Checks that the file exists, asks a presign service for an upload and a download URL for
    /// that size, expects a JSON object with both keys, and PUTs the file bytes to the upload URL.
    /// Success hands the download URL to onSavegameUploaded; each checked failure calls
    /// onSavegameUploadFailed and stops.
    /// </summary>
    private IEnumerator uploadSavegameAsync(string savegameFilePath, Action<string> onSavegameUploaded, Action<string> onSavegameUploadFailed)
    {
        var savegameFileInfo = new FileInfo(savegameFilePath);
        var savegameDiskSize = savegameFileInfo.Exists ? savegameFileInfo.Length : -1L;
        if (savegameDiskSize < 0)
        {
            Debug.LogError($"File does not exist: {savegameFilePath}");
            onSavegameUploadFailed("File does not exist");
            yield break;
        }

        using (var webRequest = UnityWebRequest.Get($"https://savegame-presign.example/savegame-url-presign?savegameSize={savegameDiskSize}"))
        {
            yield return webRequest.SendWebRequest();

            if (webRequest.isNetworkError || webRequest.isHttpError)
            {
                Debug.LogError("Error: " + webRequest.error + " when trying to retrieve savegame upload URL. "
                    + "NetworkError: " + webRequest.isNetworkError
                    + " / HttpError: " + webRequest.isHttpError
                    + " / ResponseCode: " + webRequest.responseCode);
                onSavegameUploadFailed(webRequest.error);
                yield break;
            }

            Dictionary<string, object> response = Json.Deserialize(webRequest.downloadHandler.text) as Dictionary<string, object>;

            object uploadValue;
            object downloadValue;
            if (response == null || !response.TryGetValue("upload", out uploadValue) || !response.TryGetValue("download", out downloadValue))
            {
                Debug.LogError($"Wrong data format");
                onSavegameUploadFailed("Wrong data format");
                yield break;
            }
            string uploadUrl = (string)uploadValue;
            string downloadUrl = (string)downloadValue;
            using (var putRequest = UnityWebRequest.Put(uploadUrl, File.ReadAllBytes(savegameFilePath)))
            {
                putRequest.SetRequestHeader("Content-Size", savegameDiskSize.ToString());

                yield return putRequest.Send();

                if (putRequest.isNetworkError || putRequest.isHttpError)
                {
                    Debug.LogError("Error: " + putRequest.error + " when trying to upload savegame to " + uploadUrl + ". "
                        + "NetworkError: " + putRequest.isNetworkError
                        + " / HttpError: " + putRequest.isHttpError
                        + " / ResponseCode: " + putRequest.responseCode);
                    onSavegameUploadFailed(putRequest.error);
                    yield break;
                }
                onSavegameUploaded(downloadUrl);
            }
        }
    }

    /// <summary>
    /// Master only. If the room's game is running, a PlayerJoinHandler brings the player into the
    /// running game; otherwise a lobby PlayerJoinedCommand is issued.
    /// </summary>
    public void onPlayerReady(AbstractNetworkClient.INetworkPlayer networkPlayer)
    {
        if (!this.ownState.player.isMaster())
        {
            Debug.LogError("ReadyCommand received, but we're not the server?");
            return;
        }

        NetworkState state;
        if (this.networkIDStateAssoc.TryGetValue(networkPlayer.getID(), out state))
        {
            Debug.Log($"Player #{state.playerID} ({state.playerName}) is now ready");
        }

        if (this.networkClient.getCurrentRoom().getIsRunning())
        {
            new PlayerJoinHandler(state).start();
        }
        else
        {
            CommandController.Instance.addCommand(new PlayerJoinedCommand(state.playerID));
        }
    }

    /// <summary>
    /// Unknown IDs are ignored; the join message is shown only for other players.
    /// </summary>
    public void onPlayerJoiningRunningGame(byte playerID)
    {
        NetworkState state;
        if (this.playerIDStateAssoc.TryGetValue(playerID, out state))
        {
            Debug.Log($"Player #{state.playerID} ({state.playerName}) is now joining");
        }
        else
        {
            return;
        }

        state.isJoined = true;
        if (state != this.ownState)
        {
            this.addSystemMessage(I18N.GetString("{0} is joining...", state.formattedPlayerName));
        }
        RichPresenceManager.updatePlayerCount();
    }

    public void onPlayerWillFullyJoin(byte playerID)
    {
    }

    /// <summary>
    /// Other players start playing here; our own state starts in onLoadingComplete.
    /// </summary>
    public void onPlayerFullyJoined(byte playerID)
    {
        NetworkState state;
        if (this.playerIDStateAssoc.TryGetValue(playerID, out state))
        {
            Debug.Log($"Player #{state.playerID} ({state.playerName}) is now fully joined");
        }
        else
        {
            return;
        }

        state.isJoined = true;
        state.isFullyJoined = true;

        if (state != this.ownState)
        {
            this.addSystemMessage(I18N.GetString("{0} joined", state.formattedPlayerName));
            state.onStartPlaying();
        }

        RichPresenceManager.updatePlayerCount();
    }

    /// <summary>
    /// Game speed is set back to 1 before listeners load the park.
    /// </summary>
    public void onLoadGame(string savegameUrl, bool newPark, ParkSettings parkSettings)
    {
        this.gameSpeed = 1f;
        this.OnLoadGameCommandReceived?.Invoke(savegameUrl, newPark, parkSettings);
    }

    /// <summary>
    /// Copies the host's counters and tick length so the joining client resumes at the host's
    /// position.
    /// </summary>
    public void prepareJoinRunningGame(int logicTickCount, int networkTickCount, int fixedUpdateTickCount, float gameSpeed, int adaptiveTickLength)
    {
        this.logicTickCount = logicTickCount;
        this.networkTickCount = networkTickCount;
        this.fixedUpdateTickCount = fixedUpdateTickCount;
        this.gameSpeed = gameSpeed;
        this.adaptiveLogicTicksPerNetworkTick = adaptiveTickLength;
        this.joinedThisNetworkTick = true;
    }

    /// <summary>
    /// The desync helper is put in join mode with the join ticks, and the counters are set before
    /// the download starts.
    /// </summary>
    public void joinRunningGame(string savegameUrl, int logicTickCount, int networkTickCount, int fixedUpdateTickCount, float gameSpeed, int adaptiveTickLength)
    {
        CommandController.Instance.desyncHelper.setJoinMode(DesyncHelper.JoinMode.JOIN);
        CommandController.Instance.desyncHelper.attachJoinTickInfo(logicTickCount, networkTickCount);
        this.prepareJoinRunningGame(logicTickCount, networkTickCount, fixedUpdateTickCount, gameSpeed, adaptiveTickLength);
        this.StartCoroutine(this.downloadSavegameAndLoad(savegameUrl, gameSpeed));
    }

    /// <summary>
    /// A failed download is only logged. After loading from memory, the raw savegame bytes go to
    /// the desync helper before the joined-game handling runs.
    /// </summary>
    private IEnumerator downloadSavegameAndLoad(string savegameUrl, float gameSpeed)
    {
        byte[] savegameData;

        using (var webRequest = UnityWebRequest.Get(savegameUrl))
        {
            yield return webRequest.SendWebRequest();

            if (webRequest.isNetworkError || webRequest.isHttpError)
            {
                Debug.LogError("Error: " + webRequest.error);
                yield break;
            }

            savegameData = webRequest.downloadHandler.data;

            Loader.Instance.loadSavegame(new MemoryStream(savegameData), GameController.GameMode.NORMAL, null, false, false, (park) =>
            {
                CommandController.Instance.desyncHelper.storeSavegame(savegameData);
                this.onRunningGameJoined(gameSpeed);
            }, SerializationContext.Context.Multiplayer);
        }
    }

    /// <summary>
    /// Applies the host's speed, starts the game, then drops queued commands up to the first
    /// NetworkTickCommand whose logic tick is at or past our own.
    /// </summary>
    public void onRunningGameJoined(float gameSpeed)
    {
        GameController.Instance.setGameSpeed(gameSpeed, true, false, true);
        this.onStart();

        // remove unhandled network tick commands from loading
        while (this.orderedCommandsQueue.Count > 0)
        {
            // Each pass dequeues before testing, so the matching NetworkTickCommand is removed
            // too. Example: at logic tick 1000, a queue of A, NT(998), B, NT(1000), C loses
            // everything up to NT(1000) and keeps C.
            NetworkTickCommand networkTickCommand = this.orderedCommandsQueue.Dequeue() as NetworkTickCommand;
            if (networkTickCommand != null && networkTickCommand.logicTickCount >= this.logicTickCount)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Starts at once if the park has finished loading; otherwise waits for OnParkLoadingCompleted,
    /// removing first so the handler is never subscribed twice.
    /// </summary>
    public void onStart()
    {
        if (GameController.Instance != null && GameController.Instance.loadingHasBeenCompleted)
        {
            this.onLoadingComplete();
            return;
        }

        this.OnParkLoadingCompleted -= this.onLoadingComplete;
        this.OnParkLoadingCompleted += this.onLoadingComplete;
    }

    public void onRTT(AbstractNetworkClient.INetworkPlayer player, int rtt)
    {
        NetworkState networkState;
        if (this.networkIDStateAssoc.TryGetValue(player.getID(), out networkState))
        {
            networkState.setRTT(rtt);
        }
    }

    /// <summary>
    /// Speed changes count only from the master, or any sender in replay mode, and the sender needs
    /// a state. GameController's speed changes only on the master or when pausing or unpausing; on
    /// other clients tick() applies the new speed through Time.timeScale.
    /// </summary>
    public void onChangeGameSpeed(AbstractNetworkClient.INetworkPlayer sender, float newSpeed)
    {
        if (sender != this.networkClient.getMasterPlayer() && !isReplayMode)
        {
            Debug.LogWarning($"Non master player tried to change game speed: #{sender.getID()}");
            return;
        }

        NetworkState networkState;
        if (!this.tryGetStateForNetworkID(sender.getID(), out networkState))
        {
            Debug.LogError($"Failed to get state of master sender: #{sender.getID()}");
            return;
        }

        if (newSpeed == this.gameSpeed)
        {
            return;
        }

        float oldGameSpeed = this.gameSpeed;
        this.gameSpeed = newSpeed;
        if (this.gameSpeed == 0)
        {
            this.addSystemMessage(I18N.GetString("{0} paused the game", networkState.formattedPlayerName));
        }
        else
        {
            this.addSystemMessage(I18N.GetString("{0} changed the game speed to x{1}", networkState.formattedPlayerName, this.gameSpeed));
        }

        Debug.Log($"Game speed changed to: {this.gameSpeed}");
        if (this.networkClient.getOwnPlayer().isMaster() || this.gameSpeed == 0 || oldGameSpeed == 0)
        {
            GameController.Instance.setGameSpeed(this.gameSpeed, true, false, true);
        }
        InternalEventManager.Instance.RaiseOnMultiplayerGameSpeedChanged(oldGameSpeed, this.gameSpeed);
    }

    public void onLobbyPreparingToStart()
    {
        this.OnLobbyPreparingToStart?.Invoke();
    }

    /// <summary>
    /// Marks the game running, records the start tick as the idle baseline for tick length, starts
    /// every state playing and shows the chat and ping hints. In replay mode the desync helper is
    /// set up first.
    /// </summary>
    private void onLoadingComplete()
    {
        if (this.isReplayMode)
        {
            CommandController.Instance.setupDesyncHelper();
        }

        this.OnParkLoadingCompleted -= this.onLoadingComplete;
        this.gameRunning = true;
        this.lastAdaptiveOrderedCommandAtNetworkTickCount = this.networkTickCount;
        this.startedRunningAtNetworkTickCount = this.networkTickCount;
        InternalEventManager.Instance.RaiseOnMultiplayerGameSpeedChanged(this.gameSpeed, this.gameSpeed);

        foreach (NetworkState state in this.networkStates)
        {
            state.onStartPlaying();
        }

        this.addSystemMessage(I18N.GetString("Press \"{0}\" to open chat", InputManager.getKeyCodeName("HotkeyChat")));
        this.addSystemMessage(I18N.GetString("Hold \"{0}\" + Click to send current cursor position to other players", InputManager.getKeyCodeName("MultiplayerSendPing")));
        RichPresenceManager.setStatusInGame();
    }

    /// <summary>
    /// A repeat desync only re-pauses the game. The first one marks our state, pauses, and hands
    /// player and state to the desync helper. In replay mode the diff against stored host checksums
    /// is logged directly; otherwise our checksums are kept and a DesyncCommand goes out, which
    /// sendCommand passes only if maySendIfDesynced allows it, since desynced is already set.
    /// </summary>
    private void triggerDesync(ChecksumData expectedChecksumData, NetworkTickCommand desyncNetworkTickCommand)
    {
        if (this.ownState.desynced)
        {
            GameController.Instance.setGameSpeed(0f, true, false, true);
            return;
        }

        this.ownState.desynced = true;
        this.ownState.desyncedAtNetworkTickCount = this.networkTickCount;

        this.addSystemMessage(I18N.GetString("Desynced!"), Color.red);
        GameController.Instance.setGameSpeed(0f, true, false, true);
        CommandController.Instance.desyncHelper.attachPlayer(this.networkClient.getOwnPlayer());
        CommandController.Instance.desyncHelper.attachNetworkState(this.ownState);

        if (this.isReplayMode)
        {
            CommandController.Instance.desyncHelper.logDesyncOutput(expectedChecksumData, CommandController.Instance.desyncHelper.hostDesyncChecksums, this.logicTickCount, this.networkTickCount);
            CommandController.Instance.desyncHelper.flush(true);
        }
        else
        {
            CommandController.Instance.desyncHelper.attachDesyncChecksumData(expectedChecksumData);
            this.sendCommand(new DesyncCommand(expectedChecksumData.checksums, this.logicTickCount, this.networkTickCount), null);
        }

        // Stacktrace storing is switched off and the tick list cleared once a desync has happened.
        if (this.storeStacktracesAroundNetworkTickCounts.Count != 0)
        {
            Global.MULTIPLAYER_STORE_STACKTRACES = false;
            this.storeStacktracesAroundNetworkTickCounts.Clear();
        }

        this.OnDesynced?.Invoke();
    }

    /// <summary>
    /// Window currently showing desync status; the upload callbacks close it or replace it with an
    /// error window.
    /// </summary>
    private UIWindow desyncWindow = null;

    /// <summary>
    /// Closing the desync window before the park finished joining quits to the campaign map.
    /// </summary>
    private void onCloseDesyncWindowDuringLoading(UIWindowFrame windowFrame)
    {
        Debug.LogWarning($"Closed desync message while loading game. Quitting to campaign map!");
        GameController.Instance.quitToCampaignMap();
    }

    private void onDesyncSessionCreated(DesyncHelper.DesyncSession desyncSession)
    {
        Debug.Log($"Desync session created: " + desyncSession.id);
    }

    /// <summary>
    /// The error window is shown only to a fully joined player.
    /// </summary>
    private void onDesyncSessionCreationFailed(string error)
    {
        Debug.LogError($"Failed creating desync session file: " + error);
        this.desyncWindow?.windowFrame.close();
        this.desyncWindow = null;
        if (this.ownState.isFullyJoined)
        {
            this.desyncWindow = ErrorWindow.launch($"Failed uploading report file: {error}", I18N.GetString("Multiplayer desynced"));
        }
    }

    private void onDesyncUploadSuccess(DesyncHelper.DesyncSession desyncSession)
    {
        Debug.Log($"Desync file uploaded: " + desyncSession.id);
        this.desyncWindow?.windowFrame.close();
        this.desyncWindow = null;
    }

    private void onDesyncUploadFailed(DesyncHelper.DesyncSession desyncSession, string error)
    {
        Debug.LogError($"Failed uploading report file {desyncSession.id}: " + error);
        this.desyncWindow?.windowFrame.close();
        this.desyncWindow = null;
        if (this.ownState.isFullyJoined)
        {
            this.desyncWindow = ErrorWindow.launch($"Failed uploading report file {desyncSession.id}: {error}", I18N.GetString("Multiplayer desynced"));
        }
    }

    private void onHostDesyncSessionCreated(AbstractNetworkClient.INetworkPlayer networkPlayer, DesyncHelper.DesyncSession desyncSession)
    {
        Debug.Log($"Desync session created: " + desyncSession.id);
    }

    /// <summary>
    /// The host describes the player by name and IDs when a state exists, falling back to the
    /// network ID.
    /// </summary>
    private void onHostDesyncSessionCreationFailed(AbstractNetworkClient.INetworkPlayer networkPlayer, string error)
    {
        Debug.LogError($"Failed creating desync session file: " + error);
        this.desyncWindow?.windowFrame.close();
        this.desyncWindow = null;
        string playerDescription = "Network#" + networkPlayer.getID();
        NetworkState networkState;
        if (this.tryGetStateForNetworkID(networkPlayer.getID(), out networkState))
        {
            playerDescription = "\"" + networkState.playerName + "\" (Player#" + networkState.playerID + " " + playerDescription + ")";
        }
        this.desyncWindow = ErrorWindow.launch(I18N.GetString("Player {0} desynced.", playerDescription) + "\n" + $"Failed uploading report file: {error}", I18N.GetString("Multiplayer desynced"));
    }

    private void onHostDesyncUploadSuccess(AbstractNetworkClient.INetworkPlayer networkPlayer, DesyncHelper.DesyncSession desyncSession)
    {
        Debug.Log($"Desync file uploaded: " + desyncSession.id);
        this.desyncWindow?.windowFrame.close();
        this.desyncWindow = null;
    }

    private void onHostDesyncUploadFailed(AbstractNetworkClient.INetworkPlayer networkPlayer, DesyncHelper.DesyncSession desyncSession, string error)
    {
        this.desyncWindow?.windowFrame.close();
        string playerDescription = "Network#" + networkPlayer.getID();
        NetworkState networkState;
        if (this.tryGetStateForNetworkID(networkPlayer.getID(), out networkState))
        {
            playerDescription = "\"" + networkState.playerName + "\" (Player#" + networkState.playerID + " " + playerDescription + ")";
        }
        this.desyncWindow = ErrorWindow.launch(I18N.GetString("Player {0} desynced.", playerDescription) + "\n" + $"Failed uploading report file {desyncSession.id}: {error}", I18N.GetString("Multiplayer desynced"));
    }

    /// <summary>
    /// Client side of the host's acknowledgement: logs and flushes our checksums against the host's
    /// and builds a diff. The first stacktrace line, prefixed with "CROSSPLAY" in a mixed-platform
    /// session, names the uploaded files. The window uploads them with the user's comment under the
    /// host's session ID.
    /// </summary>
    public void onHostDesyncAcknowledged(string sessionID, Checksums hostChecksums)
    {
        ChecksumData ownChecksumData = CommandController.Instance.desyncHelper.desyncChecksumData;
        CommandController.Instance.desyncHelper.logDesyncOutput(ownChecksumData, hostChecksums, this.logicTickCount, this.networkTickCount);
        CommandController.Instance.desyncHelper.flush(true);

        string checksumDiff = "no checksums to be used as diff";
        List<string> stackTraces = new List<string>();
        string subChecksumDiff;
        if (ownChecksumData != null && !ownChecksumData.checksums.compare(hostChecksums, out subChecksumDiff, stackTraces))
        {
            Debug.LogError($"Desync diff: {subChecksumDiff}");
            checksumDiff = subChecksumDiff;
        }

        string desyncFilePrefix = null;
        if (stackTraces.Count > 0)
        {
            desyncFilePrefix = stackTraces[0];
        }
        if (this.isCrossPlay())
        {
            desyncFilePrefix = "CROSSPLAY" + desyncFilePrefix;
        }

        string sessionIDMessage = $"SESSION-ID: {sessionID}";
        this.desyncWindow = DesyncErrorWindow.launch(I18N.GetString("There has been a multiplayer desync.") + $"\nIf you are frequently experiencing problems with desyncs please try having all players join the multiplayer session lobby before starting the game, instead of joining a running game.", sessionIDMessage + "\n" + checksumDiff, (comment) =>
        {
            this.StartCoroutine(CommandController.Instance.desyncHelper.uploadDesyncFiles(desyncFilePrefix, comment, sessionID, this.onDesyncSessionCreated, this.onDesyncSessionCreationFailed, this.onDesyncUploadSuccess, this.onDesyncUploadFailed));
        });
        if (!this.ownState.isFullyJoined)
        {
            this.desyncWindow.windowFrame.OnClose += this.onCloseDesyncWindowDuringLoading;
        }
    }

    /// <summary>
    /// Runs on every peer and marks the reporting player's state desynced; unknown players are
    /// ignored, and non-masters stop there. The master makes a session ID from a fresh RandomState,
    /// diffs the stored checksums for that tick against the reported ones when it has them, and
    /// acknowledges with or without its checksums.
    /// </summary>
    public void onDesync(AbstractNetworkClient.INetworkPlayer player, Checksums checksums, int desyncedAtLogicTickCount, int desyncedAtNetworkTickCount)
    {
        CommandController.Instance.desyncHelper.attachPlayer(player);

        NetworkState state;
        if (this.networkIDStateAssoc.TryGetValue(player.getID(), out state))
        {
            Debug.Log($"Player #{state.playerID} ({state.playerName} on {state.runtimePlatform}) desynced at network tick #{desyncedAtNetworkTickCount}");
            this.addSystemMessage(I18N.GetString("Player \"{0}\" desynced", state.formattedPlayerName));
            CommandController.Instance.desyncHelper.attachNetworkState(state);
            state.desynced = true;
            state.desyncedAtNetworkTickCount = desyncedAtNetworkTickCount;
        }
        else
        {
            Debug.LogWarning($"Unknown player desynced: {player.getID()}");
            return;
        }

        if (!this.ownState.player.isMaster())
        {
            return;
        }

        // A fresh RandomState is used here, so the synchronized generators are not advanced.
        string sessionID = UUID.generate(new RandomState(), 12);

        string checksumDiff = "no checksum diff available";
        List<string> stackTraces = new List<string>();
        Checksums hostChecksums;
        if (CommandController.Instance.desyncHelper.tryGetChecksumsForNetworkTick(desyncedAtNetworkTickCount, out hostChecksums))
        {
            ChecksumData hostChecksumData = new ChecksumData
            {
                checksums = hostChecksums,
            };

            if (CommandController.Instance.desyncHelper.tryGetStacktracesForNetworkTick(desyncedAtNetworkTickCount, out hostChecksumData.stacktraces))
            {
                CommandController.Instance.desyncHelper.logDesyncMessage($"Player #{state.playerID} (on {state.runtimePlatform}) desynced at network tick #{desyncedAtNetworkTickCount}");
            }
            else
            {
                CommandController.Instance.desyncHelper.logDesyncMessage($"Player #{state.playerID} (on {state.runtimePlatform}) desynced at network tick #{desyncedAtNetworkTickCount} but got no historic stacktrace data for that network tick");
            }

            string subCheckDiff;
            if (hostChecksumData != null && !hostChecksumData.checksums.compare(checksums, out subCheckDiff, stackTraces))
            {
                checksumDiff = subCheckDiff;
            }

            CommandController.Instance.desyncHelper.logDesyncOutput(hostChecksumData, checksums, desyncedAtLogicTickCount, desyncedAtNetworkTickCount);
            CommandController.Instance.addCommand(new DesyncAckCommand(sessionID, hostChecksums), player);
        }
        else
        {
            CommandController.Instance.desyncHelper.logDesyncMessage($"Player #{state.playerID} (on {state.runtimePlatform}) desynced at network tick #{desyncedAtNetworkTickCount} but got no historic checksum data for that network tick");
            CommandController.Instance.addCommand(new DesyncAckCommand(sessionID), player);
        }

        CommandController.Instance.desyncHelper.flush(true);

        string sessionIDMessage = $"SESSION-ID: {sessionID}";

        string playerDescription = "Network#" + player.getID();
        // The state is looked up again only to describe the player in the window text.
        if (this.tryGetStateForNetworkID(player.getID(), out state))
        {
            playerDescription = "\"" + state.playerName + "\" (Player#" + state.playerID + " " + playerDescription + ")";
        }

        string desyncFilePrefix = null;
        if (stackTraces.Count > 0)
        {
            desyncFilePrefix = stackTraces[0];
        }
        if (this.isCrossPlay())
        {
            desyncFilePrefix = "CROSSPLAY" + desyncFilePrefix;
        }
        this.desyncWindow = DesyncErrorWindow.launch(I18N.GetString("Player {0} desynced.", playerDescription) + $"\nIf you are frequently experiencing problems with desyncs please try having all players join the multiplayer session lobby before starting the game, instead of joining a running game.", sessionIDMessage + "\n" + checksumDiff, (comment) =>
        {
            this.StartCoroutine(CommandController.Instance.desyncHelper.uploadHostDesyncFiles(desyncFilePrefix, comment, sessionID, player, this.onHostDesyncSessionCreated, this.onHostDesyncSessionCreationFailed, this.onHostDesyncUploadSuccess, this.onHostDesyncUploadFailed));
        });
        if (!this.ownState.isFullyJoined)
        {
            this.desyncWindow.windowFrame.OnClose += this.onCloseDesyncWindowDuringLoading;
        }
    }
    #endregion

    #region Chat

    /// <summary>
    /// Uses the global system message color.
    /// </summary>
    public void addSystemMessage(string message)
    {
        this.addSystemMessage(message, Global.chatSystemMessageColor);
    }

    public void addSystemMessage(string message, Color color)
    {
        this.OnSystemMessageReceived?.Invoke(message, color);
    }

    /// <summary>
    /// Only raises OnChatMessageReceived; whatever is subscribed displays the message.
    /// </summary>
    public void addChatMessage(string playerName, string message, Color color)
    {
        this.OnChatMessageReceived?.Invoke(playerName, message, color);
    }

    #endregion
}
