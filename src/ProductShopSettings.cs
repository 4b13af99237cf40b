/*
 * Holds one ProductSettings per product, keyed by product reference name, and writes them to or
 * reads them from a nested dictionary under the "productSettings" key. Deserialization only
 * updates entries already in the dictionary, skipping names with no product prefab and names this
 * shop does not sell, each with a warning.
 */
using System.Collections.Generic;

/// <summary>
/// Contains all the informations about a ProductShop regarding its products for a given ProductShop instance.
/// </summary>
public class ProductShopSettings : ShopSettings
{
    public Dictionary<string, ProductSettings> productNameSettingsAssoc = new Dictionary<string, ProductSettings>();

    /// <summary>
    /// Returns null when no settings exist for the product's reference name.
    /// </summary>
    public ProductSettings getProductSettings(Product product)
    {
        ProductSettings settings = null;

        productNameSettingsAssoc.TryGetValue(product.getReferenceName(), out settings);

        return settings;
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);

        Dictionary<string, Dictionary<string, object>> nameSettingsAssoc =
            new Dictionary<string, Dictionary<string, object>>();

        foreach (KeyValuePair<string, ProductSettings> e in this.productNameSettingsAssoc)
        {
            // Each product's settings are serialized separately by the Serializer into their own
            // dictionary.
            nameSettingsAssoc[e.Key] = Serializer.serialize(context, e.Value);
        }

        values.Add("productSettings", nameSettingsAssoc);
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);
        foreach (KeyValuePair<string, object> e in (Dictionary<string, object>) values["productSettings"])
        {
            if (AssetManager.Instance.getPrefab<Product>(e.Key) == null)
            {
                UnityEngine.Debug.LogWarning("There's no product named " + e.Key);
                continue;
            }

            if (!productNameSettingsAssoc.ContainsKey(e.Key))
            {
                UnityEngine.Debug.LogWarning("This shop has stored settings for a product named \"" + e.Key +
                                             "\" but it doesn't sell this product.");
                continue;
            }

            // The stored values go to the existing ProductSettings object rather than to a new
            // one.
            ProductSettings settings = productNameSettingsAssoc[e.Key];
            Serializer.deserialize(context, settings, (Dictionary<string, object>) e.Value);
        }
    }
}
