/*
 * Sells a single admission, which is counted as a customer and, if the price is positive, charged
 * and recorded as an "Admission" transaction. The price is either the shop's own or a park-wide
 * synchronized price read through the park. The price and the sync flag live in a settings object
 * that getSettings creates on first use. That first call seeds the price from defaultPrice and
 * turns synchronization on. getPrice, setPrice and setSynchronizePrice all go through that object,
 * and subclasses supply value estimates that they scale with getIndividuallyAdjustedValue.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public abstract class AdmissionShop : Shop
{
	public delegate void OnPriceChangedHandler();

	public delegate void OnSynchronizePriceChangedHandler();

	[OnlyVisibleIf("hasEntrancePrice", true)]
	public float defaultPrice;

	public bool hasEntrancePrice = true;

	private AdmissionShopSettings __admissionShopSettings;

	private AdmissionShopSettings AdmissionShopSettings => (AdmissionShopSettings)getSettings();

	public event OnPriceChangedHandler OnPriceChanged;

	public event OnSynchronizePriceChangedHandler OnSynchronizePriceChanged;

	/// <summary>
	/// The check uses getPrice, so a synchronized shop is judged against the park-wide price rather
	/// than its local one.
	/// </summary>
	public bool canSellTo(Person person)
	{
		return person.Money >= getPrice();
	}

	public void buyAdmission(Person person)
	{
		// The customer is counted even when the price is zero; only a positive price charges the
		// person and records a transaction.
		increaseCustomersCount();
		float price = getPrice();
		if (price > 0f)
		{
			person.makePurchase(getTransactionType(), price);
			addTransaction("Admission", price);
		}
	}

	public float getPrice()
	{
		if (AdmissionShopSettings.synchronizedPrice)
		{
			return GameController.Instance.park.getSynchronizedAdmissionPrice(this);
		}
		return AdmissionShopSettings.price;
	}

	public void setPrice(float price)
	{
		// When synchronized, the price goes to the park and is also stored locally, so the local
		// value is current if sync is later switched off.
		if (AdmissionShopSettings.synchronizedPrice)
		{
			GameController.Instance.park.setSynchronizedAdmissionPrice(this, price);
		}
		AdmissionShopSettings.price = price;
		this.OnPriceChanged?.Invoke();
	}

	public void setSynchronizePrice(bool sync)
	{
		AdmissionShopSettings.synchronizedPrice = sync;
		if (sync)
		{
			// Turning sync on makes this shop's local price the park's synchronized price.
			GameController.Instance.park.setSynchronizedAdmissionPrice(this, AdmissionShopSettings.price);
		}
		this.OnSynchronizePriceChanged?.Invoke();
	}

	public abstract float calculateRealisticValueFor(Person person);

	public abstract float calculatePerceivedValueFor(Person person);

	protected virtual float getIndividuallyAdjustedValue(float maxValue, Person person)
	{
		// Satisfaction maps linearly onto a factor from 0.5 to 1. For example, maxValue 10 at
		// satisfaction 0 gives 5 and at satisfaction 1 gives 10, before interest and generosity
		// multiply it further.
		return maxValue * Mathf.Lerp(0.5f, 1f, getSatisfactionRate()) * calculateInterest(person) * person.getGenerosityMultiplicator();
	}

	protected override MonthlyTransactions.Transaction getTransactionType()
	{
		return MonthlyTransactions.Transaction.SHOP_ADMISSION;
	}

	public override ShopSettings getSettings()
	{
		// When hasEntrancePrice is false the price keeps its default of 0, so the shop is free
		// unless synchronized to a priced park value.
		if (__admissionShopSettings == null)
		{
			__admissionShopSettings = new AdmissionShopSettings();
			if (hasEntrancePrice)
			{
				__admissionShopSettings.price = defaultPrice;
			}
			__admissionShopSettings.synchronizedPrice = true;
		}
		return __admissionShopSettings;
	}
}
