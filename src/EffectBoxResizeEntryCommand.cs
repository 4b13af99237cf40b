/*
 * Moves or resizes one entry on an effect box's timeline. The box is found by object ID and the
 * entry by its UUID string. If either lookup fails, the command is dropped with a warning and the
 * timeline is left unchanged.
 */
using UnityEngine;

public class EffectBoxResizeEntryCommand : OrderedCommand
{
    [SerializeField]
    private uint effectBoxID;

    [SerializeField]
    private string effectEntryUUID;

    /// <summary>
    /// Together with duration, this is the value handed to resizeEntry exactly as it was captured
    /// at construction.
    /// </summary>
    [SerializeField]
    private float time;

    [SerializeField]
    private float duration;

    public override bool triggerOnSend()
    {
        return true;
    }

    public EffectBoxResizeEntryCommand()
    {
    }

    public EffectBoxResizeEntryCommand(EffectBox effectBox, EffectEntry effectEntry, float time, float duration)
    {
        this.effectBoxID = effectBox.objectID;
        this.effectEntryUUID = effectEntry.uuid;
        this.time = time;
        this.duration = duration;
    }

    public override void run()
    {
        EffectBox effectBox = GameController.Instance.getSerializedObject<EffectBox>(this.effectBoxID);
        if (effectBox == null)
        {
            Debug.LogWarning("Dropped effect box assign entry command. Could not find effect box by id: " + this.effectBoxID);
            return;
        }

        EffectEntry effectEntry;
        // The entry is found by UUID rather than by object reference, so the lookup works the same
        // on every client that runs the command.
        if (!effectBox.timeline.tryGetEntryByUUID(this.effectEntryUUID, out effectEntry))
        {
            Debug.LogWarning("Dropped effect box assign entry command. Could not find effect entry by uuid: " + this.effectEntryUUID);
            return;
        }
        
        // No range check is done here, so any limit on time or duration is up to resizeEntry.
        effectBox.timeline.resizeEntry(effectEntry, this.time, this.duration);
    }
}
