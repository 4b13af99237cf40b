using System;

/// <summary>
/// One stat change from a resource, scaled per bite or per tick by the caller.
/// </summary>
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
		float num = amount * multiplicator;
		switch (affectedStat)
		{
		case AffectedStat.HUNGER:
			person.Hunger += num;
			break;
		case AffectedStat.THIRST:
			person.Thirst += num;
			break;
		case AffectedStat.HAPPINESS:
			person.Happiness += num;
			break;
		case AffectedStat.TIREDNESS:
			person.Tiredness += num;
			break;
		case AffectedStat.SUGARBOOST:
			person.SugarBoost += num;
			break;
		}
		// Drinking or eating, in either direction, also raises toilet urgency, drink twice as much
		// per unit.
		if (affectedStat == AffectedStat.THIRST)
		{
			person.ToiletUrgency += Math.Abs(num) * 0.4f;
		}
		else if (affectedStat == AffectedStat.HUNGER)
		{
			person.ToiletUrgency += Math.Abs(num) * 0.2f;
		}
	}
}
