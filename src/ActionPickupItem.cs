/// <summary>
/// Queued action that adds an item to a person's inventory unless it is already there, so a
/// repeated pickup adds no duplicate.
/// </summary>
public class ActionPickupItem : IQueuedAction
{
	public Person person;

	public Item item;

	public void trigger()
	{
		if (person != null && !person.isInInventory(item))
		{
			person.addToInventory(item);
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
