using UnityEngine;

/// <summary>
/// Asks for a mechanic to maintain an attraction now, unless a maintenance or repair job is
/// already waiting.
/// </summary>
public class AttractionMaintainCommand : OrderedCommand
{
    [SerializeField] private uint attractionID;

    public AttractionMaintainCommand()
    {
    }

    public AttractionMaintainCommand(Attraction attraction)
    {
        attractionID = attraction.objectID;
    }

    public override void run()
    {
        var attraction = GameController.Instance.getSerializedObject<Attraction>(attractionID);
        if (attraction == null)
        {
            Debug.LogWarning("Could not find object by id: " + attractionID);
            return;
        }

        attraction.scheduleMaintenance();
    }
}
