/*
 * Progressable achievement that reports its progress to the controller rounded down to a whole
 * number, so 2.9 is sent as 2.
 */
using UnityEngine;

public abstract class AbstractIntegerProgressableAchievement : AbstractProgressableAchievement
{
	public AbstractIntegerProgressableAchievement(string statName, string name, uint[] progressTicks, uint unlockValue)
		: base(statName, name, progressTicks, unlockValue)
	{
	}

	protected override void awardProgress()
	{
		achievementController.updateProgress(this, Mathf.FloorToInt((float)base.progress), Stats.StatMode.SET);
	}
}
