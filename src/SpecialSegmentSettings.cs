using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Asset describing a special segment variant: a prefab, a side direction, a preview and a display
/// name. It can tell whether a placed segment matches the variant and can apply its side direction
/// to a segment.
/// </summary>
public class SpecialSegmentSettings : ScriptableObject, IExtractString
{
	public string displayName;

	public TrackSegment4 segmentPrefab;

	[Range(-1f, 1f)]
	public int sideDirection;

	public Sprite preview;

	public bool isInverted;

	[SerializeField]
	internal DLC_ID dlc;

	public IEnumerable<object> extractString()
	{
		// Only the display name is offered for string extraction.
		yield return displayName;
	}

	public bool matches(TrackSegment4 trackSegment)
	{
		if (segmentPrefab.getReferenceName() != trackSegment.getReferenceName())
		{
			return false;
		}
		// Side direction is only compared for segments that have one; other segments match on
		// reference name alone.
		if (trackSegment is ITrackSegmentWithSideDirection && sideDirection != ((ITrackSegmentWithSideDirection)trackSegment).getSideDirection())
		{
			return false;
		}
		return true;
	}

	public void applyTo(TrackSegment4 trackSegment)
	{
		if (trackSegment is ITrackSegmentWithSideDirection)
		{
			((ITrackSegmentWithSideDirection)trackSegment).setSideDirection(sideDirection);
		}
	}
}
