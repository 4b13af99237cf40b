using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// The goals of a scenario. Checked every GOAL_CHECK_INTERVAL seconds: completed goals hand out
/// their rewards, and once every mandatory goal is completed (and has been held for
/// timeRestraint, if set) the scenario is won.
/// </summary>
public class GoalsController : SerializedRawObject
{
	public const float GOAL_CHECK_INTERVAL = 1f;

	public delegate void OnGoalsChangedHandler();

	public event OnGoalsChangedHandler onGoalsChanged;

	[Serialized]
	private List<IScenarioGoal> goals = new List<IScenarioGoal>();

	/// <summary>
	/// How long, in park time, all mandatory goals must stay completed to win; 0 wins at once.
	/// </summary>
	[Serialized]
	public int timeRestraint { get; set; }

	[Serialized]
	public int timeLeft { get; private set; }

	[Serialized]
	private int lastCheckParkTime = -1;

	[Serialized, DontSerializeIfValue(false)]
	public bool hasWonScenario { get; private set; }

	[Serialized, DontSerializeIfValue(false)]
	private bool isHolding;

	public int goalCount => goals.Count;

	/// <summary>
	/// True when there is at least one mandatory goal.
	/// </summary>
	public bool hasGoals => getParkGoalCount() > 0;

	public void initialize()
	{
		foreach (IScenarioGoal goal in goals)
		{
			goal.initialize();
		}
	}

	public List<IScenarioGoal> getGoals()
	{
		return goals;
	}

	public void addGoal(IScenarioGoal goal)
	{
		goals.Add(goal);
		goal.initialize();
		onGoalsChanged?.Invoke();
	}

	public void removeGoal(IScenarioGoal goal)
	{
		goals.Remove(goal);
		onGoalsChanged?.Invoke();
	}

	/// <summary>
	/// One instance of each kind of goal, for the scenario editor to copy.
	/// </summary>
	public IScenarioGoal[] getGoalTypes()
	{
		return new IScenarioGoal[]
		{
			new OperatingProfitGoal(), new RideProfitGoal(), new ShopProfitGoal(), new OwnedLandGoal(), new ParkTicketsGoal(),
			new ShopsCountGoal(), new ThrillRidesCountGoal(), new CoastersGoal(), new ParkCleanlinessGoal(), new ParkDecorationGoal(),
			new ParkExperiencesGoal(), new ParkHappinessGoal(), new ParkOverallRatingGoal(), new ParkPricesGoal(), new TimeGoal(),
			new WinWithoutPausingGoal(), new NoTrackedRideBlueprintsGoal()
		};
	}

	public IScenarioGoalReward[] getRewardTypes()
	{
		return new IScenarioGoalReward[] { new TerrainGoalReward() };
	}

	public string getGoalDescriptions()
	{
		StringBuilder builder = new StringBuilder();
		foreach (IScenarioGoal goal in goals)
		{
			builder.AppendLine("• " + goal.description + (goal.isOptional ? " (" + I18N.GetString("optional") + ")" : ""));
		}
		return builder.ToString().TrimEnd();
	}

	public int getParkGoalCount()
	{
		int count = 0;
		foreach (IScenarioGoal goal in goals)
		{
			if (!goal.isOptional)
			{
				count++;
			}
		}
		return count;
	}

	public int getCompletedParkGoalCount()
	{
		int count = 0;
		foreach (IScenarioGoal goal in goals)
		{
			if (!goal.isOptional && (goal.hasBeenWon || goal.isCompleted))
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Average progress of the mandatory goals, 0 to 1.
	/// </summary>
	public float getProgress()
	{
		float sum = 0;
		int count = 0;
		foreach (IScenarioGoal goal in goals)
		{
			if (!goal.isOptional)
			{
				sum += goal.hasBeenWon ? 1 : Mathf.Clamp01(goal.progress);
				count++;
			}
		}
		return count == 0 ? 1 : sum / count;
	}

	public void checkGoals()
	{
		int parkTime = ParkInfo.ParkTime;
		int elapsed = lastCheckParkTime < 0 ? 0 : parkTime - lastCheckParkTime;
		lastCheckParkTime = parkTime;

		bool allMandatoryCompleted = true;
		bool allCompleted = true;
		foreach (IScenarioGoal goal in goals)
		{
			bool completed = goal.isCompleted;
			if (completed && !goal.hasReceivedRewards)
			{
				goal.reward();
				if (goal is ScenarioGoal scenarioGoal)
				{
					scenarioGoal.hasBeenWon = true;
				}
			}
			if (!goal.isOptional && !completed)
			{
				allMandatoryCompleted = false;
			}
			allCompleted &= completed || goal.hasBeenWon;
		}

		if (hasWonScenario || !hasGoals)
		{
			return;
		}
		if (!allMandatoryCompleted)
		{
			isHolding = false;
			timeLeft = timeRestraint;
			return;
		}
		// The hold starts at the first check that finds every mandatory goal completed.
		timeLeft = isHolding ? timeLeft - elapsed : timeRestraint;
		isHolding = true;
		if (timeRestraint <= 0 || timeLeft <= 0)
		{
			timeLeft = 0;
			hasWonScenario = true;
			// A campaign scenario won out of sandbox mode counts towards the campaign, fully completed with
			// every goal met, optional ones included.
			if (GameController.Instance.isCampaignScenario)
			{
				CampaignProgress.Instance.setScenarioCompleted(GameController.Instance.park.scenario.guid, parkTime, allCompleted);
				InternalEventManager.Instance.RaiseOnCampaignProgressChanged();
			}
			EventManager.Instance.RaiseOnScenarioWon();
		}
	}

	public void receiveAllRewards()
	{
		foreach (IScenarioGoal goal in goals)
		{
			goal.reward();
		}
	}

	/// <summary>
	/// True if building now would fail a no-building-while-paused goal that can still be met;
	/// optional tells whether that goal is optional.
	/// </summary>
	public bool buildingWillFailNoBuildingWhilePausingGoal(out bool optional)
	{
		if (GameController.Instance.park.settings.goalsEnabled && !GameController.Instance.isInScenarioEditor && CommandController.Instance.gameIsPaused)
		{
			foreach (IScenarioGoal goal in goals)
			{
				if (goal is WinWithoutPausingGoal && goal.canStillBeCompleted)
				{
					optional = goal.isOptional;
					return true;
				}
			}
		}
		optional = false;
		return false;
	}

	public void drawDebugUI()
	{
		GUILayout.Label("Goals: " + getCompletedParkGoalCount() + "/" + getParkGoalCount() + ", won: " + hasWonScenario + ", time left: " + timeLeft);
		foreach (IScenarioGoal goal in goals)
		{
			GUILayout.Label(goal.editorName + ": " + goal.progress + (goal.isCompleted ? " (completed)" : ""));
		}
	}
}
