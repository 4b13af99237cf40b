using System;
using System.Collections.Generic;
using Parkitect.UI;

/// <summary>
/// Base of the scenario goals: a name, the optional flag, the rewards handed out once the goal is
/// completed, and whether it has been won. Subclasses say what completes them and how far along
/// the park is.
/// </summary>
public abstract class ScenarioGoal : SerializedRawObject, IScenarioGoal
{
	public delegate void OnRewardsChangedHandler();

	public event OnRewardsChangedHandler OnRewardsChanged;

	[Serialized]
	private List<IScenarioGoalReward> goalRewards = new List<IScenarioGoalReward>();

	protected ScenarioGoal(string name)
	{
		this.name = name;
	}

	public string name { get; private set; }

	public virtual string editorName => name;

	public abstract string description { get; }

	public abstract bool isCompleted { get; }

	public virtual bool canStillBeCompleted => true;

	public abstract string progressText { get; }

	public abstract float progress { get; }

	[Serialized, DontSerializeIfValue(false)]
	public bool isOptional { get; set; }

	public virtual bool canBeMandatory => true;

	[Serialized, DontSerializeIfValue(false)]
	public bool hasReceivedRewards { get; private set; }

	/// <summary>
	/// Set once the goal has been completed; it then stays done even if the park falls back.
	/// </summary>
	[Serialized, DontSerializeIfValue(false)]
	public bool hasBeenWon { get; set; }

	public virtual bool showNotificationForParkGoal => true;

	public List<IScenarioGoalReward> rewards => goalRewards;

	public virtual void initialize()
	{
	}

	/// <summary>
	/// Hands out every reward, once.
	/// </summary>
	public void reward()
	{
		if (hasReceivedRewards)
		{
			return;
		}
		hasReceivedRewards = true;
		foreach (IScenarioGoalReward goalReward in goalRewards)
		{
			goalReward.reward();
		}
	}

	public void addReward(IScenarioGoalReward reward)
	{
		goalRewards.Add(reward);
		OnRewardsChanged?.Invoke();
	}

	public void removeReward(IScenarioGoalReward reward)
	{
		goalRewards.Remove(reward);
		OnRewardsChanged?.Invoke();
	}

	public virtual void addEditorInstances(List<UIEntry<IEditable>> editorsList)
	{
	}

	/// <summary>
	/// Mandatory goals come before optional ones, each kind in order of name.
	/// </summary>
	public int CompareTo(object obj)
	{
		IScenarioGoal other = obj as IScenarioGoal;
		if (other == null)
		{
			return -1;
		}
		if (isOptional != other.isOptional)
		{
			return isOptional ? 1 : -1;
		}
		return string.Compare(editorName, other.editorName, StringComparison.InvariantCultureIgnoreCase);
	}
}
