/*
 * Queued action that moves a non-null person to the stored position through the person's own
 * setPosition, then clears the reference.
 */
using UnityEngine;

public class ActionPersonSetPosition : IQueuedAction
{
	public Person person;

	public Vector3 position;

	public void trigger()
	{
		if (person != null)
		{
			person.setPosition(position);
		}
		person = null;
	}

	public void set(Person person, Vector3 position)
	{
		this.person = person;
		this.position = position;
	}
}
