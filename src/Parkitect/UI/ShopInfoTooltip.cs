/*
 * Builds the hover tooltip for a shop in the build menu: bold name, how many of that shop already
 * stand in the park, monthly maintenance cost, and up to three product effect entries.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class ShopInfoTooltip : MonoBehaviour
    {
        [SerializeField] private TMPro.TextMeshProUGUI nameText;
        [SerializeField] private RectTransform spacer;

        public void setShop(Shop shop)
        {
            var text = "<b>" + shop.getName() + "</b>";
            
            // Copies are matched by reference name, so renamed shops of the same type still count.
            int copiesOnPark = 0;
            foreach (var s in GameController.Instance.park.getShops())
            {
                if (s.getReferenceName() == shop.getReferenceName())
                    copiesOnPark++;
            }
            if (copiesOnPark != 0)
                text += "\n\n" + GlobalStrings.getExistingCountInParkString(copiesOnPark);

            text += "\n\n" + I18N.GetString("<b>Maintenance cost per month:</b> {0}",
                        TextUtility.formatMoney(shop.getMaintenanceCost()));
            
            this.nameText.text = text;
            
            var productShop = shop as ProductShop;
            if (productShop != null && productShop.getPossibleProducts().Length > 0)
            {
                var products = productShop.getPossibleProducts();

                // For example, 5 products give 3 entries followed by "...and 2 more", and 2
                // products give just 2 entries.
                for (int i = 0; i < Mathf.Min(3, products.Length); i++)
                {
                    Instantiate(ScriptableSingleton<UIAssetManager>.Instance.shopProductEffectsInfoEntryGO, this.transform, false)
                        .setProduct(products[i]);
                }
                
                if(products.Length > 3)
                    Instantiate(ScriptableSingleton<UIAssetManager>.Instance.productEffectEntryMoreGO, this.transform, false)
                        .text = I18N.GetPluralString("...and {0} more", "...and {0} more", products.Length - 3, products.Length - 3);
            }
            else
            {
                // Without products the spacer is hidden too, so no blank gap stays below the text.
                spacer.gameObject.SetActive(false);    
            }
        }
    }
}
