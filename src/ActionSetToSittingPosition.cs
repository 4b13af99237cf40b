/*
 * Queued action that puts a non-null person into the sitting position, then clears the reference.
 */
using UnityEngine;

public class ActionSetToSittingPosition : IQueuedAction
{
	public Person person;

	public void trigger()
	{
		if (person != null)
		{
			person.setToSittingPosition();
		}
		person = null;
	}

	public void set(Person person)
	{
		this.person = person;
	}
}
