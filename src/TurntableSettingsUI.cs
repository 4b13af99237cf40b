/*
 * Shows a turntable's reversing flag as a toggle and applies every change through the track
 * builder.
 */
using System;
using UnityEngine.UI;

public class TurntableSettingsUI : SegmentSettingsUI
{
	public Toggle reversingToggle;

	[NonSerialized]
	public bool reversing;

	public virtual void Start()
	{
		// The initial state is set without notifying, so opening the panel does not apply
		// settings.
		reversingToggle.SetIsOnWithoutNotify(reversing);
		reversingToggle.onValueChanged.AddListener(delegate(bool value)
		{
			reversing = value;
			trackBuilder.applySettingsFromUI(this);
		});
	}

	public override void loadSettingsFromSegment(TrackSegment4 trackSegment)
	{
		Turntable turntable = trackSegment as Turntable;
		// Segments that are not turntables leave the current flag as it is.
		if (turntable != null)
		{
			reversing = turntable.reversing;
		}
	}
}
