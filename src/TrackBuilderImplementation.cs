/*
 * Carries out a tracked-ride segment build. It finds the ride by ID, creates a segment from the
 * command's settings and inserts it after the track cursor. It then refreshes the ride's
 * closed-track and stats state, and moves a remote sender's cursor to the new end of the track.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrackBuilderImplementation : BuilderImplementation<TrackedRideBuildSegmentCommand.Data>
{
    protected override IEnumerable<BuildableObject> build()
    {
        // If the ride cannot be found, the command is dropped with a warning and the enumeration
        // yields nothing.
        TrackedRide trackedRide = GameController.Instance.getSerializedObject<TrackedRide>(data.trackedRideID);
        if (trackedRide == null)
        {
            Debug.LogWarning("Dropped build track segment command. Could not find tracked ride: " + data.trackedRideID);
            yield break;
        }

        TrackSegment4 segmentInstance = 
            ScriptableSingleton<AssetManager>.Instance
                .instantiatePrefab<TrackSegment4>(data.trackSettings.segmentType);
        segmentInstance.initiateFromSettings(data.trackSettings, false);
        // The new segment goes in at the cursor position plus one; for example, cursor 4 gives
        // position 5.
        trackedRide.Track.addSegment(segmentInstance, data.trackCursorPosition + 1);
        // Initialize runs only after the segment is in the track, and the added-and-initialized
        // event fires after that.
        segmentInstance.Initialize();
        trackedRide.Track.triggerOnTrackSegmentAddedAndInitialized(segmentInstance);
        // Closure is recomputed after insertion because the train-count check below reads it.
        trackedRide.Track.recalculateIsClosedTrack();
        trackedRide.statsAreOutdated = true;
        // The train count is raised to the track's maximum only when the track is closed and has
        // at most one train, so a count above one is kept.
        if (trackedRide.Track.isClosedTrack && trackedRide.trainCount <= 1)
        {
            trackedRide.trainCount = trackedRide.Track.calculateMaxTrainCount();
        }

        NetworkState state;
        // Applies to other players' commands or replays that have a network state for the sender;
        // their cursor is reset to a bare construct cursor and moved to the new segment's
        // endpoint.
        if ((!this.triggeredFromCommand.isOwnCommand || this.triggeredFromCommand.isReplayCommand) && 
            CommandController.Instance.multiplayerController.tryGetStateForNetworkID(this.triggeredFromCommand.sender.getID(), out state))
        {
            state.cursorData.cursor.attachObject(null);
            state.cursorData.cursor.setCursor(CursorType.CONSTRUCT);
            state.cursorData.cursor.setRotation(Quaternion.identity);
            state.cursorData.show();
            CommandController.Instance.multiplayerController.updateCursor(this.triggeredFromCommand.sender, segmentInstance.getEndpoint());
        }

        yield return segmentInstance;
    }

    /// <summary>
    /// Left empty, so no spawn animation plays for track segments.
    /// </summary>
    protected override void startAnimateSpawn(BuildableObject builtObjectInstance)
    {
    }
}
