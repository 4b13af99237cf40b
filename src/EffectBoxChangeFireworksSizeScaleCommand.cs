/*
 * Sets the size scale of a fireworks entry. Run resolves the box and entry from the stored id and
 * uuid and drops the command with a warning when either is missing. It then writes the scale into
 * Fireworks.Settings, creating them if needed, and calls triggerAfterSettingsChanged.
 */
using UnityEngine;

public class EffectBoxChangeFireworksSizeScaleCommand : OrderedBufferedCommand
{
    [SerializeField] private uint effectBoxID;
    [SerializeField] private string effectEntryUUID;
    [SerializeField] private float sizeScale;

    public virtual float getTimeout()
    {
        return 0.5f;
    }

    public override uint getContextId()
    {
        // The key is box id times 10000 plus the uuid hash cast to uint. For example, box 4 and
        // hash 12 give 40012.
        return effectBoxID * 10000 + (uint) effectEntryUUID.GetHashCode();
    }

    public EffectBoxChangeFireworksSizeScaleCommand()
    {
    }

    public EffectBoxChangeFireworksSizeScaleCommand(EffectBox effectBox,
        EffectEntry effectEntry,
        float sizeScale)
    {
        effectBoxID = effectBox.objectID;
        effectEntryUUID = effectEntry.uuid;
        this.sizeScale = sizeScale;
    }

    public override void run()
    {
        EffectBox effectBox = GameController.Instance.getSerializedObject<EffectBox>(effectBoxID);
        if (effectBox == null)
        {
            Debug.LogWarning("Dropped effect box change fireworks size scale command. Could not find effect box by id: " + effectBoxID);
            return;
        }

        if (!effectBox.timeline.tryGetEntryByUUID(effectEntryUUID, out EffectEntry effectEntry))
        {
            Debug.LogWarning("Dropped effect box change fireworks size scale command. Could not find effect entry by uuid: " + effectEntryUUID);
            return;
        }

        // Settings of a different effect type cast to null and are replaced with new fireworks
        // defaults.
        Fireworks.Settings settings = effectEntry.settings as Fireworks.Settings;
        if (settings == null)
        {
            settings = new Fireworks.Settings();
            effectEntry.setSettings(settings);
        }

        settings.setSizeScale(sizeScale);
        effectEntry.triggerAfterSettingsChanged();
    }
}
