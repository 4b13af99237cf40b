/*
 * Builds one column of the finances table for a single month: a date header plus one
 * MoneyBalanceEntry row per transaction group, each row given this month's and the previous
 * month's transactions. Rows are kept by group, so a later updateBalances call only rewrites their
 * values and toggleCategory can reach a row directly. setMonthlyTransactions has to run first,
 * because the other two methods work on the rows it creates.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    public class FinancesMonthColumn : MonoBehaviour
    {
        public TextMeshProUGUI monthText;
        /// <summary>
        /// Filled only by setMonthlyTransactions; toggleCategory throws for a group that was never
        /// added.
        /// </summary>
        private Dictionary<MonthlyTransactions.Group, MoneyBalanceEntry> balanceEntries = new Dictionary<MonthlyTransactions.Group, MoneyBalanceEntry>();

        public void toggleCategory(MonthlyTransactions.Group group, bool enable)
        {
            balanceEntries[group].toggle(enable);
        }

        public void setMonthlyTransactions(MonthlyTransactions monthlyTransactions, MonthlyTransactions lastMonthlyTransactions, ITransactionGroupToggle groupToggle)
        {
            monthText.text = TextUtility.formatDateShort(monthlyTransactions.month, monthlyTransactions.year);

            int i = 0;
            foreach (MonthlyTransactions.Group g in Enum.GetValues(typeof(MonthlyTransactions.Group)))
            {
                // A new row is instantiated for every group on each call; the true passed to
                // setValues marks it as newly added, unlike the false that updateBalances passes.
                MoneyBalanceEntry be = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.moneyBalanceEntryGO);
                be.transform.SetParent(transform, false);
                be.transactionGroupToggle = groupToggle;
                be.setValues(g, monthlyTransactions, lastMonthlyTransactions, true);

                balanceEntries[g] = be;
                i++;
            }
        }

        public void updateBalances(MonthlyTransactions monthlyTransactions,
            MonthlyTransactions lastMonthlyTransactions, ITransactionGroupToggle groupToggle)
        {
            foreach(KeyValuePair<MonthlyTransactions.Group, MoneyBalanceEntry> kvp in balanceEntries)
            {
                // Only refreshes the values of the rows already added.
                kvp.Value.setValues(kvp.Key, monthlyTransactions, lastMonthlyTransactions, add: false);
            }
        }
    }
}
