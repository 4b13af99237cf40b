/// <summary>
/// Adds the amount of each transaction event to progress and ignores negative amounts, so progress
/// never falls. It subscribes on initialize, and deInitialize unsubscribes only while EventManager
/// still exists.
/// </summary>
public class EarnedXMoneyAchievement : AbstractProgressableAchievement
{
    public EarnedXMoneyAchievement(string statName, string name, uint[] progressTicks, uint unlockValue) : base(statName, name, progressTicks, unlockValue)
    {
    }

    public override void initialize()
    {
        EventManager.Instance.OnTransaction += check;
    }

    public override void deInitialize()
    {
        if (EventManager.Exists)
        {
            EventManager.Instance.OnTransaction -= check;
        }
    }

    private void check(float value, MonthlyTransactions.Transaction transactionType)
    {
        if (value < 0)
        {
            return;
        }

        setProgress(progress + value);
    }
}
