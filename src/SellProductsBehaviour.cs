/*
 * Keeps a shopkeeper selling at the ProductShop it stands on. Entering checks that the block is an
 * existing shop that requires a shopkeeper and has no keeper other than this person; if any check
 * fails, the person goes roaming. Initialize registers the person as the shop's shopkeeper and the
 * shop on the person, and leaving removes both.
 */
using System.Runtime.CompilerServices;
using UnityEngine.Serialization;

public class SellProductsBehaviour : PersonBehaviour
{
	private ProductShop productShop;

	public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized, SerializationContext serializationContext)
	{
		productShop = person.currentBlock as ProductShop;
		if (!SerializedMonoBehaviour.exists(productShop))
		{
			UnityEngine.Debug.LogWarning("Tried to sell products, but is not on a ProductShop tile!");
			person.instantlyChangeBehaviour<RoamingBehaviour>();
		}
		else if (!productShop.requiresShopkeeper)
		{
			UnityEngine.Debug.LogWarning("Tried to sell products in a shop (" + productShop.getReferenceName() + ") that doesn't require a shopkeeper!");
			person.instantlyChangeBehaviour<RoamingBehaviour>();
		}
		else if (SerializedMonoBehaviour.exists(productShop.shopkeeper) && productShop.shopkeeper != (SerializedMonoBehaviour)person)
		{
			UnityEngine.Debug.LogWarning("Tried to sell products in a shop (" + productShop.getReferenceName() + ") that already has a shopkeeper!");
			person.instantlyChangeBehaviour<RoamingBehaviour>();
		}
		else
		{
			base.onChangeToThisBehaviour(fromBehaviour, isDeserialized, serializationContext);
		}
	}

	protected override void Initialize(bool isDeserialized, SerializationContext serializationContext)
	{
		base.Initialize(isDeserialized, serializationContext);
		// Relies on the productShop stored by onChangeToThisBehaviour.
		productShop.setShopkeeper((Shopkeeper)person);
		((Shopkeeper)person).productShop = productShop;
	}

	public override void onChangeAwayFromThisBehaviour()
	{
		base.onChangeAwayFromThisBehaviour();
		// Clears the shop's shopkeeper only if it is still this person, so a shop that has been
		// taken over keeps its new keeper.
		if (SerializedMonoBehaviour.exists(productShop) && productShop.shopkeeper == (SerializedMonoBehaviour)person)
		{
			productShop.setShopkeeper(null);
		}
		((Shopkeeper)person).productShop = null;
	}

	public override int getTickInterval()
	{
		return 200;
	}

	public override string getDescription()
	{
		return I18N.GetString("Selling stuff");
	}
}
