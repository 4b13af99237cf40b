/*
 * Assigns a song to a speaker entry and sizes the entry to fit it. The constructor captures the
 * song's reference name and a rounded duration. Run writes the name into Speaker.Settings,
 * creating them when missing or of another type, sets the entry duration and calls
 * triggerAfterSettingsChanged. A missing box or entry drops the command with a warning.
 */
using UnityEngine;

public class EffectBoxChangeSpeakerSongCommand : OrderedCommand
{
    [SerializeField] private uint effectBoxID;
    [SerializeField] private string effectEntryUUID;
    [SerializeField] private string musicReferenceName;
    [SerializeField] private float duration;


    public override bool triggerOnSend()
    {
        return true;
    }

    public EffectBoxChangeSpeakerSongCommand()
    {
    }

    public EffectBoxChangeSpeakerSongCommand(EffectBox effectBox, EffectEntry effectEntry, Jukebox.IPlayableSong song)
    {
        effectBoxID = effectBox.objectID;
        effectEntryUUID = effectEntry.uuid;

        if (song != null)
        {
            musicReferenceName = song.getReferenceName();
            // Example: 12.34 seconds becomes 123.4, is ceiled to 124, and is divided back to 12.4.
            duration = Mathf.Ceil(song.getDuration() * 10) / 10; // round seconds up to first decimal point
        }
        else
        {
            // Without a song the name is null and the duration is 1 second.
            musicReferenceName = null;
            duration = 1;
        }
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

        settings.setMusicReferenceName(musicReferenceName);
        effectEntry.setDuration(duration);
        effectEntry.triggerAfterSettingsChanged();
    }
}
