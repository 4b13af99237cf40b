/*
 * Queued action that tells an ongoing-effect product it is depleted for a given person, only when
 * both are non-null, then clears both.
 */
using UnityEngine;

public class ActionItemDepleted : IQueuedAction
{
	public Person person;

	public OngoingEffectProduct item;

	public void trigger()
	{
		if (person != null && item != null)
		{
			item.onDepleted(person);
		}
		person = null;
		item = null;
	}

	public void set(Person person, OngoingEffectProduct item)
	{
		this.person = person;
		this.item = item;
	}
}
