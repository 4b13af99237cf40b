/*
 * Switches a box to a new trigger built by AbstractEffectTrigger.factory for the requested type.
 */
using UnityEngine;

public class EffectBoxChangeTriggerCommand : OrderedCommand
{
    [SerializeField] private uint effectBoxID;
    [SerializeField] private EffectBoxSettings.TriggerType triggerType;


    public EffectBoxChangeTriggerCommand()
    {
    }

    public EffectBoxChangeTriggerCommand(EffectBox effectBox, EffectBoxSettings.TriggerType triggerType)
    {
        effectBoxID = effectBox.objectID;
        this.triggerType = triggerType;
    }

    public override void run()
    {
        EffectBox effectBox = GameController.Instance.getSerializedObject<EffectBox>(effectBoxID);
        if (effectBox == null)
        {
            Debug.LogWarning("Dropped effect box change trigger type command. Could not find effect box by id: " + effectBoxID);
            return;
        }

        AbstractEffectTrigger trigger = AbstractEffectTrigger.factory(triggerType);
        // Triggers that require user input are not installed: the trigger settings are cleared and
        // the box gets a null trigger with the requested type. Otherwise the new trigger is
        // installed with MANUAL, or null if the factory returned none.
        if (trigger != null && trigger.requiresUserInput)
        {
            effectBox.settings.clearTriggerSettings();
            effectBox.setTrigger(null, triggerType);
        }
        else
        {
            effectBox.setTrigger(trigger, EffectBoxSettings.TriggerType.MANUAL); // type is handled through the settings file already
        }
    }
}
