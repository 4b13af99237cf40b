/*
 * Edits an elevator segment's height, travel duration and reversing flag. The height can only
 * change while the segment is a preview, and a new height resets the duration to the segment's
 * computed default. Each change is applied through the track builder, which also rebuilds the
 * ghost. Listeners are attached in OnEnable and removed in OnDisable, and guards keep programmatic
 * field updates from re-entering the handlers.
 */
using System;
using Parkitect.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ElevatorStraightSettingsUI : SegmentSettingsUI
{
	public Slider heightUnitsSlider;

	public TMP_InputField durationInput;

	public UIUnitInputField durationUnitInput;

	public TextMeshProUGUI valueText;

	public Toggle reversingToggle;

	public GameObject heightChangeGameObject;

	[NonSerialized]
	public float elevatorHeight;

	[NonSerialized]
	public float duration;

	[NonSerialized]
	public bool reversing;

	private bool updatingDuration;

	/// <summary>
	/// This is true only for a preview segment; placed elevators keep their height fixed.
	/// </summary>
	private bool canChangeHeight
	{
		get
		{
			if (trackSegment != null)
			{
				return trackSegment.isPreview;
			}
			return false;
		}
	}

	public void OnEnable()
	{
		// Without a segment the panel switches itself off and registers no listeners.
		if (trackSegment == null)
		{
			base.gameObject.SetActive(value: false);
			return;
		}
		heightUnitsSlider.onValueChanged.AddListener(onHeightValueChanged);
		durationInput.onValueChanged.AddListener(onDurationValueChanged);
		reversingToggle.SetIsOnWithoutNotify(reversing);
		reversingToggle.onValueChanged.AddListener(onReversingChanged);
	}

	public void OnDisable()
	{
		// Removing the listeners here keeps a later OnEnable from registering them a second time.
		heightUnitsSlider.onValueChanged.RemoveListener(onHeightValueChanged);
		durationInput.onValueChanged.RemoveListener(onDurationValueChanged);
		reversingToggle.onValueChanged.RemoveListener(onReversingChanged);
	}

	private void onHeightValueChanged(float value)
	{
		if (!canChangeHeight)
		{
			return;
		}
		// Snaps to half units: for example 3.3 becomes Round(6.6)/2 = 3.5.
		float snappedValue = Mathf.Round(value * 2f) / 2f;
		if (snappedValue != value)
		{
			heightUnitsSlider.value = (value = snappedValue);
		}
		if (value != elevatorHeight)
		{
			elevatorHeight = value;
			trackBuilder.applySettingsFromUI(this);
			// The default duration depends on the height just applied, so it is computed after
			// applySettingsFromUI.
			float defaultDuration = (trackSegment as ElevatorStraight).calculateDefaultDuration();
			// If the duration did not change, setDurationOnSegment has not rebuilt the ghost, so
			// it is done here so that the new height still shows.
			if (!setDurationOnSegment(defaultDuration))
			{
				trackBuilder.applySettingsFromUI(this);
				trackBuilder.generateNewGhost();
			}
		}
		valueText.text = value.ToString();
	}

	private void onDurationValueChanged(string value)
	{
		if (!updatingDuration)
		{
			setDurationOnSegment(durationUnitInput.getValue());
		}
	}

	private void onReversingChanged(bool value)
	{
		reversing = value;
		trackBuilder.applySettingsFromUI(this);
		trackBuilder.generateNewGhost();
	}

	private bool setDurationOnSegment(float duration)
	{
		// An equal duration returns false without applying anything; callers use this to know
		// whether the ghost was rebuilt.
		if (this.duration == duration)
		{
			return false;
		}
		this.duration = duration;
		// The listener is detached while the field is written, so the write does not call
		// onDurationValueChanged again.
		durationInput.onValueChanged.RemoveListener(onDurationValueChanged);
		durationUnitInput.setValue(duration);
		durationInput.onValueChanged.AddListener(onDurationValueChanged);
		trackBuilder.applySettingsFromUI(this);
		trackBuilder.generateNewGhost();
		return true;
	}

	public override void loadSettingsFromSegment(TrackSegment4 trackSegment)
	{
		ElevatorStraight elevatorStraight = trackSegment as ElevatorStraight;
		if (elevatorStraight != null)
		{
			elevatorHeight = elevatorStraight.elevatorHeight;
			duration = elevatorStraight.duration;
		}
		else
		{
			// Segments that are not elevators fall back to a height of 4 and keep the current
			// duration.
			elevatorHeight = 4f;
		}
		if (canChangeHeight)
		{
			heightChangeGameObject.SetActive(value: true);
			heightUnitsSlider.SetValueWithoutNotify(elevatorHeight);
			valueText.text = elevatorHeight.ToString();
		}
		else
		{
			heightChangeGameObject.SetActive(value: false);
		}
		// The flag makes onDurationValueChanged ignore this programmatic write.
		updatingDuration = true;
		durationUnitInput.setValue(duration);
		updatingDuration = false;
		// These lines read elevatorStraight, so they only run for elevator segments.
		if (elevatorStraight != null)
		{
			durationUnitInput.GetComponent<InputFieldValidatorFloat>().minValue = elevatorStraight.calculateMinDuration();
			reversing = elevatorStraight.reversing;
		}
	}

	public override void onAfterLoadedSettingsFromRemovedSegment()
	{
		trackBuilder.generateNewGhost();
	}
}
