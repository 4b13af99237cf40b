/*
 * Records a new deco object size for one timeline entry and writes it into that entry's settings
 * when run. The box and entry are looked up again by stored id and uuid, and a missing one drops
 * the command with a warning. getContextId gives the buffered base class a key built only from the
 * box id and entry uuid.
 */
using UnityEngine;

public class EffectBoxChangeEffectDecoObjectSizeCommand : OrderedBufferedCommand
{
    [SerializeField] private uint effectBoxID;
    [SerializeField] private string effectEntryUUID;
    [SerializeField] private float size;

    public override bool triggerOnSend()
    {
        return true;
    }

    public override uint getContextId()
    {
        // Multiplies the box id by 10000 and adds the uuid hash cast to uint, where a negative
        // hash wraps. For box 3 and a hash of 5 the result is 30005.
        return effectBoxID * 10000 + (uint) effectEntryUUID.GetHashCode();
    }

    public EffectBoxChangeEffectDecoObjectSizeCommand()
    {
    }

    public EffectBoxChangeEffectDecoObjectSizeCommand(EffectBox effectBox,
        EffectEntry effectEntry, float size)
    {
        effectBoxID = effectBox.objectID;
        effectEntryUUID = effectEntry.uuid;
        this.size = size;
    }

    public override void run()
    {
        EffectBox effectBox = GameController.Instance.getSerializedObject<EffectBox>(effectBoxID);
        if (effectBox == null)
        {
            Debug.LogWarning("Dropped effect box change deco object size command. Could not find effect box by id: " + effectBoxID);
            return;
        }

        if (!effectBox.timeline.tryGetEntryByUUID(effectEntryUUID, out EffectEntry effectEntry))
        {
            Debug.LogWarning("Dropped effect box change deco object size command. Could not find effect entry by uuid: " + effectEntryUUID);
            return;
        }

        // Settings of another type also cast to null here, so they are replaced by fresh deco
        // object settings before the size is set.
        EffectDecoObject.Settings settings = effectEntry.settings as EffectDecoObject.Settings;
        if (settings == null)
        {
            settings = new EffectDecoObject.Settings();
            effectEntry.setSettings(settings);
        }

        settings.setSize(size);
        effectEntry.triggerAfterSettingsChanged();
    }
}
