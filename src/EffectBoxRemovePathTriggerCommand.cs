/*
 * Removes one path from a box's path segment trigger. Run drops the command if the box is missing
 * or a different trigger type is active, and creates a new path segment trigger if none is set. It
 * removes the path looked up by its stored id, reinstalls the trigger and calls
 * triggerOnPathsChanged.
 */
using UnityEngine;

public class EffectBoxRemovePathTriggerCommand : OrderedCommand
{
    [SerializeField] private uint effectBoxID;
    [SerializeField] private uint pathID;

    public EffectBoxRemovePathTriggerCommand()
    {
    }

    public EffectBoxRemovePathTriggerCommand(EffectBox effectBox, Path path)
    {
        effectBoxID = effectBox.objectID;
        pathID = path.objectID;
    }

    public override void run()
    {
        EffectBox effectBox = GameController.Instance.getSerializedObject<EffectBox>(effectBoxID);
        if (effectBox == null)
        {
            Debug.LogWarning("Dropped effect box remove path trigger command. Could not find effect box by id: " + effectBoxID);
            return;
        }

        AbstractEffectTrigger trigger = effectBox.getTrigger();
        // Only an existing trigger of another type aborts, and a null trigger continues to the
        // creation step.
        if (trigger != null && trigger.triggerType != EffectBoxSettings.TriggerType.PATH_SEGMENT)
        {
            Debug.LogWarning("Dropped effect box remove path trigger command. Different trigger type is active.");
            return;
        }

        if (trigger == null)
        {
            // create new trigger
            trigger = AbstractEffectTrigger.factory(EffectBoxSettings.TriggerType.PATH_SEGMENT);
        }

        AbstractElementEffectTrigger<Path> pathTrigger = trigger as AbstractElementEffectTrigger<Path>;
        // The path is resolved by its stored object id when the command runs, not when it is
        // created.
        Path path = GameController.Instance.getSerializedObject<Path>(pathID);
        pathTrigger.removeElement(path);
        effectBox.setTrigger(pathTrigger, EffectBoxSettings.TriggerType.MANUAL); // type is handled through the settings file already
        effectBox.settings.triggerOnPathsChanged();
    }
}
