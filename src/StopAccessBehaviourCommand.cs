/*
 * Asks the park's access manager to end the sender's access to one serialized behaviour, resolved
 * by object ID. It mirrors StartAccessBehaviourCommand, with the same two checks and warnings.
 */
using System;
using UnityEngine;

[Serializable]
public class StopAccessBehaviourCommand : OrderedCommand {
    [SerializeField]
    protected uint objectID;

    public StopAccessBehaviourCommand() {

    }

    public StopAccessBehaviourCommand(SerializedMonoBehaviour serializedMonoBehaviour)
    {
        this.objectID = serializedMonoBehaviour.objectID;
    }

    public override void run()
    {
        // The behaviour lookup comes first, so when both the behaviour and the park are missing,
        // only the behaviour warning is logged.
        SerializedMonoBehaviour behaviour = GameController.Instance.getSerializedObject<SerializedMonoBehaviour>(objectID);
        if (behaviour == null)
        {
            Debug.LogWarning(
                "Dropped stop access behaviour command. Could not find behaviour: " + this.objectID);
            return;
        }

        // Without a park there is no access manager, so the command is dropped here.
        if (GameController.Instance.park == null) {
            Debug.LogWarning(
                "Dropped stop access behaviour command. No park instance found: " + this.objectID);
            return;
        }

        // The sender is passed, so only the access recorded for that sender is the one asked to
        // stop.
        GameController.Instance.park.accessManager.stopAccessingBehaviour(behaviour, this.sender);
    }
}
