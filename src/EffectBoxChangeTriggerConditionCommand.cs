/*
 * Sets the trigger condition of a box found by its stored object id. If the box is gone, the
 * command is dropped with a warning.
 */
using UnityEngine;

public class EffectBoxChangeTriggerConditionCommand : OrderedCommand
{
    [SerializeField] private uint effectBoxID;
    [SerializeField] private EffectBoxSettings.TriggerCondition triggerCondition;


    public EffectBoxChangeTriggerConditionCommand()
    {
    }

    public EffectBoxChangeTriggerConditionCommand(EffectBox effectBox, EffectBoxSettings.TriggerCondition triggerCondition)
    {
        effectBoxID = effectBox.objectID;
        this.triggerCondition = triggerCondition;
    }

    public override void run()
    {
        EffectBox effectBox = GameController.Instance.getSerializedObject<EffectBox>(effectBoxID);
        if (effectBox == null)
        {
            Debug.LogWarning("Dropped effect box change trigger type command. Could not find effect box by id: " + effectBoxID);
            return;
        }

        // The condition is passed on as sent, with no check against the current trigger type here.
        effectBox.setTriggerCondition(triggerCondition);
    }
}
