/*
 * Colors segments by the lateral G at each data point, scaled between the ride's minimum and
 * maximum lateral G around the default neutral of 0. The legend names the minimum color left and
 * the maximum color right.
 */
using UnityEngine;

public class VisualizeLateralGs : TrackedRideStatVisualizer
{
	protected override void initialize()
	{
		base.initialize();
		legend.addEntry(this.minColor, I18N.GetString("Force to the left"));
		legend.addEntry(this.maxColor, I18N.GetString("Force to the right"));
	}

	protected override void updateVisualization(TrackSegment4 segment, TrackSegment4 previousSegment, ref DataPoint dataPoint)
	{
		base.updateVisualization(segment, previousSegment, ref dataPoint);

		dataPoint.worldPosition = segment.track.TrackedRide.meshGenerator.getTrackPivot(segment.getPoint(1), segment.getNormal(1));
		// The tooltip shows the lateral G at the segment's last data point, anchored at the pivot
		// of the segment's end. Without data points the text stays as it was.
		if (segment.statsDataPoints.Count > 0)
		{
			dataPoint.text = TextUtility.formatGs(getDataPointValue(segment, segment.statsDataPoints[segment.statsDataPoints.Count - 1]));
		}
	}

	protected override float getDataPointValue(TrackSegment4 segment, TrackedRide.DataPoint dataPoint)
	{
		return dataPoint.latG;
	}

	protected override float getMaxValue(TrackSegment4 segment)
	{
		return segment.track.TrackedRide.statsForUI.maxLatG;
	}

	protected override float getMinValue(TrackSegment4 segment)
	{
		return segment.track.TrackedRide.statsForUI.minLatG;
	}

	protected override void updateStatLabel()
	{
		statLabel.text.text = I18N.GetString("Lateral G-Forces");
		statLabel.secondaryText.text = I18N.GetString("Min: {0} / Max: {1}", TextUtility.formatGs(trackedRide.statsForUI.minLatG), TextUtility.formatGs(trackedRide.statsForUI.maxLatG));
	}
}
