/*
 * Shows one product as a toggle that mirrors its selected state and turns user clicks into
 * selection commands. setProductSettings subscribes to OnSelectedChanged, and OnDestroy
 * unsubscribes, so the toggle follows changes from any source.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ProductSelectEntry : MonoBehaviour
	{
		[SerializeField] private Toggle toggle;
		[SerializeField] private TMPro.TextMeshProUGUI text;

		private ProductShop productShop;
		private ProductSettings productSettings;
		
		public void setProductSettings(ProductShop productShop, ProductSettings productSettings)
		{
			this.productShop = productShop;
			this.productSettings = productSettings;
			this.text.text = productSettings.product.getName();
			productSettings.OnSelectedChanged += this.updateToggleUI;

			this.updateToggleUI();
		}

		private void OnDestroy()
		{
			productSettings.OnSelectedChanged -= this.updateToggleUI;
		}

		private void updateToggleUI()
		{
			this.toggle.isOn = productSettings.selected;
		}
		
		public void select(bool selected)
		{
			// When updateToggleUI sets the toggle, the toggle calls back here with the state that
			// is already stored, and this return keeps that from issuing a command.
			if (selected == productSettings.selected)
				return;

			CommandController.Instance.addCommand(new ShopChangeProductSelectionCommand(this.productShop, productSettings.product, selected));
		}
	}
}
