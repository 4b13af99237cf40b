/*
 * Raises park visitor numbers for a while. trigger sets an increase of up to a third of the
 * current guests and an end time, and notifyStart shows a headline with a progress bar; end resets
 * the increase and the end time. endTime doubles as the active flag. canTrigger refuses while this
 * event or the decline event runs, so neither starts while the other is active.
 */
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

public class ParkBoostEvent : SerializedRawObject, IRandomEvent
{
	[Serialized]
	public int increase;

	/// <summary>
	/// int.MaxValue means inactive; both isActive and mayStop depend on it.
	/// </summary>
	[Serialized]
	public int startTime = int.MaxValue;

	[Serialized]
	public int endTime = int.MaxValue;

	private string secondary = I18N.GetString("Your park will see an increase in visitors for a time");

	[Serialized]
	private int message;

	private List<string> messages = new List<string>
	{
		I18N.GetString("A nearby theme park closed, drawing more visitors to you"),
		I18N.GetString("Problems in a nearby theme park attracts more visitors to you"),
		I18N.GetString("Your park was showcased by a popular content creator"),
		I18N.GetString("Your park was remade in a popular video game and went viral")
	};

	private NotificationBarEntry entry;

	public bool isActive => endTime != int.MaxValue;

	public void init()
	{
		// Only an event that was running at save time rebuilds its notification, silently and with
		// the saved headline index.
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
		if (endTime == int.MaxValue && GameController.Instance.park.getGuestCount() > 0 && GameController.Instance.park.isOpen())
		{
			return !GameController.Instance.park.randomEventManager.isParkEventActive();
		}
		return false;
	}

	public float triggerChance()
	{
		return 1.25f;
	}

	public void trigger()
	{
		if (GameController.Instance.park.getGuestCount() > 0 && GameController.Instance.park.isOpen())
		{
			int maxIncrease = GameController.Instance.park.getGuestCount() / 3;
			// With 90 guests, maxIncrease is 30, so the increase is Range(10, 30).
			increase = RandomGenerator.Instance().Range(maxIncrease / 3, maxIncrease);
			startTime = ParkInfo.ParkTime;
			// The duration is 300 times the roll, so a roll of 2 lasts 600 units.
			endTime = ParkInfo.ParkTime + 300 * RandomGenerator.Instance().Range(1, 4);
		}
	}

	public bool mayStop()
	{
		return ParkInfo.ParkTime > endTime;
	}

	private float getCompletionPercent()
	{
		// This feeds the notification's progress bar; a time halfway between start and end gives
		// 0.5.
		return Mathf.InverseLerp(startTime, endTime, ParkInfo.ParkTime);
	}

	public void end()
	{
		increase = 0;
		endTime = int.MaxValue;
		if (entry != null)
		{
			entry.cancel();
		}
	}

	public void notifyStart()
	{
		message = RandomGenerator.Instance().Range(0, messages.Count - 1);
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
		return "Park boost";
	}
}
