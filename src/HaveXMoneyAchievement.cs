/// <summary>
/// Completes when a money-changed event reports a balance at or above unlockValue. The float
/// threshold is widened to double for the comparison.
/// </summary>
public class HaveXMoneyAchievement : AbstractAchievement
{
    private readonly float unlockValue;

    public HaveXMoneyAchievement(string name, float unlockValue) : base(name)
    {
        this.unlockValue = unlockValue;
    }
    
    public override void initialize()
    {
        EventManager.Instance.OnMoneyChanged += check;
    }

    private void check(double newMoney)
    {
        if (newMoney >= unlockValue) setCompleted();
    }

    public override void deInitialize()
    {
        if (EventManager.Exists)
        {
            EventManager.Instance.OnMoneyChanged -= check;
        }
    }
}
