/*
 * Scenario money goal met when the operating profit of a past month reaches the target, which
 * defaults to 2000 and ranges 500 to 50000 in steps of 500. The profit is read at most once per
 * calendar month and cached for isCompleted, progress and progressText.
 */
using UnityEngine;
using UnityEngine.Assertions;
using System;
using System.Linq;

public class OperatingProfitGoal : MoneyScenarioGoal
{
    private float cachedOperatingProfit;
    private int lastCheckedMonth = -1;

    public OperatingProfitGoal()
        : base(
            name: I18N.GetString("Operating Profit"),
            valueDefault: 2000,
            valueMin: 500,
            valueMax: 50000,
            valueStep: 500)
    {}

    public override string description => I18N.GetString("Have an operating profit of at least {0}",
        TextUtility.formatMoney(value));

    private float getOperatingProfit()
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
                cachedOperatingProfit = 0;
            }
            else
            {
                // Takes the second-to-last entry, so with 5 entries index 3 is read.
                cachedOperatingProfit = monthlyTransactions[monthlyTransactions.Count - 2].getProfit(MonthlyTransactions.Group.OPERATING);
            }
        }

        return cachedOperatingProfit;
    }

    public override bool isCompleted => getOperatingProfit() >= value;
    /// <summary>
    /// A profit of 1000 against 2000 gives 0.5; a loss clamps to 0.
    /// </summary>
    public override float progress => Mathf.Clamp01(getOperatingProfit() / value);
    public override string progressText => TextUtility.formatMoney(getOperatingProfit());
}
