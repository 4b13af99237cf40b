/*
 * Sets the music of one speaker, resolved by object ID, by passing a music reference name to
 * setMusic. It is a plain ordered command that returns true from triggerOnSend.
 */
using System;
using UnityEngine;

[Serializable]
public class SpeakerChangeMusicReferenceNameCommand : OrderedCommand
{
    [SerializeField]
    private uint speakerID;

    [SerializeField]
    private string musicReferenceName;

    public override bool triggerOnSend() {
        return true;
    }

    public SpeakerChangeMusicReferenceNameCommand()
    {

    }

    public SpeakerChangeMusicReferenceNameCommand(Speaker speaker, string musicReferenceName)
    {
        this.speakerID = speaker.objectID;
        this.musicReferenceName = musicReferenceName;
    }

    public override void run()
    {
        // The speaker is looked up when the command runs, not when it is constructed.
        Speaker speaker = GameController.Instance.getSerializedObject<Speaker>(speakerID);
        if (speaker == null)
        {
            // A missing speaker is logged and the music stays unchanged.
            Debug.LogWarning("Dropped speaker change music reference name command. Could not find speaker by id: " + this.speakerID);
            return;
        }

        speaker.setMusic(this.musicReferenceName);
    }
}
