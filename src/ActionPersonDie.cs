/*
 * Queued action that makes a non-null person die for the stored reason, optionally silently; only
 * the person reference is cleared afterwards.
 */
using UnityEngine;

public class ActionPersonDie : IQueuedAction
{
	public Person person;

	public DeathReason reason;

	public bool silent;

	public void trigger()
	{
		if (person != null)
		{
			person.die(reason, silent);
		}
		person = null;
	}

	public void set(Person person, DeathReason reason, bool silent = false)
	{
		this.person = person;
		this.reason = reason;
		this.silent = silent;
	}
}
