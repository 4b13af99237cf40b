/*
 * Info tab for a ride with vehicles that lets the player choose the car type and the number of
 * trains. User input never changes the ride directly: the dropdown and slider queue commands, and
 * the ride's change events update the UI. Both controls are locked while the ride is open, and a
 * panel prompting to close it is shown instead. Event subscriptions are made in onShow and dropped
 * in onHide, so setObject must run before the tab is shown.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class VehicleRideVehicleSettingsPanel : ObjectInfoTab<Attraction>
	{
		[SerializeField] private CloseAttractionInfoPanel closeFirstInfoPanel;
		
		[SerializeField] private Slider trainCountSlider;

		[SerializeField] private TextMeshProUGUI trainCountText;

		[SerializeField] private TMP_Dropdown vehicleTypesDropdown;

		private VehicleRide vehicleRide;
		/// <summary>
		/// Copy of the car types offered for this ride; dropdown option i matches entry i.
		/// </summary>
		private List<CoasterCarInstantiator> coasterCarInstantiators;

		public override void setObject(Attraction attraction)
		{
			base.setObject(attraction);
			vehicleRide = attraction as VehicleRide;
			coasterCarInstantiators =
				new List<CoasterCarInstantiator>(
					ScriptableSingleton<AssetManager>.Instance.getCoasterCarInstantiatorsFor(vehicleRide
						.getReferenceName()));
			// The options are rebuilt on every setObject so they match the new ride's list.
			vehicleTypesDropdown.options.Clear();
			foreach (var coasterCarInstantiator in coasterCarInstantiators)
			{
				var optionData = new TMP_Dropdown.OptionData();
				optionData.text = coasterCarInstantiator.getDisplayName();
				vehicleTypesDropdown.options.Add(optionData);
			}

			updateCarTypeUI();
			closeFirstInfoPanel.attraction = attraction;
		}

		protected override void onShow()
		{
			base.onShow();
			if (vehicleRide != null)
			{
				vehicleRide.OnStateChanged.mainThreadEvent += onStateChanged;
				vehicleRide.OnCarTypeChanged += onCarTypeChanged;
				vehicleRide.OnTrainCountChanged += onTrainCountChanged;
				// The slider listener is removed while values are set up, so loading the current
				// count does not queue a command.
				trainCountSlider.onValueChanged.RemoveAllListeners();
				updateMaxTrainCountUI();
				updateCanModify();
				updateTrainCountUI();
				trainCountSlider.onValueChanged.AddListener(onTrainCountChanged);
			}
		}

		protected override void onHide()
		{
			base.onHide();

			// When quitting, unsubscribing is skipped.
			if (GameController.Instance.isQuittingGame)
			{
				return;
			}

			if (vehicleRide != null)
			{
				vehicleRide.OnStateChanged.mainThreadEvent -= onStateChanged;
				vehicleRide.OnCarTypeChanged -= onCarTypeChanged;
				vehicleRide.OnTrainCountChanged -= onTrainCountChanged;
			}
		}

		private void onStateChanged(Attraction.State previousState)
		{
			updateCanModify();
		}

		protected virtual void updateCanModify()
		{
			vehicleTypesDropdown.interactable = !vehicleRide.isOpened();
			trainCountSlider.interactable = !vehicleRide.isOpened();

			closeFirstInfoPanel.gameObject.SetActive(vehicleRide.isOpened());
		}

		public void onCarTypeChanged(int selectedCarTypeIndex)
		{
			// Indexes outside the list, such as -1, are ignored.
			if (selectedCarTypeIndex < 0 || selectedCarTypeIndex >= coasterCarInstantiators.Count)
			{
				return;
			}

			var referenceName = coasterCarInstantiators[selectedCarTypeIndex].getReferenceName();

			// Picking the type already in use queues nothing, so setting the dropdown from code
			// does not add a command.
			if (referenceName.Equals(vehicleRide.carType))
			{
				return;
			}

			CommandController.Instance.addCommand(new VehicleRideChangeVehicleTypeCommand(vehicleRide, referenceName));
		}

		protected virtual void onCarTypeChanged()
		{
			// A new car type can change the maximum train count, so the limit is refreshed before
			// the dropdown.
			updateMaxTrainCountUI();
			updateCarTypeUI();
		}

		private void updateCarTypeUI()
		{
			// If the ride's car type is not in the list, index stays -1 and the dropdown keeps its
			// current value.
			var index = -1;
			var j = 0;
			foreach (var coasterCarInstantiator in coasterCarInstantiators)
			{
				if (coasterCarInstantiator.getReferenceName().Equals(vehicleRide.carType))
				{
					index = j;
					break;
				}

				j++;
			}

			if (index >= 0)
			{
				vehicleTypesDropdown.value = index;
			}

			vehicleTypesDropdown.RefreshShownValue();
		}

		public void onTrainCountChanged(float value)
		{
			// The slider's float is cast to int; the equal-value check makes the call from
			// updateTrainCountUI a no-op.
			var newValue = (int)value;

			if (newValue == vehicleRide.trainCount)
			{
				return;
			}

			CommandController.Instance.addCommand(new VehicleRideChangeTrainCountCommand(vehicleRide, newValue));
		}

		protected virtual void onTrainCountChanged()
		{
			updateTrainCountUI();
		}

		private void updateTrainCountUI()
		{
			trainCountSlider.value = vehicleRide.trainCount;

			updateTrainCountLabelUI();
		}

		protected void updateMaxTrainCountUI()
		{
			trainCountSlider.maxValue = vehicleRide.calculateMaxTrainCount();

			updateTrainCountLabelUI();
		}

		private void updateTrainCountLabelUI()
		{
			// Label reads as current / maximum, for example "3 / 5".
			trainCountText.text = trainCountSlider.value.ToString() + " / " + trainCountSlider.maxValue.ToString();
		}
	}
}
