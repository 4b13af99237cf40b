/*
 * Queued action that sets the item a hand holds; a null hand is skipped, and a null item is passed
 * on as is.
 */
using UnityEngine;

public class ActionPutItemInHand : IQueuedAction
{
	public Hand hand;

	public Item item;

	public void trigger()
	{
		if (hand != null)
		{
			hand.ItemInHand = item;
		}
		hand = null;
		item = null;
	}

	public void set(Hand hand, Item item)
	{
		this.hand = hand;
		this.item = item;
	}
}
