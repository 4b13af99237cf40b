/*
 * Prices and offers sunglasses by how clear the month's sky is.
 */
using UnityEngine;

public class Sunglasses : WearableProduct
{
	public override float calculateValueFor(Person person)
	{
		if (GameController.Instance.park.weatherController.Month.AverageCloudiness <= 0f)
		{
			// Cloudiness of zero or less gives the top value; otherwise 0.5/cloudiness clamped to
			// 1–8, so 0.25 gives 2.
			return 8f;
		}
		return Mathf.Clamp(0.5f / GameController.Instance.park.weatherController.Month.AverageCloudiness, 1f, 8f);
	}

	public override float calculateInterestFor(Person person)
	{
		// Non-guests and guests already owning sunglasses have no interest.
		if (!(person is Guest) || (person as Guest).isInInventory<Sunglasses>())
		{
			return 0f;
		}
		if (GameController.Instance.park.weatherController.IsRaining)
		{
			return 0f;
		}
		return (1f - GameController.Instance.park.weatherController.Month.AverageCloudiness) * 0.2f;
	}
}
