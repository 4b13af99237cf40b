/// <summary>
/// Queued action that removes an item from a non-null person's inventory and, unless set says
/// otherwise, unparents it.
/// </summary>
public class ActionRemoveInventoryItem : IQueuedAction
{
	public Person person;

	public Item item;

	public bool unparent;

	public void trigger()
	{
		if (person != null)
		{
			person.removeFromInventory(item, unparent);
		}
		person = null;
		item = null;
	}

	public void set(Person person, Item item, bool unparent = true)
	{
		this.person = person;
		this.item = item;
		this.unparent = unparent;
	}
}
