/*
 * Base for purchasable items made of ingredients. Value sums each ingredient effect's magnitude
 * weighted by how much the person needs it. Interest sums each resource's interest weighted by its
 * default amount. rate combines the shop's ingredient percentages with the person's price
 * satisfaction into a rating sent to both the shop and the product's settings.
 */
using UnityEngine;

public abstract class Product : Item
{
	/// <summary>
	/// Null for items not bought in a shop; rate then does nothing and the description falls back
	/// to the base one.
	/// </summary>
	[Serialized]
	[HideInInspector]
	public ProductShop boughtFrom;

	public Ingredient[] ingredients;

	public float defaultPrice = 0f;

	public override void Initialize()
	{
		base.Initialize();
		if (!isPreview)
		{
			getReferenceName();
		}
	}

	public override float calculateValueFor(Person person)
	{
		// Only need-reducing effects count, weighted by the need. Example: hunger -0.5 at Hunger
		// 0.8 adds 0.4, so 0.1 + 0.4 gives 5 times generosity.
		float totalValue = 0.1f;
		foreach (Ingredient ingredient in ingredients)
		{
			ConsumableEffect[] effects = ingredient.resource.effects;
			foreach (ConsumableEffect consumableEffect in effects)
			{
				float effectValue = Mathf.Abs(consumableEffect.amount);
				if (consumableEffect.affectedStat == ConsumableEffect.AffectedStat.HUNGER && consumableEffect.amount < 0f)
				{
					effectValue *= person.Hunger;
				}
				else if (consumableEffect.affectedStat == ConsumableEffect.AffectedStat.THIRST && consumableEffect.amount < 0f)
				{
					effectValue *= person.Thirst;
				}
				else if (consumableEffect.affectedStat == ConsumableEffect.AffectedStat.TIREDNESS && consumableEffect.amount < 0f)
				{
					effectValue *= person.Tiredness;
				}
				else if (consumableEffect.affectedStat == ConsumableEffect.AffectedStat.HAPPINESS && consumableEffect.amount > 0f)
				{
					effectValue *= 1f - person.Happiness;
				}
				else
				{
					// Effects that raise a need, or that touch other stats, add nothing.
					effectValue *= 0f;
				}
				totalValue += effectValue;
			}
		}
		return totalValue * 10f * person.getGenerosityMultiplicator();
	}

	public override float calculateInterestFor(Person person)
	{
		// A person who is consuming wants nothing else.
		if (person.IsConsuming)
		{
			return 0f;
		}
		float interest = 0f;
		foreach (Ingredient ingredient in ingredients)
		{
			interest += ingredient.resource.calculateInterestFor(person) * ingredient.defaultAmount;
		}
		return Mathf.Clamp01(interest);
	}

	public virtual void rate(Person person, float price)
	{
		if (boughtFrom == null)
		{
			return;
		}
		float percentageSum = 0f;
		int ingredientCount = 0;
		ProductSettings productSettings = (boughtFrom.getSettings() as ProductShopSettings).getProductSettings(this);
		foreach (Ingredient ingredient in ingredients)
		{
			// Quality is the mean ingredient percentage; with no ingredients it stays 1.
			ResourceSettings resourceSetting = productSettings.getResourceSetting(ingredient.resource);
			percentageSum += resourceSetting.percentage;
			ingredientCount++;
		}
		float quality = 1f;
		if (ingredientCount > 0)
		{
			quality = percentageSum / (float)ingredientCount;
		}
		float priceSatisfaction = person.ratePriceStatisfaction(price, calculateValueFor(person), getUnlocalizedName());
		// Above 0.75 the guest is happy, below 0.1 angry, below 0.25 sad; in between no thought is
		// added.
		if (priceSatisfaction > 0.75f)
		{
			person.think(new Thought(I18N.GetString("This {0} from {1} is really worth the money!", getColorizedName(), boughtFrom.getCustomizedColorizedName()), Thought.Emotion.HAPPY, boughtFrom));
		}
		else if (priceSatisfaction < 0.1f)
		{
			person.think(new Thought(I18N.GetString("This {0} from {1} is ridiculously expensive!", getColorizedName(), boughtFrom.getCustomizedColorizedName()), Thought.Emotion.ANGRY, boughtFrom));
		}
		else if (priceSatisfaction < 0.25f)
		{
			person.think(new Thought(I18N.GetString("This {0} from {1} is a bit overpriced.", getColorizedName(), boughtFrom.getCustomizedColorizedName()), Thought.Emotion.SAD, boughtFrom));
		}
		// Example: quality 0.8 and satisfaction 0.6 rate 0.7.
		float rating = (quality + priceSatisfaction) / 2f;
		boughtFrom.receiveRating(rating);
		(boughtFrom.getSettings() as ProductShopSettings).getProductSettings(this).receiveRating(rating);
	}

	public override string getDescription()
	{
		if (boughtFrom != null)
		{
			return GlobalStrings.itemBoughtFromLocation(getColorizedName(), boughtFrom.getCustomizedColorizedName());
		}
		return base.getDescription();
	}
}
