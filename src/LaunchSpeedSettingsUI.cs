/*
 * Edits the target speed of a hydraulic launch, within the launch's own speed limits, and applies
 * the value through the track builder whenever the validator sets one.
 */
using System;
using Parkitect.UI;
using UnityEngine;

public class LaunchSpeedSettingsUI : SegmentSettingsUI
{
	[SerializeField]
	private UIVelocityInputField targetSpeedInput;

	[SerializeField]
	private InputFieldValidatorFloat inputValidator;

	[NonSerialized]
	public float targetSpeed;

	public virtual void Start()
	{
		targetSpeedInput.setValue(targetSpeed);
		inputValidator.onValueSet.AddListener(delegate
		{
			targetSpeed = targetSpeedInput.getValue();
			trackBuilder.applySettingsFromUI(this);
			trackBuilder.applySettingsFromUI(this);
		});
	}

	public void setMinSpeed(float valueMS)
	{
		// The limits are converted to display units because the validator checks the displayed
		// value.
		inputValidator.minValue = TextUtility.convertToDisplayVelocity(valueMS);
	}

	public void setMaxSpeed(float valueMS)
	{
		inputValidator.maxValue = TextUtility.convertToDisplayVelocity(valueMS);
	}

	public override void loadSettingsFromSegment(TrackSegment4 trackSegment)
	{
		HydraulicLaunchSystem hydraulicLaunchSystem = trackSegment as HydraulicLaunchSystem;
		// Segments that are not hydraulic launches leave the bounds and speed as they are.
		if (hydraulicLaunchSystem != null)
		{
			float minLaunchSpeed = hydraulicLaunchSystem.getMinLaunchSpeed();
			float maxLaunchSpeed = hydraulicLaunchSystem.getMaxLaunchSpeed();
			setMinSpeed(minLaunchSpeed);
			setMaxSpeed(maxLaunchSpeed);
			float launchSpeed = hydraulicLaunchSystem.targetVelocity;
			if (launchSpeed < 0f)
			{
				// The default is 75% of the maximum, scaled by 3.6, rounded to a multiple of 5,
				// and multiplied by 0.2777778 (which is 1/3.6). For example, a maximum of 20 gives
				// 54, which rounds to 55, which gives about 15.28.
				launchSpeed = MathUtility.roundToNearest(maxLaunchSpeed * 0.75f * 3.6f, 5f) * 0.2777778f;
			}
			// Both stored and default speeds are clamped into the launch's limits.
			targetSpeed = Mathf.Clamp(launchSpeed, minLaunchSpeed, maxLaunchSpeed);
		}
	}
}
