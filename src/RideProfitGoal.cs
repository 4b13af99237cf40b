/*
 * Scenario money goal met when the ride profit of a past month reaches the target, which defaults
 * to 1000 and ranges 100 to 10000 in steps of 100. The profit is read at most once per calendar
 * month and cached for the three goal properties.
 */
using UnityEngine.Assertions;
using System;
using System.Linq;

public class RideProfitGoal : MoneyScenarioGoal
{
    private float cachedRideProfit;
    private int lastCheckedMonth = -1;

    public RideProfitGoal()
        : base(
            name: I18N.GetString("Ride Profit"),
            valueDefault: 1000,
            valueMin: 100,
            valueMax: 10000,
            valueStep: 100)
    {}

    public override string description => I18N.GetString("Have a profit from rides of at least {0}",
        TextUtility.formatMoney(value));

    private float getRideProfit()
    {
        int currentMonth = Calendar.getMonth();

        // lastCheckedMonth starts at -1, so the first call always reads the transactions.
        if (currentMonth != lastCheckedMonth)
        {
            lastCheckedMonth = currentMonth;

            var monthlyTransactions = GameController.Instance.park.parkInfo.getMonthlyTransactions();
            // With no entries or only one, profit counts as 0.
            if (monthlyTransactions.Count <= 1)
            {
                cachedRideProfit = 0;
            }
            else
            {
                // Takes the second-to-last entry, so with 4 entries index 2 is read.
                cachedRideProfit = monthlyTransactions[monthlyTransactions.Count - 2].getProfit(MonthlyTransactions.Group.RIDES);
            }
        }

        return cachedRideProfit;
    }

    public override bool isCompleted => getRideProfit() >= value;
    /// <summary>
    /// A profit of 250 against 1000 gives 0.25; a loss clamps to 0.
    /// </summary>
    public override float progress => UnityEngine.Mathf.Clamp01(getRideProfit() / value);
    public override string progressText => TextUtility.formatMoney(getRideProfit());
}
