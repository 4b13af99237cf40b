/*
 * Records that a guest bought a product, storing only the product's reference name; getDescription
 * looks the prefab up by that name when shown and writes "?" if it no longer resolves.
 */
using UnityEngine;

public class BoughtProductExperience : Experience
{
    public BoughtProductExperience()
    {
    }

    public BoughtProductExperience(Vector3 position, Product product) : base(position)
    {
        this.product = product.getReferenceName();
    }

    public override string getDescription()
    {
        string text = "?";
        Product product = (ScriptableSingleton<AssetManager>.Instance.getPrefab(this.product) as Product);
        if (product != null)
        {
            text = product.getColorizedName();
        }
        return I18N.GetString("Bought {0}", new object[]
        {
            text
        });
    }

    [Serialized]
    public string product;
}
