/*
 * Sets a fireworks entry's launch height and keeps the entry's duration in step with it. Run
 * resolves the box and entry by stored id and uuid and drops the command with a warning if either
 * is missing. It then writes the height and derives the duration from it with
 * FireworksLaunch.calculateDuration. triggerAfterSettingsChanged is called last, so both changes
 * are in place first.
 */
using UnityEngine;

public class EffectBoxChangeFireworksLaunchHeightCommand : OrderedBufferedCommand
{
    [SerializeField] private uint effectBoxID;
    [SerializeField] private string effectEntryUUID;
    [SerializeField] private float launchHeight;

    public virtual float getTimeout()
    {
        return 0.5f;
    }

    public override uint getContextId()
    {
        // The key depends only on box id and entry uuid: box id times 10000 plus the uuid hash as
        // uint.
        return effectBoxID * 10000 + (uint) effectEntryUUID.GetHashCode();
    }

    public EffectBoxChangeFireworksLaunchHeightCommand()
    {
    }

    public EffectBoxChangeFireworksLaunchHeightCommand(EffectBox effectBox,
        EffectEntry effectEntry,
        float launchHeight)
    {
        effectBoxID = effectBox.objectID;
        effectEntryUUID = effectEntry.uuid;
        this.launchHeight = launchHeight;
    }

    public override void run()
    {
        EffectBox effectBox = GameController.Instance.getSerializedObject<EffectBox>(effectBoxID);
        if (effectBox == null)
        {
            Debug.LogWarning("Dropped effect box change fireworks launch height command. Could not find effect box by id: " + effectBoxID);
            return;
        }

        if (!effectBox.timeline.tryGetEntryByUUID(effectEntryUUID, out EffectEntry effectEntry))
        {
            Debug.LogWarning("Dropped effect box change fireworks launch height command. Could not find effect entry by uuid: " + effectEntryUUID);
            return;
        }

        Fireworks.Settings settings = effectEntry.settings as Fireworks.Settings;
        if (settings == null)
        {
            settings = new Fireworks.Settings();
            effectEntry.setSettings(settings);
        }

        settings.setLaunchHeight(launchHeight);
        // Unlike the fireworks change command, this sets the duration without consulting
        // canChangeDuration or the sign of the height.
        effectEntry.setDuration(FireworksLaunch.calculateDuration(launchHeight));
        effectEntry.triggerAfterSettingsChanged();
    }
}
