/*
 * Colors segments by airtime. A data point flagged with airtime takes the whole segment's airtime,
 * and any other takes 0. Values are scaled against the ride's largest segment airtime with the
 * minimum fixed at -1. Tooltips show each segment's airtime in seconds, and the label shows the
 * ride's total.
 */
using UnityEngine;

public class VisualizeAirtime : TrackedRideStatVisualizer
{
	protected override void initialize()
	{
		base.initialize();
		legend.addEntry(Color.white, I18N.GetString("No air time"));
		legend.addEntry(this.maxColor, I18N.GetString("Air time"));
	}

	protected override void updateVisualization(TrackSegment4 segment, TrackSegment4 previousSegment, ref DataPoint dataPoint)
	{
		base.updateVisualization(segment, previousSegment, ref dataPoint);

		// The tooltip anchor is the pivot at the segment's end. Segments without stats keep their
		// earlier text.
		dataPoint.worldPosition = segment.track.TrackedRide.meshGenerator.getTrackPivot(segment.getPoint(1), segment.getNormal(1));
		if (segment.statsDataPoints.Count > 0)
		{
			dataPoint.text = TextUtility.formatNumber(segment.airtime) + " s";
		}
	}

	protected override float getDataPointValue(TrackSegment4 segment, TrackedRide.DataPoint dataPoint)
	{
		return dataPoint.hasAirtime ? segment.airtime : 0;
	}

	protected override float getMaxValue(TrackSegment4 segment)
	{
		return this.trackedRide.statsForUI.maxSegmentAirtime;
	}

	protected override float getMinValue(TrackSegment4 segment)
	{
		return -1;
	}

	protected override void updateStatLabel()
	{
		statLabel.text.text = I18N.GetString("Air time");
		statLabel.secondaryText.text = I18N.GetString("Total: {0}", TextUtility.formatTimeSeconds(trackedRide.statsForUI.airTime));
	}
}
