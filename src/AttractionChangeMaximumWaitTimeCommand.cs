/*
 * Sets the maximum wait time of the attraction with the stored object ID. run drops the command
 * silently if that ID no longer resolves.
 */
using System;
using UnityEngine;

[Serializable]
public class AttractionChangeMaximumWaitTimeCommand : OrderedBufferedCommand
{
    [SerializeField] private uint attractionID;
    [SerializeField] private int maximumWaitTime;

    public override uint getContextId()
    {
        return attractionID;
    }

    public AttractionChangeMaximumWaitTimeCommand()
    {
    }

    public AttractionChangeMaximumWaitTimeCommand(Attraction attraction, int maximumWaitTime)
    {
        attractionID = attraction.objectID;
        // Stored as given; any limits are left to setMaximumWaitTime.
        this.maximumWaitTime = maximumWaitTime;
    }

    public override void run()
    {
        var attraction = GameController.Instance.getSerializedObject<Attraction>(attractionID);
        if (attraction == null)
        {
            return;
        }

        attraction.setMaximumWaitTime(maximumWaitTime);
    }
}
