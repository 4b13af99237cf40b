/*
 * Sets how many minutes a box's time interval trigger waits. Run reuses the box's current trigger
 * if it is a TimeIntervalTrigger and otherwise builds one with the factory. It sets the interval,
 * installs the trigger with setTrigger and then calls triggerOnIntervalMinutesChanged on the box
 * settings.
 */
using UnityEngine;

public class EffectBoxChangeTimeTriggerIntervalCommand : OrderedBufferedCommand
{
    [SerializeField] private uint effectBoxID;
    [SerializeField] private float intervalMinutes;


    public EffectBoxChangeTimeTriggerIntervalCommand()
    {
    }

    public EffectBoxChangeTimeTriggerIntervalCommand(EffectBox effectBox, float intervalMinutes)
    {
        effectBoxID = effectBox.objectID;
        this.intervalMinutes = intervalMinutes;
    }

    public override void run()
    {
        EffectBox effectBox = GameController.Instance.getSerializedObject<EffectBox>(effectBoxID);
        if (effectBox == null)
        {
            Debug.LogWarning("Dropped effect box change time trigger interval command. Could not find effect box by id: " + effectBoxID);
            return;
        }

        // Any other active trigger type casts to null here and is replaced by a new time interval
        // trigger.
        TimeIntervalTrigger trigger = effectBox.trigger as TimeIntervalTrigger;
        if (trigger == null)
        {
            // create new trigger
            trigger =
                (TimeIntervalTrigger) AbstractEffectTrigger.factory(EffectBoxSettings.TriggerType.TIME_INTERVAL);
        }

        trigger.setIntervalMinutes(intervalMinutes);
        effectBox.setTrigger(trigger, EffectBoxSettings.TriggerType.MANUAL);
        effectBox.settings.triggerOnIntervalMinutesChanged();
    }
}
