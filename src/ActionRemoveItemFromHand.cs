/// <summary>
/// Queued action that empties a hand; set must supply a non-null hand first.
/// </summary>
public class ActionRemoveItemFromHand : IQueuedAction
{
	public Hand hand;

	public void trigger()
	{
		hand.ItemInHand = null;
		hand = null;
	}

	public void set(Hand hand)
	{
		this.hand = hand;
	}
}
