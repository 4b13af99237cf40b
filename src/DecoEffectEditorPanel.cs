/*
 * Edits a deco-object effect entry on the timeline: its duration, its particle size multiplier and
 * whether the object starts enabled. Call setEffectEntry before initialize. It subscribes to the
 * entry's duration and settings events and to the effect's default-enabled event, while initialize
 * subscribes to the current settings object's size event. Each user edit becomes a command sent to
 * CommandController. The resulting change events refresh the widgets through no-notify setters or
 * the updatingDurationValue guard, so a refresh issues no second command. OnDisable drops these
 * subscriptions.
 */
using System.Collections.Generic;
using I2.Loc;
using Parkitect.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DecoEffectEditorPanel : AbstractEditorPanel
{
	[SerializeField]
	private UIUnitInputField durationInputField;

	[SerializeField]
	private RectTransform sliderTransform;

	[SerializeField]
	private Slider sizeSlider;

	[SerializeField]
	private TextMeshProUGUI sizeLabel;

	[SerializeField]
	private TMP_Dropdown defaultStateDropdown;

	private EffectEntry effectEntry;

	private EffectDecoObject effectDecoObject;

	private EffectDecoObject.Settings settings;

	private bool updatingDurationValue;

	/// <summary>
	/// Requires a non-null entry whose effect is an EffectDecoObject, otherwise the cast throws.
	/// Handlers are first removed from the previous entry and effect, so only one set stays
	/// attached.
	/// </summary>
	public void setEffectEntry(EffectEntry effectEntry)
	{
		if (this.effectEntry != null)
		{
			this.effectEntry.onDurationChanged -= onEffectEntryDurationChanged;
			this.effectEntry.onSettingsChanged -= onEffectEntrySettingsChanged;
			if (effectDecoObject != null)
			{
				effectDecoObject.onDefaultEnabledChanged -= onDefaultEnabledChanged;
			}
		}
		this.effectEntry = effectEntry;
		effectEntry.onDurationChanged += onEffectEntryDurationChanged;
		effectEntry.onSettingsChanged += onEffectEntrySettingsChanged;
		effectDecoObject = (EffectDecoObject)effectEntry.getEffect();
		effectDecoObject.onDefaultEnabledChanged += onDefaultEnabledChanged;
	}

	private void unregisterSettingsEvents()
	{
		if (settings != null)
		{
			settings.onSizeChanged -= onSettingsSizeChanged;
		}
	}

	private void registerSettingsEvents()
	{
		if (settings != null)
		{
			settings.onSizeChanged += onSettingsSizeChanged;
		}
	}

	public override void initialize()
	{
		base.initialize();
		// Removes the size handler from any earlier settings object before settings is replaced
		// below.
		unregisterSettingsEvents();
		if (effectEntry.settings is EffectDecoObject.Settings)
		{
			settings = (EffectDecoObject.Settings)effectEntry.settings;
			registerSettingsEvents();
		}
		else
		{
			// The entry has no deco settings yet, so a fresh default object backs the UI. When the
			// effect supports sizing, a size command carrying the effect's configured value is
			// also sent.
			settings = new EffectDecoObject.Settings();
			registerSettingsEvents();
			if (effectDecoObject.customParticleSystemSettings != null)
			{
				CommandController.Instance.addCommand(new EffectBoxChangeEffectDecoObjectSizeCommand(effectTimelineEditor.effectBox, effectEntry, effectDecoObject.customParticleSystemSettings.getValue()));
			}
		}
		// The validator limits typed durations to the effect's allowed range.
		durationInputField.GetComponent<InputFieldValidatorFloat>().minValue = effectDecoObject.minDuration;
		durationInputField.GetComponent<InputFieldValidatorFloat>().maxValue = effectDecoObject.maxDuration;
		updatingDurationValue = true;
		durationInputField.setValue(effectEntry.duration);
		updatingDurationValue = false;
		// The slider appears only when the effect has custom particle settings; updateSizeUI
		// dereferences those settings, so it runs only in that case.
		sliderTransform.gameObject.SetActive(effectDecoObject.customParticleSystemSettings != null);
		if (effectDecoObject.customParticleSystemSettings != null)
		{
			updateSizeUI();
		}
		// Option index 0 means disabled and 1 means enabled; onDefaultStateChanged and
		// onDefaultEnabledChanged rely on this order.
		List<string> list = new List<string>();
		list.Add(I18N.GetString("Disabled"));
		list.Add(I18N.GetString("Enabled"));
		defaultStateDropdown.AddOptions(list);
		if (effectDecoObject.getDefaultEnabled())
		{
			defaultStateDropdown.SetValueWithoutNotify(1);
		}
		else
		{
			defaultStateDropdown.SetValueWithoutNotify(0);
		}
	}

	/// <summary>
	/// Undoes the subscriptions made by setEffectEntry and initialize, so a disabled panel stops
	/// reacting to entry changes.
	/// </summary>
	private void OnDisable()
	{
		unregisterSettingsEvents();
		if (effectEntry != null)
		{
			effectEntry.onDurationChanged -= onEffectEntryDurationChanged;
			effectEntry.onSettingsChanged -= onEffectEntrySettingsChanged;
			if (effectDecoObject != null)
			{
				effectDecoObject.onDefaultEnabledChanged -= onDefaultEnabledChanged;
			}
		}
	}

	private void updateSizeUI()
	{
		// Size is shown with two decimals, e.g. 1.5 becomes 1.50.
		sizeLabel.text = TextUtility.formatNumber(settings.size, 2);
		// The range is set before the value so SetValueWithoutNotify clamps against the current
		// bounds.
		sizeSlider.minValue = effectDecoObject.customParticleSystemSettings.multiplierMin;
		sizeSlider.maxValue = effectDecoObject.customParticleSystemSettings.multiplierMax;
		sizeSlider.SetValueWithoutNotify(settings.size);
	}

	private void onEffectEntryDurationChanged(EffectEntry effectEntry, float duration)
	{
		updatingDurationValue = true;
		durationInputField.setValue(effectEntry.duration);
		updatingDurationValue = false;
	}

	private void onEffectEntrySettingsChanged()
	{
		// This replaces the settings object and moves the onSizeChanged subscription to it.
		unregisterSettingsEvents();
		settings = (EffectDecoObject.Settings)effectEntry.settings;
		registerSettingsEvents();
	}

	public void onDurationChanged(float duration)
	{
		if (!updatingDurationValue)
		{
			CommandController.Instance.addCommand(new EffectBoxChangeEntryDurationCommand(effectTimelineEditor.effectBox, effectEntry, duration));
		}
	}

	/// <summary>
	/// updateSizeUI uses SetValueWithoutNotify, so its refreshes do not reach this handler as
	/// slider changes.
	/// </summary>
	public void onSizeChanged(float size)
	{
		CommandController.Instance.addCommand(new EffectBoxChangeEffectDecoObjectSizeCommand(effectTimelineEditor.effectBox, effectEntry, size));
	}

	private void onSettingsSizeChanged()
	{
		updateSizeUI();
	}

	/// <summary>
	/// Index 1 maps to enabled; any other index maps to disabled.
	/// </summary>
	public void onDefaultStateChanged(int index)
	{
		if (effectDecoObject != null)
		{
			CommandController.Instance.addCommand(new EffectBoxChangeEffectDecoObjectDefaultEnabledCommand(effectTimelineEditor.effectBox, effectEntry, index == 1));
		}
	}

	private void onDefaultEnabledChanged(bool enabled)
	{
		// Uses the no-notify setter, so mirroring the change issues no new command.
		defaultStateDropdown.SetValueWithoutNotify(enabled ? 1 : 0);
	}
}
