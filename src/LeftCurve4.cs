/*
 * Builds a left turn from a single cubic curve, optionally climbing or falling by deltaHeight for
 * each unit of turn size. The turn's reach comes from the segment size plus the ride's minimum 90°
 * curve size, and both ends are snapped to valid endpoint positions. The angle and height come
 * from the build settings.
 */
using System;
using UnityEngine;

public class LeftCurve4 : TrackSegment4, ITracksegmentCurve
{
	[NonSerialized]
	[Serialized]
	public float curveAngle;

	[NonSerialized]
	[Serialized]
	public float deltaHeight;

	protected override void initiate(TrackSegment4 previousSegment)
	{
		CubicBezier cubicBezier = new CubicBezier();
		// For example, size 1 with min90CurveSize 3 gives curveSize 3, so the turn reaches 2.5
		// units forward and 2.5 units to the left. Steep turns with a height change above 2 use
		// the plain size instead.
		int curveSize = size + (track.TrackedRide.min90CurveSize - 1);
		if (Mathf.Abs(deltaHeight) > 2f)
		{
			curveSize = size;
		}
		cubicBezier.p0 = previousSegment.getEndpoint().RoundToValidTracksegmentEndpointPosition();
		Vector3 toCorner = previousSegment.getDirection();
		toCorner *= previousSegment.getLengthMultiplicator() * ((float)curveSize - 0.5f);
		Vector3 corner = cubicBezier.p0 + toCorner;
		// 0.55191505 is the usual handle ratio for approximating a circular quarter arc with a
		// cubic Bezier.
		cubicBezier.p1 = cubicBezier.p0 + (corner - cubicBezier.p0) * 0.55191505f;
		// Up crossed with the forward direction points right, so subtracting it turns the curve
		// left. This sideways reach is not scaled by the length multiplicator.
		cubicBezier.p3 = corner - Vector3.Cross(Vector3.up, cubicBezier.p1 - cubicBezier.p0).normalized * ((float)curveSize - 0.5f);
		cubicBezier.p3.y += deltaHeight * ((float)curveSize - 0.5f);
		cubicBezier.p3 = cubicBezier.p3.RoundToValidTracksegmentEndpointPosition();
		cubicBezier.p2 = cubicBezier.p3 - (cubicBezier.p3 - corner) * 0.55191505f;
		if (deltaHeight == 0f)
		{
			// For flat turns the end handle is set to the end height, so the curve leaves level.
			cubicBezier.p2.y = cubicBezier.p3.y;
		}
		addCurve(cubicBezier);
	}

	public override void initiateFromSettings(TrackedRideBuildSegmentCommand.TrackSettings settings, bool isPreview)
	{
		base.initiateFromSettings(settings, isPreview);
		curveAngle = settings.curveAngle;
		deltaHeight = settings.deltaHeight;
	}

	public float getCurveAngle()
	{
		return curveAngle;
	}
}
