/*
 * A serializable stat-and-amount pair; applyTo adds the amount times a multiplier to one of a
 * person's five stats.
 */
using System;

[Serializable]
public class ConsumableEffect
{
	public enum AffectedStat
	{
		HUNGER,
		THIRST,
		HAPPINESS,
		TIREDNESS,
		SUGARBOOST
	}

	public AffectedStat affectedStat;

	public float amount;

	public void applyTo(Person person, float multiplicator)
	{
		float scaledAmount = amount * multiplicator;
		switch (affectedStat)
		{
		case AffectedStat.HUNGER:
			person.Hunger += scaledAmount;
			break;
		case AffectedStat.THIRST:
			person.Thirst += scaledAmount;
			break;
		case AffectedStat.HAPPINESS:
			person.Happiness += scaledAmount;
			break;
		case AffectedStat.TIREDNESS:
			person.Tiredness += scaledAmount;
			break;
		case AffectedStat.SUGARBOOST:
			person.SugarBoost += scaledAmount;
			break;
		}
		// Hunger and thirst changes of either sign also raise toilet urgency, by 0.2 and 0.4 of
		// their magnitude. Example: thirst -0.5 adds 0.2.
		if (affectedStat == AffectedStat.THIRST)
		{
			person.ToiletUrgency += Math.Abs(scaledAmount) * 0.4f;
		}
		else if (affectedStat == AffectedStat.HUNGER)
		{
			person.ToiletUrgency += Math.Abs(scaledAmount) * 0.2f;
		}
	}
}
