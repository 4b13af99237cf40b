using UnityEngine;

/// <summary>
/// Base for items sold by a shop and made of ingredients.
/// </summary>
public abstract class Product : Item
{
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
			// Called for its side effect of caching the reference name.
			getReferenceName();
		}
	}

	public override float calculateValueFor(Person person)
	{
		// Starts at 0.1 so every product has some small value.
		float num = 0.1f;
		Ingredient[] array = ingredients;
		foreach (Ingredient ingredient in array)
		{
			ConsumableEffect[] effects = ingredient.resource.effects;
			foreach (ConsumableEffect consumableEffect in effects)
			{
				float num2 = Mathf.Abs(consumableEffect.amount);
				// Only effects that help count, weighted by how much the guest needs them; all
				// others add nothing.
				if (consumableEffect.affectedStat == ConsumableEffect.AffectedStat.HUNGER && consumableEffect.amount < 0f)
				{
					num2 *= person.Hunger;
				}
				else if (consumableEffect.affectedStat == ConsumableEffect.AffectedStat.THIRST && consumableEffect.amount < 0f)
				{
					num2 *= person.Thirst;
				}
				else if (consumableEffect.affectedStat == ConsumableEffect.AffectedStat.TIREDNESS && consumableEffect.amount < 0f)
				{
					num2 *= person.Tiredness;
				}
				else if (consumableEffect.affectedStat == ConsumableEffect.AffectedStat.HAPPINESS && consumableEffect.amount > 0f)
				{
					num2 *= 1f - person.Happiness;
				}
				else
				{
					num2 *= 0f;
				}
				num += num2;
			}
		}
		return num * 10f * person.getGenerosityMultiplicator();
	}

	public override float calculateInterestFor(Person person)
	{
		// A guest already consuming something wants no other product.
		if (person.IsConsuming)
		{
			return 0f;
		}
		float num = 0f;
		Ingredient[] array = ingredients;
		foreach (Ingredient ingredient in array)
		{
			num += ingredient.resource.calculateInterestFor(person) * ingredient.defaultAmount;
		}
		return Mathf.Clamp01(num);
	}

	/// <summary>
	/// Has the guest judge price and quality, and feeds the average into the shop and product
	/// ratings.
	/// </summary>
	public virtual void rate(Person person, float price)
	{
		if (boughtFrom == null)
		{
			return;
		}
		float num = 0f;
		int num2 = 0;
		ProductSettings productSettings = (boughtFrom.getSettings() as ProductShopSettings).getProductSettings(this);
		foreach (Ingredient ingredient in ingredients)
		{
			ResourceSettings resourceSetting = productSettings.getResourceSetting(ingredient.resource);
			num += resourceSetting.percentage;
			num2++;
		}
		float num3 = 1f;
		if (num2 > 0)
		{
			// Quality is the mean ingredient percentage; with no ingredients it counts as full
			// quality.
			num3 = num / (float)num2;
		}
		float num4 = person.ratePriceStatisfaction(price, calculateValueFor(person), getUnlocalizedName());
		if (num4 > 0.75f)
		{
			person.think(new Thought(I18N.GetString("This {0} from {1} is really worth the money!", getColorizedName(), boughtFrom.getCustomizedColorizedName()), Thought.Emotion.HAPPY, boughtFrom));
		}
		else if (num4 < 0.1f)
		{
			person.think(new Thought(I18N.GetString("This {0} from {1} is ridiculously expensive!", getColorizedName(), boughtFrom.getCustomizedColorizedName()), Thought.Emotion.ANGRY, boughtFrom));
		}
		else if (num4 < 0.25f)
		{
			person.think(new Thought(I18N.GetString("This {0} from {1} is a bit overpriced.", getColorizedName(), boughtFrom.getCustomizedColorizedName()), Thought.Emotion.SAD, boughtFrom));
		}
		// Rating is the average of quality and price satisfaction, e.g. 0.8 and 0.4 give 0.6.
		float rating = (num3 + num4) / 2f;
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
