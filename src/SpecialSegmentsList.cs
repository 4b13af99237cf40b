/*
 * Serializable list of special segment assets that keeps out duplicates and drops null entries
 * before each add or remove.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SpecialSegmentsList
{
	[SerializeField]
	private List<SpecialSegmentSettings> specialSegments;

	public void addSpecialSegment(SpecialSegmentSettings specialSegment)
	{
		// Clearing null entries first keeps destroyed or missing assets from staying in the list.
		cleanUpNullEntries();
		if (!hasSpecialSegment(specialSegment))
		{
			specialSegments.Add(specialSegment);
		}
	}

	public void removeSpecialSegment(SpecialSegmentSettings specialSegment)
	{
		cleanUpNullEntries();
		specialSegments.Remove(specialSegment);
	}

	private void cleanUpNullEntries()
	{
		// The loop runs backwards so RemoveAt does not shift entries that have not yet been
		// checked.
		for (int i = specialSegments.Count - 1; i >= 0; i--)
		{
			if (specialSegments[i] == null)
			{
				specialSegments.RemoveAt(i);
			}
		}
	}

	public bool hasSpecialSegment(SpecialSegmentSettings specialSegment)
	{
		return specialSegments.Contains(specialSegment);
	}
}
