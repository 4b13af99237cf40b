/*
 * Recorded network traffic for replays: a header with the recording side's host flag and
 * connection id, plus raw message bytes tagged with the sender's connection and unscaled time, all
 * with protobuf field numbers.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

public class ReplayCommands : ScriptableObject {
	[Serializable, ProtoContract]
	public class Header {
		[ProtoMember(1)]
		public bool isHost;
		[ProtoMember(2)]
		public int connectionId;
	}

	[Serializable, ProtoContract]
	public struct NetworkMessage {
		[ProtoMember(1)]
		public int connectionId;
		[ProtoMember(2)]
		public float unscaledTime;
		[ProtoMember(3)]
		public byte[] message;
	}

	public Header header;
	public List<NetworkMessage> messages = new List<NetworkMessage>();
}
