/*
 * Queued action that adds the stored notification to the notification bar singleton.
 */
using Parkitect.UI;

public class ActionTriggerNotification : IQueuedAction
{
	public Notification notification;

	public void trigger()
	{
		NotificationBar.Instance.addNotification(notification);
	}

	public void set(Notification notification)
	{
		this.notification = notification;
	}
}
