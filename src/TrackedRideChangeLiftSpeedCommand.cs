/*
 * Sets a tracked ride's lift speed, keyed by the ride's objectID, which getContextId also returns.
 * run looks up the ride and silently does nothing if it no longer exists.
 */
using System;
using UnityEngine;

[Serializable]
public class TrackedRideChangeLiftSpeedCommand : OrderedBufferedCommand {
    [SerializeField]
    uint trackedRideID;

    [SerializeField]
    float liftSpeed;

    public override uint getContextId() {
        return trackedRideID;
    }

    public TrackedRideChangeLiftSpeedCommand() {

    }

    public TrackedRideChangeLiftSpeedCommand(TrackedRide trackedRide, float liftSpeed) {
        trackedRideID = trackedRide.objectID;
        this.liftSpeed = liftSpeed;
    }

    public override void run() {
        TrackedRide trackedRide = GameController.Instance.getSerializedObject<TrackedRide>(trackedRideID);

        if (trackedRide == null) {
            return;
        }

        trackedRide.setLiftSpeed(this.liftSpeed);
    }
}
