// Stand-in for the relay library's transport layer: the few data types that the multiplayer
// client passes around. Nothing here opens a socket.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public enum ConnectionProtocol
    {
        Udp,
    }

    /// <summary>Room and player properties, keyed by any object.</summary>
    public class Hashtable : Dictionary<object, object>
    {
    }

    /// <summary>One event raised in a room, as it reaches a receiver.</summary>
    public class EventData
    {
        public byte Code;
        public object CustomData;
        public int Sender;
    }

    public class OperationResponse
    {
    }

    /// <summary>Delivery options; in one process every event arrives, in order, either way.</summary>
    public struct SendOptions
    {
        public bool Reliability;

        public static readonly SendOptions SendReliable = new SendOptions { Reliability = true };
        public static readonly SendOptions SendUnreliable = new SendOptions { Reliability = false };
    }
}
