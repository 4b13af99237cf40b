/*
 * Sets an attraction's entrance fee. Only the object ID and the fee are serialized, and run
 * resolves the ID back to the attraction, logging a warning and skipping the fee when nothing
 * matches.
 */
using UnityEngine;

public class AttractionChangeEntranceFeeCommand : OrderedBufferedCommand
{
    [SerializeField] private uint attractionID;
    [SerializeField] private float entranceFee;

    public override uint getContextId()
    {
        return attractionID;
    }

    /// <summary>
    /// The empty constructor lets the serializers create the command before they fill its fields.
    /// </summary>
    public AttractionChangeEntranceFeeCommand()
    {
    }

    public AttractionChangeEntranceFeeCommand(Attraction attraction, float entranceFee)
    {
        attractionID = attraction.objectID;
        this.entranceFee = entranceFee;
    }

    public override void run()
    {
        var attraction = GameController.Instance.getSerializedObject<Attraction>(attractionID);
        if (attraction == null)
        {
            Debug.LogWarning("Could not find object by id: " + attractionID);
            return;
        }

        attraction.setEntranceFee(entranceFee);
    }
}
