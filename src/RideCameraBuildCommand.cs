/*
 * Build command for a ride camera. The constructor packs the reference name, the track segment's
 * object ID, a position and a forward vector into Data, and instantiateBuilderImplementation
 * supplies a RideCameraBuilderImplementation to act on that Data.
 */
using System;
using Parkitect.UI;
using UnityEngine;

[Serializable]
public class RideCameraBuildCommand : AbstractBuildCommand<RideCameraBuildCommand.Data> {
    public RideCameraBuildCommand() { }

    public RideCameraBuildCommand(string referenceName, TrackSegment4 trackSegment, Vector3 position, Vector3 forward) {
        // Only the segment's objectID goes into Data; the segment object itself is not kept.
        data = new Data {
            referenceName = referenceName,
            trackSegmentID = trackSegment.objectID,
            position = position,
            forward = forward
        };
    }

    protected override BuilderImplementation<Data> instantiateBuilderImplementation() {
        return new RideCameraBuilderImplementation();
    }

    [Serializable]
    [CommandData]
    public struct Data {
        public string referenceName;
        public uint trackSegmentID;
        public Vector3 position;
        public Vector3 forward;
    }
}
