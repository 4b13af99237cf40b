/*
 * Edits one ingredient of a shop product through a row with name, stock, amount in transit, cost
 * and an amount slider. setResourceSettings must run first, because it stores the shop, product
 * and settings and subscribes to stock, transit and percentage events. OnDestroy later removes
 * those handlers. Slider moves become commands, and the percentage change they cause returns
 * through OnPercentageChanged to refresh the slider and the cost. Each cost refresh raises
 * OnCostsChanged so the owner can recompute totals.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ProductIngredientEntry : MonoBehaviour
	{
		public delegate void OnCostsChangedHandler();
		public event OnCostsChangedHandler OnCostsChanged;
		
		[SerializeField] private TMPro.TextMeshProUGUI nameText;
		[SerializeField] private TMPro.TextMeshProUGUI stockText;
		[SerializeField] private TMPro.TextMeshProUGUI orderedText;
		[SerializeField] private TMPro.TextMeshProUGUI costsText;

		[SerializeField] private Slider amountSlider;

	    private ResourceSettings resourceSettings;
	    private ProductShop shop;
	    private Product product;
	    private Ingredient ingredient;
	    
	    public void setResourceSettings(ResourceSettings resourceSettings, ProductShop shop, Product product, Ingredient ingredient)
		{
			this.resourceSettings = resourceSettings;
			this.shop = shop;
			this.product = product;
			this.ingredient = ingredient;
			
		    shop.stock.OnContentChanged.mainThreadEvent += this.updateStockContentsUI;
			shop.resourcesInTransit.OnContentChanged.mainThreadEvent += this.updateStockContentsUI;
			// Percentage changes come back here, whether they start at this slider or elsewhere,
			// so the slider and cost stay in step with the settings.
			resourceSettings.OnPercentageChanged += this.updateAmountUI;

			this.nameText.text = resourceSettings.resource.getName();
			
			this.updateStockContentsUI();
			this.updateCostsUI();

			// Ingredients that are not tweakable keep a fixed amount, so their slider is hidden
			// rather than synced.
			if(ingredient.tweakable)
			    this.updateAmountUI();
			else
				this.amountSlider.gameObject.SetActive(false);
		}
		
		/// <summary>
		/// Handlers must be removed here because the shop and settings outlive this row, and
		/// otherwise they would keep calling into a destroyed object.
		/// </summary>
		private void OnDestroy()
		{
			shop.stock.OnContentChanged.mainThreadEvent -= this.updateStockContentsUI;
			shop.resourcesInTransit.OnContentChanged.mainThreadEvent -= this.updateStockContentsUI;
			resourceSettings.OnPercentageChanged -= this.updateAmountUI;
		}

		private void updateAmountUI()
		{
			// Setting the slider value can fire its change callback, which reaches
			// onPercentageChanged with the same value and stops at its equality guard.
			this.amountSlider.value = resourceSettings.percentage;
			
			this.updateCostsUI();
		}

	    public void onPercentageChanged(float value)
		{
		    // The guard stops a redundant command when the slider only echoes the stored
		    // percentage.
		    if (resourceSettings.percentage == value)
                return;

            CommandController.Instance.addCommand(
                new ShopChangeProductIngredientPercentageCommand(shop, product, ingredient, value));
		}

		private void updateStockContentsUI()
		{
			this.stockText.text = shop.stock.getAmount(resourceSettings.resource).ToString("F2");
			this.orderedText.text = shop.resourcesInTransit.getAmount(resourceSettings.resource).ToString("F2");
		}
		
		private void updateCostsUI()
		{
			// Cost per sale is the resource cost times the percentage. For example, 2.00 × 0.5
			// shows 1.00.
			costsText.text = TextUtility.formatMoney(resourceSettings.resource.getCosts() * resourceSettings.percentage);
	    
			OnCostsChanged?.Invoke();
		}
	}
}
