/*
 * Security employee whose experience comes from vandals caught plus training. Reaching each new
 * block pings the park's security patrol times at its position. Experience also grants a
 * running-speed bonus that is shown in the extra stats text.
 */
using System.Collections.Generic;
using UnityEngine;

public class Security : Employee
{
	public const float patrolTimeDuration = 165f;

	[System.NonSerialized]
	public static readonly int animationBanVandal = Animator.StringToHash("Base Layer.BanVandal");

	[System.NonSerialized]
	public static readonly int animationLookForVandal = Animator.StringToHash("Base Layer.LookForVandal");

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Scenario)]
	public int vandalsCaught { get; private set; }

	protected override void setupRequiredBehaviours()
	{
	}

	protected override void onReachedNewBlock()
	{
		base.onReachedNewBlock();
		gameController.park.securityPatrolTimes.ping(currentPosition);
	}

	public void raiseVandalsCaught()
	{
		vandalsCaught++;
		raiseOnCompletedTasksStatChanged();
	}

	public float getRunningSpeedBonus()
	{
		// The bonus runs from 0 to 0.2 with normalized experience; at 0.5 it is 0.1, shown as
		// "+10%".
		return Mathf.Lerp(0f, 0.2f, getNormalizedExperienceLevel());
	}

	public override string getAdditionalStatsText()
	{
		return base.getAdditionalStatsText() + "\n" + I18N.GetString("Running speed: {0}", "+" + TextUtility.formatPercentage(getRunningSpeedBonus(), 0));
	}

	protected override Dictionary<uint, double> getLastVisitedBlockTimes()
	{
		return GameController.Instance.park.lastVisitedBlockTimesSecurity;
	}

	public override string getCompletedTasksString()
	{
		return I18N.GetString("Vandals caught: {0}", TextUtility.formatNumber(vandalsCaught));
	}

	public override float calculateExperienceLevel()
	{
		// Each training unit counts as 10 vandals caught; the sum is raised to 0.7 and scaled by
		// 0.4.
		return Mathf.Pow(vandalsCaught + (float)trainingUnitsReceived * 10f, 0.7f) * 0.4f;
	}

	public override float calculateTrainingUnitsRequiredForNextLevel()
	{
		// This inverts the experience formula, since 1.4285715 is 1/0.7. It finds the score level
		// L+1 needs, subtracts the current score, and divides by 10 per unit. For example, at
		// level 2 with 10 vandals: 7.5^1.4286 ≈ 17.8, minus 10 gives 7.8, which is ≈ 0.78 units.
		return (Mathf.Pow((float)(experienceLevel + 1) / 0.4f, 1.4285715f) - (float)vandalsCaught - (float)trainingUnitsReceived * 10f) / 10f;
	}

	public override string getJobName()
	{
		return I18N.GetString("Security");
	}

	public void whistle()
	{
		ScriptableSingleton<SoundAssetManager>.Instance.securityWhistle.playFlat(((Component)(object)this).transform, false);
	}
}
