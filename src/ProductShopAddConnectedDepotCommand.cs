/*
 * Connects a product shop to a depot, both stored by object ID. run looks up the shop first and
 * returns with a warning if it is missing, without looking up the depot. A missing depot also logs
 * a warning and leaves the shop unchanged.
 */
using UnityEngine;

public class ProductShopAddConnectedDepotCommand : OrderedCommand
{
	[SerializeField]
	private uint productShopID;

	[SerializeField]
	private uint depotID;

	public ProductShopAddConnectedDepotCommand()
	{
	}

	public ProductShopAddConnectedDepotCommand(ProductShop productShop, Depot depot)
	{
		productShopID = productShop.objectID;
		depotID = depot.objectID;
	}

	public override void run()
	{
		ProductShop serializedObject = GameController.Instance.getSerializedObject<ProductShop>(productShopID);
		if (serializedObject == null)
		{
			Debug.LogWarning("Could not find object by id: " + productShopID);
			return;
		}
		Depot serializedObject2 = GameController.Instance.getSerializedObject<Depot>(depotID);
		if (serializedObject2 == null)
		{
			Debug.LogWarning("Could not find object by id: " + depotID);
		}
		else
		{
			serializedObject.setDepot(serializedObject2);
		}
	}
}
