/*
 * Sets the 2D launch offset of a fireworks entry. Run resolves the box and entry from the stored
 * id and uuid and drops the command with a warning if either is missing. It makes sure the entry
 * holds Fireworks.Settings, writes the offset and calls triggerAfterSettingsChanged.
 */
using UnityEngine;

public class EffectBoxChangeFireworksLaunchOffsetCommand : OrderedBufferedCommand
{
    [SerializeField] private uint effectBoxID;
    [SerializeField] private string effectEntryUUID;
    [SerializeField] private Vector2 launchOffset;

    public virtual float getTimeout()
    {
        return 0.5f;
    }

    public override uint getContextId()
    {
        // The key is box id times 10000 plus the unsigned uuid hash. The offset value is not part
        // of the key, so all offset changes for one entry share it.
        return effectBoxID * 10000 + (uint) effectEntryUUID.GetHashCode();
    }

    public EffectBoxChangeFireworksLaunchOffsetCommand()
    {
    }

    public EffectBoxChangeFireworksLaunchOffsetCommand(EffectBox effectBox,
        EffectEntry effectEntry,
        Vector2 launchOffset)
    {
        effectBoxID = effectBox.objectID;
        effectEntryUUID = effectEntry.uuid;
        this.launchOffset = launchOffset;
    }

    public override void run()
    {
        EffectBox effectBox = GameController.Instance.getSerializedObject<EffectBox>(effectBoxID);
        if (effectBox == null)
        {
            Debug.LogWarning("Dropped effect box change fireworks launch offset command. Could not find effect box by id: " + effectBoxID);
            return;
        }

        if (!effectBox.timeline.tryGetEntryByUUID(effectEntryUUID, out EffectEntry effectEntry))
        {
            Debug.LogWarning("Dropped effect box change fireworks launch offset command. Could not find effect entry by uuid: " + effectEntryUUID);
            return;
        }

        // A null result covers both no settings and settings of another effect type, and either
        // way fresh defaults replace them.
        Fireworks.Settings settings = effectEntry.settings as Fireworks.Settings;
        if (settings == null)
        {
            settings = new Fireworks.Settings();
            effectEntry.setSettings(settings);
        }

        settings.setLaunchOffset(launchOffset);
        effectEntry.triggerAfterSettingsChanged();
    }
}
