/*
 * Edits scenario-wide rules: starting money, land price, loans, terraforming and building limits,
 * fee rules, the description and tracked-ride resistance. Start copies the park's parkInfo,
 * settings and scenario values into the controls. The public setters write each control's value
 * back to the same objects, and some also refresh a value label or the terraforming slider's
 * interactability.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ScenarioSettingsPanel : MonoBehaviour
	{
		[SerializeField]
		private UIUnitInputField moneyText;

		[SerializeField]
		private Toggle loansEnabledToggle;

		[SerializeField]
		private UIUnitInputField landTilePriceText;

		[SerializeField]
		private Toggle disallowTerraformingToggle;

		[SerializeField]
		private Slider terraformingCostSlider;

		[SerializeField]
		private TMP_Text terraformingCostValueLabel;

		[SerializeField]
		private Toggle disallowUndergroundBuildingToggle;

		[SerializeField]
		private UIUnitInputField globalHeightRestriction;

		[SerializeField]
		private Toggle cantChangeParkEntranceFeeToggle;

		[SerializeField]
		private Toggle freeRideEntranceFeeToggle;

		[SerializeField]
		private Toggle freeShopProductsToggle;

		[SerializeField]
		private TMP_InputField descriptionInputField;

		[SerializeField]
		private Transform editorOnlySettings;

		[SerializeField]
		private Slider rollingResistanceSlider;

		[SerializeField]
		private TMP_Text rollingResistanceValueLabel;

		[SerializeField]
		private Slider airResistanceSlider;

		[SerializeField]
		private TMP_Text airResistanceValueLabel;

		private void Start()
		{
			this.moneyText.setValue((float)GameController.Instance.park.parkInfo.money);
			this.loansEnabledToggle.isOn = GameController.Instance.park.settings.loansEnabled;
			// A null description leaves the input field's existing text in place.
			if (GameController.Instance.park.scenario.description != null)
			{
				this.descriptionInputField.text = GameController.Instance.park.scenario.description;
			}
			this.landTilePriceText.setValue(GameController.Instance.park.parkInfo.landTilePrice);
			this.globalHeightRestriction.setValue(GameController.Instance.park.settings.globalHeightRestriction);
			this.disallowTerraformingToggle.isOn = GameController.Instance.park.settings.disallowTerraforming;
			this.disallowUndergroundBuildingToggle.isOn = GameController.Instance.park.settings.disallowUndergroundBuilding;
			this.cantChangeParkEntranceFeeToggle.isOn = GameController.Instance.park.settings.cantChangeParkEntranceFee;
			this.freeRideEntranceFeeToggle.isOn = GameController.Instance.park.settings.freeRideEntranceFees;
			this.freeShopProductsToggle.isOn = GameController.Instance.park.settings.freeShopProducts;
			// The slider works in quarter steps of the multiplier: a multiplier of 0.5 shows as 2,
			// and setTerraformingCostMultiplier divides by 4 on the way back.
			this.terraformingCostSlider.value = GameController.Instance.park.settings.terraformingCostMultiplicator * 4f;
			// The cost slider is locked whenever terraforming is disallowed, and
			// setDisallowTerraforming keeps this in step afterwards.
			this.terraformingCostSlider.interactable = !GameController.Instance.park.settings.disallowTerraforming;
			// Hides the editor-only settings group at start.
			this.editorOnlySettings.gameObject.SetActive(false);
		}

		public void setLoansEnabled(bool enabled)
		{
			GameController.Instance.park.settings.loansEnabled = enabled;
		}

		public void setMoney(float value)
		{
			// Goes through parkInfo.setMoney rather than assigning a field.
			GameController.Instance.park.parkInfo.setMoney(value);
		}

		public void setBLARB(double value)
		{
		}

		public void setLandTilePrice(float value)
		{
			GameController.Instance.park.parkInfo.landTilePrice = value;
		}

		public void setDisallowTerraforming(bool value)
		{
			GameController.Instance.park.settings.disallowTerraforming = value;
			// Reads the value back from settings so the slider follows what was stored.
			this.terraformingCostSlider.interactable = !GameController.Instance.park.settings.disallowTerraforming;
		}

		public void setDisallowUndergroundBuilding(bool value)
		{
			GameController.Instance.park.settings.disallowUndergroundBuilding = value;
		}

		public void setGlobalHeightRestriction(int value)
		{
			GameController.Instance.park.settings.globalHeightRestriction = value;
		}

		public void setCantChangeParkEntranceFee(bool value)
		{
			GameController.Instance.park.settings.cantChangeParkEntranceFee = value;
		}

		public void setFreeRideEntranceFee(bool value)
		{
			GameController.Instance.park.settings.freeRideEntranceFees = value;
		}

		public void setFreeShopProducts(bool value)
		{
			GameController.Instance.park.settings.freeShopProducts = value;
		}

		public void onScenarioDescriptionChanged(string value)
		{
			GameController.Instance.park.scenario.description = value;
		}

		/// <summary>
		/// The slider gives a whole percentage. A value of 80 becomes a multiplier of 0.8, which is
		/// stored and then passed to formatPercentage with 0 as the second argument for the label.
		/// </summary>
		public void setRollingResistance(float value)
		{
			GameController.Instance.park.settings.trackedRideRollingResistanceMultiplicator = value / 100f;
			this.rollingResistanceValueLabel.text = TextUtility.formatPercentage(GameController.Instance.park.settings.trackedRideRollingResistanceMultiplicator, 0);
		}

		/// <summary>
		/// Same percentage conversion as setRollingResistance, applied to air resistance.
		/// </summary>
		public void setAirResistance(float value)
		{
			GameController.Instance.park.settings.trackedRideAirResistanceMultiplicator = value / 100f;
			this.airResistanceValueLabel.text = TextUtility.formatPercentage(GameController.Instance.park.settings.trackedRideAirResistanceMultiplicator, 0);
		}

		/// <summary>
		/// Inverse of the times-4 scaling in Start: slider 3 stores 0.75, and the label reads x
		/// followed by formatNumber of 0.75 with 2 as the second argument.
		/// </summary>
		public void setTerraformingCostMultiplier(float value)
		{
			GameController.Instance.park.settings.terraformingCostMultiplicator = value / 4f;
			this.terraformingCostValueLabel.text = "x" + TextUtility.formatNumber(GameController.Instance.park.settings.terraformingCostMultiplicator, 2);
		}
	}
}
