/*
 * Queued action that shows a non-null item, passing along whether it should appear immediately.
 */
using UnityEngine;

public class ActionItemShow : IQueuedAction
{
	public Item item;

	public bool immediately;

	public void trigger()
	{
		if (item != null)
		{
			item.show(immediately);
		}
		item = null;
	}

	public void set(Item item, bool immediately = false)
	{
		this.item = item;
		this.immediately = immediately;
	}
}
