/*
 * Shows one product of a shop as an editable row: preview, price, ingredient rows, profit per
 * sale, sales, satisfaction, stock state and colour options. setProductSettings must run first. It
 * stores the settings and shop, builds the child rows, subscribes to settings and stock events,
 * and calls each update method once so the row starts in the current state. User edits do not
 * change the settings directly. They queue commands through CommandController, and the subscribed
 * events then refresh the UI. OnDestroy removes the same subscriptions.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ShopProductInfoEntry : MonoBehaviour
	{
		[SerializeField]
		private RawImage productImage;
		[SerializeField]
		private GameObject outOfStockIndicator;
		[SerializeField]
		private TextMeshProUGUI nameText;
		[SerializeField]
		private UIUnitInputField priceInput;
		[SerializeField]
		private Transform ingredientsParent;
		[SerializeField]
		private TextMeshProUGUI satisfactionText;
		[SerializeField]
		private TextMeshProUGUI salesNumbersText;
		[SerializeField]
		private TextMeshProUGUI profitsText;
		[SerializeField]
		private Toggle synchronizedPricesToggle;
		[SerializeField]
		private ColorPickerButton colorPickerButton;
		[SerializeField]
		private RectTransform productOptionsRect;
		[SerializeField]
		private Toggle customColorsToggle;

		private ProductProfitPerSaleEntry profitPerSaleEntry;
		private ProductSettings productSettings;
		private ProductShop shop;

		public void setProductSettings(ProductSettings productSettings, Product product, ProductShop shop)
		{
			this.productSettings = productSettings;
			this.shop = shop;

			nameText.text = I18N.GetString(product.getName());

			// force custom colors and hide the toggle if the product has no randomized colors
			CustomColors customColors = product.GetComponent<CustomColors>();
			// A CustomColors component with none of its four slots set to RANDOMIZE_SATURATED has
			// fixed colours, so custom colours are forced on and the toggle is hidden.
			if (customColors != null && customColors.slot0Initialization != CustomColors.InitializationOption.RANDOMIZE_SATURATED && customColors.slot1Initialization != CustomColors.InitializationOption.RANDOMIZE_SATURATED && customColors.slot2Initialization != CustomColors.InitializationOption.RANDOMIZE_SATURATED && customColors.slot3Initialization != CustomColors.InitializationOption.RANDOMIZE_SATURATED)
			{
				customColorsToggle.isOn = true;
				customColorsToggle.gameObject.SetActive(false);
			}

			// The whole palette from the picker is sent in one command, whichever slot index
			// changed.
			colorPickerButton.OnColorChanged += delegate(int index)
			{
				CommandController.Instance.addCommand(new ShopChangeProductColorsCommand(shop, productSettings.product, colorPickerButton.getColors()), null, true);
			};
			PreviewRenderer.Instance.render(product.gameObject, onItemRendered, true);
			foreach (Ingredient ingredient in product.ingredients)
			{
				ResourceSettings resourceSetting = productSettings.getResourceSetting(ingredient.resource);
				// Each ingredient row listens for cost changes so the profit-per-sale row can be
				// recalculated.
				ProductIngredientEntry productIngredientEntry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.productIngredientEntryGO);
				productIngredientEntry.setResourceSettings(resourceSetting, shop, product, ingredient);
				productIngredientEntry.OnCostsChanged += onIngredientCostsChanged;
				productIngredientEntry.transform.SetParent(ingredientsParent, false);
			}
			// Created after the ingredient loop, so under the same parent it sits after all
			// ingredient rows.
			profitPerSaleEntry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.productProfitPerSaleEntryGO);
			profitPerSaleEntry.setProduct(product, shop);
			profitPerSaleEntry.transform.SetParent(ingredientsParent, false);
			// Sales, satisfaction and stock changes are subscribed through mainThreadEvent, while
			// price, price sync and colour changes use plain events.
			productSettings.OnSalesNumbersChanged.mainThreadEvent += updateSalesNumbersUI;
			productSettings.OnSatisfactionChanged.mainThreadEvent += updateSatisfactionUI;
			productSettings.OnPriceChanged += updatePriceUI;
			productSettings.OnPriceSyncChanged += updatePriceSyncUI;
			productSettings.OnColorsChanged += updateProductOptionsUI;
			shop.stock.OnContentChanged.mainThreadEvent += updateCanProduceUI;
			// The events only report later changes, so each view is filled once here; satisfaction
			// gets the current rate as its argument.
			updatePriceSyncUI();
			updatePriceUI();
			updateSalesNumbersUI();
			updateSatisfactionUI(productSettings.satisfactionRate);
			updateCanProduceUI();
			updateProductOptionsUI();
			// While the park's free shop products setting is on, the price field cannot be edited.
			priceInput.inputField.interactable = !GameController.Instance.park.settings.freeShopProducts;
		}

		/// <summary>
		/// Unsubscribes the exact handlers added in setProductSettings, so it relies on
		/// productSettings and shop having been set there.
		/// </summary>
		private void OnDestroy()
		{
			productSettings.OnSalesNumbersChanged.mainThreadEvent -= updateSalesNumbersUI;
			productSettings.OnSatisfactionChanged.mainThreadEvent -= updateSatisfactionUI;
			productSettings.OnPriceChanged -= updatePriceUI;
			productSettings.OnPriceSyncChanged -= updatePriceSyncUI;
			productSettings.OnColorsChanged -= updateProductOptionsUI;
			shop.stock.OnContentChanged.mainThreadEvent -= updateCanProduceUI;
		}

		private void updateProductOptionsUI()
		{
			CustomColors customColors = productSettings.product.GetComponent<CustomColors>();
			// Products without CustomColors, or whose colours cannot be picked, hide the whole
			// options area and skip the rest.
			if (customColors == null || !customColors.canPickColor)
			{
				productOptionsRect.gameObject.SetActive(false);
				return;
			}
			customColorsToggle.isOn = productSettings.colors != null;
			// Without stored custom colours, the picker shows a copy of the component's colours,
			// so picker edits do not write into the component's array.
			colorPickerButton.setPalette(productSettings.colors ?? (Color[])customColors.getColors().Clone());
		}

		private void updatePriceUI()
		{
			priceInput.setValue(productSettings.price);
			profitPerSaleEntry.updateProfitPerSale();
		}

		private void updatePriceSyncUI()
		{
			synchronizedPricesToggle.isOn = productSettings.synchronizedPrice;
		}

		public void updateCanProduceUI()
		{
			outOfStockIndicator.gameObject.SetActive(!shop.canProduce(productSettings.product));
		}

		public void updateSalesNumbersUI()
		{
			salesNumbersText.text = I18N.GetString("Sales#: {0}", new object[]
			{
				TextUtility.formatNumber((long)productSettings.salesNumbers)
			});
			profitsText.text = I18N.GetString("Profits: {0}", new object[]
			{
				TextUtility.formatMoney(productSettings.profits)
			});
		}

		public void updateSatisfactionUI(float newSatisfaction)
		{
			// The rate is a fraction scaled to a percent before formatting; 0.875 is shown from
			// 87.5.
			satisfactionText.text = I18N.GetString("Satisfaction: {0}%", new object[]
			{
				TextUtility.formatNumber(newSatisfaction * 100f, 2)
			});
		}

		public void onPriceChanged(float price)
		{
			// A price equal to the stored one queues no command, so only actual changes reach
			// CommandController.
			if (price == productSettings.price)
			{
				return;
			}
			CommandController.Instance.addCommand(new ShopChangeProductPriceCommand(shop, productSettings.product, price), null, true);
		}

		public void onSynchronizePriceChanged(bool enable)
		{
			if (productSettings.synchronizedPrice == enable)
			{
				return;
			}
			CommandController.Instance.addCommand(new ShopChangeProductPriceSyncCommand(shop, productSettings.product, enable), null, true);
		}

		public void onCustomColorsToggleChanged(bool enabled)
		{
			// A null colour array in the settings means the product uses its default colours.
			bool hasCustomColors = productSettings.colors != null;
			if (enabled == hasCustomColors)
			{
				return;
			}
			// Turning custom colours on seeds them with a copy of the product's current component
			// colours. Turning them off sends null, which updateProductOptionsUI then reads as no
			// custom colours.
			if (enabled)
			{
				CustomColors customColors = productSettings.product.GetComponent<CustomColors>();
				CommandController.Instance.addCommand(new ShopChangeProductColorsCommand(shop, productSettings.product, (Color[])customColors.getColors().Clone()), null, true);
				return;
			}
			CommandController.Instance.addCommand(new ShopChangeProductColorsCommand(shop, productSettings.product, null), null, true);
		}

		private void onIngredientCostsChanged()
		{
			profitPerSaleEntry.updateProfitPerSale();
		}

		protected void onItemRendered(GameObject prefab, Texture texture)
		{
			if (productImage != null)
			{
				productImage.texture = texture;
			}
		}

		public void showProductInfoTooltip()
		{
			// The tooltip content is built lazily through the callback passed to the tooltip
			// controller.
			UITooltipController.Instance.showTooltip(instantiateProductInfoTooltip);
		}

		private Transform instantiateProductInfoTooltip()
		{
			// Created as a child of this row, then filled from the product held by this row's
			// settings.
			ShopProductEffectsInfoEntry effectsEntry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.shopProductEffectsInfoEntryGO, base.transform, false);
			effectsEntry.setProduct(productSettings.product);
			return effectsEntry.transform;
		}
	}
}
