/*
 * Asks the park's lock manager to lock a behaviour, found by object ID, for the player who sent
 * the command. The result arrives through the onSuccess or onFailed callbacks, which subclasses
 * can override. The base success does nothing, and the base failure logs the sender's player ID
 * and the holder's player ID.
 */
using System;
using UnityEngine;

[Serializable]
public class LockBehaviourCommand : OrderedCommand
{
    /// <summary>
    /// This field is protected so that subclasses can read the target's ID.
    /// </summary>
    [SerializeField]
    protected uint objectID;

    public LockBehaviourCommand()
    {
    }

    public LockBehaviourCommand(SerializedMonoBehaviour serializedMonoBehaviour)
    {
        this.objectID = serializedMonoBehaviour.objectID;
    }

    public override void run()
    {
        SerializedMonoBehaviour serializedMonoBehaviour = GameController.Instance.getSerializedObject<SerializedMonoBehaviour>(this.objectID);
        if (serializedMonoBehaviour == null)
        {
            Debug.LogWarning("Dropped lock behaviour command. Could not find behaviour: " + this.objectID);
            return;
        }

        // The park is checked after the behaviour lookup, and each failure logs its own warning.
        if (GameController.Instance.park == null)
        {
            Debug.LogWarning("Dropped lock behaviour command. No park instance found: " + this.objectID);
            return;
        }

        AbstractNetworkClient.INetworkPlayer lockedByPlayer;
        // The out player is not used here; the callbacks receive the behaviour and the player who
        // holds the lock.
        GameController.Instance.park.lockManager.tryLockBehaviour(serializedMonoBehaviour, this.sender, out lockedByPlayer, new LockManager.OnBehaviourLockedHandler(this.onSuccess), new LockManager.OnBehaviourLockFailedHandler(this.onFailed));
    }

    protected virtual void onSuccess(SerializedMonoBehaviour serializedMonoBehaviour, AbstractNetworkClient.INetworkPlayer lockedByPlayer)
    {
    }

    protected virtual void onFailed(SerializedMonoBehaviour serializedMonoBehaviour, AbstractNetworkClient.INetworkPlayer lockedByPlayer)
    {
        // The cast to object compares the reference itself, skipping Unity's overloaded null check
        // on destroyed objects.
        string behaviourName = (object)serializedMonoBehaviour == null ? null : serializedMonoBehaviour.ToString();
        Debug.Log("Locking of " + behaviourName + " by player #" + this.sender.getID().ToString() + " failed (already locked by Player #" + lockedByPlayer.getID().ToString() + ")");
    }
}
