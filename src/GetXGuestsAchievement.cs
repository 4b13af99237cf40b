/// <summary>
/// Completes whenever a guest-count change reports a count at or above unlockValue; it uses the
/// current count, not a running total, so nothing is saved.
/// </summary>
public class GetXGuestsAchievement : AbstractAchievement
{
    private readonly int unlockValue;

    public GetXGuestsAchievement(string name, int unlockValue) : base(name)
    {
        this.unlockValue = unlockValue;
    }
    
    public override void initialize()
    {
        EventManager.Instance.OnGuestCountChanged += check;
    }

    private void check(int newGuestCount)
    {
        if (newGuestCount >= unlockValue) setCompleted();
    }

    public override void deInitialize()
    {
        if (EventManager.Exists)
        {
            EventManager.Instance.OnGuestCountChanged -= check;
        }
    }
}
