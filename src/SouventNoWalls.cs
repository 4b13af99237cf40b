/*
 * Track segments that reset or report a curve angle, and kill listeners.
 */
using DynamicDecals;
using UnityEngine;

public interface IResettableTrackSegment
{
	void resetToInitialState();
}
public interface ITracksegmentCurve
{
	float getCurveAngle();
}
public interface OnKillListener
{
	void onKill();
}
