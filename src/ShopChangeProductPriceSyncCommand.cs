/*
 * Turns price synchronization on or off for one product at one product shop. When turning it on,
 * it copies the park's synchronized price into the shop's settings. It is a plain ordered command
 * with no context id.
 */
using UnityEngine;

public class ShopChangeProductPriceSyncCommand : OrderedCommand {
    #region SERIALIZED

    [SerializeField]
    private uint shopID;

    [SerializeField]
    private string productReferenceName;

    [SerializeField]
    private bool sync;

    #endregion

    public ShopChangeProductPriceSyncCommand() {
    }

    public ShopChangeProductPriceSyncCommand(ProductShop shop, Product product, bool sync) {
        this.shopID = shop.objectID;
        this.productReferenceName = product.getReferenceName();
        this.sync = sync;
    }

    public override void run() {
        ProductShop shop = GameController.Instance.getSerializedObject<ProductShop>(shopID);
        if (shop == null) {
            Debug.LogWarning("Dropped shop open/close command. Could not find shop by id: " + this.shopID);
            return;
        }

        // An unknown product reference name is logged and the command is dropped.
        Product product = ScriptableSingleton<AssetManager>.Instance.getPrefab<Product>(productReferenceName);
        if (product == null) {
            Debug.LogWarning("Unknown product: " + this.productReferenceName);
            return;
        }

        ProductSettings settings = (shop.getSettings() as ProductShopSettings).getProductSettings(product);
        // The sync flag is stored first, whether true or false; the price is adjusted only when
        // syncing is turned on.
        settings.setPriceSync(this.sync);
        if (this.sync) {
            // The shop itself is passed to getSynchronizedProductPrice together with the product.
            float synchronizedPrice = GameController.Instance.park.getSynchronizedProductPrice(settings.product, shop);
            // A negative result leaves the shop's current price unchanged, while any value of zero
            // or above is copied, including 0.
            if (synchronizedPrice >= 0) {
                settings.setPrice(synchronizedPrice);
            }
        }
    }
}
