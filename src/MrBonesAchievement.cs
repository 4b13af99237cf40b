/// <summary>
/// Completes when a tracked ride's stats change and its duration exceeds durationRequired. It
/// listens to the internal stats event and keeps no saved state.
/// </summary>
public class MrBonesAchievement : AbstractAchievement
{
    public readonly int durationRequired;

    public MrBonesAchievement(string name, int durationRequired) : base(name)
    {
        this.durationRequired = durationRequired;
    }
    
    public override void initialize()
    {
        InternalEventManager.Instance.OnTrackedRideStatsChanged += check;
    }

    private void check(TrackedRide trackedRide)
    {
        // Strictly greater: a duration exactly equal to durationRequired does not complete.
        if (trackedRide.getDuration() > durationRequired) setCompleted();
    }

    public override void deInitialize()
    {
        if (InternalEventManager.Exists)
        {
            InternalEventManager.Instance.OnTrackedRideStatsChanged -= check;
        }
    }
}
