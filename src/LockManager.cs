using UnityEngine;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Collections.ObjectModel;

/// <summary> Implements per-SerializedMonoBehaviour user exclusions to prevent 
/// two users 
/// from editing the same item is forbidden. </summary>
public class LockManager : SerializedRawObject
{
  /// <summary>
  /// Read-only view over locks. It tracks changes to locks without copying it.
  /// </summary>
  public IReadOnlyDictionary<SerializedMonoBehaviour, AbstractNetworkClient.INetworkPlayer> locksReadonly { get; private set; }
  private Dictionary<SerializedMonoBehaviour, AbstractNetworkClient.INetworkPlayer> locks = new Dictionary<SerializedMonoBehaviour, AbstractNetworkClient.INetworkPlayer>();

  /// <summary> Temporarily stores smbs that killed themselves so they can be unlocked </summary>
  private List<SerializedMonoBehaviour> deleteBehaviours = new List<SerializedMonoBehaviour>();

  public LockManager()
  {
    this.locksReadonly = new ReadOnlyDictionary<SerializedMonoBehaviour, AbstractNetworkClient.INetworkPlayer>(this.locks);
  }

  /// <summary> Try to lock the SerializedMonoBehaviour. If already locked, returns false and lockedByPlayer is set to the actual 
  /// lock holder. </summary>
  public bool tryLockBehaviour(SerializedMonoBehaviour serializedMonoBehaviour, AbstractNetworkClient.INetworkPlayer player, out AbstractNetworkClient.INetworkPlayer lockedByPlayer,
    OnBehaviourLockedHandler onBehaviourLocked = null, OnBehaviourLockFailedHandler onBehaviourLockFailed = null)
  {
    if (this.locks.TryGetValue(serializedMonoBehaviour, out lockedByPlayer))
    {
      if (lockedByPlayer == player)
      {
        Debug.Log("[Lock manager] Locked " + serializedMonoBehaviour + " for player " + player.getID() + " (was already locked)");
        onBehaviourLocked?.Invoke(serializedMonoBehaviour, player);
        this.onBehaviourLocked?.Invoke(serializedMonoBehaviour, player);
        return true;
      }
      else
      {
        Debug.Log("[Lock manager] Failed locking " + serializedMonoBehaviour + " for player " + player.getID());
        onBehaviourLockFailed?.Invoke(serializedMonoBehaviour, lockedByPlayer);
        this.onBehaviourLockFailed?.Invoke(serializedMonoBehaviour, lockedByPlayer);
        return false;
      }
    }
    else
    {
      // Subscribing here and unsubscribing on every removal path keeps exactly one OnKilled
      // handler per locked behaviour.
      serializedMonoBehaviour.OnKilled += onSerializedMonoBehaviourKilled;
      this.locks[serializedMonoBehaviour] = player;
      Debug.Log("[Lock manager] Locked " + serializedMonoBehaviour + " for player " + player.getID());
      onBehaviourLocked?.Invoke(serializedMonoBehaviour, player);
      this.onBehaviourLocked?.Invoke(serializedMonoBehaviour, player);
      return true;
    }
  }

  /// <summary> Try to unlock the SerializedMonoBehaviour. Returns false if someone else holds the lock, unless there is no lock yet </summary>
  public bool tryUnlockBehaviour(SerializedMonoBehaviour serializedMonoBehaviour, AbstractNetworkClient.INetworkPlayer player, out AbstractNetworkClient.INetworkPlayer lockedByPlayer)
  {
    if (!this.locks.TryGetValue(serializedMonoBehaviour, out lockedByPlayer))
    {
      Debug.Log("[Lock manager] Unlocked (was not locked) " + serializedMonoBehaviour + " for player " + player.getID());
      this.onBehaviourUnlocked?.Invoke(serializedMonoBehaviour, player);
      return true;
    }
    if (lockedByPlayer != player)
    {
      Debug.Log("[Lock manager] Failed unlocking " + serializedMonoBehaviour + " for player " + player.getID());
      this.onBehaviourUnlockFailed?.Invoke(serializedMonoBehaviour, lockedByPlayer);
      return false;
    }
    // Unsubscribe before removing the entry so a behaviour killed later does not call back into
    // this manager.
    serializedMonoBehaviour.OnKilled -= onSerializedMonoBehaviourKilled;
    this.locks.Remove(serializedMonoBehaviour);
    Debug.Log("[Lock manager] Unlocked " + serializedMonoBehaviour + " for player " + player.getID());
    this.onBehaviourUnlocked?.Invoke(serializedMonoBehaviour, player);
    return true;
  }

  /// <summary> Query whether the current client is the lock holder of the given serializedMonoBehaviour </summary>
  public bool isLockedByCurrentPlayer(SerializedMonoBehaviour serializedMonoBehaviour)
  {
    AbstractNetworkClient.INetworkPlayer lockedByPlayer;
    // This needs a multiplayer controller and network client to be present, even when the
    // behaviour is not locked.
    return this.isLocked(serializedMonoBehaviour, out lockedByPlayer) && lockedByPlayer == CommandController.Instance.multiplayerController.networkClient.getOwnPlayer();
  }

  /// <summary> Query whether the given serializedMonoBehaviour is locked by any player and set the lockedByPlayer out parameter </summary>
  public bool isLocked(SerializedMonoBehaviour serializedMonoBehaviour, out AbstractNetworkClient.INetworkPlayer lockedByPlayer)
  {
    return this.locks.TryGetValue(serializedMonoBehaviour, out lockedByPlayer);
  }

  /// <summary> Clears all locks for the given player </summary>
  public void clearPlayerLocks(AbstractNetworkClient.INetworkPlayer player)
  {
    // Collect all behaviours to remove
    foreach(KeyValuePair<SerializedMonoBehaviour, AbstractNetworkClient.INetworkPlayer> lockEntry in this.locks)
    {
      if(lockEntry.Value == player)
      {
        this.deleteBehaviours.Add(lockEntry.Key);
      }
    }

    // Unlock all associated behaviours
    foreach(SerializedMonoBehaviour behaviour in this.deleteBehaviours)
    {
      behaviour.OnKilled -= onSerializedMonoBehaviourKilled;
      this.locks.Remove(behaviour);
      // This fires once for each released behaviour. onBehaviourUnlockFailed is never raised on
      // this path.
      this.onBehaviourUnlocked?.Invoke(behaviour, player);
    }
    this.deleteBehaviours.Clear();
  }

  /// <summary> Tick the lock manager each frame. In multiplayer mode it
  /// checks whether players have been disconnected and cleans up locks accordingly </summary>
  public void tick()
  {
    // Skip in non-multiplayer mode
    if(!CommandController.Instance.isInMultiplayerMode()) { return; }
    this.cleanupDisconnectedPlayerLocks();
  }

  private void cleanupDisconnectedPlayerLocks()
  {
    MultiplayerController controller = CommandController.Instance.multiplayerController;

    // Collect all behaviours to remove
    foreach(KeyValuePair<SerializedMonoBehaviour, AbstractNetworkClient.INetworkPlayer> lockEntry in this.locks)
    {
      NetworkState state;
      // A lock holder with no network state is treated as disconnected, and its lock is released.
      if(!controller.tryGetStateForNetworkID(lockEntry.Value.getID(), out state))
      {
        this.deleteBehaviours.Add(lockEntry.Key);
      }
    }

    // Unlock all associated behaviours
    foreach(SerializedMonoBehaviour behaviour in this.deleteBehaviours)
    {
      behaviour.OnKilled -= onSerializedMonoBehaviourKilled;
      // The holder is read before Remove so the event can report who lost the lock.
      AbstractNetworkClient.INetworkPlayer player = this.locks[behaviour];
      this.locks.Remove(behaviour);
      this.onBehaviourUnlocked?.Invoke(behaviour, player);
    }
    this.deleteBehaviours.Clear();
  }

  public void cleanup()
  {
    this.locks.Clear();
    this.deleteBehaviours.Clear();
  }

  public override void serialize(SerializationContext context, Dictionary<string, object> values)
  {
    base.serialize(context, values);

    // Locks are written only for multiplayer contexts, as a map from behaviour id to player id.
    if(context.isContext(SerializationContext.Context.Multiplayer))
    {
      Dictionary<string, int> locksMap = new Dictionary<string, int>();
      foreach(KeyValuePair<SerializedMonoBehaviour, AbstractNetworkClient.INetworkPlayer> entry in this.locks)
      {
        NetworkState state;
        if(CommandController.Instance.multiplayerController.tryGetStateForNetworkID(entry.Value.getID(), out state))
        {
          // The lock is stored by player id rather than network id, because deserialize looks it
          // up with tryGetStateForPlayerID.
          locksMap[entry.Key.getId()] = state.playerID; // Dictionary is directly serializable this way since it has json-serializable key + values
        }
        else
        {
          // A holder without state is left out of the saved map, so that lock is lost on load.
          Debug.LogError("Failed to get network state for network player #" + entry.Value.getID());
        }
      }
      values.Add("locks", Serializer.serializeSimpleType(context, locksMap));
    }
  }

  public override void deserialize(SerializationContext context, Dictionary<string, object> values)
  {
    base.deserialize(context, values);

    object locksObj;
    if(context.isContext(SerializationContext.Context.Multiplayer) && values.TryGetValue("locks", out locksObj))
    {
      // Can't deserialize directly since we need references. Need to use resolveReference within a ResolveReference handler. We do this one by one now
      foreach(KeyValuePair<string, object> lockEntryObj in (Dictionary<string, object>)locksObj)
      {
        // Each entry is restored in a resolve handler, once all references exist. Entries whose
        // behaviour or player cannot be found are dropped.
        Deserializer.Instance.addResolveReferenceHandler(() => {
          // Deserialize SerializedMonoBehaviour
          SerializedMonoBehaviour behaviour = Deserializer.Instance.resolveReference<SerializedMonoBehaviour>(lockEntryObj.Key);
          if(behaviour == null) { return; } // Skip invalid entries

          // Deserialized player
          byte networkId = (byte)(long)lockEntryObj.Value;
          NetworkState state;
          if(!CommandController.Instance.multiplayerController.tryGetStateForPlayerID(networkId, out state))
          {
            Debug.LogError("Could not find player #" + networkId + " that locks " + behaviour);
            return;
          }

          // Store lock entry once everything has been desrialized
          this.locks[behaviour] = state.player;
          behaviour.OnKilled += onSerializedMonoBehaviourKilled;//Register for behaviour destroy events
        });
      }
    }
  }

  /// <summary>
  /// A destroyed behaviour frees its lock without raising onBehaviourUnlocked.
  /// </summary>
  private void onSerializedMonoBehaviourKilled(SerializedMonoBehaviour smb)
  {
    smb.OnKilled -= onSerializedMonoBehaviourKilled;
    this.locks.Remove(smb);
  }

  public delegate void OnBehaviourLockFailedHandler(SerializedMonoBehaviour serializedMonoBehaviour, AbstractNetworkClient.INetworkPlayer lockedByPlayer);
  public delegate void OnBehaviourLockedHandler(SerializedMonoBehaviour serializedMonoBehaviour, AbstractNetworkClient.INetworkPlayer lockedByPlayer);
  public delegate void OnBehaviourUnlockFailedHandler(SerializedMonoBehaviour serializedMonoBehaviour, AbstractNetworkClient.INetworkPlayer lockedByPlayer);
  public delegate void OnBehaviourUnlockedHandler(SerializedMonoBehaviour serializedMonoBehaviour, AbstractNetworkClient.INetworkPlayer unlockedByPlayer);
  public event OnBehaviourLockFailedHandler onBehaviourLockFailed;
  public event OnBehaviourLockedHandler onBehaviourLocked;
  public event OnBehaviourUnlockedHandler onBehaviourUnlocked;
  public event OnBehaviourUnlockFailedHandler onBehaviourUnlockFailed;

}
