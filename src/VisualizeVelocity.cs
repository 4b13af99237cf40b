/*
 * Colors segments by the velocity at each data point against the ride's maximum velocity, with a
 * white-to-red legend. getMinValue is not overridden, so MinValue and MaxValue both receive that
 * maximum.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;


public class VisualizeVelocity : TrackedRideStatVisualizer
{
	protected override void initialize()
	{
		base.initialize();
		legend.addEntry(Color.white, I18N.GetString("Low Velocity"));
		legend.addEntry(this.maxColor, I18N.GetString("High Velocity"));
	}

	protected override void updateVisualization(TrackSegment4 segment, TrackSegment4 previousSegment, ref DataPoint dataPoint)
	{
		base.updateVisualization(segment, previousSegment, ref dataPoint);

		dataPoint.worldPosition = segment.track.TrackedRide.meshGenerator.getTrackPivot(segment.getPoint(1), segment.getNormal(1));
		// The tooltip shows the velocity at the segment's last data point, placed at the pivot of
		// the segment's end.
		if (segment.statsDataPoints.Count > 0)
		{
			dataPoint.text = TextUtility.formatVelocity(getDataPointValue(segment, segment.statsDataPoints[segment.statsDataPoints.Count - 1]));
		}
	}

	protected override float getDataPointValue(TrackSegment4 segment, TrackedRide.DataPoint dataPoint)
	{
		return dataPoint.velocity;
	}

	protected override float getMaxValue(TrackSegment4 segment)
	{
		return segment.track.TrackedRide.statsForUI.maxVelocity;
	}

	protected override void updateStatLabel()
	{
		statLabel.text.text = I18N.GetString("Velocity");
		statLabel.secondaryText.text = I18N.GetString("Max: {0}", TextUtility.formatVelocity(trackedRide.statsForUI.maxVelocity));
	}
}
