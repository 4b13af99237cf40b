/*
 * Tracks which network players currently have each serialized behaviour open, keeping a set of
 * players per behaviour so other code can check whether something is already in use before
 * granting access. Players are added and removed one at a time, or all at once for a single
 * player, and empty sets are dropped so a key exists only while someone holds access. In
 * multiplayer, tick also removes players whose network state has vanished. Access is saved as JSON
 * of behaviour IDs to byte player IDs and rebuilt on load through deferred reference resolution.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MiniJSON;

/**
 * this class registers that a player has started to access a SerializedMonoBehaviour
 * and makes it possible that two players cannot access the same SerializedMonoBehaviour
 * at the same time. In most cases, that will be an inventory
 */
public class AccessManager : SerializedRawObject {

	/// <summary>
	/// Invariant: a key is present only while its set holds at least one player, so key presence
	/// alone means "being accessed".
	/// </summary>
	private Dictionary<SerializedMonoBehaviour, HashSet<AbstractNetworkClient.INetworkPlayer>> handles = new Dictionary<SerializedMonoBehaviour, HashSet<AbstractNetworkClient.INetworkPlayer>>();
	public IReadOnlyDictionary<SerializedMonoBehaviour, HashSet<AbstractNetworkClient.INetworkPlayer>> handlesReadonly {get; private set;}

	public AccessManager() {
		// The read-only wrapper views the same dictionary, so later changes to handles show
		// through it without rebuilding.
		this.handlesReadonly = new ReadOnlyDictionary<SerializedMonoBehaviour, HashSet<AbstractNetworkClient.INetworkPlayer>>(handles);
	}

	/// <summary>
	/// The set is created on the first access; adding a player who already holds access changes
	/// nothing because it is a HashSet.
	/// </summary>
	public void startAccessingBehaviour(SerializedMonoBehaviour serializedMonoBehaviour, AbstractNetworkClient.INetworkPlayer player) {
		HashSet<AbstractNetworkClient.INetworkPlayer> players;
		if (!this.handles.TryGetValue(serializedMonoBehaviour, out players)) {
			players = new HashSet<AbstractNetworkClient.INetworkPlayer>();
			this.handles[serializedMonoBehaviour] = players;
		}
		players.Add(player);
	}

	/// <summary>
	/// Unknown behaviours or players are ignored; removing the last player drops the key so
	/// isBeingAccessed turns false.
	/// </summary>
	public void stopAccessingBehaviour(SerializedMonoBehaviour serializedMonoBehaviour, AbstractNetworkClient.INetworkPlayer player) {
		HashSet<AbstractNetworkClient.INetworkPlayer> players;
		if (this.handles.TryGetValue(serializedMonoBehaviour, out players)) {
			players.Remove(player);
			if (players.Count == 0) {
				this.handles.Remove(serializedMonoBehaviour);
			}
		}
	}

	public bool isBeingAccessed(SerializedMonoBehaviour serializedMonoBehaviour) {
		return this.handles.ContainsKey(serializedMonoBehaviour);
	}

	public bool isBeingAccessedBy(SerializedMonoBehaviour serializedMonoBehaviour, AbstractNetworkClient.INetworkPlayer byPlayer) {
		// The ContainsKey check comes first so the indexer never throws for an untracked
		// behaviour.
		return this.handles.ContainsKey(serializedMonoBehaviour) && this.handles[serializedMonoBehaviour].Contains(byPlayer);
	}

	/** Stops all that player's accesses */
	public void clearPlayerAccesses(AbstractNetworkClient.INetworkPlayer player) {
		// Emptied keys are only collected here and removed after the loop, because a Dictionary
		// cannot be modified while it is being enumerated.
		foreach (var kv in this.handles) {
			if (kv.Value.Contains(player)) {
				kv.Value.Remove(player);
				if (kv.Value.Count == 0) {
					this.deleteBehaviours.Add(kv.Key);
				}
			}
		}

		foreach (var serializedMonoBehaviour in this.deleteBehaviours) {
			this.handles.Remove(serializedMonoBehaviour);
		}
		this.deleteBehaviours.Clear();
	}

	/// <summary>
	/// Scratch collections reused between calls and always cleared after use.
	/// </summary>
	private List<SerializedMonoBehaviour> deleteBehaviours = new List<SerializedMonoBehaviour>();
	private HashSet<AbstractNetworkClient.INetworkPlayer> deletePlayers = new HashSet<AbstractNetworkClient.INetworkPlayer>();

	/// <summary>
	/// Does nothing outside multiplayer mode.
	/// </summary>
	public void tick() {
		if (!CommandController.Instance.isInMultiplayerMode()) {
			return;
		}

		this.cleanupDisconnectedPlayerAccesses();
	}

	/**
	 * goes through all the handles and checks if the accessing players are still available
	 * it's the last safety measure to make sure no sync errors can cause items to be blocked indefinitely
	 */
	private void cleanupDisconnectedPlayerAccesses() {
		var clients = CommandController.Instance.multiplayerController;
		foreach (var accesses in this.handles) {
			foreach (var player in accesses.Value) {
				NetworkState networkState;
				// A player counts as gone when no network state is found for its network ID.
				if (!clients.tryGetStateForNetworkID(player.getID(), out networkState)) {
					this.deletePlayers.Add(player);
				}
			}
		}

		// Cleared after the scan because clearPlayerAccesses removes keys from handles, which
		// would break the enumeration above.
		foreach (var player in this.deletePlayers) {
			this.clearPlayerAccesses(player);
		}

		this.deletePlayers.Clear();
	}

	/// <summary>
	/// Empties state in place, so handlesReadonly remains a valid view of the now empty dictionary.
	/// </summary>
	public void cleanup() {
		this.handles.Clear();
		this.deleteBehaviours.Clear();
		this.deletePlayers.Clear();
	}

	/// <summary>
	/// In multiplayer, each behaviour ID maps to the byte player IDs of its holders; players
	/// without a network state are logged and left out, and behaviours left with no IDs are
	/// omitted.
	/// </summary>
	public override void serialize(SerializationContext context, Dictionary<string, object> values) {
		base.serialize(context, values);
		if (context.isContext(SerializationContext.Context.Multiplayer)) {
			var handlesDict = new Dictionary<string, List<byte>>();
			foreach (var kv in this.handles) {
				var playerIds = new List<byte>();
				foreach (var networkPlayer in kv.Value) {
					NetworkState state;
					if (CommandController.Instance.multiplayerController.tryGetStateForNetworkID(networkPlayer.getID(), out state)) {
						playerIds.Add(state.playerID);
					} else {
						UnityEngine.Debug.LogError("Failed to get network state for network player #" + networkPlayer.getID());
					}
				}

				if (playerIds.Count > 0) {
					handlesDict[kv.Key.getId()] = playerIds;
				}
			}
			values.Add("handles", Json.Serialize(handlesDict));
		}
	}

	public override void deserialize(SerializationContext context, Dictionary<string, object> values) {
		base.deserialize(context, values);
		object handlesObj;
		if (context.isContext(SerializationContext.Context.Multiplayer) && values.TryGetValue("handles", out handlesObj)) {
			// MiniJSON returns objects as Dictionary<string, object>, arrays as List<object> and
			// integers as long, which the casts below depend on.
			var handlesDict = (Dictionary<string, object>) Json.Deserialize((string) handlesObj);

			foreach (var handleEntryObj in handlesDict) {
				Deserializer.Instance.addResolveReferenceHandler(
					new Deserializer.ResolveReference(() => {
						// The behaviour is looked up inside a resolve handler instead of
						// immediately; an ID that resolves to null drops the whole entry.
						var serializedMonoBehaviour = Deserializer.Instance.resolveReference<SerializedMonoBehaviour>(handleEntryObj.Key);

						if (serializedMonoBehaviour == null) {
							return;
						}

						var playersSet = new HashSet<AbstractNetworkClient.INetworkPlayer>();
						foreach (var playerIdObj in (List<object>) handleEntryObj.Value) {
							// JSON numbers come back as long, so 3 is read as long 3 and narrowed
							// to byte 3.
							var playerId = (byte) (long) playerIdObj;
						
							NetworkState state;
							if (!CommandController.Instance.multiplayerController.tryGetStateForPlayerID(playerId, out state)) {
								UnityEngine.Debug.LogError("Could not find player #" + playerId + " that accesses " + serializedMonoBehaviour);
								continue;
							}

							playersSet.Add(state.player);
						}
					
						// Only non-empty sets are stored, replacing any existing set for that
						// behaviour, and the kill hook later removes the entry.
						if (playersSet.Count > 0) {
							this.handles[serializedMonoBehaviour] = playersSet;
							serializedMonoBehaviour.OnKilled += this.onSerializedMonoBehaviourKilled;
						}
					})
				);
			}
		}
	}

	/// <summary>
	/// Unsubscribes before removing so the handler is not left attached to the dead behaviour.
	/// </summary>
	private void onSerializedMonoBehaviourKilled(SerializedMonoBehaviour smb) {
		smb.OnKilled -= this.onSerializedMonoBehaviourKilled;
		this.handles.Remove(smb);
	}

}
