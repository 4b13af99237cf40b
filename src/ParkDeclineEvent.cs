/*
 * Lowers park visitor numbers for a while, mirroring the boost event. trigger sets a decrease of
 * up to a third of the guests and an end time, and notifyStart picks one of two headlines and
 * shows a progress notification. end resets the decrease and the end time, and init silently
 * restores the notification of a saved running event.
 */
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

public class ParkDeclineEvent : SerializedRawObject, IRandomEvent
{
	[Serialized]
	public int decrease;

	[Serialized]
	private int startTime = int.MaxValue;

	[Serialized]
	private int endTime = int.MaxValue;

	private string secondary = I18N.GetString("Your park will see a decrease in visitors for a time");

	[Serialized]
	private int message;

	private List<string> messages = new List<string>
	{
		I18N.GetString("Recent negative news decreased the interest in theme parks"),
		I18N.GetString("A crash in a nearby theme park has scared potential customers")
	};

	private NotificationBarEntry entry;

	public bool isActive => endTime != int.MaxValue;

	public void init()
	{
		if (endTime != int.MaxValue)
		{
			showNotification(messages[message], silent: true);
		}
	}

	public void stop()
	{
	}

	public bool canTrigger()
	{
		// Here a nonzero decrease marks the event as running, and a running boost or decline
		// blocks a new one.
		if (decrease == 0 && !GameController.Instance.park.randomEventManager.isParkEventActive())
		{
			return GameController.Instance.park.getGuestCount() > 0;
		}
		return false;
	}

	public float triggerChance()
	{
		return 1.25f;
	}

	public void trigger()
	{
		if (GameController.Instance.park.getGuestCount() > 0)
		{
			int maxDecrease = GameController.Instance.park.getGuestCount() / 3;
			// With 60 guests maxDecrease is 20, so the decrease is drawn from Range(6, 20).
			decrease = RandomGenerator.Instance().Range(maxDecrease / 3, maxDecrease);
			startTime = ParkInfo.ParkTime;
			endTime = ParkInfo.ParkTime + 300 * RandomGenerator.Instance().Range(1, 4);
		}
	}

	public bool mayStop()
	{
		return ParkInfo.ParkTime > endTime;
	}

	private float getCompletionPercent()
	{
		return Mathf.InverseLerp(startTime, endTime, ParkInfo.ParkTime);
	}

	public void end()
	{
		decrease = 0;
		// Restoring int.MaxValue keeps mayStop false until the next trigger.
		endTime = int.MaxValue;
		if (entry != null)
		{
			entry.cancel();
		}
	}

	public void notifyStart()
	{
		message = RandomGenerator.Instance().Range(0, messages.Count);
		showNotification(messages[message]);
	}

	private void showNotification(string message, bool silent = false)
	{
		Notification notification = new Notification(message, secondary);
		notification.getCompletionPercent = getCompletionPercent;
		entry = NotificationBar.Instance.addOngoingNotification(notification, silent);
	}

	public void tick()
	{
	}

	public string getDebugName()
	{
		return "Park decline";
	}
}
