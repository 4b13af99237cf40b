/*
 * Sets a tracked ride's track colors from a Color array, keyed by the ride's objectID, which
 * getContextId returns. The constructor stores the caller's array itself rather than a copy. run
 * looks up the ride and does nothing if it is gone.
 */
using System;
using UnityEngine;

[Serializable]
public class TrackedRideChangeTrackColorsCommand : OrderedBufferedCommand {
    [SerializeField]
    uint trackedRideID;

    [SerializeField]
    Color[] trackColors;

    public override bool triggerOnSend() {
        return true;
    }

    public override uint getContextId() {
        return trackedRideID;
    }

    public TrackedRideChangeTrackColorsCommand() : base() {
    }

    public TrackedRideChangeTrackColorsCommand(TrackedRide trackedRide, Color[] trackColors) : base() {
        trackedRideID = trackedRide.objectID;
        this.trackColors = trackColors;
    }

    public override void run() {
        TrackedRide trackedRide = GameController.Instance.getSerializedObject<TrackedRide>(trackedRideID);

        if (trackedRide == null) {
            return;
        }

        trackedRide.setTrackColors(trackColors);
    }
}
