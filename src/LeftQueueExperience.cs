/*
 * Records a guest giving up on an attraction queue, together with the time waited. Entries match
 * by station controller only, so the waiting time is ignored. TextUtility.formatTime formats the
 * time for the description.
 */
using UnityEngine;

public class LeftQueueExperience : Experience
{
    public LeftQueueExperience()
    {
    }

    public LeftQueueExperience(Vector3 position, StationController stationController, int waitingTime) : base(position)
    {
        this.stationController = stationController;
        this.waitingTime = waitingTime;
    }

    public override bool isEqualTo(Experience other)
    {
        // The cast is safe because base.isEqualTo already confirmed the type.
        return base.isEqualTo(other) && this.stationController == (other as LeftQueueExperience).stationController;
    }

    public override string getDescription()
    {
        string attractionName = "?";
        // Both the controller and its attraction must exist, otherwise "?" is shown.
        if (stationController != null && stationController.getAttraction() != null)
        {
            attractionName = stationController.getAttraction().getCustomizedColorizedName();
        }
        return I18N.GetString("Left queue of {0} after waiting for {1}", new object[]
        {
            attractionName,
            TextUtility.formatTime(waitingTime)
        });
    }

    [SerializedReference]
    public StationController stationController
    {
        get;
        private set;
    }

    [Serialized]
    public int waitingTime
    {
        get;
        private set;
    }
}
