/*
 * Keeps only the two object ids and looks both objects up again when run. If either is missing, or
 * the box's current trigger is of another type, it logs a warning and leaves the box unchanged.
 * Otherwise the attraction is added to the box's trigger, which the factory creates first when the
 * box has none. The trigger is then set on the box and the box's settings are told that the
 * attractions changed.
 */
using UnityEngine;

/// <summary>
/// Adds one attraction to an effect box's attraction trigger, making that the box's trigger if it has
/// none; the command is dropped if a different trigger type is active.
/// </summary>
public class EffectBoxAddAttractionTriggerCommand : OrderedCommand
{
    [SerializeField] private uint effectBoxID;
    [SerializeField] private uint attractionID;

    public EffectBoxAddAttractionTriggerCommand()
    {
    }

    public EffectBoxAddAttractionTriggerCommand(EffectBox effectBox, Attraction attraction)
    {
        effectBoxID = effectBox.objectID;
        attractionID = attraction.objectID;
    }

    public override void run()
    {
        EffectBox effectBox = GameController.Instance.getSerializedObject<EffectBox>(effectBoxID);
        Attraction attraction = GameController.Instance.getSerializedObject<Attraction>(attractionID);
        if (effectBox == null || attraction == null)
        {
            Debug.LogWarning("Dropped effect box add attraction trigger command. Could not find effect box " + effectBoxID + " or attraction " + attractionID);
            return;
        }

        AbstractEffectTrigger trigger = effectBox.getTrigger();
        if (trigger != null && trigger.triggerType != EffectBoxSettings.TriggerType.ATTRACTION)
        {
            Debug.LogWarning("Dropped effect box add attraction trigger command. Different trigger type is active.");
            return;
        }

        // A box without a trigger gets a new, empty attraction trigger here, so the first
        // attraction added becomes its only element.
        if (trigger == null)
        {
            trigger = AbstractEffectTrigger.factory(EffectBoxSettings.TriggerType.ATTRACTION);
        }

        AbstractElementEffectTrigger<Attraction> elementTrigger = trigger as AbstractElementEffectTrigger<Attraction>;
        elementTrigger.addElement(attraction);
        // A trigger the factory just made belongs to no box until this call; an existing trigger
        // is set again with the attraction added.
        effectBox.setTrigger(elementTrigger, EffectBoxSettings.TriggerType.MANUAL);
        effectBox.settings.triggerOnAttractionsChanged();
    }
}
