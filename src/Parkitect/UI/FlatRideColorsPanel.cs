/*
 * Edits a flat ride's custom colors, light colors, and its fence and light switches. setObject
 * caches the ride with its CustomColors and LightSequence components and hooks both color pickers.
 * onShow syncs the toggles and palettes and subscribes to the ride's change events, hiding the
 * controls for missing components; onHide unsubscribes. User edits only queue commands, and the UI
 * updates when the matching change event fires back.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class FlatRideColorsPanel : ObjectInfoTab<Attraction>
	{
		[SerializeField] private ColorPickerButton rideColorPickerButton;
		[SerializeField] private Toggle disableFencesToggle;
		
		[SerializeField] private Transform lightColorSettingsPanel;
		[SerializeField] private ColorPickerButton lightColorPickerButton;
		[SerializeField] private Toggle disableLightsToggle;

		private FlatRide flatRide;
		private CustomColors customColors;
		private LightSequence lightSequence;

		public override void setObject(Attraction attraction)
		{
			// The components are cached before base.setObject. Either may be null, which onShow
			// checks before using it.
			flatRide = attraction as FlatRide;
			customColors = flatRide.GetComponent<CustomColors>();
			lightSequence = flatRide.GetComponent<LightSequence>();
			base.setObject(attraction);

			// The picker handlers are added on each setObject call and are not removed anywhere in
			// this class.
			rideColorPickerButton.OnColorChanged += onRideColorsChanged;
			lightColorPickerButton.OnColorChanged += onLightColorsChanged;
		}

		protected override void onShow()
		{
			base.onShow();

			updateDisableFencesUI();
			updateDisableLightsUI();

			flatRide.OnDisableFencesChanged += updateDisableFencesUI;
			flatRide.OnDisableLightsChanged += updateDisableLightsUI;

			if (customColors == null)
			{
				rideColorPickerButton.gameObject.SetActive(false);
			} else {
				updateCustomColorsUI();
				customColors.OnColorsChanged += updateCustomColorsUI;
			}

			if (lightSequence == null)
			{
				lightColorSettingsPanel.gameObject.SetActive(false);
			}
			else
			{
				// A light sequence with no custom colors keeps its settings panel visible but
				// hides the color picker.
				if (lightSequence.customColors.Length == 0)
				{
					lightColorPickerButton.gameObject.SetActive(false);
				}
				else
				{
					updateLightColorsUI();
					flatRide.OnLightColorsChanged += updateLightColorsUI;
				}
			}
		}

		protected override void onHide()
		{
			base.onHide();

			flatRide.OnDisableFencesChanged -= updateDisableFencesUI;
			flatRide.OnDisableLightsChanged -= updateDisableLightsUI;

			if (customColors != null)
			{
				customColors.OnColorsChanged -= updateCustomColorsUI;	
			}
			
			// This is removed even when it was never added; removing a delegate that is not
			// subscribed leaves a C# event unchanged.
			flatRide.OnLightColorsChanged -= updateLightColorsUI;
		}
		
		private void updateCustomColorsUI()
		{
			rideColorPickerButton.setPalette(customColors.getColors());
		}

		private void updateLightColorsUI()
		{
			lightColorPickerButton.setPalette(lightSequence.customColors);
		}
		
		private void updateDisableFencesUI()
		{
			disableFencesToggle.isOn = flatRide.disableFences;
		}

		private void updateDisableLightsUI()
		{
			disableLightsToggle.isOn = flatRide.disableLights;
		}

		/// <summary>
		/// The changed index is ignored; the whole palette from the picker is sent in one command.
		/// </summary>
		private void onRideColorsChanged(int index)
		{		
			CommandController.Instance.addCommand(new CustomColorsSetCommand(flatRide, rideColorPickerButton.getColors()));
		}

		private void onLightColorsChanged(int index)
		{
			CommandController.Instance.addCommand(new FlatRideChangeLightColorsCommand(flatRide, lightColorPickerButton.getColors()));
		}

		public void onDisableFencesChanged(bool enabled)
		{
			// A command is queued only when the value differs. So a toggle callback caused by
			// updateDisableFencesUI writing the current value does nothing.
			if (enabled != flatRide.disableFences)
			{
				FlatRideChangeDisableFencesCommand command = new FlatRideChangeDisableFencesCommand(flatRide, enabled);
				CommandController.Instance.addCommand(command);
			}
		}

		public void onDisableLightsChanged(bool enabled)
		{
			if (enabled != flatRide.disableLights)
			{
				FlatRideChangeDisableLightsCommand command = new FlatRideChangeDisableLightsCommand(flatRide, enabled);
				CommandController.Instance.addCommand(command);
			}
		}
	}
}
