/*
 * Optional-only goal that fails for good once a tracked object is built or removed while the game
 * is paused; until then it is complete when every non-optional goal except TimeGoal is complete.
 * It can't be made mandatory, and its progress is 1 or 0.
 */
using UnityEngine;

/// <summary>Fail goal for building things while the game is paused</summary>
public class WinWithoutPausingGoal : ScenarioGoal
{
    private float currentSpeed;

    public WinWithoutPausingGoal() : base(name: I18N.GetString("No building while paused"))
    { }

    [Serialized, DontSerializeIfValue(false)]
    public bool hasPaused { get; set; }


    public override void initialize()
    {
        base.initialize();

        // Not subscribed in the scenario editor, so building there while paused never fails the
        // goal.
        if (!GameController.Instance.isInScenarioEditor)
        {
            // Built and removed events share one handler.
            InternalEventManager.Instance.OnBuildableObjectTriggeringNoPauseGoalFailBuilt += onBuildableObjectBuiltOrRemoved;
            InternalEventManager.Instance.OnBuildableObjectTriggeringNoPauseGoalFailRemoved += onBuildableObjectBuiltOrRemoved;
        }
    }

    public override bool canBeMandatory => false;

    public override string description => I18N.GetString("Complete all non-optional goals without building while the game is paused");

    public override bool isCompleted
    {
        get
        {
            // don't check all goals once completed; bankruptcy would otherwise cause the player to receive rewards
            if (hasReceivedRewards)
                return true;

            // After hasPaused is set, this returns false unless rewards were already given.
            if (!canStillBeCompleted)
                return false;

            // check all non-optional goals
            bool completed = true;
            foreach (IScenarioGoal goal in GameController.Instance.park.scenario.goals.getGoals())
            {
                if (!goal.isOptional && !(goal is TimeGoal) && !goal.isCompleted)
                {
                    completed = false;
                    break;
                }
            }
            return completed;
        }
    }

    public override bool canStillBeCompleted => !hasPaused;

    public override float progress => isCompleted ? 1 : 0;
    public override string progressText => "";
    public override bool showNotificationForParkGoal => false;

    private void onBuildableObjectBuiltOrRemoved(BuildableObject buildableObject)
    {
        // Nothing in this class clears the flag again, so the failure holds.
        if (CommandController.Instance.gameIsPaused)
            hasPaused = true;
    }
}
