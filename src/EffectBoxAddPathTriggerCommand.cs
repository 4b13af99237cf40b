/*
 * Keeps only the box and path ids, and each run looks both up by id. A missing object, or a
 * trigger of another type such as an attraction trigger, ends the run after a warning. Otherwise
 * the path joins the box's path segment trigger, which is created first when the box has none. The
 * trigger is then set on the box, and the box's settings are told that its paths changed.
 */
using UnityEngine;

/// <summary>
/// Adds one path to an effect box's path trigger, making that the box's trigger if it has
/// none; the command is dropped if a different trigger type is active.
/// </summary>
public class EffectBoxAddPathTriggerCommand : OrderedCommand
{
    [SerializeField] private uint effectBoxID;
    [SerializeField] private uint pathID;

    public EffectBoxAddPathTriggerCommand()
    {
    }

    public EffectBoxAddPathTriggerCommand(EffectBox effectBox, Path path)
    {
        effectBoxID = effectBox.objectID;
        pathID = path.objectID;
    }

    public override void run()
    {
        EffectBox effectBox = GameController.Instance.getSerializedObject<EffectBox>(effectBoxID);
        Path path = GameController.Instance.getSerializedObject<Path>(pathID);
        if (effectBox == null || path == null)
        {
            Debug.LogWarning("Dropped effect box add path trigger command. Could not find effect box " + effectBoxID + " or path " + pathID);
            return;
        }

        AbstractEffectTrigger trigger = effectBox.getTrigger();
        if (trigger != null && trigger.triggerType != EffectBoxSettings.TriggerType.PATH_SEGMENT)
        {
            Debug.LogWarning("Dropped effect box add path trigger command. Different trigger type is active.");
            return;
        }

        if (trigger == null)
        {
            trigger = AbstractEffectTrigger.factory(EffectBoxSettings.TriggerType.PATH_SEGMENT);
        }

        AbstractElementEffectTrigger<Path> elementTrigger = trigger as AbstractElementEffectTrigger<Path>;
        elementTrigger.addElement(path);
        effectBox.setTrigger(elementTrigger, EffectBoxSettings.TriggerType.MANUAL);
        // Runs last, once the trigger holding the added path has been set on the box.
        effectBox.settings.triggerOnPathsChanged();
    }
}
