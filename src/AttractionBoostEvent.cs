/*
 * Runs a timed boost for one open, operational attraction. trigger picks the ride, an interest
 * multiplier between 1.2 and 2 and an end time. notifyStart picks a headline and shows an ongoing
 * notification with a progress bar, and end clears the state. The ride, multiplier, headline index
 * and times are serialized, so after a load init can rebuild the notification silently with the
 * same text.
 */
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

public class AttractionBoostEvent : SerializedRawObject, IRandomEvent
{
	[SerializedReference]
	private Attraction attraction;

	[Serialized]
	public float interestIncrease;

	[Serialized]
	private int message;

	private string secondary = I18N.GetString("The ride will have an increase in customers for a time");

	private List<string> messages = new List<string>
	{
		I18N.GetString("A post about {0} on social media went viral"),
		I18N.GetString("A TV program had a segment about {0}"),
		I18N.GetString("Someone on the radio mentioned {0}"),
		I18N.GetString("A popular vlogger made a video riding {0}")
	};

	private NotificationBarEntry entry;

	/// <summary>
	/// int.MaxValue marks that no boost is running; mayStop compares park time against it, so an
	/// idle event does not report that it may stop.
	/// </summary>
	[Serialized]
	private int startTime = int.MaxValue;

	[Serialized]
	private int endTime = int.MaxValue;

	public void init()
	{
		showNotification(messages[message], silent: true);
	}

	public void stop()
	{
	}

	public bool canTrigger()
	{
		// Only one ride is boosted at a time: a new boost needs the previous one ended, which
		// nulls attraction.
		return attraction == null && getRandomOpenAttraction() != null;
	}

	public float triggerChance()
	{
		return 1.5f;
	}

	public void trigger()
	{
		attraction = getRandomOpenAttraction();
		if (attraction != null)
		{
			interestIncrease = RandomGenerator.Instance().Range(1.2f, 2f);
			startTime = ParkInfo.ParkTime;
			// The duration is a whole multiple of 300 park-time units; a roll of 3 lasts 900.
			endTime = ParkInfo.ParkTime + 300 * RandomGenerator.Instance().Range(1, 6);
		}
	}

	public bool mayStop()
	{
		return ParkInfo.ParkTime > endTime;
	}

	private float getCompletionPercent()
	{
		// InverseLerp clamps to 0..1; with start 1000, end 1600 and time 1300 the bar shows 0.5.
		return Mathf.InverseLerp(startTime, endTime, ParkInfo.ParkTime);
	}

	public void end()
	{
		attraction = null;
		interestIncrease = 0f;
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

	public bool isAttraction(Attraction attraction)
	{
		// While no boost is running, passing null also returns true.
		return this.attraction == attraction;
	}

	private void showNotification(string message, bool silent = false)
	{
		if (attraction != null)
		{
			Notification notification = new Notification(I18N.GetString(message, attraction.getCustomizedColorizedName()), secondary);
			notification.getCompletionPercent = getCompletionPercent;
			entry = NotificationBar.Instance.addOngoingNotification(notification, silent);
		}
	}

	private Attraction getRandomOpenAttraction()
	{
		System.Collections.ObjectModel.ReadOnlyCollection<Attraction> attractions = GameController.Instance.park.getAttractions();
		// Scanning from a random start and wrapping visits each attraction once: with 5 rides and
		// start 3 the order is 3, 4, 0, 1, 2.
		int startIndex = RandomGenerator.Instance().Range(0, attractions.Count);
		for (int i = 0; i < attractions.Count; i++)
		{
			Attraction attraction = attractions[(i + startIndex) % attractions.Count];
			if (attraction.isOpened() && attraction.isOperational())
			{
				return attraction;
			}
		}
		return null;
	}

	public void tick()
	{
	}

	public string getDebugName()
	{
		return "Attraction boost";
	}
}
