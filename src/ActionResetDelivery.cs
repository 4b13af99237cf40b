/// <summary>
/// Queued action that hands a delivery back to the park for resetting, but only if it actually left
/// the person's inventory.
/// </summary>
public class ActionResetDelivery : IQueuedAction
{
	public Person person;

	public ResourceDelivery delivery;

	public void trigger()
	{
		if (person != null && person.removeFromInventory(delivery))
		{
			GameController.Instance.park.resetDelivery(delivery);
		}
		person = null;
		delivery = null;
	}

	public void set(Person person, ResourceDelivery delivery)
	{
		this.person = person;
		this.delivery = delivery;
	}
}
