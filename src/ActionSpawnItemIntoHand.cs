/*
 * Queued action that passes an item's GameObject to a person's SpawnUninitializedItemInHand when
 * both are non-null, then clears both.
 */
using UnityEngine;

public class ActionSpawnItemIntoHand : IQueuedAction
{
	public Person person;

	public Item item;

	public void trigger()
	{
		if (person != null && item != null)
		{
			person.SpawnUninitializedItemInHand(item.gameObject);
		}
		person = null;
		item = null;
	}

	public void set(Person person, Item item)
	{
		this.person = person;
		this.item = item;
	}
}
