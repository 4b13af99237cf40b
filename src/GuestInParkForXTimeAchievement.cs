/// <summary>
/// Once per week change, scans every guest in the park and completes if any guest's time in the
/// park exceeds unlockValue.
/// </summary>
public class GuestInParkForXTimeAchievement : AbstractAchievement
{
    private readonly int unlockValue;

    public GuestInParkForXTimeAchievement(string name, int unlockValue) : base(name)
    {
        this.unlockValue = unlockValue;
    }
    
    public override void initialize()
    {
        EventManager.Instance.OnWeekChanged += checkGuests;
    }

    private void checkGuests(int newweek)
    {
        foreach (Guest guest in GameController.Instance.park.getGuests())
        {
            // Strictly greater than. The loop does not stop after completing, so setCompleted runs
            // once for each qualifying guest.
            if (guest.getTimeSpentInPark() > unlockValue) setCompleted();
        }
    }

    public override void deInitialize()
    {
        if (EventManager.Exists)
        {
            EventManager.Instance.OnWeekChanged -= checkGuests;
        }
    }
}
