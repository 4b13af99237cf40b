/*
 * Sends a person to a usable cash machine. setupPreconditions scans the shops from a random start
 * with a prime step and takes the first cash machine that is usable, not on the person's cooldown,
 * reachable and within 50 units; its centre becomes target. On failure, onPlanFailed sets a
 * 30-unit cooldown on getting money. It then either puts the chosen machine on a 300-unit cooldown
 * or, when no machine was found, flags a guest with noCashMachineFound.
 */
using System.Collections.Generic;
using UnityEngine;

public class GetMoneyPlan : GoToPlan
{
	[SerializedReference]
	private CashMachine goToCashMachine;

	protected override void setupPreconditions()
	{
		IList<Shop> shops = GameController.Instance.park.getShops();
		int shopIndex = RandomGenerator.Instance().Range(0, shops.Count);

		int randomListTraversalPrime = Utility.getRandomListTraversalPrime();

		for (int i = 0; i < shops.Count; i++)
		{
			shopIndex = (shopIndex + randomListTraversalPrime) % shops.Count;
			CashMachine cashMachine = shops[shopIndex] as CashMachine;
			if (SerializedMonoBehaviour.exists(cashMachine) && cashMachine.canBeUsed() && !person.hasCooldownOn(cashMachine) && ConnectivityMapper.Instance.canReach(person, person.currentPosition, cashMachine.centerPosition) && !(Vector3.Distance(person.currentPosition, cashMachine.centerPosition) > 50f))
			{
				goToCashMachine = cashMachine;
				break;
			}
		}

		// goToCashMachine stays unset when no machine passes, which sends control to onPlanFailed.
		if (SerializedMonoBehaviour.exists(goToCashMachine))
		{
			target = goToCashMachine.centerPosition;
			person.think(new Thought(I18N.GetString("I'm broke!"), Thought.Emotion.NEUTRAL));
		}
		else
		{
			onPlanFailed();
		}
	}

	protected override void onPlanFailed()
	{
		base.onPlanFailed();

		person.setCooldownOn(Person.Cooldown.COOLDOWN_GET_MONEY, 30);
		if (SerializedMonoBehaviour.exists(goToCashMachine))
		{
			person.setCooldownOn(goToCashMachine, 300);
		}
		else
		{
			person.think(new Thought(I18N.GetString("I'm broke!"), Thought.Emotion.NEUTRAL));
			if (person is Guest)
			{
				(person as Guest).noCashMachineFound = true;
			}
		}
	}

	public override string getDescription()
	{
		if (!goToCashMachine)
		{
			return base.getDescription();
		}
		return I18N.GetString("Heading for {0}", goToCashMachine.getCustomizedColorizedName());
	}

	public override string ToString()
	{
		return base.ToString() + " (" + goToCashMachine?.objectID + ")";
	}
}
