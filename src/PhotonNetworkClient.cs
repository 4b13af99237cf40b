/*
 * Wraps a Photon Realtime LoadBalancingClient behind the game's AbstractNetworkClient API.
 * initializeConnection reaches the name server and starts a background thread that calls Service()
 * at a fixed rate. Photon runs its callbacks from inside Service(). Callbacks that change shared
 * state wrap the event in a small IQueueEntry struct and put it on a ConcurrentQueue. update()
 * drains that queue on the caller's thread, and the entries rebuild the player map, player list,
 * current room and room list, then fire the base-class events. Outgoing commands are serialized,
 * given one event code per command kind and sent with OpRaiseEvent. Incoming events with codes
 * below 200 come back through the same queue, and room metadata travels as custom room properties
 * that are published to the lobby.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using ExitGames.Client.Photon;
using JetBrains.Annotations;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.Profiling;
using Debug = UnityEngine.Debug;

public class PhotonNetworkClient : AbstractNetworkClient, IConnectionCallbacks, ILobbyCallbacks, IMatchmakingCallbacks, IInRoomCallbacks, IOnEventCallback
{
    /// <summary>
    /// Pairs a display name with a Photon region code. getConnectionString returns the code, and
    /// connectImplementation passes that code to ConnectToRegionMaster.
    /// </summary>
    public class PhotonNetworkRegion : AbstractNetworkRegion
    {
        public string code { get; private set; }

        public PhotonNetworkRegion(string name, string code) : base(name)
        {
            this.code = code;
        }

        public override string getConnectionString()
        {
            return this.code;
        }
    }

    /// <summary>
    /// Built in one of two ways: from the arguments of a room this client creates, or from a lobby
    /// RoomInfo whose custom properties carry the metadata.
    /// </summary>
    public class PhotonNetworkRoom : AbstractNetworkRoom
    {
        #region private members

        /// <summary>
        /// Set only by the RoomInfo constructor; isCreator reads the owner property from it.
        /// </summary>
        private RoomInfo roomInfo;

        #endregion

        public PhotonNetworkRoom(string roomName, string description, byte[] passwordHash) : base(roomName, description, passwordHash)
        {
        }

        /// <summary>
        /// TryGetValue leaves the out value null when a key is absent, and the `as` casts turn
        /// missing or wrongly typed values into null. A room without DLC or mod properties
        /// therefore ends up with null arrays.
        /// </summary>
        public PhotonNetworkRoom(RoomInfo roomInfo)
        {
            this.roomInfo = roomInfo;

            //load all attributes from room
            object description;
            roomInfo.CustomProperties.TryGetValue(CustomPropertyKeyDescription, out description);
            object passwordHash;
            roomInfo.CustomProperties.TryGetValue(CustomPropertyKeyPassword, out passwordHash);
            object requiredDLC;
            roomInfo.CustomProperties.TryGetValue(CustomPropertyKeyDLC, out requiredDLC);
            object requiredModIds;
            roomInfo.CustomProperties.TryGetValue(CustomPropertyKeyModIds, out requiredModIds);
            object requiredModNames;
            roomInfo.CustomProperties.TryGetValue(CustomPropertyKeyModNames, out requiredModNames);
            object requiredModVersionIds;
            roomInfo.CustomProperties.TryGetValue(CustomPropertyKeyModVersionIds, out requiredModVersionIds);
            object requiredModVersionNames;
            roomInfo.CustomProperties.TryGetValue(CustomPropertyKeyModVersionNames, out requiredModVersionNames);
            object isGameRunning;
            roomInfo.CustomProperties.TryGetValue(CustomPropertyKeyGameRunning, out isGameRunning);


            this.setName(roomInfo.Name);
            this.setDescription(description as string);
            this.setPasswordHash(passwordHash as byte[]);
            this.setRequiredDLC(requiredDLC as string[]);
            this.setRequiredModIds(requiredModIds as string[]);
            this.setRequiredModNames(requiredModNames as string[]);
            this.setRequiredModVersionIds(requiredModVersionIds as string[]);
            this.setRequiredModVersionNames(requiredModVersionNames as string[]);
            this.setMaxPlayerCount(roomInfo.MaxPlayers);
            this.setIsOpen(roomInfo.IsOpen);
            // The running flag is applied only when the property exists, so rooms that never
            // called setGameRunning keep the base default.
            if (isGameRunning != null)
                this.setIsRunning((bool) isGameRunning);
        }

        /// <summary>
        /// Compares the owner property against the player's ID. OnJoinedRoom writes the first
        /// master's actor number into that property. The result is false when the property is
        /// absent.
        /// </summary>
        public override bool isCreator(INetworkPlayer player)
        {
            object value;
            if (roomInfo.CustomProperties.TryGetValue(CustomPropertyRoomOwner, out value))
                if ((int) value == player.getID())
                    return true;

            return false;
        }
    }

    /// <summary>
    /// Carries the raw event payload and the sender's actor number from OnEvent on the service
    /// thread to processReceivedCommand on the update thread.
    /// </summary>
    private struct CommandQueueEntry : IQueueEntry
    {
        public byte[] commandData;
        public int photonSender;

        [UsedImplicitly]
        public void execute(PhotonNetworkClient networkClient)
        {
            networkClient.processReceivedCommand(commandData, photonSender);
        }
    }

    /// <summary>
    /// Queued only after region pinging has finished, so the connected event means the region list
    /// and bestRegion are filled in, not merely that a socket opened.
    /// </summary>
    private struct OnConnectedQueueEntry : IQueueEntry
    {
        [UsedImplicitly]
        public void execute(PhotonNetworkClient networkClient)
        {
            Debug.Log("[PHOTON] Connected");
            networkClient.triggerOnConnectedEvent();
        }
    }

    private struct OnConnectedToRegionQueueEntry : IQueueEntry
    {
        /// <summary>
        /// May be null when the lobby's cloud region matches no known region; the log line uses ?.
        /// for that case.
        /// </summary>
        public AbstractNetworkRegion connectedRegion;

        [UsedImplicitly]
        public void execute(PhotonNetworkClient networkClient)
        {
            Debug.Log("[PHOTON] Connected to region \"" + this.connectedRegion?.name + "\"");
            networkClient.triggerOnConnectedToRegionEvent(this.connectedRegion);
        }
    }

    /// <summary>
    /// Fires the disconnect event, then stops the service thread.
    /// </summary>
    private struct OnDisconnectedQueueEntry : IQueueEntry
    {
        public DisconnectCause cause;

        [UsedImplicitly]
        public void execute(PhotonNetworkClient networkClient)
        {
            Debug.Log("[PHOTON] Disconnected: " + cause.ToString());

            networkClient.triggerOnDisconnectedEvent();
            // This has to happen from update rather than from the OnDisconnected callback. That
            // callback runs inside the service thread, which would then block forever in Join
            // waiting for itself to exit.
            networkClient.stopServiceThread();
        }
    }

    private struct OnDisconnectedFromRegionQueueEntry : IQueueEntry
    {
        [UsedImplicitly]
        public void execute(PhotonNetworkClient networkClient)
        {
            networkClient.triggerOnDisconnectedFromRegionEvent();
        }
    }

    /// <summary>
    /// Rebuilds both player collections from scratch with the room's current players. The data is
    /// read from CurrentRoom when the entry runs, and the queued room field is not used.
    /// </summary>
    private struct OnJoinedRoomQueueEntry : IQueueEntry
    {
        public Room room;

        [UsedImplicitly]
        public void execute(PhotonNetworkClient networkClient)
        {
            Debug.Log("[PHOTON] joined room");

            networkClient.photonToNetworkPlayers.Clear();
            networkClient.networkPlayers.Clear();
            foreach (KeyValuePair<int, Player> entry in networkClient.loadBalancingClient.CurrentRoom.Players)
            {
                // is player local player?
                if (entry.Value == networkClient.loadBalancingClient.LocalPlayer)
                    networkClient.photonToNetworkPlayers[entry.Value] = networkClient.networkPlayer;
                else
                    networkClient.photonToNetworkPlayers[entry.Value] = new PhotonNetworkPlayer(entry.Value);
                networkClient.networkPlayers.Add(networkClient.photonToNetworkPlayers[entry.Value]);
            }

            // CurrentRoom is a RoomInfo, so the room-owner property stays readable through
            // isCreator.
            networkClient.currentRoom = new PhotonNetworkRoom(networkClient.loadBalancingClient.CurrentRoom);
            networkClient.triggerOnJoinedRoom(networkClient.currentRoom);
        }
    }

    private struct OnLeftRoomQueueEntry : IQueueEntry
    {
        [UsedImplicitly]
        public void execute(PhotonNetworkClient networkClient)
        {
            Debug.Log("[PHOTON] left room");

            networkClient.photonToNetworkPlayers.Clear();
            // The event fires before currentRoom is nulled, so handlers can still call
            // getCurrentRoom while reacting to the leave.
            networkClient.triggerOnLeftRoom();

            networkClient.currentRoom = null;
        }
    }

    private struct OnPlayerJoinedQueueEntry : IQueueEntry
    {
        public Player photonPlayer;

        [UsedImplicitly]
        public void execute(PhotonNetworkClient networkClient)
        {
            Debug.Log("[PHOTON] player entered room: " + photonPlayer);

            // The new wrapper is registered in both the map and the list before the event, so
            // handlers can already find it through getPlayer and getPlayers.
            PhotonNetworkPlayer newPlayer = new PhotonNetworkPlayer(this.photonPlayer);
            networkClient.photonToNetworkPlayers[this.photonPlayer] = newPlayer;
            networkClient.networkPlayers.Add(newPlayer);
            networkClient.triggerOnPlayerJoined(newPlayer);
        }
    }

    private struct OnPlayerLeftQueueEntry : IQueueEntry
    {
        public Player photonPlayer;

        [UsedImplicitly]
        public void execute(PhotonNetworkClient networkClient)
        {
            Debug.Log("[PHOTON] player left room: " + photonPlayer);

            //Cache player and remove from list
            
            INetworkPlayer leftPlayer = networkClient.photonToNetworkPlayers[this.photonPlayer];
            networkClient.photonToNetworkPlayers.Remove(this.photonPlayer);

            networkClient.networkPlayers.Remove(leftPlayer);
            networkClient.triggerOnPlayerLeft(leftPlayer);
        }
    }

    private struct OnRoomPropertiesChangedEntry : IQueueEntry
    {
        [UsedImplicitly]
        public void execute(PhotonNetworkClient networkClient)
        {
            Debug.Log("[PHOTON] room properties changed");

            // Only signals that something changed; the changed keys are not forwarded.
            networkClient.currentRoom.triggerOnRoomPropertiesChanged();
        }
    }

    /// <summary>
    /// Photon delivers the room list as deltas. Each delta is matched by name with a linear search.
    /// For example, a delta for a room named A that is not yet listed creates a new
    /// PhotonNetworkRoom and adds it. A delta for A with RemovedFromList set removes the listed
    /// entry, or does nothing if A is not listed.
    /// </summary>
    private struct OnRoomListQueueEntry : IQueueEntry
    {
        public List<RoomInfo> roomListDelta;

        [UsedImplicitly]
        public void execute(PhotonNetworkClient networkClient)
        {
            Debug.Log("[PHOTON] ROOM LIST");

            var rooms = networkClient.getRooms();

            foreach (RoomInfo roomDelta in roomListDelta)
            {
                int index = -1;
                for (int i = 0; i < rooms.Count; i++)
                {
                    if (rooms[i].getName() == roomDelta.Name)
                    {
                        index = i;
                        break;
                    }
                }

                if (roomDelta.RemovedFromList)
                {
                    if (index >= 0)
                        networkClient.removeRoom(rooms[index]);
                }
                else
                {
                    AbstractNetworkRoom room;
                    if (index < 0)
                    {
                        room = new PhotonNetworkRoom(roomDelta);
                        Debug.Log("[PHOTON] - " + room);
                        networkClient.addRoom(room);
                    }
                    else
                    {
                        room = rooms[index];
                    }

                    // Runs for both new and existing rooms, so player counts, open state and
                    // running flag stay current. Description, password and mod data are read only
                    // when the room is first created.
                    room.setName(roomDelta.Name);
                    room.setPlayerCount(roomDelta.PlayerCount);
                    room.setMaxPlayerCount(roomDelta.MaxPlayers);
                    room.setIsOpen(roomDelta.IsOpen);
                    object isGameRunning;
                    if (roomDelta.CustomProperties.TryGetValue(CustomPropertyKeyGameRunning, out isGameRunning))
                    {
                        if (isGameRunning != null)
                            room.setIsRunning((bool) isGameRunning);
                    }
                }
            }

            networkClient.triggerOnAfterRoomListUpdated();
        }
    }

    private struct OnRoomCreateFailedEntry : IQueueEntry
    {
        public short errorCode;

        [UsedImplicitly]
        public void execute(PhotonNetworkClient networkClient)
        {
            // Only GameIdAlreadyExists maps to a specific reason; every other Photon error code is
            // reported as Unknown.
            RoomCreateFailure reason = RoomCreateFailure.Unknown;
            if (errorCode == ErrorCode.GameIdAlreadyExists)
                reason = RoomCreateFailure.NameAlreadyInUse;

            networkClient.triggerOnRoomCreateFailed(reason);
        }
    }


    /// <summary>
    /// Each implementation is a struct whose execute runs on the thread that calls update(), never
    /// on the Photon service thread.
    /// </summary>
    private interface IQueueEntry
    {
        void execute(PhotonNetworkClient networkClient);
    }


    /// <summary>
    /// Only builds a UDP client and registers for callbacks. No network traffic starts until
    /// initializeConnection.
    /// </summary>
    public PhotonNetworkClient(ICommandSerializer serializer) : base(serializer)
    {
        this.loadBalancingClient = new LoadBalancingClient(ExitGames.Client.Photon.ConnectionProtocol.Udp);
        this.networkPlayer = new PhotonNetworkPlayer(this.loadBalancingClient.LocalPlayer);
        subscribeToCallbacks();
    }

    ~PhotonNetworkClient()
    {
        unsubscribeFromCallbacks();
    }

    #region public interface

    public override bool initializeConnection()
    {
        // set the app version before connecting
        this.loadBalancingClient.AppId = "YOUR_PHOTON_APP_ID";
        // Photon keeps clients with different AppVersion values apart. Only builds with the same
        // build number and suffix therefore see each other's rooms.
        this.loadBalancingClient.AppVersion = ScriptableSingleton<BuildArtefacts>.Instance.buildNumber;
        this.loadBalancingClient.AppVersion += "_CROSSPLAY";
        
        // ConnectToNameServer only starts the connection. Progress needs regular Service() calls,
        // which is why the service thread starts only on success.
        if (this.loadBalancingClient.ConnectToNameServer())
        {
            Debug.Log("[PHOTON] Connected to name server");
            startServiceThread();
            return true;
        }
        else
        {
            Debug.Log("[PHOTON] Failed to connect to name server");
            triggerOnFailedConnectingEvent();
            return false;
        }
    }

    /// <summary>
    /// The pattern match rejects both null and non-Photon regions. A true result means the request
    /// was sent; the outcome arrives later through OnConnectedToMaster and then OnJoinedLobby.
    /// </summary>
    protected override bool connectImplementation(AbstractNetworkRegion region)
    {
        if (!(region is PhotonNetworkRegion photonRegion))
        {
            Debug.Log("[PHOTON] Trying to connect to null region");
            return false;
        }

        if (this.loadBalancingClient.ConnectToRegionMaster(photonRegion.code))
        {
            Debug.Log("[PHOTON] Connecting to region '" + photonRegion.code + "'");
            return true;
        }

        Debug.Log("[PHOTON] Failed to connect to region '" + photonRegion.code + "'");
        return false;
    }

    public override void disconnectImplementation()
    {
        this.loadBalancingClient.Disconnect();
    }

    public override void update()
    {
        // Drains the queue completely, including entries that arrive during the drain, and runs
        // each one on the calling thread.
        while (this.commandQueue.TryDequeue(out IQueueEntry command))
            command.execute(this);
    }

    private void startServiceThread()
    {
        // Stops any running loop first, so only one thread ever calls Service() on the client.
        if (this.serviceThread != null)
        {
            this.stopServiceThread();
        }

        this.serviceThreadCancellationToken = new CancellationTokenSource();
        this.serviceThread = new Thread(() => { this.runServiceLoop(this.serviceThreadCancellationToken.Token); });
        this.serviceThread.Priority = System.Threading.ThreadPriority.AboveNormal;
        this.serviceThread.Name = "Photon networking";
        this.serviceThread.Start();
    }

    private void runServiceLoop(CancellationToken cancellationToken)
    {
        // With 20 syncs per second, callInterval is round(1000/20) = 50 ms and minimumCallInterval
        // is round(5) = 5 ms.
        long callInterval = Mathf.RoundToInt(1000f / networkSyncsPerSecond);
        long minimumCallInterval = Mathf.RoundToInt(callInterval * 0.1f);
        float processTime;
        
        Stopwatch watch = new Stopwatch();
        while (!cancellationToken.IsCancellationRequested)
        {
            watch.Restart();
            this.loadBalancingClient.Service();
            watch.Stop();
            processTime = watch.ElapsedMilliseconds;
            // The sleep is 50 minus (processTime mod 50), clamped to between 5 and 50. For
            // example, 12 ms of work gives 38 ms of sleep, 48 ms gives 2, which is clamped to 5,
            // and 70 ms gives 70 mod 50 = 20, so 30.
            Thread.Sleep((int)Mathf.Clamp(callInterval - Mathf.Repeat(processTime, callInterval), minimumCallInterval, callInterval));
        }

        // clean up before the thread ends
        Profiler.EndThreadProfiling();
    }

    /// <summary>
    /// Must follow startServiceThread, which creates the token source that is cancelled, disposed
    /// and nulled here. Join can wait up to one sleep interval plus one Service() call.
    /// </summary>
    private void stopServiceThread()
    {
        this.serviceThreadCancellationToken.Cancel();

        if (this.serviceThread != null)
        {
            this.serviceThread.Join();
        }

        this.serviceThread = null;

        this.serviceThreadCancellationToken.Dispose();
        this.serviceThreadCancellationToken = null;
    }

    /// <summary>
    /// The property is sent to Photon so that other clients and the lobby see it. The local flag is
    /// set at once rather than waiting for the property echo. Requires being in a room.
    /// </summary>
    public override void setGameRunning()
    {
        Room room = this.loadBalancingClient.CurrentRoom;
        Hashtable gameProperties = new Hashtable();
        gameProperties.Add(CustomPropertyKeyGameRunning, true);
        room.SetCustomProperties(gameProperties);
        this.currentRoom.setIsRunning(true);
    }

    protected override bool createRoomImplementation(string roomName, string description, byte maxPlayers, string[] requiredDLC,
        string[] requiredModIds, string[] requiredModNames, string[] requiredModVersionIds, string[] requiredModVersionNames, out AbstractNetworkRoom networkRoom,
        byte[] passwordHash = null)
    {
        // The request is built from the caller's name and player limit. The result is reported
        // asynchronously: success through OnJoinedRoom, and failure through OnCreateRoomFailed and
        // the room-create-failed entry.
        var enterRoomParameters = new EnterRoomParams
        {
            RoomName = roomName,
            RoomOptions = new RoomOptions {MaxPlayers = maxPlayers}
        };

        enterRoomParameters.RoomOptions.CustomRoomProperties = new Hashtable();
        // Listing every key here exposes the properties in lobby RoomInfo entries, which is where
        // the RoomInfo constructor of PhotonNetworkRoom reads them.
        enterRoomParameters.RoomOptions.CustomRoomPropertiesForLobby = 
            new []{CustomPropertyKeyDescription, CustomPropertyKeyPassword, CustomPropertyKeyDLC, CustomPropertyKeyModIds, 
                CustomPropertyKeyModNames, CustomPropertyKeyModVersionIds, CustomPropertyKeyModVersionNames, CustomPropertyKeyGameRunning};

        if (passwordHash != null)
            enterRoomParameters.RoomOptions.CustomRoomProperties.Add(CustomPropertyKeyPassword, passwordHash);
        
        enterRoomParameters.RoomOptions.CustomRoomProperties.Add(CustomPropertyKeyDescription, description);

        // Null or empty arrays are left out, so lobby clients read them back as null.
        if (requiredDLC != null && requiredDLC.Length != 0)
            enterRoomParameters.RoomOptions.CustomRoomProperties.Add(CustomPropertyKeyDLC, requiredDLC);
        if (requiredModIds != null && requiredModIds.Length != 0)
            enterRoomParameters.RoomOptions.CustomRoomProperties.Add(CustomPropertyKeyModIds, requiredModIds);
        if (requiredModNames != null && requiredModNames.Length != 0)
            enterRoomParameters.RoomOptions.CustomRoomProperties.Add(CustomPropertyKeyModNames, requiredModNames);
        if (requiredModVersionIds != null && requiredModVersionIds.Length != 0)
            enterRoomParameters.RoomOptions.CustomRoomProperties.Add(CustomPropertyKeyModVersionIds, requiredModVersionIds);
        if (requiredModVersionNames != null && requiredModVersionNames.Length != 0)
            enterRoomParameters.RoomOptions.CustomRoomProperties.Add(CustomPropertyKeyModVersionNames, requiredModVersionNames);

        if (this.loadBalancingClient.OpCreateRoom(enterRoomParameters))
        {
            Debug.Log("[PHOTON] Created room '" + roomName + "'");
            // Built from the arguments only; the real Photon room replaces it as currentRoom once
            // the join entry runs.
            networkRoom = new PhotonNetworkRoom(roomName, description, passwordHash);
            return true;
        }

        Debug.LogError("[PHOTON] Failed creating room '" + roomName + "'");
        networkRoom = null;
        return false;
    }

    /// <summary>
    /// Joins by name alone. Success arrives through OnJoinedRoom; a failure is only logged by
    /// OnJoinRoomFailed.
    /// </summary>
    protected override void joinRoomImplementation(AbstractNetworkRoom networkRoom)
    {
        Debug.Log("[PHOTON] joining room: " + networkRoom);

        var enterRoomParameters = new EnterRoomParams
        {
            RoomName = networkRoom.getName(),
            RoomOptions = new RoomOptions {}
        };
        this.loadBalancingClient.OpJoinRoom(enterRoomParameters);
    }

    public override void leaveRoom()
    {
        // false leaves the room completely instead of staying as an inactive player.
        this.loadBalancingClient.OpLeaveRoom(false);
    }

    public override int getRoundTripTime()
    {
        return this.loadBalancingClient.LoadBalancingPeer.RoundTripTime;
    }

    public override INetworkPlayer getOwnPlayer()
    {
        return this.networkPlayer;
    }

    /// <summary>
    /// Returns null when the actor is not in the room, or when its join entry has not yet been
    /// processed by update. Needs CurrentRoom to be non-null.
    /// </summary>
    public override INetworkPlayer getPlayer(int playerID)
    {
        Player player = this.loadBalancingClient.CurrentRoom.GetPlayer(playerID);
        if (player == null)
            return null;

        this.photonToNetworkPlayers.TryGetValue(player, out INetworkPlayer networkPlayer);
        return networkPlayer;
    }

    public override List<AbstractNetworkClient.INetworkPlayer> getPlayers()
    {
        return this.networkPlayers;
    }

    public override INetworkPlayer getMasterPlayer()
    {
        // Outside a room the local player counts as master.
        if (this.loadBalancingClient.CurrentRoom == null)
            return this.networkPlayer;
        
        Player photonMaster = this.loadBalancingClient.CurrentRoom.GetPlayer(this.loadBalancingClient.CurrentRoom.masterClientId);
        return this.photonToNetworkPlayers[photonMaster];
    }

    public override void sendCommand(AbstractCommand command, INetworkPlayer toPlayer = null)
    {
        sendCommand(command, toPlayer, SendOptions.SendReliable);
    }

    public override void sendCommandUnreliable(AbstractCommand command, INetworkPlayer toPlayer = null)
    {
        sendCommand(command, toPlayer, SendOptions.SendUnreliable);
    }

    public override void markCurrentRoomClosed()
    {
        this.loadBalancingClient.CurrentRoom.IsOpen = false;
    }

    public override AbstractNetworkRoom getCurrentRoom()
    {
        return this.currentRoom;
    }

    #endregion

    #region private members

    /// <summary>
    /// Maps Photon region codes to display names. Enabled regions missing from this table are
    /// skipped when the region list is built.
    /// </summary>
    private Dictionary<string, string> regionTokenNameAssoc = new Dictionary<string, string> {
        {"asia", "Asia"},
        {"au", "Australia"},
        {"eu", "Europe"},
        {"sa", "South America"},
        {"us", "North America"}
    };

    /// <summary>
    /// One event code per command class, all below 200, which OnEvent requires for incoming events.
    /// </summary>
    private const byte EVENT_CODE_CONNECTION_COMMAND = 1;
    private const byte EVENT_CODE_ORDERED_COMMAND = 2;
    private const byte EVENT_CODE_IMMEDIATE_COMMAND = 3;
    /// <summary>
    /// Shared keys for custom room properties. Writers (room creation, setGameRunning,
    /// OnJoinedRoom) and readers (PhotonNetworkRoom, the room-list entry) must use the same
    /// constants.
    /// </summary>
    private const string CustomPropertyKeyPassword = "pw";
    private const string CustomPropertyKeyDescription = "desc";
    private const string CustomPropertyKeyDLC = "dlc";
    private const string CustomPropertyRoomOwner = "ro";
    private const string CustomPropertyKeyModIds = "mi";
    private const string CustomPropertyKeyModNames = "mn";
    private const string CustomPropertyKeyModVersionIds = "mvi";
    private const string CustomPropertyKeyModVersionNames = "mvn";
    private const string CustomPropertyKeyGameRunning = "gr";

    /// <summary>
    /// Sets the service loop interval: 20 gives 50 ms.
    /// </summary>
    private const int networkSyncsPerSecond = 20;

    //core members
    private CancellationTokenSource serviceThreadCancellationToken;
    private Thread serviceThread;
    private LoadBalancingClient loadBalancingClient;
    private bool previousground;

    //logic members
    private bool connected = false;
    private PhotonNetworkPlayer networkPlayer;
    private PhotonNetworkRoom currentRoom;

    /// <summary>
    /// Both collections are changed only by queue entries, so they stay on the update thread.
    /// networkPlayers holds the same wrappers as the map values.
    /// </summary>
    private Dictionary<Player, INetworkPlayer> photonToNetworkPlayers = new Dictionary<Player, INetworkPlayer>();
    private List<INetworkPlayer> networkPlayers = new List<INetworkPlayer>();

    /// <summary>
    /// Concurrent because the producers are Photon callbacks on the service thread and the consumer
    /// is update().
    /// </summary>
    private ConcurrentQueue<IQueueEntry> commandQueue = new ConcurrentQueue<IQueueEntry>();

    /// <summary>
    /// Equality uses the actor number, and GetHashCode returns that same number (0 without a
    /// player), so List.Remove and hashing agree.
    /// </summary>
    private class PhotonNetworkPlayer : INetworkPlayer
    {
        private Player player;

        public PhotonNetworkPlayer(Player player)
        {
            this.player = player;
        }

        public int getID()
        {
            return this.player.ActorNumber;
        }

        public bool isMaster()
        {
            return this.player.IsMasterClient;
        }

        protected bool Equals(PhotonNetworkPlayer other)
        {
            return getID() == other.getID();
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so instances of subclasses never compare
            // equal.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((PhotonNetworkPlayer) obj);
        }

        public override int GetHashCode()
        {
            if (this.player == null)
                return 0;
            return this.player.ActorNumber;
        }
    }

    #region routing

    /// <summary>
    /// An unknown command type throws before anything is sent. The event code tells receivers which
    /// command kind the bytes hold.
    /// </summary>
    private void sendCommand(AbstractCommand command, INetworkPlayer toPlayer, SendOptions sendOptions)
    {
        byte[] commandBytes = this.serializer.serialize(command);
        byte commandType;

        switch (command)
        {
            case ConnectionCommand _:
                commandType = EVENT_CODE_CONNECTION_COMMAND;
                break;
            case OrderedCommand _:
                commandType = EVENT_CODE_ORDERED_COMMAND;
                break;
            case ImmediateCommand _:
                commandType = EVENT_CODE_IMMEDIATE_COMMAND;
                break;
            default:
                throw new Exception("Command '" + command + "' is unknown type.");
        }

        RaiseEventOptions raiseEventOptions;
        if (toPlayer == null)
        {
            // Photon's default options deliver the event to the other players in the room.
            raiseEventOptions = RaiseEventOptions.Default;
        }
        else
        {
            raiseEventOptions = new RaiseEventOptions();
            // Targeting a single actor number sends the command to that player only.
            raiseEventOptions.TargetActors = new[] {toPlayer.getID()};
        }

        this.loadBalancingClient.OpRaiseEvent(commandType, commandBytes, raiseEventOptions, sendOptions);
    }

    #endregion

    #region callbacks (public for the interface but should not be accesses by anyone other then this class itself

    private void subscribeToCallbacks()
    {
        // Registers this object for every callback interface it implements.
        this.loadBalancingClient.AddCallbackTarget(this);
    }

    private void unsubscribeFromCallbacks()
    {
        this.loadBalancingClient.RemoveCallbackTarget(this);
    }

    // triggered when connected to master server correctly
    public void OnConnected()
    {
        Debug.Log("[PHOTON] Connected");
        this.connected = true;
    }

    public void OnConnectedToMaster()
    {
        Debug.Log("[PHOTON] Connected to master on: " + this.loadBalancingClient.MasterServerAddress);
        Debug.Log("[PHOTON] Joining default lobby");
        // Joining the default lobby starts room-list updates and leads to OnJoinedLobby, which
        // reports the connected region.
        this.loadBalancingClient.OpJoinLobby(TypedLobby.Default);
    }

    public void OnDisconnected(DisconnectCause cause)
    {
        // Only queues the event; the thread shutdown happens later in update.
        this.commandQueue.Enqueue(new OnDisconnectedQueueEntry {cause = cause});
    }

    public void OnRegionListReceived(RegionHandler regionHandler)
    {
        Debug.Log("[PHOTON] Region list received");
        // The cached summary lets Photon shorten pinging; the result is reported to
        // onPingBestRegionCompleted.
        regionHandler.PingMinimumOfRegions(this.onPingBestRegionCompleted, Settings.Instance.multiplayerBestRegionSummaryCache);
    }

    /// <summary>
    /// Rebuilds bestRegion from the enabled regions. Photon's best region is matched by reference,
    /// so bestRegion stays null if that region is not in the name table.
    /// </summary>
    private void onPingBestRegionCompleted(RegionHandler regionHandler)
    {
        Debug.Log("[PHOTON] Best region found");
        this.bestRegion = null;
        Region photonBestRegion = regionHandler.BestRegion;
        foreach (Region region in regionHandler.EnabledRegions)
        {
            if (!this.regionTokenNameAssoc.TryGetValue(region.Code, out string regionName))
            {
                Debug.Log("[PHOTON] Unknown region: " + region.Code);
                continue;
            }

            AbstractNetworkRegion networkRegion = new PhotonNetworkRegion(regionName, region.Code);
            this.addRegion(networkRegion);

            if (photonBestRegion == region)
                this.bestRegion = networkRegion;
        }

	    // Stores the new ping summary for the next OnRegionListReceived.
	    Settings.Instance.multiplayerBestRegionSummaryCache = regionHandler.SummaryToCache;

        this.commandQueue.Enqueue(new OnConnectedQueueEntry());
    }

    // Not used custom authentication functionality
    public void OnCustomAuthenticationResponse(Dictionary<string, object> data)
    {
        Debug.Log("[PHOTON] on custom authenticator response");
    }

    // Not used custom authentication functionality
    public void OnCustomAuthenticationFailed(string debugMessage)
    {
        Debug.LogWarning("[PHOTON] on custom authentication failed");
    }


    // triggered after connecting to master server
    // used to trigger OnConnectedToRegion because photon does not call a useful callback for that...
    public void OnJoinedLobby()
    {
        // The cloud region can carry a slash suffix. Cutting at the slash turns, for example,
        // "us/abc" into "us", which is then matched against the region codes.
        string region = this.loadBalancingClient.CloudRegion;
        var seperatorIndex = region.IndexOf("/");
        if (seperatorIndex >= 0)
            region = region.Substring(0, seperatorIndex);
        AbstractNetworkRegion connectedRegion = null;
        foreach (AbstractNetworkRegion r in this.getRegions())
        {
            // The cast assumes every registered region is a PhotonNetworkRegion, as
            // onPingBestRegionCompleted adds them.
            if (((PhotonNetworkRegion) r).code == region)
            {
                connectedRegion = r;
                break;
            }
        }

        this.commandQueue.Enqueue(new OnConnectedToRegionQueueEntry {connectedRegion = connectedRegion});
    }

    public void OnLeftLobby()
    {
        Debug.Log("[PHOTON] left lobby");
        this.commandQueue.Enqueue(new OnDisconnectedFromRegionQueueEntry());
    }

    public void OnRoomListUpdate(List<RoomInfo> roomListDelta)
    {
        this.commandQueue.Enqueue(new OnRoomListQueueEntry() {roomListDelta = roomListDelta});
    }

    public void OnLobbyStatisticsUpdate(List<TypedLobbyInfo> lobbyStatistics)
    {
        Debug.Log("[PHOTON] lobby statistics update");
    }

    public void OnFriendListUpdate(List<FriendInfo> friendList)
    {
        Debug.Log("[PHOTON] friend list update");
    }

    // triggered after create room request
    public void OnCreatedRoom()
    {
        Debug.Log("[PHOTON] Game server address: " + loadBalancingClient.GameServerAddress);
        Debug.Log("[PHOTON] Current server address: " + loadBalancingClient.CurrentServerAddress);
        Debug.Log("[PHOTON] created room");
    }

    public void OnCreateRoomFailed(short returnCode, string message)
    {
        Debug.LogWarning("[PHOTON] create room failed (" + returnCode + "): " + message);
        this.commandQueue.Enqueue(new OnRoomCreateFailedEntry {errorCode = returnCode});
    }

    public void OnJoinedRoom()
    {
        Debug.Log("[PHOTON] Game server address: " + loadBalancingClient.GameServerAddress);
        Debug.Log("[PHOTON] Current server address: " + loadBalancingClient.CurrentServerAddress);
        // The first master to join writes its actor number as owner. Later masters find the key
        // already present and leave it alone.
        if (this.getOwnPlayer().isMaster() && !this.loadBalancingClient.CurrentRoom.CustomProperties.ContainsKey(CustomPropertyRoomOwner))
        {
            Room room = this.loadBalancingClient.CurrentRoom;
            Hashtable roomOwnerProperty = new Hashtable();
            roomOwnerProperty.Add(CustomPropertyRoomOwner, this.getOwnPlayer().getID());
            room.SetCustomProperties(roomOwnerProperty);
        }

        // The entry reads CurrentRoom again when it runs, so the room field passed here is not
        // what it uses.
        this.commandQueue.Enqueue(new OnJoinedRoomQueueEntry {room = loadBalancingClient.CurrentRoom});
    }

    public void OnJoinRoomFailed(short returnCode, string message)
    {
        Debug.LogWarning("[PHOTON] joining room failed (" + returnCode + "): " + message);
    }

    public void OnJoinRandomFailed(short returnCode, string message)
    {
        Debug.LogWarning("[PHOTON] joining random room failed (" + returnCode + "): " + message);
    }

    public void OnLeftRoom()
    {
        this.commandQueue.Enqueue(new OnLeftRoomQueueEntry());
    }

    public void OnPlayerEnteredRoom(Player newPlayer)
    {
        this.commandQueue.Enqueue(new OnPlayerJoinedQueueEntry() {photonPlayer = newPlayer});
    }

    public void OnPlayerLeftRoom(Player otherPlayer)
    {
        this.commandQueue.Enqueue(new OnPlayerLeftQueueEntry() {photonPlayer = otherPlayer});
    }

    public void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
    {
        Debug.Log("[PHOTON] room properties updated");
        this.commandQueue.Enqueue(new OnRoomPropertiesChangedEntry());
    }

    public void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps)
    {
        Debug.Log("[PHOTON] player properties updated: " + targetPlayer);
    }

    public void OnMasterClientSwitched(Player newMasterClient)
    {
        Debug.Log("[PHOTON] master switched to: " + newMasterClient);
    }

    public void OnEvent(EventData photonEvent)
    {
        byte eventCode = photonEvent.Code;
        // Codes from 200 upward belong to Photon itself and never carry a game command.
        if (eventCode >= 200)
        {
            return;
        }

        // The payload is the byte array sendCommand passed to OpRaiseEvent. Sender is the
        // originating actor number, which processReceivedCommand receives.
        byte[] commandBytes = (byte[]) photonEvent.CustomData;
        int photonSender = photonEvent.Sender;
        this.commandQueue.Enqueue(new CommandQueueEntry() {commandData = commandBytes, photonSender = photonSender});
    }

    #endregion

    #endregion
}
