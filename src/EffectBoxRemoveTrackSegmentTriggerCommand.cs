/*
 * Removes one track segment from an effect box's track-segment trigger, with both objects looked
 * up by object ID. If the box has no trigger yet, a new track-segment trigger is made by the
 * factory. If a trigger of another type is active, the command is dropped with a warning.
 */
using UnityEngine;


public class EffectBoxRemoveTrackSegmentTriggerCommand : OrderedCommand
{

    [SerializeField]
    private uint effectBoxID;

    [SerializeField]
    private uint trackSegmentID;

    public EffectBoxRemoveTrackSegmentTriggerCommand()
    {

    }

    public EffectBoxRemoveTrackSegmentTriggerCommand(EffectBox effectBox, TrackSegment4 trackSegment4)
    {
        this.effectBoxID = effectBox.objectID;
        this.trackSegmentID = trackSegment4.objectID;
    }

    public override void run()
    {
        EffectBox effectBox = GameController.Instance.getSerializedObject<EffectBox>(this.effectBoxID);
        if (effectBox == null)
        {
            Debug.LogWarning("Dropped effect box remove track segment trigger command. Could not find effect box by id: " + this.effectBoxID);
            return;
        }

        AbstractEffectTrigger trigger = effectBox.getTrigger();
        // A trigger of another type is left as it is rather than being replaced.
        if (trigger != null && trigger.triggerType != EffectBoxSettings.TriggerType.TRACK_SEGMENT)
        {
            Debug.LogWarning("Dropped effect box remove track segment trigger command. Different trigger type is active.");
            return;
        }

        if (trigger == null)
        {
            // A new trigger is created here so that the removal below still ends with a
            // track-segment trigger set on the box.
            trigger = AbstractEffectTrigger.factory(EffectBoxSettings.TriggerType.TRACK_SEGMENT);
        }

        // The cast relies on a TRACK_SEGMENT trigger being an AbstractElementEffectTrigger of
        // TrackSegment4.
        AbstractElementEffectTrigger<TrackSegment4> trackSegmentTrigger = trigger as AbstractElementEffectTrigger<TrackSegment4>;

        TrackSegment4 trackSegment4 = GameController.Instance.getSerializedObject<TrackSegment4>(this.trackSegmentID);
        trackSegmentTrigger.removeElement(trackSegment4);

        // After the trigger is stored, the settings are told that the track segments changed.
        effectBox.setTrigger(trackSegmentTrigger, EffectBoxSettings.TriggerType.MANUAL);
        effectBox.settings.triggerOnTrackSegmentsChanged();
    }
}
