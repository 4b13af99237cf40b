using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// S-Bendsegment
/// </summary>
public class SBend : TrackSegment4, ITrackSegmentWithSideDirection {
    /// <summary>
    /// Direction multiplicator, the direction in which the ride goes
    /// </summary>
    [NonSerialized, Serialized]
    public int sideDirection;

    protected override void initiate(TrackSegment4 previousSegment) {
        CubicBezier curve = new CubicBezier();

        int size = getRealSize();

        float lengthMultiplicatorHorizontal = previousSegment.getLengthMultiplicatorHorizontal();
        // Uses the horizontal heading even when the previous segment is sloped;
        // checkValidBuildOption rejects slopes over 0.05.
        Vector3 dir = previousSegment.getHorizontalDirection(); //horizontal direction for S-Bend, as the bezier must be horizontal
        // A sideDirection of 1 shifts the track to the right of travel, minus 1 to the left.
        Vector3 side = Vector3.Cross(Vector3.up, dir).normalized * (float)sideDirection;

        curve.p0 = previousSegment.getEndpoint().RoundToValidTracksegmentEndpointPosition();
        curve.p1 = curve.p0 + dir * size / track.TrackedRide.sBendCurvinessFactor * lengthMultiplicatorHorizontal;
        // The forward reach uses getRealSize; the sideways shift uses the raw size field.
        curve.p3 = curve.p0 + dir * size * lengthMultiplicatorHorizontal + side * this.size * lengthMultiplicatorHorizontal;
        curve.p3 = curve.p3.RoundToValidTracksegmentEndpointPosition();
        // The handles point along the same heading at both ends, so the segment leaves in its
        // entry direction, shifted sideways.
        curve.p2 = curve.p3 - dir * size / track.TrackedRide.sBendCurvinessFactor * lengthMultiplicatorHorizontal;

        addCurve(curve);
    }

    public override TrackOptionAvailability checkValidBuildOption(TrackSegment4 previousSegment) {
        TrackOptionAvailability notAvailableReasons = new TrackOptionAvailability();

        // Checks the segment already built, not the preview.
        if (Mathf.Abs(previousSegment.getDirection().y) > 0.05f) { //prev direction, not the one of "preview"
            notAvailableReasons.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPES);
        }
        return base.checkValidBuildOption(previousSegment).merge(notAvailableReasons);
    }

    protected override int getMinimumSize() {
        return track.TrackedRide.minSBendSize;
    }

    // Used by Tracked Ride Build Segment command, otherwise use N * instance.sideDirection
    public void setSideDirection(int sideDirection) {
        this.sideDirection = sideDirection;
    }

    public int getSideDirection() {
        return sideDirection;
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values) {
        base.deserialize(context, values);
        if (context.header.savegameVersion < 43 && values.ContainsKey("direction")) {
            // Old saves keep only the sign of the "direction" value as sideDirection.
            sideDirection = (int)Mathf.Sign((int)(Int64)values["direction"]);
        }
    }
}
