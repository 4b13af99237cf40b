/*
 * Carries a trash bag from its pickup position to a trash receiver and tosses it there. The tree
 * walks to the bag, picks it up and builds a stack of available receivers. In its last step it
 * pops a receiver tile from that stack, turns it into a walk target and paths to it. pickedUpItem
 * records the pickup, so a failure notifies the player only when a bag was actually carried.
 * Leaving the behaviour tosses any bag still in the inventory.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Serialization;

public class TransportTrashOutOfParkBehaviour : ExecuteJobBehaviour
{
	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private bool pickedUpItem;

	protected override BehaviourTree.Node setupTree()
	{
		return new BehaviourTree.Sequence(new BehaviourTree.Node[6]
		{
			new FindBlockPathAction("trashBagPosition", "path", true),
			new FollowBlockPathAction("path"),
			new WalkToPositionAction("trashBagPosition", 0.1f, false),
			new PickupItemAction("trashBag").withSuccessHandler(onPickedUpItem),
			new GetAvailableTrashBagReceiversStackAction("availableTrashBagReceivers"),
			new BehaviourTree.SetupAndAction(new PopTrashBagReceiverPositionFromStackAction("availableTrashBagReceivers", "dumpTile"), new BehaviourTree.Sequence(new BehaviourTree.Node[4]
			{
				new TurnTilePositionIntoWalkToPositionAction("dumpTile", "dumpPosition"),
				new FindBlockPathAction("dumpPosition", "path", true),
				new FollowBlockPathAction("path"),
				new TossItemAction("trashBag", Vector3.up)
			}))
		});
	}

	protected override void onFailed()
	{
		base.onFailed();
		// Failures before the pickup raise no notification.
		if (!pickedUpItem)
		{
			return;
		}
		TrashBag trashBag = ((TransportTrashOutOfParkJob)job).trashBag;
		if (SerializedMonoBehaviour.exists(trashBag))
		{
			string text = "CantReachTrashDump";
			// Skipped while the "CantReachTrashDump" key is on cooldown for 600.
			if (!Parkitect.UI.NotificationBar.Instance.@global.hasCooldownOn(text, 600f))
			{
				ExecuteOnMainThread.add<ActionTriggerGlobalNotification>().set(text, new Parkitect.UI.Notification(I18N.GetString("{0} can't get to the trash dump.", person.getNameForUI()), I18N.GetString("Make sure there is a path leading to the trash dump."), Parkitect.UI.Notification.Type.DEFAULT, trashBag.getPickupPosition()));
			}
		}
	}

	protected override void Initialize(bool isDeserialized, SerializationContext serializationContext)
	{
		base.Initialize(isDeserialized, serializationContext);
		if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer))
		{
			pickedUpItem = false;
			TransportTrashOutOfParkJob transportTrashOutOfParkJob = (TransportTrashOutOfParkJob)job;
			dataContext.set("trashBagPosition", transportTrashOutOfParkJob.trashBag.getPickupPosition());
			dataContext.set("trashBag", transportTrashOutOfParkJob.trashBag);
		}
	}

	private void onPickedUpItem()
	{
		pickedUpItem = true;
	}

	public override void onChangeAwayFromThisBehaviour()
	{
		base.onChangeAwayFromThisBehaviour();
		if (job != null)
		{
			TrashBag trashBag = ((TransportTrashOutOfParkJob)job).trashBag;
			// Tosses a bag still carried when the behaviour ends, for example after failing to
			// reach the dump, so it does not stay in the inventory.
			if (person.isInInventory(trashBag))
			{
				ExecuteOnMainThread.add<ActionTossItem>().set(person, trashBag, Vector3.up);
			}
		}
	}

	public override string getDescription()
	{
		return I18N.GetString("Transporting trash");
	}
}
