/*
 * Colors segments by the vertical G at each data point, scaled between the ride's minimum and
 * maximum vertical G. Unlike the lateral and longitudinal views, the neutral value is 1 rather
 * than 0.
 */
using UnityEngine;

public class VisualizeVerticalGs : TrackedRideStatVisualizer
{
	protected override void initialize()
	{
		base.initialize();
		legend.addEntry(this.minColor, I18N.GetString("Negative Vertical G"));
		legend.addEntry(this.maxColor, I18N.GetString("Positive Vertical G"));
	}

	protected override void updateVisualization(TrackSegment4 segment, TrackSegment4 previousSegment, ref DataPoint dataPoint)
	{
		base.updateVisualization(segment, previousSegment, ref dataPoint);
		dataPoint.worldPosition = segment.track.TrackedRide.meshGenerator.getTrackPivot(segment.getPoint(1), segment.getNormal(1));
		// The tooltip shows the vertical G at the segment's last data point. Segments without data
		// points keep their earlier text but still get a new anchor.
		if (segment.statsDataPoints.Count > 0)
		{
			dataPoint.text = TextUtility.formatGs(getDataPointValue(segment, segment.statsDataPoints[segment.statsDataPoints.Count - 1]));
		}
	}

	protected override float getDataPointValue(TrackSegment4 segment, TrackedRide.DataPoint dataPoint)
	{
		return dataPoint.vertG;
	}

	protected override float getMaxValue(TrackSegment4 segment)
	{
		return segment.track.TrackedRide.statsForUI.maxVertG;
	}

	protected override float getMinValue(TrackSegment4 segment)
	{
		return segment.track.TrackedRide.statsForUI.minVertG;
	}

	protected override float getNeutralValue(TrackSegment4 segment)
	{
		return 1;
	}

	protected override void updateStatLabel()
	{
		statLabel.text.text = I18N.GetString("Vertical G-Forces");
		statLabel.secondaryText.text = I18N.GetString("Min: {0} / Max: {1}", TextUtility.formatGs(trackedRide.statsForUI.minVertG), TextUtility.formatGs(trackedRide.statsForUI.maxVertG));
	}
}
