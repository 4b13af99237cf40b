/*
 * Sets the music volume of a speaker entry. Run resolves the box and entry from the stored id and
 * uuid and drops the command with a warning if either is missing. It writes the volume into
 * Speaker.Settings, creating them when absent or of another type, and calls
 * triggerAfterSettingsChanged.
 */
using UnityEngine;

public class EffectBoxChangeSpeakerVolumeCommand : OrderedBufferedCommand
{
    [SerializeField] private uint effectBoxID;
    [SerializeField] private string effectEntryUUID;
    [SerializeField] private float volume;


    public override bool triggerOnSend()
    {
        return true;
    }

    public override uint getContextId()
    {
        // The key is box id times 10000 plus the uuid hash cast to uint, so all volume changes for
        // one entry share it.
        return effectBoxID * 10000 + (uint) effectEntryUUID.GetHashCode();
    }

    public EffectBoxChangeSpeakerVolumeCommand()
    {
    }

    public EffectBoxChangeSpeakerVolumeCommand(EffectBox effectBox, EffectEntry effectEntry, float volume)
    {
        effectBoxID = effectBox.objectID;
        effectEntryUUID = effectEntry.uuid;
        this.volume = volume;
    }

    public override void run()
    {
        EffectBox effectBox = GameController.Instance.getSerializedObject<EffectBox>(effectBoxID);
        if (effectBox == null)
        {
            Debug.LogWarning("Dropped effect box change speaker song command. Could not find effect box by id: " + effectBoxID);
            return;
        }

        if (!effectBox.timeline.tryGetEntryByUUID(effectEntryUUID, out EffectEntry effectEntry))
        {
            Debug.LogWarning("Dropped effect box change speaker song command. Could not find effect entry by uuid: " + effectEntryUUID);
            return;
        }

        Speaker.Settings settings = effectEntry.settings as Speaker.Settings;
        if (settings == null)
        {
            settings = new Speaker.Settings();
            effectEntry.setSettings(settings);
        }

        settings.setMusicVolume(volume);
        effectEntry.triggerAfterSettingsChanged();
    }
}
