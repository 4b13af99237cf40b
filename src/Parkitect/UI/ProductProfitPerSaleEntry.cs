/*
 * Shows the profit of one sale of a product: its set price minus the cost of every ingredient at
 * its current percentage. updateProfitPerSale can be called again whenever ingredient costs
 * change.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class ProductProfitPerSaleEntry : MonoBehaviour
	{
		[SerializeField] private TMPro.TextMeshProUGUI totalCostsText;

	    private Product product;
		private ProductShop shop;

		public void setProduct(Product product, ProductShop shop)
		{
			this.product = product;
			this.shop = shop;

			this.updateProfitPerSale();
		}
		
		public void updateProfitPerSale()
		{
			var settings = ((ProductShopSettings)shop.getSettings()).getProductSettings(product);
			float ingredientCosts = 0;
			
			foreach (var ingredient in product.ingredients)
			{
				var ingredientSettings = settings.getResourceSetting(ingredient.resource);
				ingredientCosts +=
					ingredientSettings.resource.getCosts() * ingredientSettings.percentage;
			}

			// For example, a price of 3.00 with ingredients 1.00 × 1 and 0.50 × 0.8 gives costs of
			// 1.40 and a profit of 1.60. The result can be negative.
			float profit = settings.price - ingredientCosts;
			
	        this.totalCostsText.text = I18N.GetString("Profit per sale: {0}", TextUtility.formatMoney(profit));
		}
	}
}
