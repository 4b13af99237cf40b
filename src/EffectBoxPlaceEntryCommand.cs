using UnityEngine;

/**
 * This is sent when an entry is placed with the build tool. As this entry is unassigned though, the effect box sends this command directly to all other players
 * By doing this, they can get the entry as a preview even with out an effect assigned yet.
 */
public class EffectBoxPlaceEntryCommand : OrderedCommand
{
    [SerializeField] private uint effectBoxID;
    [SerializeField] private EffectEntry effectEntry;


    public override bool triggerOnSend()
    {
        return true;
    }

    public EffectBoxPlaceEntryCommand()
    {
    }

    public EffectBoxPlaceEntryCommand(EffectBox effectBox, EffectEntry effectEntry)
    {
        effectBoxID = effectBox.objectID;
        this.effectEntry = effectEntry;
    }

    public override void run()
    {
        // In multiplayer only the high-detail call runs, so the entry is not added twice.
        if (CommandController.Instance.isInMultiplayerMode() && isHighDetailCall == false)
        {
            // ignore high level call
            return;
        }
        
        EffectBox effectBox = GameController.Instance.getSerializedObject<EffectBox>(effectBoxID);
        if (effectBox == null)
        {
            Debug.LogWarning("Dropped effect box place entry command. Could not find effect box by id: " + effectBoxID);
            return;
        }

        // The entry is added with whatever UUID it carries; no check is made for duplicates.
        effectBox.timeline.addEntry(effectEntry);
    }
}
