/*
 * Sets the percentage of one resource within one product at one product shop. The shop is resolved
 * by object ID, the product by reference name, and the resource setting by the resource's
 * reference name. It is an ordered, buffered command whose context id mixes all three keys.
 */
using UnityEngine;

public class ShopChangeProductIngredientPercentageCommand : OrderedBufferedCommand {
    [SerializeField]
    private uint shopID;
    [SerializeField]
    private string productReferenceName;
    [SerializeField]
    private string resourceReferenceName;
    [SerializeField]
    private float percentage;
    
    public override uint getContextId() {
        // Combines the keys in steps: shopID * 397 as an int, XOR the product name's hash,
        // multiply by 397 again, then XOR the resource name's hash, with null names counting as 0.
        // For example, shopID 2 with both names null gives 794, then 794 * 397 = 315218.
        return (uint)(((int)(shopID * 397U) ^ (productReferenceName != null ? productReferenceName.GetHashCode() : 0)) * 397 ^ (resourceReferenceName != null ? resourceReferenceName.GetHashCode() : 0));
    }

    public ShopChangeProductIngredientPercentageCommand() {
        
    }

    public ShopChangeProductIngredientPercentageCommand(ProductShop shop, Product product, Ingredient ingredient, float percentage) {
        this.shopID = shop.objectID;
        this.productReferenceName = product.getReferenceName();
        // The key is the reference name of the ingredient's resource, not of the ingredient.
        this.resourceReferenceName = ingredient.resource.getReferenceName();
        this.percentage = percentage;
    }

    public override void run()
    {
        ProductShop shop = GameController.Instance.getSerializedObject<ProductShop>(shopID);
        if (shop == null)
        {
            Debug.LogWarning("Dropped shop open/close command. Could not find shop by id: " + this.shopID);
            return;
        }

        // Both the shop lookup and the product lookup must succeed before any resource setting is
        // touched.
        Product product = ScriptableSingleton<AssetManager>.Instance.getPrefab<Product>(this.productReferenceName);
        if (product == null)
        {
            Debug.LogWarning("Unknown product: " + this.productReferenceName);
            return;
        }

        (shop.getSettings() as ProductShopSettings).getProductSettings(product).getResourceSetting(this.resourceReferenceName).setPercentage(this.percentage);
    }
}
