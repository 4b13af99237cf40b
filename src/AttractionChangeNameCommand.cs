/*
 * Renames an attraction. The object ID and the new name are serialized, and run resolves the ID
 * and sets the customized name, logging a warning and dropping the rename if no attraction
 * matches.
 */
using UnityEngine;

public class AttractionChangeNameCommand : OrderedBufferedCommand
{
    [SerializeField] private uint attractionID;
    [SerializeField] private string name;

    /// <summary>
    /// Returns true, as the boat ride length command also does.
    /// </summary>
    public override bool triggerOnSend()
    {
        return true;
    }

    public override uint getContextId()
    {
        return attractionID;
    }

    public AttractionChangeNameCommand()
    {
    }

    public AttractionChangeNameCommand(Attraction attraction, string name)
    {
        attractionID = attraction.objectID;
        this.name = name;
    }

    public override void run()
    {
        var shop = GameController.Instance.getSerializedObject<Attraction>(attractionID);
        if (shop == null)
        {
            Debug.LogWarning("Dropped change shop name command. Could not find shop by id: " + attractionID);
            return;
        }

        shop.setCustomizedName(name);
    }
}
