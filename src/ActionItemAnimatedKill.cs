/*
 * Queued action that passes the stored delay to a non-null item's animated kill, then clears the
 * item.
 */
using UnityEngine;

public class ActionItemAnimatedKill : IQueuedAction
{
	public Item item;

	public float delay;

	public void trigger()
	{
		if (item != null)
		{
			item.animatedKill(delay);
		}
		item = null;
	}

	public void set(Item item, float delay = 0f)
	{
		this.item = item;
		this.delay = delay;
	}
}
