// Stand-in for the relay library's client side (the types that the game's Photon.Realtime folder
// uses but does not hold). The relay lives in this process (see Relay.cs): no address is called.
using System;
using System.Collections.Generic;
using System.Reflection;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    public interface IConnectionCallbacks
    {
        void OnConnected();
        void OnConnectedToMaster();
        // OnDisconnected(DisconnectCause) is called by name too: DisconnectCause belongs to the game.
        void OnRegionListReceived(RegionHandler regionHandler);
        void OnCustomAuthenticationResponse(Dictionary<string, object> data);
        void OnCustomAuthenticationFailed(string debugMessage);
    }

    public interface IMatchmakingCallbacks
    {
        void OnFriendListUpdate(List<FriendInfo> friendList);
        void OnCreatedRoom();
        void OnCreateRoomFailed(short returnCode, string message);
        void OnJoinedRoom();
        void OnJoinRoomFailed(short returnCode, string message);
        void OnJoinRandomFailed(short returnCode, string message);
        void OnLeftRoom();
    }

    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnPlayerLeftRoom(Player otherPlayer);
        void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged);
        void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps);
        void OnMasterClientSwitched(Player newMasterClient);
    }

    public class ErrorInfo { }
    public class FriendInfo { }

    public class TypedLobby
    {
        public static readonly TypedLobby Default = new TypedLobby();
    }

    public class TypedLobbyInfo : TypedLobby { }

    public static class ErrorCode
    {
        public const short GameIdAlreadyExists = 1;
        public const short GameFull = 2;
        public const short GameClosed = 3;
        public const short GameDoesNotExist = 4;
    }

    public class RoomOptions
    {
        public byte MaxPlayers;
        public Hashtable CustomRoomProperties;
        public string[] CustomRoomPropertiesForLobby;
    }

    public class EnterRoomParams
    {
        public string RoomName;
        public RoomOptions RoomOptions;
    }

    public class RaiseEventOptions
    {
        public static readonly RaiseEventOptions Default = new RaiseEventOptions();

        /// <summary>Receivers by actor number; null sends to every other player in the room.</summary>
        public int[] TargetActors;
    }

    public class Region
    {
        public string Code { get; internal set; }
    }

    /// <summary>The relay's regions: one, in this process, which is also the best.</summary>
    public class RegionHandler
    {
        /// <summary>
        /// Fixed, whatever region the client asks for; Photon's handler fills its regions from the
        /// list the name server sends.
        /// </summary>
        public Region BestRegion { get; } = new Region { Code = "eu" };

        public List<Region> EnabledRegions => new List<Region> { BestRegion };

        public string SummaryToCache => BestRegion.Code;

        public bool PingMinimumOfRegions(Action<RegionHandler> onCompleteCallback, string previousSummary)
        {
            // Calls back at once, on the caller's thread, without pinging and without reading
            // previousSummary, where Photon pings the regions and calls back later.
            onCompleteCallback(this);
            return true;
        }
    }

    public class LoadBalancingPeer
    {
        /// <summary>
        /// Always 0, as nothing crosses a network; Photon's peer reports the measured round trip in
        /// milliseconds.
        /// </summary>
        public int RoundTripTime => 0;
    }

    public class Player
    {
        internal Room room;

        internal Player(int actorNumber, Room room)
        {
            ActorNumber = actorNumber;
            this.room = room;
        }

        public int ActorNumber { get; internal set; }

        public bool IsMasterClient => room != null && room.masterClientId == ActorNumber;

        public override string ToString() => "#" + ActorNumber;
    }

    /// <summary>A room as the lobby lists it: only the properties named for the lobby show.</summary>
    public class RoomInfo
    {
        public string Name { get; internal set; }
        public int PlayerCount { get; internal set; }
        public byte MaxPlayers { get; internal set; }
        public bool IsOpen { get; internal set; }
        public bool RemovedFromList { get; internal set; }
        public Hashtable CustomProperties { get; internal set; } = new Hashtable();
    }

    /// <summary>The room a client is in, as that client sees it.</summary>
    public class Room : RoomInfo
    {
        internal LoadBalancingClient client;
        internal Relay.Game game;

        public int masterClientId;

        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();

        public new bool IsOpen
        {
            get => base.IsOpen;
            set
            {
                base.IsOpen = value;
                Relay.SetOpen(client, value);
            }
        }

        public Player GetPlayer(int id) => Players.TryGetValue(id, out Player player) ? player : null;

        public bool SetCustomProperties(Hashtable propertiesToSet) => Relay.SetProperties(client, propertiesToSet);
    }

    /// <summary>
    /// A client of the in-process relay. Operations go to the relay at once; what the relay answers
    /// waits in this client's inbox and reaches the callback targets, in order, during Service().
    /// </summary>
    public class LoadBalancingClient
    {
        private const string address = "in-process";
        private readonly List<object> callbackTargets = new List<object>();
        private readonly System.Collections.Concurrent.ConcurrentQueue<Action> inbox = new System.Collections.Concurrent.ConcurrentQueue<Action>();
        private bool connected;

        // Kept by the relay, under its lock.
        internal Relay.Game game;
        internal int actor;

        public LoadBalancingClient(ConnectionProtocol protocol)
        {
            // protocol is not read and no transport is opened.
            LocalPlayer = new Player(-1, null);
        }

        public string AppId { get; set; }
        public string AppVersion { get; set; }
        public string CloudRegion { get; private set; }
        public string MasterServerAddress => address;
        public string GameServerAddress => address;
        public string CurrentServerAddress => address;
        public LoadBalancingPeer LoadBalancingPeer { get; } = new LoadBalancingPeer();
        public Player LocalPlayer { get; }
        public Room CurrentRoom { get; internal set; }

        public void AddCallbackTarget(object target)
        {
            lock (callbackTargets)
            {
                callbackTargets.Add(target);
            }
        }

        public void RemoveCallbackTarget(object target)
        {
            lock (callbackTargets)
            {
                callbackTargets.Remove(target);
            }
        }

        public bool ConnectToNameServer()
        {
            connected = true;
            Post(() =>
            {
                Call("OnConnected");
                Call("OnRegionListReceived", new RegionHandler());
            });
            return true;
        }

        public bool ConnectToRegionMaster(string region)
        {
            connected = true;
            Relay.Drop(this);
            CloudRegion = region;
            Post(() =>
            {
                Call("OnConnected");
                Call("OnConnectedToMaster");
            });
            return true;
        }

        public void Disconnect()
        {
            if (!connected)
            {
                return;
            }

            connected = false;
            Relay.Drop(this);
            // DisconnectCause.DisconnectByClientLogic
            Post(() => Call("OnDisconnected", 13));
        }

        public void Service()
        {
            while (inbox.TryDequeue(out Action action))
            {
                action();
            }
        }

        public bool OpJoinLobby(TypedLobby lobby)
        {
            // The lobby argument is not passed on to the relay, so typed lobbies make no
            // difference here.
            Relay.JoinLobby(this);
            return true;
        }

        public bool OpCreateRoom(EnterRoomParams enterRoomParams)
        {
            Relay.Create(this, enterRoomParams);
            return true;
        }

        public bool OpJoinRoom(EnterRoomParams enterRoomParams)
        {
            Relay.Join(this, enterRoomParams.RoomName);
            return true;
        }

        /// <summary>
        /// becomeInactive is not read.
        /// </summary>
        public bool OpLeaveRoom(bool becomeInactive) => Relay.Leave(this);

        public bool OpRaiseEvent(byte eventCode, object customEventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions) =>
            Relay.RaiseEvent(this, eventCode, customEventContent, raiseEventOptions);

        internal void Post(Action action) => inbox.Enqueue(action);

        /// <summary>
        /// Calls the named callback on every target that has it. By name, because some of the
        /// callback interfaces (and DisconnectCause) belong to the game, not to this library.
        /// </summary>
        internal void Call(string name, params object[] args)
        {
            object[] targets;
            lock (callbackTargets)
            {
                targets = callbackTargets.ToArray();
            }

            foreach (object target in targets)
            {
                // Any target with a public method of this name is called, whether or not it
                // implements a callback interface, unlike Photon, which dispatches through the
                // interfaces a target implements.
                MethodInfo method = target.GetType().GetMethod(name);
                if (method == null)
                {
                    continue;
                }

                ParameterInfo[] parameters = method.GetParameters();
                object[] values = (object[])args.Clone();
                for (int i = 0; i < values.Length; i++)
                {
                    if (parameters[i].ParameterType.IsEnum)
                    {
                        values[i] = Enum.ToObject(parameters[i].ParameterType, values[i]);
                    }
                }

                method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, values, null);
            }
        }
    }
}
