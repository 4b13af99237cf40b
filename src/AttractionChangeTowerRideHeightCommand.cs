using UnityEngine;

/// <summary>
/// Raises or lowers a tower ride. Buffered per ride, so dragging the height handle sends one
/// command; the height is checked for space again when it runs.
/// </summary>
public class AttractionChangeTowerRideHeightCommand : OrderedBufferedCommand
{
    [SerializeField] private uint attractionID;
    [SerializeField] private float height;

    public override uint getContextId()
    {
        return attractionID;
    }

    public AttractionChangeTowerRideHeightCommand()
    {
    }

    public AttractionChangeTowerRideHeightCommand(TowerRide towerRide, float height)
    {
        attractionID = towerRide.objectID;
        this.height = height;
    }

    public override void run()
    {
        var towerRide = GameController.Instance.getSerializedObject<TowerRide>(attractionID);
        if (towerRide == null)
        {
            Debug.LogWarning("Could not find object by id: " + attractionID);
            return;
        }

        if (towerRide.canChangeTowerHeightTo(height))
        {
            towerRide.setHeight(height);
        }
    }
}
