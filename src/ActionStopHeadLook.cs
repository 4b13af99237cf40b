/// <summary>
/// Queued action that stops head look on a non-null person, then clears it.
/// </summary>
public class ActionStopHeadLook : IQueuedAction
{
	public Person person;

	public void trigger()
	{
		if (person != null)
		{
			person.stopHeadLook();
		}
		person = null;
	}

	public void set(Person person)
	{
		this.person = person;
	}
}
