/*
 * Applies special segment settings to one track segment, stored as the segment's objectID plus the
 * settings value. run looks the segment up by that ID. If the segment no longer exists, run logs a
 * warning naming the ID and drops the command without applying anything.
 */
using System;
using UnityEngine;

[Serializable]
public class TrackedRideApplySegmentSettingsCommand : OrderedBufferedCommand {
    [SerializeField]
    uint segmentID;

    [SerializeField]
    public TrackSegment4.TrackSpecialSegmentSettings trackSpecialSegmentSettings;

    public TrackedRideApplySegmentSettingsCommand() {
    }

    public TrackedRideApplySegmentSettingsCommand(TrackSegment4 trackSegment, TrackSegment4.TrackSpecialSegmentSettings trackSpecialSegmentSettings) {
        this.segmentID = trackSegment.objectID;
        this.trackSpecialSegmentSettings = trackSpecialSegmentSettings;
    }

    public override void run() {
        TrackSegment4 trackSegment = GameController.Instance.getSerializedObject<TrackSegment4>(segmentID);

        if (trackSegment == null) {
            Debug.LogWarning("Dropped apply track segment settings command. Could not find segment: " + segmentID);
            return;
        }

        trackSegment.applySpecialSegmentSettings(trackSpecialSegmentSettings);
    }
}
