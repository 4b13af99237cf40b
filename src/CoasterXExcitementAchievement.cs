/// <summary>
/// Completes when a coaster's ride stats change and its excitement is at least unlockValue while
/// its intensity and nausea stay at or under their maximums. It listens to the internal
/// stats-changed event between initialize and deInitialize and keeps no saved state.
/// </summary>
public class CoasterXExcitementAchievement : AbstractAchievement
{
    private readonly float unlockValue;
    private readonly float maxIntensity;
    private readonly float maxNausea;

    public CoasterXExcitementAchievement(string name, float unlockValue, float maxIntensity, float maxNausea) : base(name)
    {
        this.unlockValue = unlockValue;
        this.maxIntensity = maxIntensity;
        this.maxNausea = maxNausea;
    }

    public override void initialize()
    {
        InternalEventManager.Instance.OnTrackedRideStatsChanged += check;
    }

    private void check(Attraction attraction)
    {
        // Attractions whose isDeserialized flag is set are skipped. All bounds are inclusive: with
        // unlockValue 7 and maxIntensity 8, excitement 7 with intensity exactly 8 qualifies.
        if (attraction is Coaster && attraction.isDeserialized == false && attraction.getExcitementRating() >= unlockValue &&
            attraction.getIntensityRating() <= maxIntensity && attraction.getNauseaRating() <= maxNausea) setCompleted();
    }

    public override void deInitialize()
    {
        if (InternalEventManager.Exists)
        {
            InternalEventManager.Instance.OnTrackedRideStatsChanged -= check;
        }
    }
}
