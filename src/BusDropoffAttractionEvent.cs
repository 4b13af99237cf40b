/*
 * Spawns a one-off group of guests who favour one open ride whose intensity rating is below 1.
 * trigger picks the ride and spawns the guests, and notifyStart reports the count and the ride's
 * name. The once flag makes mayStop return true a single time, so the manager ends the event on
 * its next tick.
 */
using Parkitect.UI;
using UnityEngine;

public class BusDropoffAttractionEvent : BusDropoffEvent
{
	private string message = I18N.GetString("A bus dropped off {0} {1} fans");

	private int guestCount;

	private Attraction attraction;

	private bool once = false;

	public override void init()
	{
	}

	public override void stop()
	{
	}

	public override bool canTrigger()
	{
		return getRandomOpenAttraction() != null && base.canTrigger();
	}

	public override void trigger()
	{
		guestCount = getDropGuestCount();
		// The ride is drawn again here from a random start, so it can differ from the one
		// canTrigger found.
		attraction = getRandomOpenAttraction();
		for (int i = 0; i < guestCount; i++)
		{
			Guest guest = GameController.Instance.park.spawnGuest();
			guest.setFavoriteAttraction(attraction, RandomGenerator.Instance().Range(0.7f, 1f));
			// Each guest gets an intensity bracket around the ride's rating, clamped to 0..1: a
			// rating of 0.5 with offsets 0.3 and 0.25 gives 0.2 to 0.75.
			float minIntensity = Mathf.Clamp01(attraction.getIntensityRating() - RandomGenerator.Instance().Range(0.2f, 0.4f));
			float maxIntensity = Mathf.Clamp01(attraction.getIntensityRating() + RandomGenerator.Instance().Range(0.2f, 0.4f));
			guest.MinIntensity = minIntensity;
			guest.MaxIntensity = maxIntensity;
		}
		once = true;
	}

	private Attraction getRandomOpenAttraction()
	{
		System.Collections.ObjectModel.ReadOnlyCollection<Attraction> attractions = GameController.Instance.park.getAttractions();
		int startIndex = RandomGenerator.Instance().Range(0, attractions.Count);
		for (int i = 0; i < attractions.Count; i++)
		{
			Attraction attraction = attractions[(i + startIndex) % attractions.Count];
			if (attraction.isOpened() && attraction.isOperational() && attraction.getIntensityRating() < 1f)
			{
				return attraction;
			}
		}
		return null;
	}

	public override bool mayStop()
	{
		if (once)
		{
			once = false;
			return true;
		}
		return false;
	}

	public override void end()
	{
	}

	public override void notifyStart()
	{
		NotificationBar.Instance.addNotification(new Parkitect.UI.Notification(I18N.GetString(message, guestCount, attraction.getCustomizedColorizedName())));
	}

	public override void tick()
	{
	}

	public override string getDebugName()
	{
		return "Bus drop off attraction";
	}
}
