/*
 * Removes one attraction from a box's attraction trigger. Run drops the command if the box is
 * missing or another trigger type is active, and builds a new attraction trigger when none exists.
 * It removes the attraction found by its stored id, reinstalls the trigger and calls
 * triggerOnAttractionsChanged.
 */
using UnityEngine;

public class EffectBoxRemoveAttractionTriggerCommand : OrderedCommand
{
    [SerializeField] private uint effectBoxID;
    [SerializeField] private uint attractionID;


    public EffectBoxRemoveAttractionTriggerCommand()
    {
    }

    public EffectBoxRemoveAttractionTriggerCommand(EffectBox effectBox, Attraction attraction)
    {
        effectBoxID = effectBox.objectID;
        attractionID = attraction.objectID;
    }

    public override void run()
    {
        EffectBox effectBox = GameController.Instance.getSerializedObject<EffectBox>(effectBoxID);
        if (effectBox == null)
        {
            Debug.LogWarning("Dropped effect box remove attraction trigger command. Could not find effect box by id: " + effectBoxID);
            return;
        }

        AbstractEffectTrigger trigger = effectBox.getTrigger();
        // A null trigger passes this check and is handled below, and only a present trigger of
        // another type aborts.
        if (trigger != null && trigger.triggerType != EffectBoxSettings.TriggerType.ATTRACTION)
        {
            Debug.LogWarning("Dropped effect box remove attraction trigger command. Different trigger type is active.");
            return;
        }

        if (trigger == null)
        {
            // create new trigger
            trigger = AbstractEffectTrigger.factory(EffectBoxSettings.TriggerType.ATTRACTION);
        }

        AbstractElementEffectTrigger<Attraction> attractionTrigger = trigger as AbstractElementEffectTrigger<Attraction>;
        // The attraction is looked up by id at run time and passed on as the lookup returns it.
        Attraction attraction = GameController.Instance.getSerializedObject<Attraction>(attractionID);
        attractionTrigger.removeElement(attraction);
        effectBox.setTrigger(attractionTrigger, EffectBoxSettings.TriggerType.MANUAL);
        effectBox.settings.triggerOnAttractionsChanged();
    }
}
