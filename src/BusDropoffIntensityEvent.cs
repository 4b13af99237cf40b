/*
 * Spawns a one-off group of guests who share a preferred intensity range. trigger draws a baseline
 * from the park's intensity setting and gives each guest a bracket around it. notifyStart names
 * the tier of that baseline, and the once flag lets the manager end the event on the next tick.
 */
using Parkitect.UI;
using UnityEngine;

public class BusDropoffIntensityEvent : BusDropoffEvent
{
	private string message = I18N.GetString("A bus dropped off {0} guests who prefer {1} intensity rides");

	private int guestCount;

	private float intensityBracketBaseline;

	private bool once = false;

	public override void init()
	{
	}

	public override void stop()
	{
	}

	public override void trigger()
	{
		guestCount = getDropGuestCount();
		intensityBracketBaseline = MathUtility.boxMuller(Mathf.Lerp(0.3f, 0.7f, GameController.Instance.park.settings.intensityMean), 0.4f);
		for (int i = 0; i < guestCount; i++)
		{
			Guest guest = GameController.Instance.park.spawnGuest();
			float halfWidth = RandomGenerator.Instance().Range(0.15f, 0.4f) / 2f;
			float minIntensity = intensityBracketBaseline - halfWidth;
			if (minIntensity < 0f)
			{
				// The raised baseline carries over to later guests and to the tier shown in
				// notifyStart. The negative minimum itself is clamped to 0 below: a baseline of
				// -0.1 with half-width 0.1 becomes 0 to 0.2.
				intensityBracketBaseline += 0f - minIntensity;
			}
			float maxIntensity = intensityBracketBaseline + halfWidth;
			if (maxIntensity > 1f)
			{
				// Any overflow past 1 is taken off the minimum instead: a baseline of 0.95 with
				// half-width 0.1 gives 0.8 to 1.
				minIntensity -= maxIntensity - 1f;
			}
			minIntensity = Mathf.Clamp01(minIntensity);
			maxIntensity = Mathf.Clamp01(maxIntensity);
			guest.MinIntensity = minIntensity;
			guest.MaxIntensity = maxIntensity;
		}
		once = true;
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
		string intensityTier = TextUtility.getIntensityRatingTier(intensityBracketBaseline).ToLower();
		NotificationBar.Instance.addNotification(new Parkitect.UI.Notification(I18N.GetString(message, guestCount, intensityTier)));
	}

	public override void tick()
	{
	}

	public override string getDebugName()
	{
		return "Bus drop off intensity";
	}
}
