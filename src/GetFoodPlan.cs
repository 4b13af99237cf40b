/*
 * Chooses a reachable food shop for a person and sends them there. setupPreconditions scans the
 * park's shops in a randomised order and keeps up to three food-selling product shops whose most
 * interesting consumable is interesting enough and close enough. It then picks one of them at
 * random, weighted by interest. The choice is held in goToShop, which drives the description, the
 * failure thoughts and the per-shop cooldowns, and those cooldowns exclude the shop from the next
 * scan.
 */
using System.Collections.Generic;
using UnityEngine;

public class GetFoodPlan : GoToPlan
{
	/// <summary>
	/// The most shops that setupPreconditions collects before it picks one.
	/// </summary>
	private const int shopsToConsider = 3;

	[SerializedReference]
	private ProductShop goToShop;

	protected override void setupPreconditions()
	{
		float[] candidateInterests = new float[shopsToConsider];
		ProductShop[] candidateShops = new ProductShop[shopsToConsider];
		float totalInterest = 0f;
		int candidateCount = 0;

		IList<Shop> shops = GameController.Instance.park.getShops();
		int shopIndex = RandomGenerator.Instance().Range(0, shops.Count);
		int randomListTraversalPrime = Utility.getRandomListTraversalPrime();

		for (int i = 0; i < shops.Count; i++)
		{
			shopIndex = (shopIndex + randomListTraversalPrime) % shops.Count;
			ProductShop productShop = shops[shopIndex] as ProductShop;


			// A shop on the person's cooldown is skipped here, and onPlanFailed and
			// onReachedFinalDestination put a chosen shop on a 300-unit cooldown, so the next
			// search looks elsewhere.
			if (SerializedMonoBehaviour.exists(productShop) && productShop.sellsFood && productShop.canBeUsed() && !person.hasCooldownOn(productShop) && ConnectivityMapper.Instance.canReach(person, person.currentPosition, productShop.centerPosition))
			{
				ConsumableProduct consumableProduct = productShop.getMostInterestingProductFor(person) as ConsumableProduct;
				if (consumableProduct == null)
				{
					continue;
				}

				float interestFor = consumableProduct.calculateInterestFor(person);
				// if we already found some foods, ignore boring food
				if (candidateCount != 0 || !(interestFor < 0.25f))
				{
					// The first candidate needs an interest of at least 0.25; once one is held,
					// each later shop needs at least 0.5.
					if (candidateCount <= 0 || !(interestFor < 0.5f))
					{
						// Keener interest allows a longer walk: interest 0 allows 40 units, 0.5
						// allows 70 and 1 allows 100.
						float maxDistance = Mathf.Lerp(40f, 100f, interestFor);
						if (!(Vector3.Distance(person.currentPosition, productShop.centerPosition) > maxDistance) && productShop.canProduce(consumableProduct))
						{
							// goToShop always holds the latest accepted shop, so a single
							// candidate is used as is, and the weighted pick below runs only for
							// two or more.
							goToShop = productShop;
							candidateInterests[candidateCount] = interestFor;
							candidateShops[candidateCount] = productShop;
							totalInterest += interestFor;
							candidateCount++;
							if (candidateCount >= shopsToConsider)
							{
								break;
							}
						}
					}
				}
			}
		}

		if (candidateCount > 1)
		{
			// Roulette pick: with interests 0.3, 0.6 and 0.9 (total 1.8) and r = 1.0, the running
			// sums are 0.3, 0.9 and 1.8, which first reach r at the third shop.
			float r = RandomGenerator.Instance().Range(0f, totalInterest);
			float cumulativeInterest = 0f;
			for (int j = 0; j < candidateCount; j++)
			{
				cumulativeInterest += candidateInterests[j];
				if (!(cumulativeInterest < r))
				{
					goToShop = candidateShops[j];
					break;
				}
			}
		}

		if (SerializedMonoBehaviour.exists(goToShop))
		{
			target = goToShop.centerPosition;
			person.think(new Thought(I18N.GetString("I want to get something from {0}!", goToShop.getCustomizedColorizedName()), Thought.Emotion.INFO, goToShop));
		}
		else
		{
			onPlanFailed();
		}
	}

	protected override void onPlanFailed()
	{
		base.onPlanFailed();
		if (SerializedMonoBehaviour.exists(goToShop))
		{
			// Whether a shop was chosen decides the wording; hunger above thirst picks eating, and
			// a tie counts as thirst.
			if (person.Hunger > person.Thirst)
			{
				person.think(new Thought(I18N.GetString("I really need to get something to eat!"), Thought.Emotion.NEUTRAL));
			}
			else
			{
				person.think(new Thought(I18N.GetString("So thirsty...I need to get something to drink."), Thought.Emotion.NEUTRAL));
			}
		}
		else if (person.Hunger > person.Thirst)
		{
			person.think(new Thought(I18N.GetString("Where can I get something to eat around here?"), Thought.Emotion.SAD, GameController.Instance.park));
		}
		else
		{
			person.think(new Thought(I18N.GetString("Where can I get something to drink around here?"), Thought.Emotion.SAD, GameController.Instance.park));
		}
		person.setCooldownOn(Person.Cooldown.COOLDOWN_GET_FOOD, 30);
		if (SerializedMonoBehaviour.exists(goToShop))
		{
			person.setCooldownOn(goToShop, 300);
		}
	}

	protected override void onReachedFinalDestination()
	{
		base.onReachedFinalDestination();
		if (SerializedMonoBehaviour.exists(goToShop))
		{
			person.setCooldownOn(goToShop, 300);
		}
	}

	public override string getDescription()
	{
		if (!goToShop)
		{
			return base.getDescription();
		}
		return I18N.GetString("Heading for {0}", goToShop.getCustomizedColorizedName());
	}

	public override string ToString()
	{
		return base.ToString() + " (" + goToShop?.objectID + ")";
	}
}
