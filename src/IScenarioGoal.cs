/*
 * Defines scenario goals that are saved, edited and sorted. Each goal reports completion and
 * progress, may be optional, and owns a list of rewards that changes through add and remove and
 * raises an event.
 */
using System;
using System.Collections.Generic;

public interface IScenarioGoal : ISerialized, IEditable, IComparable
{
	string description { get; }
	string editorName { get; }
	bool isCompleted { get; }
	bool hasBeenWon { get; }
	bool canStillBeCompleted { get; }
	
	string progressText { get; }
	float progress { get; } // 0 = 0%, 1 = 100%
	
	bool isOptional { get; set; }
	bool canBeMandatory { get; }

	bool hasReceivedRewards { get; }
	
	bool showNotificationForParkGoal { get; }

	void reward();
	List<IScenarioGoalReward> rewards { get; }

	void initialize();

	void addReward(IScenarioGoalReward reward);

	void removeReward(IScenarioGoalReward reward);
	
	event ScenarioGoal.OnRewardsChangedHandler OnRewardsChanged;
}
/// <summary>
/// Each reward is saved and edited like a goal, with its own setup, reward step and display entry.
/// </summary>
public interface IScenarioGoalReward : ISerialized, IEditable
{
	string name { get; }
	string editorName { get; }
	
	void setup();
	void reward();

	Parkitect.UI.ParkGoalRewardEntry getDisplayGO();
}
