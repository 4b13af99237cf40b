/*
 * Fills a window with one ProductSelectEntry for each product the given shop can offer. Each entry
 * gets the shop and that product's settings, and keeps itself in sync from then on.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Parkitect.UI
{
	public class ProductSelectWindow : UIWindow
	{
		[SerializeField]
		private RectTransform content;
		
		private List<Product> selectedProducts;

		private ProductShop productShop;
		
		public void setShop(ProductShop productShop)
		{
			this.selectedProducts = productShop.selectedProducts.ToList();

			var settings = productShop.getSettings() as ProductShopSettings;
			foreach (var product in productShop.getPossibleProducts())
			{
				ProductSelectEntry entry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.shopProductSelectEntry);
				entry.setProductSettings(productShop, settings.getProductSettings(product));
				// Passing false keeps the prefab's local layout values, so the row fits the
				// content's layout instead of keeping a world position.
				entry.transform.SetParent(content.transform, false);
			}
		}
	}
}
