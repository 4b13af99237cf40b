/*
 * Sets the minimum wait time of the attraction with the stored object ID. The ID is resolved again
 * on run, and the command does nothing when no attraction matches.
 */
using System;
using UnityEngine;

[Serializable]
public class AttractionChangeMinimumWaitTimeCommand : OrderedBufferedCommand
{
    [SerializeField] private uint attractionID;
    [SerializeField] private int minimumWaitTime;

    public override uint getContextId()
    {
        return attractionID;
    }

    public AttractionChangeMinimumWaitTimeCommand()
    {
    }

    public AttractionChangeMinimumWaitTimeCommand(Attraction attraction, int minimumWaitTime)
    {
        attractionID = attraction.objectID;
        this.minimumWaitTime = minimumWaitTime;
    }

    public override void run()
    {
        var attraction = GameController.Instance.getSerializedObject<Attraction>(attractionID);
        if (attraction == null)
        {
            return;
        }
        
        // The value goes through unchanged; this command does not check it against the maximum
        // wait time.
        attraction.setMinimumWaitTime(minimumWaitTime);
    }
}
