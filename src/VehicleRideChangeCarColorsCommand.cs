/*
 * Sets a vehicle ride's car colors from a Color array, keyed by the ride's objectID, which
 * getContextId also returns. The constructor keeps the caller's array rather than a copy. run
 * silently does nothing if the ride can no longer be found.
 */
using System;
using UnityEngine;

[Serializable]
public class VehicleRideChangeCarColorsCommand : OrderedBufferedCommand {
    [SerializeField]
    uint vehicleRideID;

    [SerializeField]
    Color[] carColors;

    public override bool triggerOnSend() {
        return true;
    }

    public override uint getContextId() {
        return vehicleRideID;
    }

    public VehicleRideChangeCarColorsCommand() {

    }

    public VehicleRideChangeCarColorsCommand(VehicleRide vehicleRide, Color[] carColors) {
        vehicleRideID = vehicleRide.objectID;
        this.carColors = carColors;
    }

    public override void run() {
        VehicleRide vehicleRide = GameController.Instance.getSerializedObject<VehicleRide>(vehicleRideID);

        if (vehicleRide == null) {
            return;
        }

        vehicleRide.setCarColors(carColors);
    }
}
