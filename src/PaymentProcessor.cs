/*
 * A base class for recurring costs. Once a second it accrues a fraction of a subclass-supplied
 * monthly amount as debt. It settles that debt as a money transaction when PaymentProcessorManager
 * calls pay on a week or month change. initialize must run before the object is ticked or paid,
 * because it assigns the ID and registers with the manager. kill undoes the registration.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class PaymentProcessor : SerializedRawObject
{
	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public uint paymentProcessorID { get; private set; }

	protected abstract float getMonthlyDueAmount();
	protected abstract MonthlyTransactions.Transaction getTransactionType();

	const int versionNumber = 1;

	[Serialized]
	float accumulatedDebt;

	[Serialized]
	float deltaTime;

	/// increases when something changes that could cause the deserialization to fail.
	[Serialized]
	int version;

	public void initialize()
	{
		version = versionNumber;

		// A non-zero ID is kept, so a processor loaded with a serialized ID is not renumbered.
		if (paymentProcessorID == 0)
		{
			paymentProcessorID = GameController.Instance.park.getNextPaymentProcessorID();
		}

		PaymentProcessorManager.Instance.register(this);
	}

	public void kill()
	{
		PaymentProcessorManager.Instance.unregister(this);
	}

	/// <summary>
	/// By default a processor pays weekly. Subclasses that return false are paid on month change
	/// instead.
	/// </summary>
	public virtual bool shouldPayWeekly()
	{
		return true;
	}

	protected virtual void onPaid(float amount)
	{ }

	public void pay()
	{
		// The debt is rounded to two decimals and cleared before the transaction is booked. For
		// example, an accrued 12.3456 is charged as 12.35.
		float amount = (float)System.Math.Round(accumulatedDebt, 2);
		accumulatedDebt = 0;

		GameController.Instance.park.parkInfo.moneyTransaction(-amount, getTransactionType());

		onPaid(amount);
	}

	public void tick()
	{
		// In the scenario editor and in build-challenge scenarios, no debt accrues.
		if (GameController.Instance.isInScenarioEditor || GameController.Instance.park.scenario is BuildChallengeScenario)
		{
			accumulatedDebt = 0;
			return;
		}

		deltaTime += Time.deltaTime;

		// Each whole second of accumulated time adds one three-hundredth of the monthly amount. A
		// monthly amount of 600 adds 2 per second, and any fractional remainder carries over.
		while (deltaTime > 1)
		{
			deltaTime -= 1;

			accumulatedDebt += getMonthlyDueAmount() / 300f;
		}
	}

	public override void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.deserialize(context, values);

		//previously loaded values that are likely corrupt
		if (version < 1)
		{
			// Saves written before version 1 have their debt discarded.
			accumulatedDebt = 0;
		}
	}

	public float getAccumulatedDebt()
	{
		return accumulatedDebt;
	}

	public float getCurrentMonthlyDueAmount()
	{
		return getMonthlyDueAmount();
	}

	public override string ToString()
	{
		return getReferenceName();
	}
}
