/*
 * Queued action that sends a notification under an identifier to the global channel of the
 * notification bar singleton.
 */
using Parkitect.UI;

public class ActionTriggerGlobalNotification : IQueuedAction
{
	public string identifier;

	public Notification notification;

	public void trigger()
	{
		NotificationBar.Instance.global.notify(identifier, notification);
	}

	public void set(string identifier, Notification notification)
	{
		this.identifier = identifier;
		this.notification = notification;
	}
}
