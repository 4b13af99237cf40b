/*
 * Sets the price of one product at one product shop. When that product's settings are flagged
 * synchronizedPrice, the price is set park-wide instead of for the shop. It is an ordered,
 * buffered command keyed by the shop ID and the product name.
 */
using UnityEngine;

public class ShopChangeProductPriceCommand : OrderedBufferedCommand {
    #region  SERIALIZED
    [SerializeField]
    private uint shopID;
    [SerializeField]
    private string productReferenceName;
    [SerializeField]
    private float price;
    #endregion 
    
    public override uint getContextId() {
        // Same key as ShopChangeProductColorsCommand: (shopID * 397) XOR the name's hash, with 0
        // for null. For example, shopID 3 with a null name gives 1191.
        return shopID * 397U ^ (uint)(productReferenceName != null ? productReferenceName.GetHashCode() : 0);
    }

    public ShopChangeProductPriceCommand()
    {

    }

    public ShopChangeProductPriceCommand(ProductShop shop, Product product, float price) {
        this.shopID = shop.objectID;
        this.productReferenceName = product.getReferenceName();
        this.price = price;
    }

    public override void run()
    {
        ProductShop shop = GameController.Instance.getSerializedObject<ProductShop>(shopID);
        if (shop == null)
        {
            Debug.LogWarning("Dropped shop open/close command. Could not find shop by id: " + this.shopID);
            return;
        }

        // An unknown product reference name is logged and the price change is dropped.
        Product product = ScriptableSingleton<AssetManager>.Instance.getPrefab<Product>(this.productReferenceName);
        if (product == null)
        {
            Debug.LogWarning("Unknown product: " + this.productReferenceName);
            return;
        }

        ProductSettings settings = (shop.getSettings() as ProductShopSettings).getProductSettings(product);
        // A synchronized product has its price set through the park, keyed by settings.product;
        // otherwise only this shop's product settings change.
        if (settings.synchronizedPrice) {
            GameController.Instance.park.setSynchronizedProductPrice(settings.product, this.price);
        } else {
            settings.setPrice(this.price);
        }
    }
}
