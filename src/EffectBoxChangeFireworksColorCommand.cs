/*
 * Records a color for one channel of a fireworks entry and writes it into the entry's fireworks
 * settings when run. The box and entry are resolved from the stored id and uuid, and if either is
 * gone the command is dropped with a warning. triggerAfterSettingsChanged is called after the
 * color is set.
 */
using UnityEngine;

public class EffectBoxChangeFireworksColorCommand : OrderedBufferedCommand
{
    [SerializeField] private uint effectBoxID;
    [SerializeField] private string effectEntryUUID;
    [SerializeField] private int channel;
    [SerializeField] private Color color;

    public virtual float getTimeout()
    {
        return 0.5f;
    }

    public override uint getContextId()
    {
        // The key is box id times 10000 plus the uuid hash cast to uint. The channel is not part
        // of the key, so color changes for one entry share the same value whatever the channel.
        return effectBoxID * 10000 + (uint) effectEntryUUID.GetHashCode();
    }

    public EffectBoxChangeFireworksColorCommand()
    {
    }

    public EffectBoxChangeFireworksColorCommand(EffectBox effectBox,
        EffectEntry effectEntry, int channel, Color color)
    {
        effectBoxID = effectBox.objectID;
        effectEntryUUID = effectEntry.uuid;
        this.channel = channel;
        this.color = color;
    }

    public override void run()
    {
        EffectBox effectBox = GameController.Instance.getSerializedObject<EffectBox>(effectBoxID);
        if (effectBox == null)
        {
            Debug.LogWarning("Dropped effect box change fireworks color command. Could not find effect box by id: " + effectBoxID);
            return;
        }

        if (!effectBox.timeline.tryGetEntryByUUID(effectEntryUUID, out EffectEntry effectEntry))
        {
            Debug.LogWarning("Dropped effect box change fireworks color command. Could not find effect entry by uuid: " + effectEntryUUID);
            return;
        }

        // An entry without fireworks settings, or with settings of another kind, gets a new
        // default Fireworks.Settings before the color is written.
        Fireworks.Settings settings = effectEntry.settings as Fireworks.Settings;
        if (settings == null)
        {
            settings = new Fireworks.Settings();
            effectEntry.setSettings(settings);
        }

        settings.setColor(channel, color);
        effectEntry.triggerAfterSettingsChanged();
    }
}
