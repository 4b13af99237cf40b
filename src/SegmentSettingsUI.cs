/*
 * Base for settings panels that belong to one track segment. Subclasses copy values from a segment
 * in loadSettingsFromSegment and can react after the settings of a removed segment have been
 * loaded; the default reaction does nothing.
 */
using UnityEngine;

public abstract class SegmentSettingsUI : MonoBehaviour
{
	public TrackSegment4 trackSegment { get; set; }

	public TrackBuilder trackBuilder { get; set; }

	public abstract void loadSettingsFromSegment(TrackSegment4 trackSegment);

	public virtual void onAfterLoadedSettingsFromRemovedSegment()
	{
	}
}
