/*
 * Queued action that clones an item prefab, initializes the clone and adds it to a person's
 * inventory, doing nothing unless both person and prefab are non-null.
 */
using System;
using UnityEngine;

public class ActionInstantiateInventoryItem : IQueuedAction
{
	public Person person;

	public Item itemPrefab;

	public void trigger()
	{
		if (person != null && itemPrefab != null)
		{
			Item item = UnityEngine.Object.Instantiate(itemPrefab);
			item.Initialize();
			person.addToInventory(item);
		}
		person = null;
		itemPrefab = null;
	}

	public void set(Person person, Item itemPrefab)
	{
		this.person = person;
		this.itemPrefab = itemPrefab;
	}
}
