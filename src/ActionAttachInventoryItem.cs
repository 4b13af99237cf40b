/// <summary>
/// Queued action that asks a non-null person to attach an item to its inventory, then clears both
/// references.
/// </summary>
public class ActionAttachInventoryItem : IQueuedAction
{
	public Person person;

	public Item item;

	public void trigger()
	{
		if (person != null)
		{
			person.attachInventoryItem(item);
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
