/*
 * Queued action that makes a person toss an item, only while the item is still in that person's
 * inventory, passing rotationAxis along.
 */
using UnityEngine;

public class ActionTossItem : IQueuedAction
{
	public Person person;

	public Item item;

	public Vector3 rotationAxis;

	public void trigger()
	{
		if (person != null && person.isInInventory(item))
		{
			person.tossItem(item, rotationAxis);
		}
		person = null;
		item = null;
	}

	/// <summary>
	/// The two-argument form uses Vector3.one, that is (1, 1, 1), as the axis.
	/// </summary>
	public void set(Person person, Item item)
	{
		set(person, item, Vector3.one);
	}

	public void set(Person person, Item item, Vector3 rotationAxis)
	{
		this.person = person;
		this.item = item;
		this.rotationAxis = rotationAxis;
	}
}
