/*
 * Keeps only the box and segment ids, and each run looks both up by id. A missing object, or a
 * trigger of another type such as a path trigger, ends the run after a warning, and the box is
 * left as it was. Otherwise the segment is added to the box's track segment trigger, which the
 * factory creates first when the box has none. The trigger is then set on the box, and the
 * settings are told that its track segments changed.
 */
using UnityEngine;

/// <summary>
/// Adds one track segment to an effect box's track segment trigger, making that the box's trigger if it has
/// none; the command is dropped if a different trigger type is active.
/// </summary>
public class EffectBoxAddTrackSegmentTriggerCommand : OrderedCommand
{
    [SerializeField] private uint effectBoxID;
    [SerializeField] private uint trackSegmentID;

    public EffectBoxAddTrackSegmentTriggerCommand()
    {
    }

    public EffectBoxAddTrackSegmentTriggerCommand(EffectBox effectBox, TrackSegment4 trackSegment)
    {
        effectBoxID = effectBox.objectID;
        trackSegmentID = trackSegment.objectID;
    }

    public override void run()
    {
        EffectBox effectBox = GameController.Instance.getSerializedObject<EffectBox>(effectBoxID);
        TrackSegment4 trackSegment = GameController.Instance.getSerializedObject<TrackSegment4>(trackSegmentID);
        if (effectBox == null || trackSegment == null)
        {
            Debug.LogWarning("Dropped effect box add track segment trigger command. Could not find effect box " + effectBoxID + " or track segment " + trackSegmentID);
            return;
        }

        AbstractEffectTrigger trigger = effectBox.getTrigger();
        // Only a missing trigger or one already of type TRACK_SEGMENT gets past this check.
        if (trigger != null && trigger.triggerType != EffectBoxSettings.TriggerType.TRACK_SEGMENT)
        {
            Debug.LogWarning("Dropped effect box add track segment trigger command. Different trigger type is active.");
            return;
        }

        if (trigger == null)
        {
            trigger = AbstractEffectTrigger.factory(EffectBoxSettings.TriggerType.TRACK_SEGMENT);
        }

        AbstractElementEffectTrigger<TrackSegment4> elementTrigger = trigger as AbstractElementEffectTrigger<TrackSegment4>;
        elementTrigger.addElement(trackSegment);
        // This call is what attaches a newly made trigger; an existing one is set again with the
        // added segment.
        effectBox.setTrigger(elementTrigger, EffectBoxSettings.TriggerType.MANUAL);
        effectBox.settings.triggerOnTrackSegmentsChanged();
    }
}
