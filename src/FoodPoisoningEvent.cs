/*
 * Simulates food poisoning spreading between dirty food shops. trigger poisons one eligible shop.
 * After the spread time, a tick passes the poison from a random contagious shop to the nearest
 * eligible shop not yet poisoned and restarts the timer. updateShops rebuilds the lists from each
 * shop's own flag and dirtiness, so a shop at dirtiness 0.2 or below drops out, and the event may
 * stop once no poisoned shop remains. A notification appears once three shops are poisoned.
 */
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

public class FoodPoisoningEvent : SerializedRawObject, IRandomEvent
{
	/// <summary>
	/// updateShops rebuilds poisonedShops and contagiousShops. getEligibleShops refills
	/// eligibleShops and returns it directly, so its contents change on every call.
	/// </summary>
	private List<ProductShop> poisonedShops = new List<ProductShop>();

	private List<ProductShop> contagiousShops = new List<ProductShop>();

	private List<ProductShop> eligibleShops = new List<ProductShop>();

	private NotificationBarEntry entry;

	/// <summary>
	/// Until a shop is poisoned, int.MaxValue keeps tick idle.
	/// </summary>
	private int nextSpread = int.MaxValue;

	private const int showNotificationAt = 3;

	public void init()
	{
		updateShops();
		if (poisonedShops.Count >= showNotificationAt)
		{
			showNotification(silent: true);
		}
	}

	public void tick()
	{
		if (ParkInfo.ParkTime <= nextSpread)
		{
			return;
		}
		updateShops();
		// If no new shop is reached, nextSpread does not move, so every later tick repeats the
		// search.
		if (contagiousShops.Count > 0)
		{
			ProductShop sourceShop = contagiousShops[RandomGenerator.Instance().Range(0, contagiousShops.Count - 1)];
			float nearestDistance = float.MaxValue;
			ProductShop nearestShop = null;
			foreach (ProductShop eligibleShop in eligibleShops)
			{
				if (!poisonedShops.Contains(eligibleShop))
				{
					float distance = Vector3.Distance(eligibleShop.transform.position, sourceShop.transform.position);
					if (distance < nearestDistance)
					{
						nearestDistance = distance;
						nearestShop = eligibleShop;
					}
				}
			}
			if (nearestShop != null)
			{
				startServingBadFood(nearestShop);
			}
		}
		if (entry == null && poisonedShops.Count >= showNotificationAt)
		{
			showNotification();
		}
	}

	private void showNotification(bool silent = false)
	{
		entry = NotificationBar.Instance.addOngoingNotification(new Notification(I18N.GetString("Guests are reporting they are getting sick from food")), silent);
	}

	public void stop()
	{
		foreach (ProductShop poisonedShop in poisonedShops)
		{
			poisonedShop.servesPoisonedFood = false;
		}
		updateShops();
	}

	public void trigger()
	{
		List<ProductShop> candidateShops = getEligibleShops();
		if (candidateShops.Count > 0)
		{
			ProductShop shop = candidateShops[RandomGenerator.Instance().Range(0, candidateShops.Count - 1)];
			startServingBadFood(shop);
		}
	}

	private void startServingBadFood(ProductShop shop)
	{
		poisonedShops.Add(shop);
		shop.OnShopCleaned.mainThreadEvent += OnShopCleaned;
		Debug.Log(string.Format("{0} starts serving poisoned food", shop.name));
		shop.servesPoisonedFood = true;
		nextSpread = ParkInfo.ParkTime + RandomGenerator.Instance().Range(150, 450);
	}

	private void OnShopCleaned()
	{
		updateShops();
	}

	private List<ProductShop> getEligibleShops()
	{
		eligibleShops.Clear();
		for (int i = 0; i < GameController.Instance.park.shops.Count; i++)
		{
			ProductShop productShop = GameController.Instance.park.shops[i] as ProductShop;
			if (productShop != null && productShop.sellsFood && productShop.canBeCleaned && productShop.dirtiness > 0.2)
			{
				eligibleShops.Add(productShop);
			}
		}
		return eligibleShops;
	}

	private void updateShops()
	{
		poisonedShops.Clear();
		contagiousShops.Clear();
		foreach (ProductShop eligibleShop in getEligibleShops())
		{
			if (eligibleShop.servesPoisonedFood)
			{
				poisonedShops.Add(eligibleShop);
				// A shop that is being cleaned still counts as poisoned but cannot spread to
				// others.
				if (!eligibleShop.isBeingCleaned())
				{
					contagiousShops.Add(eligibleShop);
				}
			}
		}
	}

	public bool mayStop()
	{
		return poisonedShops.Count == 0;
	}

	public void end()
	{
		foreach (ProductShop poisonedShop in poisonedShops)
		{
			poisonedShop.OnShopCleaned.mainThreadEvent -= OnShopCleaned;
		}
		poisonedShops.Clear();
		if (entry != null)
		{
			entry.cancel();
		}
	}

	public bool canTrigger()
	{
		// It only starts when nothing is poisoned, so one outbreak runs at a time.
		if (poisonedShops.Count <= 0)
		{
			return getEligibleShops().Count > 0;
		}
		return false;
	}

	public float triggerChance()
	{
		updateShops();
		if (eligibleShops.Count <= 0)
		{
			return 0f;
		}
		float totalDirtiness = 0f;
		foreach (ProductShop eligibleShop in eligibleShops)
		{
			totalDirtiness += eligibleShop.dirtiness;
		}
		float averageDirtiness = totalDirtiness / eligibleShops.Count;
		// Eligible shops all exceed 0.2 dirtiness. An average of 0.5 gives (1/0.5)^2/2 = 2, and an
		// average of 1 gives 0.5.
		return Mathf.Pow(1f / averageDirtiness, 2f) / 2f;
	}

	public void notifyStart()
	{
	}

	public string getDebugName()
	{
		return "Food poisoning";
	}
}
