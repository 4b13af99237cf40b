/*
 * Edits a launch's target speed and acceleration. Each validator has bounds set while loading, and
 * whenever a validator sets a value the field is read back and applied through the track builder.
 * loadSettingsFromSegment sets these bounds, so it must run before input arrives.
 */
using System;
using Parkitect.UI;
using UnityEngine;

public class LSMLaunchSpeedSettingsUI : SegmentSettingsUI
{
	[SerializeField]
	private UIVelocityInputField targetSpeedInput;

	[SerializeField]
	private InputFieldValidatorFloat speedInputValidator;

	[SerializeField]
	private UIVelocityInputField targetAccelerationInput;

	[SerializeField]
	private InputFieldValidatorFloat accelerationInputValidator;

	[NonSerialized]
	public float targetSpeed;

	[NonSerialized]
	public float targetAcceleration;

	public virtual void Start()
	{
		targetSpeedInput.setValue(targetSpeed);
		// Updates come from the validator's value-set event rather than from each keystroke.
		speedInputValidator.onValueSet.AddListener(delegate
		{
			targetSpeed = targetSpeedInput.getValue();
			trackBuilder.applySettingsFromUI(this);
		});
		targetAccelerationInput.setValue(targetAcceleration);
		accelerationInputValidator.onValueSet.AddListener(delegate
		{
			targetAcceleration = targetAccelerationInput.getValue();
			trackBuilder.applySettingsFromUI(this);
		});
	}

	public void setMinSpeed(float valueMS)
	{
		// Speed bounds are given in the segment's units and are converted to display units,
		// because the validator works on displayed values.
		speedInputValidator.minValue = TextUtility.convertToDisplayVelocity(valueMS);
	}

	public void setMaxSpeed(float valueMS)
	{
		speedInputValidator.maxValue = TextUtility.convertToDisplayVelocity(valueMS);
	}

	public void setMinAcceleration(float valueMS)
	{
		// Acceleration bounds are passed through as they are, without conversion.
		accelerationInputValidator.minValue = valueMS;
	}

	public void setMaxAcceleration(float valueMS)
	{
		accelerationInputValidator.maxValue = valueMS;
	}

	public override void loadSettingsFromSegment(TrackSegment4 trackSegment)
	{
		setMinSpeed(0f);
		setMaxSpeed(69.44445f);
		float launchSpeed = trackSegment.specialValueLaunchSpeed;
		// Negative stored values mean none was set; the speed then defaults to 22.222223 and,
		// further below, the acceleration defaults to 10.
		if (launchSpeed < 0f)
		{
			launchSpeed = 22.222223f;
		}
		targetSpeed = Mathf.Clamp(launchSpeed, 0f, 250f);
		setMinAcceleration(1f);
		setMaxAcceleration(15f);
		float launchAcceleration = trackSegment.specialValueLaunchAcceleration;
		if (launchAcceleration < 0f)
		{
			launchAcceleration = 10f;
		}
		// The acceleration clamp uses the same 1 to 15 range given to the validator just above.
		targetAcceleration = Mathf.Clamp(launchAcceleration, 1f, 15f);
	}
}
