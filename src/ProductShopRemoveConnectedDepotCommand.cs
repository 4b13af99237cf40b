/*
 * Disconnects a product shop from its depot by calling setDepot with null, after looking up the
 * shop by object ID. A missing shop only logs a warning.
 */
using UnityEngine;

public class ProductShopRemoveConnectedDepotCommand : OrderedCommand
{
	[SerializeField]
	private uint productShopID;

	public ProductShopRemoveConnectedDepotCommand()
	{
	}

	public ProductShopRemoveConnectedDepotCommand(ProductShop productShop)
	{
		productShopID = productShop.objectID;
	}

	public override void run()
	{
		ProductShop serializedObject = GameController.Instance.getSerializedObject<ProductShop>(productShopID);
		if (serializedObject == null)
		{
			Debug.LogWarning("Could not find object by id: " + productShopID);
		}
		else
		{
			serializedObject.setDepot(null);
		}
	}
}
