/*
 * Asks the park's lock manager to release the lock on one SerializedMonoBehaviour, found by
 * objectID, on behalf of the sender. A missing object or park logs a warning and drops the
 * command. Otherwise tryUnlockBehaviour chooses between the virtual onSuccess hook, which is empty
 * here, and onFailed, which logs the player holding the lock. Subclasses can override either hook.
 */
using UnityEngine;

public class UnlockBehaviourCommand : OrderedCommand {
    [SerializeField]
    private uint objectID;

    public UnlockBehaviourCommand() {
    }

    public UnlockBehaviourCommand(SerializedMonoBehaviour serializedMonoBehaviour) {
        this.objectID = serializedMonoBehaviour.objectID;
    }

    public override void run() {
        SerializedMonoBehaviour serializedMonoBehaviour =
            GameController.Instance.getSerializedObject<SerializedMonoBehaviour>(objectID);

        if (serializedMonoBehaviour == null) {
            Debug.LogWarning("Dropped unlock behaviour command. Could not find behaviour: " +
                             objectID);
            return;
        }

        if(GameController.Instance.park == null) {
            Debug.LogWarning("Dropped unlock behaviour command. No park instance found: " +
                             objectID);
            return;
        }

        AbstractNetworkClient.INetworkPlayer lockedByPlayer;

        if (GameController.Instance.park.lockManager.tryUnlockBehaviour(serializedMonoBehaviour, sender,
            out lockedByPlayer)) {
            onSuccess(serializedMonoBehaviour);
        } else {
            onFailed(serializedMonoBehaviour, lockedByPlayer);
        }
    }

    protected virtual void onSuccess(SerializedMonoBehaviour serializedMonoBehaviour) {
    }

    protected virtual void onFailed(SerializedMonoBehaviour serializedMonoBehaviour,
        AbstractNetworkClient.INetworkPlayer lockedByPlayer) {
        // lockedByPlayer may be null; the ?. then yields null, and the message shows an empty ID.
        Debug.Log("Unlocking of " + serializedMonoBehaviour + " by player #" + sender.getID() +
                  " failed (locked by other Player #" + lockedByPlayer?.getID() + ")");
    }
}
