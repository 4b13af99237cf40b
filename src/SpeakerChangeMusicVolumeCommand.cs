/*
 * Sets the music volume of one speaker, resolved by object ID. It is an ordered, buffered command
 * whose context id is the speaker ID, and it returns true from triggerOnSend.
 */
using System;
using UnityEngine;

[Serializable]
public class SpeakerChangeMusicVolumeCommand : OrderedBufferedCommand
{
    [SerializeField]
    private uint speakerID;
    [SerializeField]
    private float musicVolume;

    public override bool triggerOnSend() {
        return true;
    }

    /// <summary>
    /// The speaker ID alone is the context id, so volume commands for different speakers get
    /// different ids.
    /// </summary>
    public override uint getContextId() {
        return speakerID;
    }

    public SpeakerChangeMusicVolumeCommand()
    {

    }

    public SpeakerChangeMusicVolumeCommand(Speaker speaker, float musicVolume)
    {
        this.speakerID = speaker.objectID;
        this.musicVolume = musicVolume;
    }

    public override void run()
    {
        // A speaker that cannot be resolved is logged and the volume is left unchanged.
        Speaker speaker = GameController.Instance.getSerializedObject<Speaker>(speakerID);
        if (speaker == null)
        {
            Debug.LogWarning("Dropped speaker change music volume. Could not find speaker by id: " + this.speakerID);
            return;
        }

        speaker.setMusicVolume(this.musicVolume);
    }
}
