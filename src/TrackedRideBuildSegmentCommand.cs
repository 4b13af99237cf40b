/*
 * Describes building one track segment on a tracked ride. Data holds the ride's objectID, a track
 * cursor position and a TrackSettings value. That value carries the segment type, special flags
 * and settings, plus geometry such as curve angle, height and rotation deltas, width and size. The
 * constructor keeps only the ride's ID, and instantiateBuilderImplementation supplies a
 * TrackBuilderImplementation for the AbstractBuildCommand base.
 */
using System;
using UnityEngine;

[Serializable]
public class TrackedRideBuildSegmentCommand : AbstractBuildCommand<TrackedRideBuildSegmentCommand.Data> {
    [Serializable]
    [CommandData]
    public struct TrackSettings {
        public Prefabs segmentType;
        public TrackSegment4.SpecialFlags special;
        public TrackSegment4.TrackSpecialSegmentSettings trackSpecialSegmentSettings;

        public float curveAngle;
        public float deltaHeight;
        public float deltaRotation;
        public int deltaDirectionAngle;
        public float segmentWidth;
        public int size;

        /// <summary>
        /// A flag counts as set when any bit of checkedFlag is present, so a combined mask reports
        /// true even if only one of its bits is set.
        /// </summary>
        public bool hasSpecialFlag(TrackSegment4.SpecialFlags checkedFlag) {
            return (special & checkedFlag) > 0;
        }
        
        public void setSpecialFlag(TrackSegment4.SpecialFlags checkedFlag, bool value) {
            if (value) {
                special |= checkedFlag;
            } else {
                special &= ~checkedFlag;
            }
        }
    }

    [Serializable]
    [CommandData]
    public struct Data {
        public uint trackedRideID;
        public int trackCursorPosition;
        public TrackSettings trackSettings;
    }

    public TrackedRideBuildSegmentCommand() : base() {
    }

    public TrackedRideBuildSegmentCommand(TrackedRide trackedRide, int trackCursorPosition, TrackSettings trackSettings) {
        data = new Data() {
            trackedRideID = trackedRide.objectID,
            trackCursorPosition = trackCursorPosition,
            trackSettings = trackSettings
        };
    }

    protected override BuilderImplementation<Data> instantiateBuilderImplementation() {
        return new TrackBuilderImplementation();
    }
}
