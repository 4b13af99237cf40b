/// <summary>
/// On each park-rating change, completes if the park's overall rating is at least unlockValue while
/// the park holds enough guests; no state is saved.
/// </summary>
internal class XParkRatingAchievement : AbstractAchievement
{
    private readonly float unlockValue;

    public XParkRatingAchievement(string name, float unlockValue) : base(name)
    {
        this.unlockValue = unlockValue;
    }
    
    public override void initialize()
    {
        EventManager.Instance.OnParkRatingChanged += check;
    }
 
    private void check()
    {
        // The guest count must exceed 300 strictly, so exactly 300 guests never qualifies,
        // whatever the rating.
        if (GameController.Instance.park.getGuestCount() > 300 && GameController.Instance.park.parkInfo.getOverallRating() >= unlockValue) setCompleted();
    }

    public override void deInitialize()
    {
        if (EventManager.Exists)
        {
            EventManager.Instance.OnParkRatingChanged -= check;
        }
    }
}
