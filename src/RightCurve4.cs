using System;
using UnityEngine;

/// <summary>
/// Tracksegment, which represents a 4/all other curves
/// </summary>
public class RightCurve4 : TrackSegment4, ITracksegmentCurve {
    /// <summary>
    /// The angle of the curve
    /// </summary>
    [NonSerialized, Serialized]
    public float curveAngle;
    /// <summary>
    /// Height-diffirence of this curve, should be lowered if too high for rides size
    /// </summary>
    [NonSerialized, Serialized]
    public float deltaHeight;

    protected override void initiate(TrackSegment4 previousSegment) {
        CubicBezier curve = new CubicBezier();

        // Every curve grows by min90CurveSize minus 1, so size 1 gives the smallest allowed 90
        // degree curve.
        int size = this.size + (track.TrackedRide.min90CurveSize - 1);
        // For height changes above 2 the extra size is dropped so the segment is not overdriven.
        if (Mathf.Abs(deltaHeight) > 2) { //raise size for high deltaheight tls, so it doesnt overdrive
            size = this.size;
        }

        curve.p0 = previousSegment.getEndpoint().RoundToValidTracksegmentEndpointPosition();
        Vector3 previousSegmentDirection = previousSegment.getDirection();
        // With size s, both legs measure s minus 0.5 times the previous segment's length
        // multiplier.
        previousSegmentDirection *= previousSegment.getLengthMultiplicator() * (size - 0.5f);
        Vector3 tempP0P3 = curve.p0 + previousSegmentDirection;
        
        // 0.55191505 is the usual cubic Bezier handle fraction for a quarter circle, so the curve
        // stays close to a circular 90 degree arc.
        curve.p1 = curve.p0 + (tempP0P3 - curve.p0) * 0.55191505f;
        // Up crossed with the heading points right, turning the curve right; deltaHeight scales
        // with the same leg length.
        curve.p3 = tempP0P3 + Vector3.Cross(Vector3.up, curve.p1 - curve.p0).normalized * (size - 0.5f);
        curve.p3.y += deltaHeight * (size - 0.5f);
        curve.p3 = curve.p3.RoundToValidTracksegmentEndpointPosition();
        curve.p2 = curve.p3 - (curve.p3 - tempP0P3) * 0.55191505f;

        // Flat curves keep the second control point at end height so the curve leaves level.
        if (deltaHeight == 0) {
            curve.p2.y = curve.p3.y;
        }

        addCurve(curve);
    }

    public override void initiateFromSettings(TrackedRideBuildSegmentCommand.TrackSettings settings, bool isPreview) {
        base.initiateFromSettings(settings, isPreview);
        curveAngle = settings.curveAngle;
        deltaHeight = settings.deltaHeight;
    }

    public float getCurveAngle() {
        return curveAngle;
    }
}
