/*
 * After each month's transactions are finished, checks whether the most recent unlockValue months
 * all show positive operating profit and completes if so.
 */
using System.Collections.Generic;

public class ProfitForXMonthsAchievement : AbstractAchievement
{
    private readonly int unlockValue;

    public ProfitForXMonthsAchievement(string name, int unlockValue) : base(name)
    {
        this.unlockValue = unlockValue;
    }
    
    public override void initialize()
    {
        EventManager.Instance.OnMonthlyTransactionsFinished += check;
    }

    private void check()
    {
        List<MonthlyTransactions> monthlyTransactions = GameController.Instance.park.parkInfo.getMonthlyTransactions();
        if (monthlyTransactions.Count < unlockValue) return;
        // Walks backward from the newest entry. With Count 10 and unlockValue 3, i takes 9, 8 and
        // 7, and stops before 6.
        for (int i = monthlyTransactions.Count - 1; i > monthlyTransactions.Count - (unlockValue + 1); i--)
        {
            MonthlyTransactions transactions = monthlyTransactions[i];
            // Zero profit fails the streak as well as a loss; the method returns without
            // completing.
            if (transactions.getOperatingProfit() <= 0) return;
        }

        setCompleted();
    }

    public override void deInitialize()
    {
        if (EventManager.Exists)
        {
            EventManager.Instance.OnMonthlyTransactionsFinished -= check;
        }
    }
}
