/*
 * Moves one timeline entry to a new time and lane. The constructor stores the box object id and
 * the entry uuid. Run resolves both, logging a warning and dropping the command if either is
 * missing, and then hands the move to the timeline's moveEntry.
 */
using UnityEngine;

public class EffectBoxMoveEntryCommand : OrderedCommand
{
    [SerializeField] private uint effectBoxID;
    [SerializeField] private string effectEntryUUID;
    [SerializeField] private float time;
    [SerializeField] private int lane;

    public override bool triggerOnSend()
    {
        return true;
    }

    public EffectBoxMoveEntryCommand()
    {
    }

    public EffectBoxMoveEntryCommand(EffectBox effectBox, EffectEntry effectEntry, float time, int lane)
    {
        effectBoxID = effectBox.objectID;
        effectEntryUUID = effectEntry.uuid;
        this.time = time;
        this.lane = lane;
    }

    public override void run()
    {
        EffectBox effectBox = GameController.Instance.getSerializedObject<EffectBox>(effectBoxID);
        if (effectBox == null)
        {
            Debug.LogWarning("Dropped effect box assign entry command. Could not find effect box by id: " + effectBoxID);
            return;
        }

        if (!effectBox.timeline.tryGetEntryByUUID(effectEntryUUID, out EffectEntry effectEntry))
        {
            Debug.LogWarning("Dropped effect box assign entry command. Could not find effect entry by uuid: " + effectEntryUUID);
            return;
        }

        // No range check on time or lane happens here.
        effectBox.timeline.moveEntry(effectEntry, time, lane);
    }
}
