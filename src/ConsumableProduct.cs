/*
 * Food or drink held in hand and consumed in portions. Putting it in hand starts a random 6–10
 * second cooldown that tick counts down. Each expiry consumes one portion, queues the matching
 * animation, and applies every ingredient effect divided by the portion count. After the last
 * portion the item may make the person sick, leaves its trash, and is killed and removed through
 * main-thread actions. Interest also depends on temperature fit, and isFood compares summed hunger
 * and thirst effects.
 */
using System;
using UnityEngine;

public class ConsumableProduct : Product, CarriedItem
{
	public enum ConsumeAnimation
	{
		GENERIC,
		DRINK_STRAW,
		LICK,
		WITH_HANDS
	}

	private const float minConsumptionCooldown = 6f;

	private const float maxConsumptionCooldown = 10f;

	/// <summary>
	/// Must be positive: onConsume divides each effect by it and ends the item after this many
	/// portions.
	/// </summary>
	[Tooltip("How many \"bites\" it takes to consume this")]
	public int portions = 5;

	public TemperaturePreference temperaturePreference;

	public ConsumeAnimation consumeAnimation;

	public Trash trash;

	/// <summary>
	/// Consumed portions are saved, so a loaded item resumes where it stopped.
	/// </summary>
	[Serialized]
	private int amountsConsumed = 0;

	/// <summary>
	/// The cooldown is saved only in multiplayer, and left out when zero.
	/// </summary>
	[Serialized]
	[DontSerializeIfValue(0f)]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private float consumptionCooldown = 0f;

	public override void Initialize()
	{
		base.Initialize();
		// Food from a shop serving poisoned food gets the gross-food visual as a child.
		if (!(boughtFrom == null) && boughtFrom.servesPoisonedFood)
		{
			UnityEngine.Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.grossFoodGO, base.transform);
		}
	}

	private void resetConsumptionCooldown()
	{
		consumptionCooldown = RandomGenerator.Instance().Range(minConsumptionCooldown, maxConsumptionCooldown);
	}

	public override void onPutInHand(Hand hand)
	{
		base.onPutInHand(hand);
		// The cooldown is not reset while loading, so a loaded value is kept.
		if (!gameController.isLoadingGame)
		{
			resetConsumptionCooldown();
		}
	}

	public void tick(Person person, float deltaTime)
	{
		consumptionCooldown -= deltaTime;
		// onConsume resets the cooldown, so each expiry consumes exactly one portion.
		if (consumptionCooldown < 0f)
		{
			onConsume(person);
		}
	}

	private void onConsume(Person person)
	{
		amountsConsumed++;
		resetConsumptionCooldown();
		if (person.isVisible)
		{
			// Animations play only for a visible person and are queued to run on the main thread.
			switch (consumeAnimation)
			{
			case ConsumeAnimation.DRINK_STRAW:
				ExecuteOnMainThread.add<ActionAnimatorPlay>().set(person.animator, Person.animationConsumeDrinkStraw);
				break;
			case ConsumeAnimation.LICK:
				ExecuteOnMainThread.add<ActionAnimatorPlay>().set(person.animator, Person.animationConsumeLick);
				break;
			case ConsumeAnimation.WITH_HANDS:
				ExecuteOnMainThread.add<ActionSetAnimatorTrigger>().set(person.animator, Person.animationTriggerConsumeWithHands);
				break;
			case ConsumeAnimation.GENERIC:
				ExecuteOnMainThread.add<ActionAnimatorPlay>().set(person.animator, Person.animationConsumeGeneric);
				break;
			}
		}
		// The shop's settings give each ingredient's percentage; without a shop it is 1.
		ProductSettings productSettings = null;
		if (boughtFrom != null)
		{
			productSettings = (boughtFrom.getSettings() as ProductShopSettings).getProductSettings(this);
		}
		if (ingredients != null)
		{
			foreach (Ingredient ingredient in ingredients)
			{
				float percentage = 1f;
				if (productSettings != null)
				{
					percentage = productSettings.getResourceSetting(ingredient.resource).percentage;
				}
				ConsumableEffect[] effects = ingredient.resource.effects;
				for (int j = 0; j < effects.Length; j++)
				{
					// Example: percentage 0.5, defaultAmount 1, 5 portions gives multiplier 0.1,
					// so a -0.5 hunger effect lowers hunger by 0.05 per portion.
					effects[j].applyTo(person, percentage * ingredient.defaultAmount / (float)portions);
				}
			}
		}
		// Everything below runs only for the final portion.
		if (amountsConsumed < portions)
		{
			return;
		}
		// Food from a poisoned shop always makes the person sick; otherwise the chance is 0.05 ×
		// dirtiness, so 2% at dirtiness 0.4.
		if (boughtFrom != null && (boughtFrom.servesPoisonedFood || RandomGenerator.Instance().value < 0.05f * boughtFrom.dirtiness))
		{
			person.Nausea = 1f;
			person.think(new Thought(I18N.GetString("This {0} from {1} made me really sick...", getColorizedName(), boughtFrom.getCustomizedColorizedName()), Thought.Emotion.SICK));
		}
		if (trash != null)
		{
			ExecuteOnMainThread.add<ActionInstantiateInventoryItem>().set(person, trash);
		}
		person.FoodConsumed++;
		ExecuteOnMainThread.add<ActionItemAnimatedKill>().set(this, 1f);
		// The item is removed from inventory without unparenting, so the queued animated kill
		// above can still play in hand.
		ExecuteOnMainThread.add<ActionRemoveInventoryItem>().set(person, this, unparent: false);
		ExecuteOnMainThread.add<ActionResetAnimatorTrigger>().set(person.animator, Person.animationTriggerConsumeWithHands);
	}

	public override float calculateInterestFor(Person person)
	{
		float interest = base.calculateInterestFor(person);
		// Temperature only matters when both thirst and hunger are below 0.75. The fit is cubed,
		// so fit 0.5 scales interest by 0.4375 and fit 1 by 1.75.
		if (person.Thirst < 0.75f && person.Hunger < 0.75f)
		{
			float temperaturePreferenceFit = Utility.getTemperaturePreferenceFit(temperaturePreference);
			interest *= UnityEngine.Mathf.Lerp(0.25f, 1.75f, temperaturePreferenceFit * temperaturePreferenceFit * temperaturePreferenceFit);
		}
		return UnityEngine.Mathf.Clamp01(interest);
	}

	public bool isDrink()
	{
		// Anything not classified as food, including a tie, counts as a drink.
		return !isFood();
	}

	public bool isFood()
	{
		float hungerAmount = 0f;
		float thirstAmount = 0f;
		foreach (Ingredient ingredient in ingredients)
		{
			ConsumableEffect[] effects = ingredient.resource.effects;
			foreach (ConsumableEffect consumableEffect in effects)
			{
				if (consumableEffect.affectedStat == ConsumableEffect.AffectedStat.HUNGER)
				{
					hungerAmount += consumableEffect.amount;
				}
				if (consumableEffect.affectedStat == ConsumableEffect.AffectedStat.THIRST)
				{
					thirstAmount += consumableEffect.amount;
				}
			}
		}
		// Need-reducing effects are negative, so this is true when the summed hunger amount is
		// more negative. Example: hunger -0.6 against thirst -0.2 is food.
		if (0f - hungerAmount > 0f - thirstAmount)
		{
			return true;
		}
		return false;
	}
}
