/*
 * Colors segments by the longitudinal G at each data point, scaled between the ride's minimum and
 * maximum around the default neutral of 0. The legend names the minimum color forward and the
 * maximum color backward.
 */
using UnityEngine;

public class VisualizeLongitudinalGs : TrackedRideStatVisualizer
{
	protected override void initialize()
	{
		base.initialize();
		legend.addEntry(this.minColor, I18N.GetString("Forward"));
		legend.addEntry(this.maxColor, I18N.GetString("Backward"));
	}

	protected override void updateVisualization(TrackSegment4 segment, TrackSegment4 previousSegment, ref DataPoint dataPoint)
	{
		base.updateVisualization(segment, previousSegment, ref dataPoint);

		dataPoint.worldPosition = segment.track.TrackedRide.meshGenerator.getTrackPivot(segment.getPoint(1), segment.getNormal(1));
		// The tooltip shows the longitudinal G at the segment's last data point, anchored at the
		// pivot of the segment's end. Segments without data keep their old text.
		if (segment.statsDataPoints.Count > 0)
		{
			dataPoint.text = TextUtility.formatGs(getDataPointValue(segment, segment.statsDataPoints[segment.statsDataPoints.Count - 1]));
		}
	}

	protected override float getDataPointValue(TrackSegment4 segment, TrackedRide.DataPoint dataPoint)
	{
		return dataPoint.longG;
	}

	protected override float getMaxValue(TrackSegment4 segment)
	{
		return segment.track.TrackedRide.statsForUI.maxLongG;
	}

	protected override float getMinValue(TrackSegment4 segment)
	{
		return segment.track.TrackedRide.statsForUI.minLongG;
	}

	protected override void updateStatLabel()
	{
		statLabel.text.text = I18N.GetString("Longitudinal G-Forces");
		statLabel.secondaryText.text = I18N.GetString("Min: {0} / Max: {1}", TextUtility.formatGs(trackedRide.statsForUI.minLongG), TextUtility.formatGs(trackedRide.statsForUI.maxLongG));
	}
}
