/*
 * Asks the park's access manager to register the sender as accessing one serialized behaviour,
 * resolved by object ID. Run drops the command with a warning if either the behaviour or the park
 * is missing.
 */
using System;
using UnityEngine;

[Serializable]
public class StartAccessBehaviourCommand : OrderedCommand {
    [SerializeField]
    protected uint objectID;

    public StartAccessBehaviourCommand()
    {

    }

    public StartAccessBehaviourCommand(SerializedMonoBehaviour serializedMonoBehaviour)
    {
        this.objectID = serializedMonoBehaviour.objectID;
    }

    public override void run()
    {
        // The behaviour is resolved before the park is checked, so a missing behaviour is the
        // warning reported first.
        SerializedMonoBehaviour behaviour = GameController.Instance.getSerializedObject<SerializedMonoBehaviour>(objectID);
        if (behaviour == null)
        {
            Debug.LogWarning("Dropped access behaviour command. Could not find behaviour: " + this.objectID);
            return;
        }

        // Without a park there is no access manager to call, so the command ends here.
        if (GameController.Instance.park == null) {
            Debug.LogWarning("Dropped access behaviour command. No park instance found: " + this.objectID);
            return;
        }

        // The command's sender is passed along, so the access is recorded against whoever issued
        // it.
        GameController.Instance.park.accessManager.startAccessingBehaviour(behaviour, this.sender);
    }
}
