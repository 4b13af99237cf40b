/*
 * Serializable entry linking a support prefab to a minimum ground height and track segment
 * prefabs.
 */
using System;

[Serializable]
public class SupportSettings
{
	public Support supportGO;
	public float minimumHeightAboveGround;
	public TrackSegment4[] trackSegmentPrefabs;
}
