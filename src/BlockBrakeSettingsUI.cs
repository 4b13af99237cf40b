/*
 * Adds a toggle that lets a block brake also act as a trim brake, building on the brake speed
 * panel. The speed field can only be edited while that toggle is on, and each change to the toggle
 * is applied through the track builder.
 */
using System;
using Parkitect.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BlockBrakeSettingsUI : BrakeSettingsUI
{
	public Toggle actAsTrimBrakeToggle;

	[NonSerialized]
	public bool actAsTrimBrake;

	public override void Start()
	{
		base.Start();
		// The base Start has already hidden the speed field under this same condition, so the
		// toggle is hidden as well and gets no listener.
		if (!trackSegment.track.TrackedRide.canConfigureBrakeMaxSpeed)
		{
			actAsTrimBrakeToggle.gameObject.SetActive(value: false);
			return;
		}
		actAsTrimBrakeToggle.onValueChanged.AddListener(delegate(bool value)
		{
			if (value != actAsTrimBrake)
			{
				actAsTrimBrake = value;
				trackBuilder.applySettingsFromUI(this);
				// The field's editability follows the toggle at once, so speed can only be typed
				// while the brake acts as a trim brake.
				maxSpeedInput.inputField.interactable = actAsTrimBrake;
			}
		});
		actAsTrimBrakeToggle.SetIsOnWithoutNotify(actAsTrimBrake);
		maxSpeedInput.inputField.interactable = actAsTrimBrake;
	}

	public override void loadSettingsFromSegment(TrackSegment4 trackSegment)
	{
		base.loadSettingsFromSegment(trackSegment);
		if (trackSegment.isBlockBrake)
		{
			// A block brake counts as acting as a trim brake exactly when it has a speed limit.
			actAsTrimBrake = trackSegment.hasSpeedLimit;
		}
	}
}
