/*
 * A voucher naming a shop by reference name; the description adds the shop's uncustomized
 * advertised name.
 */
using UnityEngine;

public class ShopVoucher : Item
{
	[Serialized]
	public string productShopReferenceName;

	public override string getDescription()
	{
		ProductShop prefab = ScriptableSingleton<AssetManager>.Instance.getPrefab<ProductShop>(productShopReferenceName);
		if (prefab == null)
		{
			// An unknown reference name falls back to the base description.
			return base.getDescription();
		}
		return I18N.GetString("{0} for {1}", getColorizedName(), prefab.getAdvertisedObjectName(customizedName: false));
	}
}
