/// <summary>
/// Queued action that has a non-null person throw all its trash into the stored bin, which is
/// passed on without a check.
/// </summary>
public class ActionThrowAllTrashIntoBin : IQueuedAction
{
	public Person person;

	public TrashBin trashBin;

	public void trigger()
	{
		if (person != null)
		{
			person.throwAllTrashIntoBin(trashBin);
		}
		person = null;
		trashBin = null;
	}

	public void set(Person person, TrashBin trashBin)
	{
		this.person = person;
		this.trashBin = trashBin;
	}
}
