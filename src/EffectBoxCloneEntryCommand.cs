/*
 * Duplicates a timeline entry under a uuid given to the constructor, so the clone's uuid is fixed
 * when the command is made rather than when it runs. Run copies time, duration, lane and a copy of
 * the settings into a new entry and gives it the same effect. It adds the clone to the timeline,
 * reassigns the original's effect through the timeline and calls triggerAfterSettingsChanged on
 * the clone.
 */
using UnityEngine;

public class EffectBoxCloneEntryCommand : OrderedCommand, IRecycledCommand
{
    [SerializeField] private uint effectBoxID;
    [SerializeField] private string effectEntryUUID;
    [SerializeField] private string clonedEffectEntryUUID;

    /// <summary>
    /// Serialized through the auto-property's backing field, and required by IRecycledCommand.
    /// </summary>
    [field: SerializeField]
    public byte commandID { get; set; }

    public EffectBoxCloneEntryCommand()
    {
    }

    public EffectBoxCloneEntryCommand(EffectBox effectBox, EffectEntry effectEntry, string clonedEffectEntryUUID)
    {
        effectBoxID = effectBox.objectID;
        this.effectEntryUUID = effectEntry.uuid;
        this.clonedEffectEntryUUID = clonedEffectEntryUUID;
    }

    public override void run()
    {
        EffectBox effectBox = GameController.Instance.getSerializedObject<EffectBox>(effectBoxID);
        if (effectBox == null)
        {
            Debug.LogWarning("Dropped effect box clone entry command. Could not find effect box by id: " + effectBoxID);
            return;
        }

        if (!effectBox.timeline.tryGetEntryByUUID(effectEntryUUID, out EffectEntry effectEntry))
        {
            Debug.LogWarning("Dropped effect box clone entry command. Could not find effect entry by uuid: " + effectEntryUUID);
            return;
        }

        EffectEntry clone = new EffectEntry();
        clone.time = effectEntry.time;
        clone.duration = effectEntry.duration;
        clone.lane = effectEntry.lane;
        clone.uuid = clonedEffectEntryUUID;
        // Null settings stay null through ?., so the clone then has no settings.
        clone.setSettings(effectEntry.settings?.copy());
        clone.setEffect(effectEntry.getEffect(), true);

        effectBox.timeline.addEntry(clone);
        effectBox.timeline.assignEntryEffect(effectEntry, effectEntry.getEffect());
        clone.triggerAfterSettingsChanged();
    }
}
