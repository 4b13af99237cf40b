/// <summary>
/// Completes when a guest enters a Coaster whose customer count has reached visitorsRequired and
/// whose intensity rating is at least unlockValue. Both thresholds are inclusive and checked on
/// every entry event, and nothing is saved between sessions. The subscription lasts from initialize
/// until deInitialize, which skips unsubscribing when no event manager exists.
/// </summary>
public class CoasterWithXIntensityWithXVisitorsAchivement : AbstractAchievement
{
    private readonly float unlockValue;
    private readonly int visitorsRequired;

    public CoasterWithXIntensityWithXVisitorsAchivement(string name, float unlockValue, int visitorsRequired) : base(name)
    {
        this.unlockValue = unlockValue;
        this.visitorsRequired = visitorsRequired;
    }
    
    public override void initialize()
    {
        EventManager.Instance.OnGuestEnteredAttraction += check;
    }

    private void check(Guest guest, Attraction attraction)
    {
        if (attraction is Coaster && attraction.customersCount >= visitorsRequired &&
            attraction.getIntensityRating() >= unlockValue) setCompleted();
    }

    public override void deInitialize()
    {
        if (EventManager.Exists)
        {
            EventManager.Instance.OnGuestEnteredAttraction -= check;
        }
    }
}
