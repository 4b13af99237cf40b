/*
 * A photo tied to an attraction, priced at 5 × rating × generosity. Interest falls with the number
 * of photos of the same attraction the person owns.
 */
using UnityEngine;

public class RidePhoto : Item
{
	[Serialized]
	public Attraction attraction;

	public virtual float calculateValueFor(Person person, float attractionRating)
	{
		return 5f * attractionRating * person.getGenerosityMultiplicator();
	}

	public virtual float calculateInterestFor(Person person, Attraction attraction, float attractionRating)
	{
		int ownedCount = 0;
		foreach (var fromInventory in person.getFromInventory<RidePhoto>())
		{
			// Compares against the attraction parameter, not the field.
			if (!(fromInventory.attraction != attraction))
			{
				ownedCount++;
			}
		}
		// Example: rating 1 with one photo owned gives 1/2 × 0.3 = 0.15.
		return attractionRating / (float)(ownedCount + 1) * 0.3f;
	}

	public override string getDescription()
	{
		if (attraction != null)
		{
			return GlobalStrings.itemBoughtFromLocation(getColorizedName(), attraction.getCustomizedColorizedName());
		}
		return base.getDescription();
	}
}
