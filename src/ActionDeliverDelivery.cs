/// <summary>
/// Queued action for a handyman finishing a delivery: the crate is handed to its destination only
/// if it comes out of the inventory and has a target; a sound then plays and the handyman raises
/// its crates-delivered event.
/// </summary>
public class ActionDeliverDelivery : IQueuedAction
{
	public Handyman handyman;

	public ResourceDelivery delivery;

	public void trigger()
	{
		if (handyman != null && handyman.removeFromInventory(delivery) && delivery != null && delivery.deliverTo != null)
		{
			delivery.deliverTo.onReceiveResourceDelivery(delivery);
			ScriptableSingleton<SoundAssetManager>.Instance.haulerDeliverCrate.playFlat(handyman.transform);
			handyman.raiseCratesDelivered();
		}
		handyman = null;
		delivery = null;
	}

	public void set(Handyman handyman, ResourceDelivery delivery)
	{
		this.handyman = handyman;
		this.delivery = delivery;
	}
}
