/// <summary>Fail goal for building a tracked ride from a blueprint</summary>
public class NoTrackedRideBlueprintsGoal : ScenarioGoal
{
    public NoTrackedRideBlueprintsGoal() : base(name: I18N.GetString("No tracked ride blueprints"))
    { }

    /// <summary>
    /// Written only while true; onBlueprintBuilt sets it and nothing here clears it, so once set
    /// the goal can no longer be completed.
    /// </summary>
    [Serialized, DontSerializeIfValue(false)]
    public bool hasUsedBlueprint { get; set; }

    public override void initialize()
    {
        base.initialize();

        // The listener is attached only outside the scenario editor, so building blueprints while
        // editing a scenario does not fail the goal.
        if (!GameController.Instance.isInScenarioEditor)
        {
            EventManager.Instance.OnBlueprintBuilt += onBlueprintBuilt;
        }
    }

    public override bool canBeMandatory => false;

    public override string description => I18N.GetString("Complete all non-optional goals without using any tracked ride blueprints");

    public override bool isCompleted
    {
        get
        {
            // Once its rewards are given the goal stays completed, even if a blueprint is used
            // afterwards.
            if (hasReceivedRewards)
                return true;

            if (!canStillBeCompleted)
                return false;

            // Every goal that is neither optional nor a TimeGoal must be completed; a single
            // unfinished one keeps this goal open.
            foreach (IScenarioGoal goal in GameController.Instance.park.scenario.goals.getGoals())
            {
                if (!goal.isOptional && !(goal is TimeGoal) && !goal.isCompleted)
                    return false;
            }
            return true;
        }
    }

    public override bool canStillBeCompleted => !hasUsedBlueprint;

    public override float progress => isCompleted ? 1 : 0;
    public override string progressText => "";
    public override bool showNotificationForParkGoal => false;

    private void onBlueprintBuilt(BlueprintFile blueprintFile)
    {
        if (blueprintFile.blueprintHeader.containsTrackedRides())
            hasUsedBlueprint = true;
    }
}
