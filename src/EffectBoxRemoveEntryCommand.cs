/*
 * Removes one entry from a box's timeline by uuid. Run looks up the box by object id and the entry
 * by uuid, then calls the timeline's removeEntry.
 */
using UnityEngine;

public class EffectBoxRemoveEntryCommand : OrderedCommand
{
    [SerializeField] private uint effectBoxID;
    [SerializeField] private string effectEntryUUID;

    public override bool triggerOnSend()
    {
        return true;
    }

    public EffectBoxRemoveEntryCommand()
    {
    }

    public EffectBoxRemoveEntryCommand(EffectBox effectBox, EffectEntry effectEntry)
    {
        effectBoxID = effectBox.objectID;
        effectEntryUUID = effectEntry.uuid;
    }

    public override void run()
    {
        // In multiplayer only the high detail call proceeds, and others return before any lookup.
        // Outside multiplayer every call passes.
        if (CommandController.Instance.isInMultiplayerMode() && isHighDetailCall == false)
        {
            // ignore high level call
            return;
        }

        EffectBox effectBox = GameController.Instance.getSerializedObject<EffectBox>(effectBoxID);
        if (effectBox == null)
        {
            Debug.LogWarning("Dropped effect box remove entry command. Could not find effect box by id: " + effectBoxID);
            return;
        }

        // A missing box or uuid logs a warning and leaves the timeline unchanged.
        if (!effectBox.timeline.tryGetEntryByUUID(effectEntryUUID, out EffectEntry effectEntry))
        {
            Debug.LogWarning("Dropped effect box remove entry command. Could not find effect entry by uuid: " + effectEntryUUID);
            return;
        }

        effectBox.timeline.removeEntry(effectEntry);
    }
}
