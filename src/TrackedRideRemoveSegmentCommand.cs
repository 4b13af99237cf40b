/*
 * Removes one track segment, found by objectID. A missing segment logs a warning. A segment that
 * canBeDestroyedByPlayer rejects shows an error only to the issuing player. When destruct
 * succeeds, the segment is removed from its track by index, and the whole ride is destructed once
 * the track is empty. For other instances' or replayed commands, the sender's cursor is also reset
 * to a construct cursor at the segment's start point.
 */
using System;

using UnityEngine;

[Serializable]
public class TrackedRideRemoveSegmentCommand : OrderedCommand, IRecycledCommand {
    [SerializeField]
    uint segmentID;

    [SerializeField]
    public byte commandID { get; set; }

    public TrackedRideRemoveSegmentCommand() {
    }

    public TrackedRideRemoveSegmentCommand(TrackSegment4 trackSegment) {
        this.segmentID = trackSegment.objectID;
    }

    public override void run() {
        TrackSegment4 trackSegment = GameController.Instance.getSerializedObject<TrackSegment4>(segmentID);

        if (trackSegment == null) {
            Debug.LogWarning("Dropped remove track segment command. Could not find segment: " + segmentID);
            return;
        }


        if (!trackSegment.canBeDestroyedByPlayer()) {
            if (isOwnCommand) {
                ErrorMessageController.showErrorMessage(GlobalStrings.OBJECT_CANT_REMOVE);
            }

            return;
        }
        
        Track4 track = trackSegment.track;
        // The index is taken before destruct and then used to remove the segment from the track by
        // position.
        int index = track.trackSegments.IndexOf(trackSegment);
        if (trackSegment.destruct()) {
            track.removeSegment(index);
            if (track.trackSegments.Count == 0) {
                track.TrackedRide.destruct();
            }

            NetworkState networkState;
            if ((!isOwnCommand || isReplayCommand) && CommandController.Instance.multiplayerController
                .tryGetStateForNetworkID(this.sender.getID(), out networkState)) {
                networkState.cursorData.cursor.attachObject((MultiplayerCursorAttachment) null);
                networkState.cursorData.cursor.setCursor(CursorType.CONSTRUCT);
                networkState.cursorData.cursor.setRotation(Quaternion.identity);
                networkState.cursorData.show();
                CommandController.Instance.multiplayerController.updateCursor(this.sender,
                    trackSegment.getStartpoint());
            }
        }
    }
}
