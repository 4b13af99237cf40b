/*
 * Runs a timed country-wide sickness with a strength between 3 and 5. trigger sets the strength
 * and the end time, and notifyStart shows a notification without progress. end resets the end
 * time, which doubles as the active flag.
 */
using Parkitect.UI;
using UnityEngine;

public class SicknessSpreadEvent : SerializedRawObject, IRandomEvent
{
	private string message = I18N.GetString("A sickness is spreading through the country");

	[Serialized]
	public float sickness;

	[Serialized]
	private int endTime = int.MaxValue;

	private NotificationBarEntry entry;

	public bool isActive => !canTrigger();

	public void init()
	{
		if (isActive)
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
		float value = Mathf.Lerp(-5f, 30f, GameController.Instance.park.weatherController.Temperature);
		// Temperature is mapped onto -5 to 30, then inverted and squared: 0.5 maps to 12.5, which
		// gives a weight of 0.0064.
		return Mathf.Pow(1f / value, 2);
	}

	public void trigger()
	{
		// A roll of 4 lasts 1200 park-time units.
		endTime = ParkInfo.ParkTime + 300 * RandomGenerator.Instance().Range(2, 6);
		sickness = RandomGenerator.Instance().Range(3f, 5f);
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

	public void notifyStart()
	{
		showNotification();
	}

	private void showNotification(bool silent = false)
	{
		entry = NotificationBar.Instance.addOngoingNotification(new Notification(message), silent);
	}

	public void tick()
	{
	}

	public string getDebugName()
	{
		return "Sickness spread";
	}
}
