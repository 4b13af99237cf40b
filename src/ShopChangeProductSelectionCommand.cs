/*
 * Marks one product as selected or unselected at one product shop. The shop is resolved by object
 * ID and the product by reference name. It is an ordered command that changes only the selection
 * flag in the shop's product settings.
 */
using UnityEngine;

public class ShopChangeProductSelectionCommand : OrderedCommand {
    #region SERIALIZED

    [SerializeField]
    private uint shopID;

    [SerializeField]
    private string productReferenceName;

    [SerializeField]
    private bool selected;

    #endregion

    public ShopChangeProductSelectionCommand() {
    }

    public ShopChangeProductSelectionCommand(ProductShop shop, Product product, bool selected) {
        this.shopID = shop.objectID;
        this.productReferenceName = product.getReferenceName();
        this.selected = selected;
    }

    public override void run() {
        // A missing shop is logged and dropped before any product lookup happens.
        ProductShop shop = GameController.Instance.getSerializedObject<ProductShop>(shopID);
        if (shop == null) {
            Debug.LogWarning("Dropped shop open/close command. Could not find shop by id: " + this.shopID);
            return;
        }

        // An unknown product reference name is logged and nothing changes.
        Product product = ScriptableSingleton<AssetManager>.Instance.getPrefab<Product>(productReferenceName);
        if (product == null) {
            Debug.LogWarning("Unknown product: " + this.productReferenceName);
            return;
        }

        (shop.getSettings() as ProductShopSettings).getProductSettings(product).setSelected(this.selected);
    }
}
