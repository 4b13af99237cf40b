/*
 * Scenario money goal met when the shop profit of a past month reaches the target, which defaults
 * to 500 and ranges 100 to 5000 in steps of 100. The profit is read at most once per calendar
 * month and cached for the three goal properties.
 */
using UnityEngine.Assertions;
using System;
using System.Linq;

public class ShopProfitGoal : MoneyScenarioGoal
{
    private float cachedShopProfit;
    private int lastCheckedMonth = -1;

    public ShopProfitGoal()
        : base(
            name: I18N.GetString("Shop Profit"),
            valueDefault: 500,
            valueMin: 100,
            valueMax: 5000,
            valueStep: 100)
    { }


    public override string description => I18N.GetString("Have a profit from shops of at least {0}",
        TextUtility.formatMoney(value));

    private float getShopProfit()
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
                cachedShopProfit = 0;
            }
            else
            {
                // Takes the second-to-last entry, so with 4 entries index 2 is read.
                cachedShopProfit = monthlyTransactions[monthlyTransactions.Count - 2].getProfit(MonthlyTransactions.Group.SHOPS);
            }
        }

        return cachedShopProfit;
    }

    public override bool isCompleted => getShopProfit() >= value;
    /// <summary>
    /// A profit of 250 against 500 gives 0.5; a loss clamps to 0.
    /// </summary>
    public override float progress => UnityEngine.Mathf.Clamp01(getShopProfit() / value);
    public override string progressText => TextUtility.formatMoney(getShopProfit());
}
