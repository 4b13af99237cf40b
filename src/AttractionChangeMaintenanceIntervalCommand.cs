/*
 * Sets an attraction's maintenance interval from a stored object ID and integer interval. run
 * resolves the ID only when it executes, so an attraction removed after the command was created is
 * skipped without a warning.
 */
using System;
using UnityEngine;

[Serializable]
public class AttractionChangeMaintenanceIntervalCommand : OrderedBufferedCommand
{
    [SerializeField] private uint attractionID;
    /// <summary>
    /// Passed to setMaintenanceInterval unchanged; this command does no range check.
    /// </summary>
    [SerializeField] private int maintenanceInterval;

    public override uint getContextId()
    {
        return attractionID;
    }
    
    public AttractionChangeMaintenanceIntervalCommand()
    {
    }

    public AttractionChangeMaintenanceIntervalCommand(Attraction attraction, int maintenanceInterval)
    {
        attractionID = attraction.objectID;
        this.maintenanceInterval = maintenanceInterval;
    }

    public override void run()
    {
        var attraction = GameController.Instance.getSerializedObject<Attraction>(attractionID);
        if (attraction == null)
        {
            return;
        }

        attraction.setMaintenanceInterval(maintenanceInterval);
    }
}
