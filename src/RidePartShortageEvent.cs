/*
 * Runs a timed shortage of ride parts. trigger sets the start and end times, notifyStart shows a
 * progress notification, and end resets the end time, which doubles as the active flag. The
 * trigger weight grows as average ride safety falls.
 */
using Parkitect.UI;
using UnityEngine;

public class RidePartShortageEvent : SerializedRawObject, IRandomEvent
{
	private string message = I18N.GetString("There is a shortage of ride parts. Safety will suffer");

	public float maintenanceSafetyChangeReducment = 0.33f;

	[Serialized]
	private int startTime = int.MaxValue;

	[Serialized]
	private int endTime = int.MaxValue;

	private NotificationBarEntry entry;

	/// <summary>
	/// Active exactly when an end time is set, the reverse of canTrigger.
	/// </summary>
	public bool isActive => !canTrigger();

	public void init()
	{
		if (endTime != int.MaxValue)
		{
			showNotification(silent: true);
		}
	}

	public void stop()
	{
	}

	public bool canTrigger()
	{
		return endTime == int.MaxValue;
	}

	public float triggerChance()
	{
		if (GameController.Instance.park.getAttractions().Count <= 0)
		{
			// With zero attractions it returns early, so there is no division by a zero count.
			return 0f;
		}
		float totalSafety = 0f;
		foreach (Attraction attraction in GameController.Instance.park.getAttractions())
		{
			totalSafety += attraction.getSafety();
		}
		// An average safety of 0.5 gives (1/0.5)^2 = 4; an average of 1 gives 1.
		return Mathf.Pow(1f / (totalSafety / GameController.Instance.park.getAttractions().Count), 2);
	}

	public void trigger()
	{
		startTime = ParkInfo.ParkTime;
		// Unlike the other timed events, the duration is drawn directly, from 600 to 1200 units.
		endTime = ParkInfo.ParkTime + RandomGenerator.Instance().Range(600, 1200);
	}

	public bool mayStop()
	{
		return ParkInfo.ParkTime > endTime;
	}

	public void end()
	{
		endTime = int.MaxValue;
		if (entry != null)
		{
			entry.cancel();
		}
	}

	private float getCompletionPercent()
	{
		return Mathf.InverseLerp(startTime, endTime, ParkInfo.ParkTime);
	}

	public void notifyStart()
	{
		showNotification();
	}

	private void showNotification(bool silent = false)
	{
		Notification notification = new Notification(message);
		notification.getCompletionPercent = getCompletionPercent;
		entry = NotificationBar.Instance.addOngoingNotification(notification, silent);
	}

	public void tick()
	{
	}

	public string getDebugName()
	{
		return "Ride part shortage";
	}
}
