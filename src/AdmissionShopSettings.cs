/// <summary>
/// Serialized admission price and a flag tying it to the park-wide price.
/// </summary>
public class AdmissionShopSettings : ShopSettings
{
	[Serialized]
	public float price;

	[Serialized]
	public bool synchronizedPrice;
}
