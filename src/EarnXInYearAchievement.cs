/*
 * Completes when the park's revenue over twelve months reaches unlockValue. On each month change
 * it reads the park's monthly transaction list, sums the OVERALL revenue of the twelve entries
 * before the newest, and compares the total once.
 */
using System.Collections.Generic;

public class EarnXInYearAchievement : AbstractAchievement
{
    /// <summary>
    /// A protected property rather than a readonly field, so subclasses can adjust the threshold
    /// after construction.
    /// </summary>
    protected float unlockValue { get; set; }

    public EarnXInYearAchievement(string name, float unlockValue) : base(name)
    {
        this.unlockValue = unlockValue;
    }
    
    public override void initialize()
    {
        EventManager.Instance.OnMonthChanged += check;
    }

    private void check()
    {
        List<MonthlyTransactions> monthlyTransactions = GameController.Instance.park.parkInfo.getMonthlyTransactions();
        float money = 0;
        // With fewer than 13 entries nothing is summed and the achievement cannot complete,
        // whatever the revenue.
        if (monthlyTransactions.Count >= 13)
        {
            // With 13 or more entries this sums 12 months, skipping the newest one. With Count 13,
            // indices 0 through 11 are used.
            for (int i = monthlyTransactions.Count - 13; i < monthlyTransactions.Count - 1; i++)
            {
                MonthlyTransactions transactions = monthlyTransactions[i];
                // Uses revenue, not profit, so expenses do not reduce the total.
                money += transactions.getRevenue(MonthlyTransactions.Group.OVERALL);
            }
            if (money >= unlockValue)
            {
                setCompleted();
            }
        }
    }

    public override void deInitialize()
    {
        if (EventManager.Exists)
        {
            EventManager.Instance.OnMonthChanged -= check;
        }
    }
}
