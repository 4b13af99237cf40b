/*
 * Walks a shopkeeper to just in front of its assigned shop and turns it to the shop's rotation. It
 * then reports the job finished and switches straight to selling products. Initialize also links
 * the shopkeeper to the shop, and that link is cleared when the behaviour changes away.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Serialization;

public class ManShopBehaviour : ExecuteJobBehaviour
{
	protected override BehaviourTree.Node setupTree()
	{
		return new BehaviourTree.Sequence(new BehaviourTree.Node[4]
		{
			new FindBlockPathAction("shopPosition", "path", true),
			new FollowBlockPathAction("path"),
			new WalkToPositionAction("shopPosition", 0.1f, false),
			new RotateToQuaternionAction("rotation")
		});
	}

	protected override void Initialize(bool isDeserialized, SerializationContext serializationContext)
	{
		base.Initialize(isDeserialized, serializationContext);
		if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer))
		{
			ProductShop shop = ((ManShopJob)job).shop;
			// The target is 0.1 units along the shop's forward from its center: a center of
			// (3,0,5) facing (0,0,1) gives (3,0,5.1).
			dataContext.set("shopPosition", shop.centerPosition + shop.transform.forward * 0.1f);
			dataContext.set("rotation", shop.transform.rotation);
			((Shopkeeper)person).productShop = shop;
		}
	}

	public override void onChangeAwayFromThisBehaviour()
	{
		base.onChangeAwayFromThisBehaviour();
		((Shopkeeper)person).productShop = null;
	}

	protected override void onFinished()
	{
		gameController.park.jobAgency.onJobFinished(job);
		// Sets the animation speed from a walking speed of 0 before handing over to
		// SellProductsBehaviour, which needs the current block to be a ProductShop.
		person.setAnimationSpeedFromWalkingSpeed(0f);
		person.instantlyChangeBehaviour<SellProductsBehaviour>();
	}

	public override PersonStatus getStatus()
	{
		PersonStatus status = base.getStatus();
		status.buttons = new PersonStatusButton[1]
		{
			new PersonStatusButton(ScriptableSingleton<UIAssetManager>.Instance.statusbarPanToButtonGO, panToShop)
		};
		return status;
	}

	private void panToShop()
	{
		gameController.cameraController.panTo(((ManShopJob)job).shop.centerPosition, false);
	}

	public override string getDescription()
	{
		return I18N.GetString("Heading for {0}", ((ManShopJob)job).shop.getCustomizedColorizedName());
	}
}
