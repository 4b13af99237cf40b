/*
 * Sets an attraction's maintenance budget, sent as the attraction's object ID plus the float
 * budget. run looks the attraction up again and silently ignores an unknown ID.
 */
using System;
using UnityEngine;

[Serializable]
public class AttractionChangeMaintenanceBudgetCommand : OrderedBufferedCommand
{
    [SerializeField] private uint attractionID;
    [SerializeField] private float maintenanceBudget;

    public override uint getContextId()
    {
        return attractionID;
    }

    /// <summary>
    /// The serializers need this constructor: they create an empty command and then fill
    /// attractionID and maintenanceBudget.
    /// </summary>
    public AttractionChangeMaintenanceBudgetCommand()
    {
    }

    public AttractionChangeMaintenanceBudgetCommand(Attraction attraction, float maintenanceBudget)
    {
        attractionID = attraction.objectID;
        this.maintenanceBudget = maintenanceBudget;
    }

    public override void run()
    {
        var attraction = GameController.Instance.getSerializedObject<Attraction>(attractionID);
        if (attraction == null)
        {
            return;
        }

        attraction.setMaintenanceBudget(maintenanceBudget);
    }
}
