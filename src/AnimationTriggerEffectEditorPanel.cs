/*
 * Edits the duration of an animation-trigger effect entry on the timeline. Call setEffectEntry
 * before initialize, because initialize reads the entry's effect. Values typed into the field
 * become commands sent to CommandController. Duration changes coming from the entry are written
 * back to the field while updatingDurationValue is set, so they are not sent again as commands.
 */
using Parkitect.UI;
using UnityEngine;

public class AnimationTriggerEffectEditorPanel : AbstractEditorPanel
{
	[SerializeField]
	private UIUnitInputField durationInputField;

	private EffectEntry effectEntry;

	private bool updatingDurationValue;

	public void setEffectEntry(EffectEntry effectEntry)
	{
		if (this.effectEntry != null)
		{
			this.effectEntry.onDurationChanged -= onEffectEntryDurationChanged;
		}
		this.effectEntry = effectEntry;
		if (effectEntry != null)
		{
			effectEntry.onDurationChanged += onEffectEntryDurationChanged;
		}
	}

	public override void initialize()
	{
		base.initialize();
		// Requires the entry's effect to be a ModAnimationTrigger; when its duration is fixed, the
		// field is hidden and left unset.
		bool isDurationCustomizable = (effectEntry.getEffect() as ModAnimationTrigger).isDurationCustomizable;
		durationInputField.gameObject.SetActive(isDurationCustomizable);
		if (isDurationCustomizable)
		{
			// The flag makes onDurationChanged ignore any callback setValue raises, so loading the
			// value issues no command.
			updatingDurationValue = true;
			durationInputField.setValue(effectEntry.duration);
			updatingDurationValue = false;
		}
	}

	private void OnDisable()
	{
		if (effectEntry != null)
		{
			effectEntry.onDurationChanged -= onEffectEntryDurationChanged;
		}
	}

	private void onEffectEntryDurationChanged(EffectEntry effectEntry, float duration)
	{
		updatingDurationValue = true;
		durationInputField.setValue(effectEntry.duration);
		updatingDurationValue = false;
	}

	public void onDurationChanged(float duration)
	{
		if (!updatingDurationValue)
		{
			CommandController.Instance.addCommand(new EffectBoxChangeEntryDurationCommand(effectTimelineEditor.effectBox, effectEntry, duration));
		}
	}
}
