/*
 * Drives a shop's products tab: one ShopProductInfoEntry per selected product, plus a dropdown for
 * choosing a shop to mirror. setObject subscribes to product-selection changes and, for
 * customizable shops only, to mirrored-shop changes, then fills the dropdown and calls updateTab.
 * updateTab compares the dictionary of live entries with the shop's selected products, destroying
 * and creating entries as needed. Dropdown edits are turned into commands, and the change event
 * feeds the result back into the dropdown and the tab. onWindowClose removes the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
	public class ShopProductsInfo : ObjectInfoTab<Shop>
	{
		[SerializeField]
		private RectTransform mirroredShopSelectionContent;
		[SerializeField]
		private TMP_Dropdown mirroredShopSelectionDropdown;
		[SerializeField]
		private Transform productsParent;
		[SerializeField]
		private TextMeshProUGUI productServingText;

		private ProductShop productShop;

		private ProductSelectWindow productSelectWindow;

		private List<ProductShop> shopsThatCanBeMirrored;

		/// <summary>
		/// Keys are the products that currently have a row; updateTab keeps this in step with the
		/// shop's selected products.
		/// </summary>
		private Dictionary<Product, ShopProductInfoEntry> productInfoEntries = new Dictionary<Product, ShopProductInfoEntry>();

		public override void setObject(Shop shop)
		{
			base.setObject(shop);
			if (shop is ProductShop)
			{
				// Only ProductShop instances get a productShop reference; for other shops
				// updateTab returns early.
				productShop = (ProductShop)shop;
				productShop.OnSelectedProductsChanged += updateTab;
			}

			// mirrored shops
			mirroredShopSelectionContent.gameObject.SetActive(shop is CustomizableProductShop);
			CustomizableProductShop customizableShop = shop as CustomizableProductShop;
			if (customizableShop != null)
			{
				customizableShop.onMirroredShopChanged += onMirroredShopChanged;
				shopsThatCanBeMirrored = new List<ProductShop>();
				// Candidates to mirror are available product shops that are not customizable
				// themselves.
				foreach (Shop shop2 in ScriptableSingleton<AssetManager>.Instance.getShopObjects())
				{
					if (shop2 is ProductShop && !(shop2 is CustomizableProductShop) && (shop2 as Shop).isAvailable())
					{
						shopsThatCanBeMirrored.Add(shop2 as ProductShop);
					}
				}
				// "None" option
				TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData();
				optionData.text = I18N.GetString("None");
				mirroredShopSelectionDropdown.options.Add(optionData);
				// product shops that can be mirrored
				int index = 0;
				int optionDataIndex = 1;
				// The list is sorted before options are added, so dropdown order and
				// shopsThatCanBeMirrored indices stay aligned for onMirroredShopValueChanged.
				shopsThatCanBeMirrored.Sort((ProductShop s1, ProductShop s2) => s1.getName().CompareTo(s2.getName()));
				foreach (ProductShop productShop in shopsThatCanBeMirrored)
				{
					TMP_Dropdown.OptionData optionData2 = new TMP_Dropdown.OptionData();
					optionData2.text = productShop.getName();
					mirroredShopSelectionDropdown.options.Add(optionData2);
					// If no candidate matches the stored reference name, index stays 0 and None is
					// shown.
					if (productShop.getReferenceName().Equals(customizableShop.mirroredShopReferenceName))
					{
						index = optionDataIndex;
					}
					optionDataIndex++;
				}
				mirroredShopSelectionDropdown.RefreshShownValue();
				// Setting the value without notify keeps this initial selection from queuing a
				// mirror command.
				mirroredShopSelectionDropdown.SetValueWithoutNotify(index);
			}
			updateTab();
		}

		private void updateTab()
		{
			if (productShop == null)
			{
				return;
			}
			productServingText.text = I18N.GetString("Serving {0} of {1} products.", new object[]
			{
				productShop.selectedProducts.Length,
				productShop.getPossibleProducts().Length
			});
			// Entries are diffed against the selected products; with rows for A and B and
			// selection [B, C], A's row is destroyed and C's row is created, while B's row is
			// kept.
			Product[] neededEntries = productShop.selectedProducts;
			// destroy removed products
			KeyValuePair<Product, ShopProductInfoEntry>[] entriesForRemoval = (from p in productInfoEntries
																			   where !neededEntries.Contains(p.Key)
																			   select p).ToArray<KeyValuePair<Product, ShopProductInfoEntry>>();
			Product[] productsForAdding = (from e in neededEntries
										   where productInfoEntries.All((KeyValuePair<Product, ShopProductInfoEntry> p) => p.Key != e)
										   select e).ToArray<Product>();
			for (int i = entriesForRemoval.Length - 1; i >= 0; i--)
			{
				Destroy(entriesForRemoval[i].Value.gameObject);
				productInfoEntries.Remove(entriesForRemoval[i].Key);
			}
			// add new products
			foreach (Product product in productsForAdding)
			{
				ShopProductInfoEntry productInfoEntry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.shopProductInfoEntryGO);
				// Each row gets its own settings for the product from the shop's
				// ProductShopSettings.
				ProductSettings productSettings = ((ProductShopSettings)getObject().getSettings()).getProductSettings(product);
				productInfoEntry.setProductSettings(productSettings, product, productShop);
				productInfoEntry.transform.SetParent(productsParent, false);
				productInfoEntries.Add(product, productInfoEntry);
			}
		}

		public void selectProducts()
		{
			productSelectWindow = UIWindowsController.Instance.spawnWindowFromPrefab<ProductSelectWindow>(ScriptableSingleton<UIAssetManager>.Instance.shopProductsWindow);
			productSelectWindow.setShop(productShop);
		}

		public void onMirroredShopValueChanged(int index)
		{
			CustomizableProductShop customizableShop = getObject() as CustomizableProductShop;
			if (customizableShop == null)
			{
				return;
			}
			ProductShop productShopToMirror = null;
			// Index 0, or an index past the list, leaves the target null, meaning no mirrored
			// shop.
			if (index > 0 && index - 1 < shopsThatCanBeMirrored.Count)
			{
				productShopToMirror = shopsThatCanBeMirrored[index - 1];
			}
			// A command is queued when None is chosen or when the chosen shop's reference name
			// differs from the current mirrored one.
			if ((customizableShop != null && productShopToMirror == null) || (customizableShop == null && productShopToMirror != null) || customizableShop.getMirroredShopReferenceName() != productShopToMirror.getReferenceName())
			{
				CommandController.Instance.addCommand(new CustomizableShopChangeMirroredShopCommand(customizableShop, productShopToMirror), null, true);
			}
		}

		private void onMirroredShopChanged(ProductShop mirroredShopGO)
		{
			// Recomputes the dropdown index with the same plus-one offset used in setObject; a
			// null shop or an unmatched name selects None.
			int index = 0;
			if (mirroredShopGO != null)
			{
				int optionDataIndex = 1;
				string referenceName = mirroredShopGO.getReferenceName();
				foreach (ProductShop productShop in shopsThatCanBeMirrored)
				{
					if (productShop.getReferenceName().Equals(referenceName))
					{
						index = optionDataIndex;
					}
					optionDataIndex++;
				}
			}
			// Set without notify so reflecting the change does not queue another command;
			// updateTab then brings the rows up to date.
			mirroredShopSelectionDropdown.SetValueWithoutNotify(index);
			updateTab();
		}

		protected override void onWindowClose(UIWindowFrame window)
		{
			base.onWindowClose(window);
			if (productShop != null)
			{
				productShop.OnSelectedProductsChanged -= updateTab;
				CustomizableProductShop customizableShop = productShop as CustomizableProductShop;
				if (customizableShop != null)
				{
					customizableShop.onMirroredShopChanged -= onMirroredShopChanged;
				}
			}
			// A product selection window opened from this tab is closed along with it.
			if (productSelectWindow != null)
			{
				productSelectWindow.windowFrame.close();
			}
		}
	}
}
