/*
 * Builds the product tooltip: name, preview image, temperature-preference icons, and the summed
 * stat effects of the product's ingredients. setProduct fills every field in one pass and starts a
 * preview render. onItemRendered receives the finished texture later and applies it only if the
 * texture belongs to the product stored in the field. When the product yields no ingredient array,
 * the additional info panel is hidden instead of filled.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ShopProductEffectsInfoEntry : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI nameText;
		[SerializeField]
		private Transform effectsListContent;
		[SerializeField]
		private RawImage rawImage;
		[SerializeField]
		private TextMeshProUGUI resourceCratesCountText;
		[SerializeField]
		private Image trashIcon;
		[SerializeField]
		private Image preferenceHighTemperatureIcon;
		[SerializeField]
		private Image preferenceLowTemperatureIcon;
		[SerializeField]
		private RectTransform additionalInfoPanel;

		private Product product;

		/// <summary>
		/// Must be called before the preview callback arrives, because onItemRendered compares
		/// against the product stored here.
		/// </summary>
		public void setProduct(Product product)
		{
			this.product = product;

			nameText.text = product.getName();
			renderItemEntry(true);
			// Stays null for products that are neither ConsumableProduct nor OngoingEffectProduct,
			// which sends them to the branch that hides the additional info panel.
			Ingredient[] ingredients = null;
			bool hasTrash = false;
			if (product is ConsumableProduct)
			{
				ConsumableProduct consumableProduct = product as ConsumableProduct;
				ingredients = consumableProduct.ingredients;
				hasTrash = consumableProduct.trash != null;
				// At most one of the two icons is shown; a preference that is neither HOT nor COLD
				// hides both.
				preferenceHighTemperatureIcon.gameObject.SetActive(consumableProduct.temperaturePreference == TemperaturePreference.HOT);
				preferenceLowTemperatureIcon.gameObject.SetActive(consumableProduct.temperaturePreference == TemperaturePreference.COLD);
			}
			else
			{
				preferenceHighTemperatureIcon.gameObject.SetActive(false);
				preferenceLowTemperatureIcon.gameObject.SetActive(false);
			}
			if (product is OngoingEffectProduct)
			{
				// Runs after the consumable check, so for a product of both types the
				// ongoing-effect ingredients win.
				ingredients = (product as OngoingEffectProduct).ingredients;
			}
			if (ingredients != null)
			{
				// collect effects of ingredients
				Dictionary<ConsumableEffect.AffectedStat, float> effectsDictionary = new Dictionary<ConsumableEffect.AffectedStat, float>();
				foreach (Ingredient ingredient in ingredients)
				{
					foreach (ConsumableEffect effect in ingredient.resource.effects)
					{
						float amount;
						// When the stat is not yet a key, TryGetValue leaves amount at 0, so the
						// first effect starts the sum from zero; for example, effects of 0.2 and
						// 0.3 on HUNGER from two ingredients store 0.5.
						effectsDictionary.TryGetValue(effect.affectedStat, out amount);
						amount += effect.amount;
						effectsDictionary[effect.affectedStat] = amount;
					}
				}
				// instantiate an effect entry for each effect category
				foreach (ConsumableEffect.AffectedStat affectedStat in effectsDictionary.Keys)
				{
					string affectedStatString = "";
					bool hardCurrency = false;
					switch (affectedStat)
					{
						case ConsumableEffect.AffectedStat.HAPPINESS:
							affectedStatString = I18N.GetString("Happiness");
							hardCurrency = true;
							break;
						case ConsumableEffect.AffectedStat.HUNGER:
							affectedStatString = I18N.GetString("Hunger");
							break;
						case ConsumableEffect.AffectedStat.THIRST:
							affectedStatString = I18N.GetString("Thirst");
							break;
						case ConsumableEffect.AffectedStat.TIREDNESS:
							affectedStatString = I18N.GetString("Tiredness");
							break;
						// Stats outside these four are skipped without creating an entry, although
						// they were summed.
						default:
							continue;
					}
					ProductEffectEntry effectEntry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.productEffectEntryGO, effectsListContent, false);
					effectEntry.setData(affectedStatString, hardCurrency, effectsDictionary[affectedStat]);
				}
				// The crate count is the number of ingredients, not the number of effects.
				resourceCratesCountText.text = ingredients.Length.ToString();
				trashIcon.gameObject.SetActive(hasTrash);
			}
			else
			{
				additionalInfoPanel.gameObject.SetActive(false);
			}
		}

		protected void onItemRendered(GameObject prefab, Texture texture)
		{
			// The render callback may come for another prefab, so the texture is applied only when
			// the rendered object's reference name matches this entry's product.
			if (rawImage != null && prefab.GetComponentInChildren<SerializedMonoBehaviour>().getReferenceName() == product.getReferenceName())
			{
				rawImage.texture = texture;
			}
		}

		protected virtual void renderItemEntry(bool cache)
		{
			if (rawImage == null)
			{
				return;
			}
			// The loading texture fills the image until onItemRendered replaces it.
			rawImage.texture = ScriptableSingleton<UIAssetManager>.Instance.loadingTexture;
			PreviewRenderer.Instance.render(product.gameObject, onItemRendered, cache);
		}
	}
}
