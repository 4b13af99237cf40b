/*
 * Extends ProductShop with a stock-based refresh that runs after initialization, unless
 * dontSerialize is set, and after every received delivery, and keeps a list of attached products
 * that are killed on destroy only while dontSerialize is set.
 */
using System.Collections.Generic;

public class ProductShopWithProductsAttached : ProductShop
{
    private List<Product> attachedProducts = new List<Product>();

    public override void Initialize()
    {
        base.Initialize();

        if (!dontSerialize)
        {
            updateBalloonCountBasedOnStockContent();
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (dontSerialize)
        {
            foreach (var product in attachedProducts)
            {
                product.Kill();
            }
        }
    }

    public override void onReceiveResourceDelivery(ResourceDelivery resourceDelivery)
    {
        base.onReceiveResourceDelivery(resourceDelivery);
        updateBalloonCountBasedOnStockContent();
    }

    private void updateBalloonCountBasedOnStockContent()
    {
    }
}
