/*
 * Sets nauseating data points to 1 and all others to 0 on a -1 to 1 scale, so only those spots
 * move toward the maximum color. Tooltips get an anchor at each segment's end but no text is
 * assigned, and the label shows the ride's total count.
 */
using UnityEngine;

public class VisualizeNauseatingDirectionChanges : TrackedRideStatVisualizer
{
	protected override void updateVisualization(TrackSegment4 segment, TrackSegment4 previousSegment, ref DataPoint dataPoint)
	{
		base.updateVisualization(segment, previousSegment, ref dataPoint);

		dataPoint.worldPosition = segment.track.TrackedRide.meshGenerator.getTrackPivot(segment.getPoint(1), segment.getNormal(1));
	}

	protected override float getDataPointValue(TrackSegment4 segment, TrackedRide.DataPoint dataPoint)
	{
		return dataPoint.isNauseating ? 1 : 0;
	}

	protected override float getMaxValue(TrackSegment4 segment)
	{
		return 1;
	}

	protected override float getMinValue(TrackSegment4 segment)
	{
		return -1;
	}

	protected override void updateStatLabel()
	{
		statLabel.text.text = "Nauseating Direction Changes";
		statLabel.secondaryText.text = "Total: " +  TextUtility.formatNumber(trackedRide.statsForUI.nauseatingDirectionChanges);
	}
}
