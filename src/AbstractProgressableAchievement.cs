/*
 * Achievement that tracks a numeric progress value against an unlock threshold, exposed as a stat
 * under statName. Each setProgress call stores the value, marks the achievement completed once it
 * reaches the threshold, and then passes the value to the controller. The progress is saved
 * alongside the completed flag.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class AbstractProgressableAchievement : AbstractAchievement, IProgressableAchievement, IUnlockableAchievement, ISerialized
{
	protected uint unlockValue;

	private readonly uint[] progressTicks;

	public string statName { get; private set; }

	protected double progress { get; private set; }

	public AbstractProgressableAchievement(string statName, string name, uint[] progressTicks, uint unlockValue)
		: base(name)
	{
		this.statName = statName;
		this.progressTicks = progressTicks;
		this.unlockValue = unlockValue;
	}

	protected void setProgress(double progress)
	{
		this.progress = progress;
		// Reaching the threshold exactly counts: with unlockValue 10, progress 10 completes it,
		// and completion is reported before the progress update.
		if (progress >= (double)unlockValue)
		{
			setCompleted();
		}
		awardProgress();
	}

	protected virtual void awardProgress()
	{
		achievementController.updateProgress(this, (float)progress, Stats.StatMode.SET);
	}

	public virtual uint[] getProgressTicks()
	{
		return progressTicks;
	}

	public uint getAchievementUnlockValue()
	{
		return unlockValue;
	}

	public float getUnlockProgress()
	{
		// Ratio clamped to 0..1, so 5 of 10 gives 0.5 and 15 of 10 gives 1.
		return Mathf.Clamp01((float)(progress / (double)unlockValue));
	}

	public override void serialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.serialize(context, values);
		values["progress"] = progress;
	}

	public override void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.deserialize(context, values);
		if (values.ContainsKey("progress"))
		{
			progress = (double)values["progress"];
		}
	}
}
