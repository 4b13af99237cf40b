/*
 * Sets the photo price of a tracked ride identified by its objectID, which getContextId also
 * returns. run resolves the ride by that ID. When the ride cannot be found, run logs a warning
 * with the ID and drops the command.
 */
using System;
using UnityEngine;

[Serializable]
public class TrackedRideChangePhotoPriceCommand : OrderedBufferedCommand {
    [SerializeField]
    uint trackedRideID;

    [SerializeField]
    float price;

    public override uint getContextId() {
        return trackedRideID;
    }

    public TrackedRideChangePhotoPriceCommand() : base() {

    }

    public TrackedRideChangePhotoPriceCommand(TrackedRide trackedRide, float price) {
        trackedRideID = trackedRide.objectID;
        this.price = price;
    }

    public override void run() {
        TrackedRide trackedRide = GameController.Instance.getSerializedObject<TrackedRide>(trackedRideID);

        if (trackedRide == null) {
            Debug.LogWarning("Dropped change photo price command. Could not find attraction by id: " +
                             trackedRideID);
            return;
        }

        trackedRide.setPhotoPrice(price);
    }
}
