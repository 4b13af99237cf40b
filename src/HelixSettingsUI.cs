/*
 * Chooses whether a half helix climbs or descends by the ride's fixed half-helix height change.
 * Each switch is applied through the track builder and rebuilds the ghost.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class HelixSettingsUI : SegmentSettingsUI
{
	public Toggle downToggle;

	public Toggle upToggle;

	[NonSerialized]
	public float deltaHeight;

	public virtual void Start()
	{
		// A delta height of zero shows as up.
		if (deltaHeight < 0f)
		{
			downToggle.SetIsOnWithoutNotify(value: true);
		}
		else
		{
			upToggle.SetIsOnWithoutNotify(value: true);
		}
		downToggle.onValueChanged.AddListener(delegate(bool value)
		{
			// Only the down toggle is listened to: on gives -halfHelixDeltaHeightChange and off
			// gives the positive value.
			deltaHeight = (value ? (0f - trackSegment.track.TrackedRide.halfHelixDeltaHeightChange) : trackSegment.track.TrackedRide.halfHelixDeltaHeightChange);
			trackBuilder.applySettingsFromUI(this);
			trackBuilder.generateNewGhost();
		});
	}

	public override void loadSettingsFromSegment(TrackSegment4 trackSegment)
	{
		HalfHelix halfHelix = trackSegment as HalfHelix;
		// For segments that are not half helices, the current delta height is kept.
		if (halfHelix != null)
		{
			deltaHeight = halfHelix.deltaHeight;
		}
	}

	public override void onAfterLoadedSettingsFromRemovedSegment()
	{
		trackBuilder.generateNewGhost();
	}
}
