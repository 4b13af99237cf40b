/*
 * Sets the color array of one product at one product shop. The shop is resolved by object ID and
 * the product by reference name through the AssetManager. It is an ordered, buffered command whose
 * context id combines the shop ID and the product name.
 */
using UnityEngine;

public class ShopChangeProductColorsCommand : OrderedBufferedCommand {
    [SerializeField]
    private uint shopID;
    [SerializeField]
    private string productReferenceName;
    [SerializeField]
    private Color[] colors;

    public ShopChangeProductColorsCommand() {
        
    }

    public override bool triggerOnSend() {
        return true;
    }

    public override uint getContextId() {
        // Multiplication binds tighter than XOR, so this is (shopID * 397) XOR the name's hash,
        // with the hash treated as 0 for a null name. For example, shopID 5 and a null name give 5
        // * 397 = 1985.
        return shopID * 397U ^ (uint)(productReferenceName != null ? productReferenceName.GetHashCode() : 0);
    }

    public ShopChangeProductColorsCommand(ProductShop shop, Product product, Color[] colors) {
        this.shopID = shop.objectID;
        this.productReferenceName = product.getReferenceName();
        this.colors = colors;
    }

    public override void run()
    {
        ProductShop shop = GameController.Instance.getSerializedObject<ProductShop>(shopID);
        if (shop == null)
        {
            Debug.LogWarning("Dropped shop open/close command. Could not find shop by id: " + this.shopID);
            return;
        }

        // Products are looked up by reference name, and an unknown name is logged and dropped
        // before the settings are touched.
        Product product = ScriptableSingleton<AssetManager>.Instance.getPrefab<Product>(this.productReferenceName);
        if (product == null) {
            Debug.LogWarning("Unknown product: " + this.productReferenceName);
            return;
        }

        (shop.getSettings() as ProductShopSettings).getProductSettings(product).setColors(this.colors);
    }
}
