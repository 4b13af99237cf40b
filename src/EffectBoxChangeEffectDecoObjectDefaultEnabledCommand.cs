/*
 * Records a request to set the default enabled flag of a deco object entry and applies it when
 * run. The constructor stores only the box's object id and the entry uuid, and run resolves both
 * again, logging a warning and doing nothing if either is missing. Unlike the deco object size
 * command, this changes the assigned effect itself rather than the entry settings.
 */
using UnityEngine;

public class EffectBoxChangeEffectDecoObjectDefaultEnabledCommand : OrderedCommand
{
    [SerializeField] private uint effectBoxID;
    [SerializeField] private string effectEntryUUID;
    [SerializeField] private bool enabled;

    public override bool triggerOnSend()
    {
        return true;
    }

    public EffectBoxChangeEffectDecoObjectDefaultEnabledCommand()
    {
    }

    public EffectBoxChangeEffectDecoObjectDefaultEnabledCommand(EffectBox effectBox,
        EffectEntry effectEntry, bool enabled)
    {
        effectBoxID = effectBox.objectID;
        effectEntryUUID = effectEntry.uuid;
        this.enabled = enabled;
    }

    public override void run()
    {
        EffectBox effectBox = GameController.Instance.getSerializedObject<EffectBox>(effectBoxID);
        if (effectBox == null)
        {
            Debug.LogWarning("Dropped effect box change deco object default enabled command. Could not find effect box by id: " + effectBoxID);
            return;
        }

        if (!effectBox.timeline.tryGetEntryByUUID(effectEntryUUID, out EffectEntry effectEntry))
        {
            Debug.LogWarning("Dropped effect box change deco object default enabled command. Could not find effect entry by uuid: " + effectEntryUUID);
            return;
        }

        // The as cast gives null both when no effect is assigned and when the entry holds another
        // effect type, and both cases drop the command.
        EffectDecoObject effect = effectEntry.getEffect() as EffectDecoObject;
        if (effect == null)
        {
            Debug.LogWarning("Dropped effect box change deco object default enabled command. Invalid object assigned.");
            return;
        }

        effect.setDefaultEnabled(enabled);
    }
}
