/*
 * Holds an achievement's name and a completed flag that only subclasses can set, through
 * setCompleted, which marks it done and asks the assigned controller to unlock it by name. The
 * flag is saved and, when present, restored.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class AbstractAchievement : SerializedRawObject, IUnlockableAchievement, ISerialized
{
	public AchievementController achievementController { get; set; }

	public string name { get; private set; }

	public bool completed { get; private set; }

	public AbstractAchievement(string name)
	{
		this.name = name;
	}

	public abstract void initialize();

	public abstract void deInitialize();

	protected void setCompleted()
	{
		// achievementController must be assigned before this runs; the flag is already true when
		// the unlock call is made.
		completed = true;
		achievementController.unlockAchievement(name);
	}

	public override void serialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.serialize(context, values);
		values["completed"] = completed;
	}

	public override void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.deserialize(context, values);
		if (values.ContainsKey("completed"))
		{
			completed = (bool)values["completed"];
		}
	}
}
