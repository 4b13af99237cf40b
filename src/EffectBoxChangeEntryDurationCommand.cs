/*
 * Records a new duration for one timeline entry and applies it with setDuration when run. The
 * command stores the box object id and the entry uuid rather than references. Run resolves them
 * again and drops the command with a warning if either can't be found. The context id depends only
 * on those two values.
 */
using UnityEngine;

public class EffectBoxChangeEntryDurationCommand : OrderedBufferedCommand
{
    [SerializeField] private uint effectBoxID;
    [SerializeField] private string effectEntryUUID;
    [SerializeField] private float duration;

    public override bool triggerOnSend()
    {
        return true;
    }

    public override uint getContextId()
    {
        // Uses the same key scheme as the other entry commands: box id times 10000 plus the
        // unsigned uuid hash. For example, box 2 with hash 7 gives 20007.
        return effectBoxID * 10000 + (uint) effectEntryUUID.GetHashCode();
    }

    public EffectBoxChangeEntryDurationCommand()
    {
    }

    public EffectBoxChangeEntryDurationCommand(EffectBox effectBox,
        EffectEntry effectEntry, float duration)
    {
        effectBoxID = effectBox.objectID;
        effectEntryUUID = effectEntry.uuid;
        this.duration = duration;
    }

    public override void run()
    {
        EffectBox effectBox = GameController.Instance.getSerializedObject<EffectBox>(effectBoxID);
        if (effectBox == null)
        {
            Debug.LogWarning("Dropped effect box change entry duration command. Could not find effect box by id: " + effectBoxID);
            return;
        }

        if (!effectBox.timeline.tryGetEntryByUUID(effectEntryUUID, out EffectEntry effectEntry))
        {
            Debug.LogWarning("Dropped effect box change entry duration command. Could not find effect entry by uuid: " + effectEntryUUID);
            return;
        }

        effectEntry.setDuration(duration);
    }
}
