/*
 * One row in the attraction list panel. It shows the name, status toggles, an editable entrance
 * fee and one status line whose content depends on the current sort. setObject subscribes to the
 * attraction's and its stations' change events, and unbind removes the same handlers, so each
 * change refreshes only the affected text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class AttractionListEntry : UIListPanelEntry<Attraction>
	{
		[SerializeField]
		private TextMeshProUGUI attractionNameText;

		[SerializeField]
		private AttractionStatusToggles attractionStatusToggles;

		[SerializeField]
		private TextMeshProUGUI statusText;
		
		[SerializeField]
		private UIUnitInputField entranceFeeInput;

		private Sort sort = Sort.ALPHABETICAL;

		public override void setObject(Attraction listObject)
		{
			base.setObject(listObject);

			attractionStatusToggles.setAttraction(listObject);

			entranceFeeInput.setValue(listObject.entranceFee);
			// The fee cannot be edited while the park's free ride entrance fees setting is on.
			entranceFeeInput.inputField.interactable = !GameController.Instance.park.settings.freeRideEntranceFees;

			updateNameUI();
			updateStatusUI();

			// These are main-thread variants of the events, so the UI text is updated on the main
			// thread.
			listObject.OnGuestsOnRideChanged.mainThreadEvent += updateStatusUI;
			listObject.OnConditionChanged.mainThreadEvent += updateStatusUI;
			listObject.OnStateChanged.mainThreadEvent += onAttractionStateChanged;
			listObject.OnEntranceFeeChanged += onEntranceFeeChanged;
			listObject.OnCustomizedNameChanged += updateNameUI;
			listObject.OnSatisfactionRateChanged.mainThreadEvent += updateStatusUI;

			// observe the queueing of every station of the given kiosk
			foreach (var station in getObject().getStationControllers())
			{
				station.OnQueueingGuestsChanged.mainThreadEvent += updateStatusUI;
			}
		}

		protected override void unbind()
		{
			base.unbind();

			// Mirrors every subscription made in setObject, station queue events included.
			entryObject.OnGuestsOnRideChanged.mainThreadEvent -= updateStatusUI;
			entryObject.OnConditionChanged.mainThreadEvent -= updateStatusUI;
			entryObject.OnStateChanged.mainThreadEvent -= onAttractionStateChanged;
			entryObject.OnEntranceFeeChanged -= onEntranceFeeChanged;
			entryObject.OnCustomizedNameChanged -= updateNameUI;
			entryObject.OnSatisfactionRateChanged.mainThreadEvent -= updateStatusUI;

			// unregister queueing events
			foreach (var station in getObject().getStationControllers())
			{
				station.OnQueueingGuestsChanged.mainThreadEvent -= updateStatusUI;
			}
		}
		
		private void onEntranceFeeChanged()
		{
			entranceFeeInput.setValue(getObject().entranceFee);
		}

		public void onChangeEntranceFee(float entranceFee)
		{
			// An unchanged value returns early, so no command is issued.
			if(entranceFee == getObject().entranceFee)
				return;

			CommandController.Instance.addCommand(new AttractionChangeEntranceFeeCommand(getObject(), entranceFee));
		}

		private void onAttractionStateChanged(Attraction.State previousState)
		{
			updateStatusUI();
		}

		private void updateNameUI()
		{
			attractionNameText.text = getObject().getCustomizedName();
		}

		private void updateStatusUI()
		{
			// Under a profit, rating or safety sort the row shows that value. Alphabetical shows
			// the state description when the ride is not open or is broken, and otherwise shows
			// guests on the ride and in the queue.
			if(this.sort == Sort.PROFIT_LAST_MONTH)
			{
				statusText.text = I18N.GetString("Profit last month: {0}",TextUtility.formatMoney(getObject().getProfitLastMonth()));
			}
			else if(this.sort == Sort.PROFIT_TOTAL)
			{
				statusText.text = I18N.GetString("Total Profit: {0}",TextUtility.formatMoney(getObject().getTotalProfit()));
			}else if(this.sort == Sort.SATISFACTION)
			{
				statusText.text = I18N.GetString("Satisfaction: {0}",TextUtility.formatPercentage(getObject().getSatisfactionRate()));
			}else if(this.sort == Sort.EXCITEMENT)
			{
				statusText.text = I18N.GetString("Excitement: {0}",TextUtility.formatExcitementRating(getObject().getExcitementRatingForUI()));
			}else if(this.sort == Sort.INTENSITY)
			{
				statusText.text = I18N.GetString("Intensity: {0}",TextUtility.formatIntensityRating(getObject().getIntensityRatingForUI(),true));
			}else if(this.sort == Sort.NAUSEA)
			{
				statusText.text = I18N.GetString("Nausea: {0}",TextUtility.formatNauseaRating(getObject().getNauseaRatingForUI(),true));
			}else if(this.sort == Sort.SAFETY)
			{
				statusText.text = I18N.GetString("Safety: {0}",TextUtility.formatPercentage(getObject().getSafety(),0));
			}
			else
			{
				if (getObject().state != Attraction.State.OPENED || getObject().isBroken())
				{
					statusText.text = getObject().getStateDescription();
				}
				else
				{
					statusText.text = I18N.GetString("{0} guests on ride, {1} in queue", getObject().getGuestsOnRideCount(), getObject().getQueueingGuestsCount());
				}
			}
		}

		public void setSort(Sort sort)
		{
			// Setting the same sort again does nothing and does not redraw the row.
			if (this.sort == sort)
				return;

			this.sort = sort;
			updateStatusUI();
		}

		/// <summary>
		/// Chooses which value the status line shows; ALPHABETICAL gives the default status text.
		/// </summary>
		public enum Sort
		{
			ALPHABETICAL,
			PROFIT_LAST_MONTH,
			PROFIT_TOTAL,

			SATISFACTION,
			EXCITEMENT,
			INTENSITY,
			NAUSEA,

			SAFETY
		}

		public void onClicked()
		{
			// Clicking the row opens the attraction's info window.
			getObject().onOpenInfoWindow();
		}

		public void onFocusCameraClicked()
		{
			// Moves the camera to the attraction's transform position.
			GameController.Instance.cameraController.panTo(getObject().transform.position);
		}
	}
}
