/*
 * Adds the item from the data context to the person's inventory when the person is within one unit
 * of its pickup position. It fails when the item is gone or too far away, and an item already in
 * the inventory succeeds without being added again.
 */
using UnityEngine;

public class PickupItemAction : BehaviourTree.Node
{
	private const float maxPickupRange = 1f;

	/// <summary>
	/// Read once at initialization and protected, so subclasses work with the same item.
	/// </summary>
	protected Item item;
	private string inItem;

	public PickupItemAction(string inItem)
	{
		this.inItem = inItem;
	}

	public override void initialize(BehaviourTree.DataContext dataContext, bool isDeserialized, SerializationContext serializationContext)
	{
		base.initialize(dataContext, isDeserialized, serializationContext);
		item = dataContext.get<Item>(inItem);
	}

	protected override Result run(float deltaTime, BehaviourTree.DataContext dataContext)
	{
		if (!item.exists() || Vector3.Distance(dataContext.person.interpolatedPosition, item.getPickupPosition()) > maxPickupRange)
		{
			return Result.FAILED;
		}

		if (!dataContext.person.isInInventory(item))
		{
			dataContext.person.addToInventory(item, true);
		}

		return Result.SUCCESS;
	}
}
