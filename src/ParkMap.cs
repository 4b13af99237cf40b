/*
 * Prices a park map by the number of attractions; only guests without a map want one.
 */
using UnityEngine;

public class ParkMap : Product
{
	public override float calculateValueFor(Person person)
	{
		// Attractions/4 clamped to 0.75–8; 12 attractions give 3.
		return Mathf.Clamp((float)GameController.Instance.park.getAttractions().Count * 2f / 8f, 0.75f, 8f);
	}

	public override float calculateInterestFor(Person person)
	{
		if (!(person is Guest) || (person as Guest).ownsParkMap)
		{
			return 0f;
		}
		// Interest rises linearly to 0.8 at 30 attractions plus shops.
		return Mathf.InverseLerp(0f, 30f, GameController.Instance.park.getAttractions().Count + GameController.Instance.park.getShops().Count) * 0.8f;
	}
}
