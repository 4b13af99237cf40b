/*
 * Label-only visualizer: all sampled values and the maximum are 0, and the label reports the
 * ride's headchopper count.
 */
using UnityEngine;

public class VisualizeHeadChoppers : TrackedRideStatVisualizer
{
	protected override float getDataPointValue(TrackSegment4 segment, TrackedRide.DataPoint dataPoint)
	{
		return 0;
	}

	protected override float getMaxValue(TrackSegment4 segment)
	{
		return 0;
	}

	protected override void updateStatLabel()
	{
		statLabel.text.text = "Headchoppers";
		statLabel.secondaryText.text = $"Count: {trackedRide.statsForUI.headChoppers}";
	}
}
