/// <summary>
/// A rider with fixed answers. Minimum and maximum intensity both return the value last given to
/// setPreferredIntensity, and price satisfaction is always 0.5. Generosity is 0 with multiplier 1,
/// there are no previous visits and no favorite attraction, the time since the last ride is 1080,
/// and weather is ignored.
/// </summary>
public class DummyAttractionRider : IAttractionRider
{
	public void setPreferredIntensity(float intensity)
	{
		this.preferredIntensity = intensity;
	}

	public float getMinIntensity()
	{
		return this.preferredIntensity;
	}

	public float getMaxIntensity()
	{
		return this.preferredIntensity;
	}

	public float getGenerosity()
	{
		return 0f;
	}

	public float ratePriceStatisfaction(float price, float worth, string subject)
	{
		return 0.5f;
	}

	public void getPreviousVisitsInfo(Attraction attraction, out int previousVisitsCount, out int lastVisitTime)
	{
		previousVisitsCount = 0;
		lastVisitTime = 0;
	}

	public Attraction getFavoriteAttraction()
	{
		return null;
	}

	public int getTimeSinceLastRideVisit()
	{
		return 1080;
	}

	public float getGenerosityMultiplicator()
	{
		return 1f;
	}

	public bool getIsWeatherRelevant()
	{
		return false;
	}

	private float preferredIntensity;
}
