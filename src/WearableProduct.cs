/*
 * A product worn at one body location, with an optional season and a temperature preference.
 * calculateInterestFor combines these, and the value is derived from that interest.
 */
using UnityEngine;

public class WearableProduct : Product
{
    public enum BodyLocation
    {
        HEAD,
        FACE,
        BACK
    }
    public BodyLocation bodyLocation;

    public enum SeasonalPreference
    {
        WINTER,
        SPRING,
        SUMMER,
        AUTUMN,
        NONE
    }
    public SeasonalPreference seasonalPreference = SeasonalPreference.NONE;

    public TemperaturePreference temperaturePreference;

    public bool hideOnRides;
    public bool dontHideHair;

    public override float calculateValueFor(Person person)
    {
        // Value runs linearly from 3 to 8 with interest; interest 0.5 gives 5.5.
        return 3 + Mathf.Lerp(0f, 5f, calculateInterestFor(person));
    }

	public override float calculateInterestFor (Person person)
	{
        float interest = 0.5f;

        if (seasonalPreference != SeasonalPreference.NONE)
        {
            // The cast compares underlying integers, so the seasons here must be declared in the
            // same order as Calendar.Season.
            if (Calendar.getSeason() != (Calendar.Season) seasonalPreference)
            {
                return 0f;
            }

            interest *= 1.5f;
        }

        foreach (WearableProduct wearable in person.getFromInventory<WearableProduct> ())
        {
            // Anything already worn at the same location rules this product out.
            if (wearable.bodyLocation == bodyLocation)
            {
                return 0f;
            }
        }

        float temperatureFit = Utility.getTemperaturePreferenceFit (temperaturePreference);

        // Cubing the fit keeps the multiplier low until the fit is high. With fit 1 and a matching
        // season, 0.5 * 1.5 * 1.75 = 1.3125, which is clamped to 1; with fit 0.5 and no season,
        // 0.5 * 0.4375 ≈ 0.22.
        interest *= Mathf.Lerp (0.25f, 1.75f, temperatureFit * temperatureFit * temperatureFit);

        return Mathf.Clamp01 (interest);
	}
}
