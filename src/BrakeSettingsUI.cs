/*
 * Edits a brake segment's maximum speed through a velocity field and sends each changed value to
 * the track builder.
 */
using System;
using Parkitect.UI;
using UnityEngine;

public class BrakeSettingsUI : SegmentSettingsUI
{
	public UIVelocityInputField maxSpeedInput;

	[NonSerialized]
	public float maxSpeed;

	public virtual void Start()
	{

		// Rides that cannot configure brake speed hide the field and register no listener.
		if (!trackSegment.track.TrackedRide.canConfigureBrakeMaxSpeed)
		{
			this.maxSpeedInput.gameObject.SetActive(value: false);
			return;
		}
		maxSpeedInput.setValue(maxSpeed);
		maxSpeedInput.inputField.onValueChanged.AddListener(delegate
		{
			float enteredSpeed = maxSpeedInput.getValue();
			// Skipping equal values keeps repeated edit events from re-applying an unchanged
			// speed.
			if (enteredSpeed != maxSpeed)
			{
				maxSpeed = enteredSpeed;
				trackBuilder.applySettingsFromUI(this);
			}
		});
	}

	public override void loadSettingsFromSegment(TrackSegment4 trackSegment)
	{
		// Only trim brakes supply a stored max speed; for other segments the current value stays
		// as it is.
		if (trackSegment.isTrimBrake)
		{
			maxSpeed = trackSegment.maxSpeed;
		}
	}
}
