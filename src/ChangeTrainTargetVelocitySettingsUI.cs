/*
 * Edits a per-segment target velocity for trains. The input is bounded by the ride's per-segment
 * limits in display units, and only a real change is passed to the track builder.
 */
using System;
using Parkitect.UI;
using UnityEngine;

public class ChangeTrainTargetVelocitySettingsUI : SegmentSettingsUI
{
	[SerializeField]
	private UIUnitInputField speedInput;

	[SerializeField]
	private InputFieldValidatorFloat inputValidator;

	[NonSerialized]
	public float targetVelocity;

	private bool updatingSpeedInput;

	public virtual void Start()
	{
		// Both bounds are the ride's limits converted to display units and rounded to the input's
		// step size, so the validator only accepts values the field can reach.
		inputValidator.minValue = MathUtility.roundToNearest(TextUtility.convertToDisplayVelocity(trackSegment.track.TrackedRide.minPerSegmentVelocity), speedInput.changeAmount);
		inputValidator.maxValue = MathUtility.roundToNearest(TextUtility.convertToDisplayVelocity(trackSegment.track.TrackedRide.maxPerSegmentVelocity), speedInput.changeAmount);
		// The flag stops onValueSet from sending the initial value back to the builder.
		updatingSpeedInput = true;
		speedInput.setValue(targetVelocity);
		updatingSpeedInput = false;
	}

	public void onValueSet(float value)
	{
		if (!updatingSpeedInput)
		{
			// The passed value is ignored; the field is read again in its own units.
			float enteredVelocity = speedInput.getValue();
			if (enteredVelocity != targetVelocity)
			{
				targetVelocity = enteredVelocity;
				trackBuilder.applySettingsFromUI(this);
			}
		}
	}

	public override void loadSettingsFromSegment(TrackSegment4 trackSegment)
	{
		float velocity = trackSegment.specialValueTrainTargetVelocity;
		// A negative stored value means none was set, so the ride's target velocity is used
		// instead. The result is then clamped into the per-segment limits.
		if (velocity < 0f)
		{
			velocity = trackSegment.track.TrackedRide.targetVelocity;
		}
		targetVelocity = Mathf.Clamp(velocity, trackSegment.track.TrackedRide.minPerSegmentVelocity, trackSegment.track.TrackedRide.maxPerSegmentVelocity);
	}
}
