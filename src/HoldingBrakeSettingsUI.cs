/*
 * Edits how long a holding brake holds a train, as a whole number, and applies each changed value
 * through the track builder.
 */
using System;
using Parkitect.UI;
using UnityEngine;

public class HoldingBrakeSettingsUI : SegmentSettingsUI
{
	public UIUnitInputField holdingDurationInput;

	[NonSerialized]
	public int holdingDuration;

	public virtual void Start()
	{
		holdingDurationInput.setValue(holdingDuration);
		holdingDurationInput.inputField.onValueChanged.AddListener(onValueChanged);
	}

	private void onValueChanged(string value)
	{
		// The field's value is rounded to an int, so 4.6 becomes 5.
		onValueChanged(Mathf.RoundToInt(holdingDurationInput.getValue()));
	}

	public void onValueChanged(int newHoldingTime)
	{
		// Equal values are ignored, so rounding to the same integer does not re-apply the setting.
		if (newHoldingTime != holdingDuration)
		{
			holdingDuration = newHoldingTime;
			trackBuilder.applySettingsFromUI(this);
		}
	}

	public override void loadSettingsFromSegment(TrackSegment4 trackSegment)
	{
		int duration = trackSegment.specialValueHoldingBrakeDuration;
		// A negative stored value means none was set, so the duration defaults to 5.
		if (duration < 0)
		{
			duration = 5;
		}
		holdingDuration = duration;
	}
}
