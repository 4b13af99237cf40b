// Stand-in for the relay server: rooms live in this process, shared by every client in it. The
// first client in a room is its master; each answer is posted to the inbox of the client it
// concerns, under one lock, so every client sees the events of a room in the order they happened.
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    internal static class Relay
    {
        internal class Game
        {
            public string Name;
            public byte MaxPlayers;
            public bool IsOpen = true;
            public string[] LobbyKeys;
            public Hashtable Properties;
            public int LastActor;
            public int Master;
            public SortedDictionary<int, LoadBalancingClient> Members = new SortedDictionary<int, LoadBalancingClient>();
        }

        private static readonly object gate = new object();
        private static readonly Dictionary<string, Game> games = new Dictionary<string, Game>();
        private static readonly List<LoadBalancingClient> lobby = new List<LoadBalancingClient>();

        private static Hashtable Copy(Hashtable from, string[] keys = null)
        {
            Hashtable to = new Hashtable();
            if (from != null)
            {
                foreach (KeyValuePair<object, object> entry in from)
                {
                    if (keys == null || keys.Contains(entry.Key))
                    {
                        to[entry.Key] = entry.Value;
                    }
                }
            }

            return to;
        }

        public static void JoinLobby(LoadBalancingClient client)
        {
            lock (gate)
            {
                if (!lobby.Contains(client))
                {
                    lobby.Add(client);
                }

                List<RoomInfo> rooms = games.Values.Select(game => Listing(game, false)).ToList();
                client.Post(() =>
                {
                    client.Call("OnJoinedLobby");
                    client.Call("OnRoomListUpdate", rooms);
                });
            }
        }

        public static void Create(LoadBalancingClient client, EnterRoomParams enterRoomParams)
        {
            lock (gate)
            {
                string name = enterRoomParams.RoomName ?? System.Guid.NewGuid().ToString();
                if (client.game != null || games.ContainsKey(name))
                {
                    client.Post(() => client.Call("OnCreateRoomFailed", ErrorCode.GameIdAlreadyExists, "A room named '" + name + "' exists already."));
                    return;
                }

                RoomOptions options = enterRoomParams.RoomOptions ?? new RoomOptions();
                // A new room always starts open and is always listed in the lobby, whatever the
                // options say. Photon instead takes the starting state from RoomOptions.IsOpen and
                // IsVisible, and lists no room marked invisible.
                Game game = new Game
                {
                    Name = name,
                    MaxPlayers = options.MaxPlayers,
                    LobbyKeys = options.CustomRoomPropertiesForLobby ?? new string[0],
                    Properties = Copy(options.CustomRoomProperties),
                };
                games[name] = game;
                Enter(client, game, true);
            }
        }

        public static void Join(LoadBalancingClient client, string name)
        {
            lock (gate)
            {
                games.TryGetValue(name ?? "", out Game game);
                short error = game == null ? ErrorCode.GameDoesNotExist
                    : !game.IsOpen ? ErrorCode.GameClosed
                    : game.MaxPlayers > 0 && game.Members.Count >= game.MaxPlayers ? ErrorCode.GameFull
                    : (short)0;
                if (error != 0 || client.game != null)
                {
                    client.Post(() => client.Call("OnJoinRoomFailed", error, "Cannot join room '" + name + "'."));
                    return;
                }

                Enter(client, game, false);
            }
        }

        private static void Enter(LoadBalancingClient client, Game game, bool created)
        {
            lobby.Remove(client);
            int actor = ++game.LastActor;
            if (game.Members.Count == 0)
            {
                game.Master = actor;
            }

            foreach (LoadBalancingClient other in game.Members.Values)
            {
                other.Post(() =>
                {
                    Room view = other.CurrentRoom;
                    if (view?.game == game)
                    {
                        Player player = new Player(actor, view);
                        view.Players[actor] = player;
                        other.Call("OnPlayerEnteredRoom", player);
                    }
                });
            }

            game.Members[actor] = client;
            client.game = game;
            client.actor = actor;

            Room room = new Room
            {
                client = client,
                game = game,
                Name = game.Name,
                MaxPlayers = game.MaxPlayers,
                CustomProperties = Copy(game.Properties),
                masterClientId = game.Master,
            };
            room.IsOpen = game.IsOpen;
            int[] actors = game.Members.Keys.ToArray();
            client.Post(() =>
            {
                client.LocalPlayer.ActorNumber = actor;
                client.LocalPlayer.room = room;
                foreach (int a in actors)
                {
                    room.Players[a] = a == actor ? client.LocalPlayer : new Player(a, room);
                }

                room.PlayerCount = actors.Length;
                client.CurrentRoom = room;
                if (created)
                {
                    client.Call("OnCreatedRoom");
                }

                client.Call("OnJoinedRoom");
            });
            UpdateLobby(game, false);
        }

        public static bool Leave(LoadBalancingClient client)
        {
            lock (gate)
            {
                if (client.game == null)
                {
                    return false;
                }

                Drop(client);
                client.Post(() =>
                {
                    client.CurrentRoom = null;
                    client.LocalPlayer.room = null;
                    client.Call("OnLeftRoom");
                    client.Call("OnConnectedToMaster");
                });
                return true;
            }
        }

        /// <summary>Takes the client out of the lobby and out of its room; the others are told.</summary>
        public static void Drop(LoadBalancingClient client)
        {
            lock (gate)
            {
                lobby.Remove(client);
                Game game = client.game;
                if (game == null)
                {
                    return;
                }

                int actor = client.actor;
                game.Members.Remove(actor);
                client.game = null;
                if (game.Members.Count == 0)
                {
                    // The room goes as soon as its last member does. Photon keeps an empty room
                    // for the RoomOptions.EmptyRoomTtl it was created with.
                    games.Remove(game.Name);
                    UpdateLobby(game, true);
                    return;
                }

                bool masterLeft = game.Master == actor;
                if (masterLeft)
                {
                    game.Master = game.Members.Keys.First();
                }

                int master = game.Master;
                foreach (LoadBalancingClient other in game.Members.Values)
                {
                    other.Post(() =>
                    {
                        Room view = other.CurrentRoom;
                        if (view?.game != game || !view.Players.TryGetValue(actor, out Player player))
                        {
                            return;
                        }

                        view.Players.Remove(actor);
                        view.masterClientId = master;
                        other.Call("OnPlayerLeftRoom", player);
                        if (masterLeft)
                        {
                            other.Call("OnMasterClientSwitched", view.GetPlayer(master));
                        }
                    });
                }

                UpdateLobby(game, false);
            }
        }

        public static bool RaiseEvent(LoadBalancingClient client, byte code, object content, RaiseEventOptions options)
        {
            lock (gate)
            {
                Game game = client.game;
                if (game == null)
                {
                    return false;
                }

                int sender = client.actor;
                // Only TargetActors picks receivers here; without it, every other member gets the
                // event. Photon also honours the receiver group, where All includes the sender and
                // MasterClient reaches only the master. Photon can also cache an event for players
                // who join later, which never happens here.
                IEnumerable<int> receivers = options?.TargetActors ?? game.Members.Keys.Where(a => a != sender);
                foreach (int receiver in receivers.ToArray())
                {
                    if (game.Members.TryGetValue(receiver, out LoadBalancingClient other))
                    {
                        EventData eventData = new EventData { Code = code, CustomData = content, Sender = sender };
                        other.Post(() =>
                        {
                            if (other.CurrentRoom?.game == game)
                            {
                                other.Call("OnEvent", eventData);
                            }
                        });
                    }
                }

                return true;
            }
        }

        public static bool SetProperties(LoadBalancingClient client, Hashtable changed)
        {
            lock (gate)
            {
                Game game = client?.game;
                if (game == null)
                {
                    return false;
                }

                foreach (KeyValuePair<object, object> entry in changed)
                {
                    game.Properties[entry.Key] = entry.Value;
                }

                foreach (LoadBalancingClient other in game.Members.Values)
                {
                    Hashtable update = Copy(changed);
                    other.Post(() =>
                    {
                        Room view = other.CurrentRoom;
                        if (view?.game == game)
                        {
                            foreach (KeyValuePair<object, object> entry in update)
                            {
                                view.CustomProperties[entry.Key] = entry.Value;
                            }

                            other.Call("OnRoomPropertiesUpdate", update);
                        }
                    });
                }

                if (changed.Keys.Any(key => game.LobbyKeys.Contains(key)))
                {
                    UpdateLobby(game, false);
                }

                return true;
            }
        }

        public static void SetOpen(LoadBalancingClient client, bool open)
        {
            lock (gate)
            {
                Game game = client?.game;
                if (game == null || game.IsOpen == open)
                {
                    return;
                }

                // Only lobby clients hear of this change, and the Room objects of members keep
                // their old IsOpen. Photon passes the new state to every client in the room.
                game.IsOpen = open;
                UpdateLobby(game, false);
            }
        }

        private static RoomInfo Listing(Game game, bool removed) => new RoomInfo
        {
            Name = game.Name,
            PlayerCount = game.Members.Count,
            MaxPlayers = game.MaxPlayers,
            IsOpen = game.IsOpen,
            RemovedFromList = removed,
            CustomProperties = Copy(game.Properties, game.LobbyKeys),
        };

        private static void UpdateLobby(Game game, bool removed)
        {
            foreach (LoadBalancingClient client in lobby)
            {
                List<RoomInfo> update = new List<RoomInfo> { Listing(game, removed) };
                client.Post(() => client.Call("OnRoomListUpdate", update));
            }
        }
    }
}
