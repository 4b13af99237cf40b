/*
 * Network client for replays, with no real connection. Initialization and connecting always
 * succeed. The constructor creates a single room and a local player that has the given connection
 * id and master flag. Commands are never transmitted: non-replay commands are counted and handed
 * to onSendNonReplayCommand, and replay commands are dropped. start raises the connected and
 * joined-room events, and the trigger methods raise player joined and left events.
 */
using UnityEngine;
using System.Collections.Generic;

#nullable enable

public class ReplayNetworkClient : AbstractNetworkClient {
	public delegate void OnSendNonReplayCommandHandler(AbstractCommand command, INetworkPlayer? networkPlayer = null);

    public event OnSendNonReplayCommandHandler? onSendNonReplayCommand;
    /// <summary>
    /// Counts only non-replay commands, from both the reliable and the unreliable send path.
    /// </summary>
    public int newCommandCount { get; private set; } = 0;

    AbstractNetworkRoom replayRoom;
    ReplayNetworkPlayer replayPlayer;

    List<INetworkPlayer> players = new List<INetworkPlayer>();
    /// <summary>
    /// addPlayer always appends to players but overwrites the entry here, so a repeated ID keeps
    /// one map entry and two list entries.
    /// </summary>
    Dictionary<int, INetworkPlayer> idPlayerAssoc = new Dictionary<int, INetworkPlayer>();

    public ReplayNetworkClient(ICommandSerializer serializer, bool isMaster, int connectionId) : base(serializer) {
        // Uses empty name and description and a capacity of 100.
        createRoom(string.Empty, string.Empty, 100, out this.replayRoom);
        addRoom(this.replayRoom);

        this.replayPlayer = new ReplayNetworkPlayer(connectionId, isMaster);
        this.addPlayer(this.replayPlayer);
    }

    public void start() {
        // The connected event, with a null region, is raised before the joined-room event.
        this.triggerOnConnectedToRegionEvent(null);
        triggerOnJoinedRoom(this.replayRoom);
    }

    public void addPlayer(ReplayNetworkPlayer player) {
        this.players.Add(player);
        this.idPlayerAssoc[player.getID()] = player;
    }

    public override INetworkPlayer getOwnPlayer() {
        return replayPlayer;
    }

    public override INetworkPlayer getPlayer(int playerID) {
        // An unknown ID gets a new non-master player that is not stored, so repeated calls return
        // different objects.
        if(!this.idPlayerAssoc.TryGetValue(playerID, out var networkPlayer)) {
            networkPlayer = new ReplayNetworkPlayer(playerID, false);
        }
        return networkPlayer;
    }

    public override List<INetworkPlayer> getPlayers() {
        return players;
    }

    /// <summary>
    /// The own player is reported as master whatever its master flag says.
    /// </summary>
    public override INetworkPlayer getMasterPlayer() {
        return replayPlayer;
    }

    public override void sendCommand(AbstractCommand command, INetworkPlayer? toPlayer = null) {
        if (!command.isReplayCommand) {
            this.onSendNonReplayCommand?.Invoke(command, toPlayer);
            this.newCommandCount++;
        }
    }

    /// <summary>
    /// Behaves exactly like sendCommand; this client makes no distinction for unreliable sends.
    /// </summary>
    public override void sendCommandUnreliable(AbstractCommand command, INetworkPlayer? toPlayer = null) {
        if (!command.isReplayCommand) {
            this.onSendNonReplayCommand?.Invoke(command, toPlayer);
            this.newCommandCount++;
        }
    }

    public override void markCurrentRoomClosed() { }

    public override AbstractNetworkRoom getCurrentRoom() {
        return this.replayRoom;
    }

    public override bool initializeConnection() {
        return true;
    }

    protected override bool connectImplementation(AbstractNetworkRegion region) {
        return true;
    }

    public override void disconnectImplementation() { }

    public override void update() { 
        // we could implement playback speed here, but it would probably interfere with multiplayer
    }

    public override void setGameRunning() {
        this.getCurrentRoom().setIsRunning(true);
    }

    protected override bool createRoomImplementation(
        string roomName,
        string description,
        byte max,
        string[] requiredDLC,
        string[] requiredModIds,
        string[] requiredModNames,
        string[] requiredModVersionIds,
        string[] requiredModVersionNames, 
        out AbstractNetworkRoom networkRoom,
        byte[] passwordHash = null
    ) {
        // Every creation argument, including capacity and password hash, is ignored.
        networkRoom = new ReplayRoom(nameof(ReplayRoom));
        return true;
    }
    
    protected override void joinRoomImplementation(AbstractNetworkRoom networkRoom) { }

    public override void leaveRoom() { }

    public override int getRoundTripTime() {
        return 0;
    }

    private class ReplayRoom : AbstractNetworkRoom {
        public ReplayRoom(string name) : base(name, string.Empty, null) {}

        /// <summary>
        /// Every player counts as the room's creator.
        /// </summary>
        public override bool isCreator(INetworkPlayer player) {
            return true;
        }
    }

    public class ReplayNetworkPlayer : INetworkPlayer {
        private int id;
        private bool master;

        public ReplayNetworkPlayer(int id, bool master) {
            this.id = id;
            this.master = master;
        }

        public int getID() {
            return this.id;
        }

        public bool isMaster() {
            return this.master;
        }

        public void setIsMaster(bool isMaster) {
            this.master = isMaster;
        }
    }

    public void triggerReplayPlayerLeft(int connectionID) {
        // A new object is built for the event; the player stays in players and idPlayerAssoc.
        triggerOnPlayerLeft(new ReplayNetworkPlayer(connectionID, false));
    }

    public void triggerReplayPlayerJoined(int connectionID, bool isMaster) {
        // A known ID has its master flag changed in place, and an unknown one is registered. The
        // joined event is raised in both cases.
        if(this.idPlayerAssoc.TryGetValue(connectionID, out var networkPlayer)) {
            ((ReplayNetworkPlayer) networkPlayer).setIsMaster(isMaster);
        } else {
            networkPlayer = new ReplayNetworkPlayer(connectionID, isMaster);
            this.addPlayer((ReplayNetworkPlayer) networkPlayer);
        }

        triggerOnPlayerJoined(networkPlayer);
    }
}
