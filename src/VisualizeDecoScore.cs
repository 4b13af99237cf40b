/*
 * Colors each segment by its decoration result score on a -1 to 1 scale around 0, with red for low
 * and green for high. Every sample of a segment uses the same score, so a segment blends from the
 * previous segment's score at its start to its own. Its tooltip shows that score as a percentage.
 */
using UnityEngine;
using UnityEngine.UI;

public class VisualizeDecoScore : TrackedRideStatVisualizer
{
	protected override void initialize()
	{
		// The colors are set before base.initialize, so the property block receives the swapped
		// red and green.
		this.minColor = new Color(0.8f, 0, 0);
		this.maxColor = new Color(0, 0.8f, 0);
		legend.addEntry(this.minColor, I18N.GetString("Bad decoration rating"));
		legend.addEntry(this.maxColor, I18N.GetString("Good decoration rating"));
		base.initialize();
	}

	protected override void updateVisualization(TrackSegment4 segment, TrackSegment4 previousSegment, ref DataPoint dataPoint)
	{
		base.updateVisualization(segment, previousSegment, ref dataPoint);

		dataPoint.worldPosition = segment.track.TrackedRide.meshGenerator.getTrackPivot(segment.getPoint(1), segment.getNormal(1));
		dataPoint.text = TextUtility.formatPercentage(getDataPointValue(segment, default(TrackedRide.DataPoint)));
	}

	protected override float getDataPointValue(TrackSegment4 segment, TrackedRide.DataPoint dataPoint)
	{
		return segment.decoResultScore;
	}

	protected override float getMaxValue(TrackSegment4 segment)
	{
		return 1;
	}

	protected override float getMinValue(TrackSegment4 segment)
	{
		return -1;
	}

	protected override float getNeutralValue(TrackSegment4 segment)
	{
		return 0;
	}

	protected override void updateStatLabel()
	{
		statLabel.text.text = I18N.GetString("Decoration Rating");
		statLabel.secondaryText.text = TextUtility.getSceneryRatingTier(trackedRide.getDecoResultScore());
	}
}
