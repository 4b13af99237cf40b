/*
 * Shows the last twelve months of finances as columns in a scrollable table and keeps the table
 * current. At the end of each month, only the columns for months that are new since the last build
 * are appended, and the oldest column is destroyed once twelve exist. On each money change, the
 * newest column's balances are rewritten in place. As an ITransactionGroupToggle, it records
 * collapsed groups in Settings and raises OnGroupToggled to its listeners.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class FinancesOverviewTab : MonoBehaviour, ITransactionGroupToggle
    {
        /// <summary>
        /// The number of columns kept once the table is full.
        /// </summary>
        private const int showLastXMonths = 12;

        public GroupToggledHandler OnGroupToggled { get; set; }
        public bool showToggles => true;
        
        public CategoryColumn categoryColumn;
        public Transform monthlyEntries;
        public ScrollRect scrollRect;
        /// <summary>
        /// Number of month records already turned into columns, so each rebuild starts after them
        /// instead of recreating existing columns.
        /// </summary>
        private int lastMonthlyTransactionsCount = 0;

        private void Awake()
        {
            // Subscribed in Awake so the columns exist before Start scrolls to the newest month.
            EventManager.Instance.OnMoneyChanged += onMoneyChanged;
            EventManager.Instance.OnMonthlyTransactionsFinished += onMonthlyTransactionsFinished;

            rebuildMonthlyEntries();
        }

        private void Start()
        {
            //always scroll to the right end
            scrollRect.horizontalNormalizedPosition = 1;
        }

        private void OnDestroy()
        {
            // While the game is quitting, returns before touching EventManager.
            if (GameController.Instance.isQuittingGame)
            {
                return;
            }
            
            EventManager.Instance.OnMoneyChanged -= onMoneyChanged;
            EventManager.Instance.OnMonthlyTransactionsFinished -= onMonthlyTransactionsFinished;
        }

        private void onMoneyChanged(double newMoney)
        {
            updateCurrentMonth();
        }
        
        private void onMonthlyTransactionsFinished()
        {
            rebuildMonthlyEntries();
        }

        private void rebuildMonthlyEntries()
        {
            // Start index: max(lastMonthlyTransactionsCount, count - 13). The first build with 20
            // records covers indices 7 to 19; if the count later grows from 20 to 21, max(20, 8) =
            // 20, so only one column is added.
            List<MonthlyTransactions> transactions = GameController.Instance.park.parkInfo.getMonthlyTransactions();
            
            //create new entries
            for (int i = Mathf.Max(lastMonthlyTransactionsCount, transactions.Count - showLastXMonths - 1); i < transactions.Count; i++)
            {
                if (monthlyEntries.childCount >= showLastXMonths)
                {
                    //remove oldest entry
                    Destroy(monthlyEntries.GetChild(0).gameObject);
                }
                
                MonthlyTransactions t = transactions[i];

                MonthlyTransactions lastT = null;
                // The very first month has no predecessor, so its column gets null as the previous
                // month.
                if (i >= 1)
                {
                    lastT = transactions[i - 1];
                }

                FinancesMonthColumn monthColumn =
                    Instantiate(ScriptableSingleton<UIAssetManager>.Instance.financesMonthColumnGO, monthlyEntries,
                        false);
                monthColumn.setMonthlyTransactions(t, lastT, this);
            }

            // Remembered so the next month-end rebuild adds only the months that follow.
            lastMonthlyTransactionsCount = transactions.Count;
        }

        private void updateCurrentMonth()
        {
            List<MonthlyTransactions> transactions = GameController.Instance.park.parkInfo.getMonthlyTransactions();

            MonthlyTransactions lastT = null;
            if (transactions.Count > 1)
            {
                lastT = transactions[transactions.Count - 2];
            }

            // Assumes the last child is the column of the newest month, which holds while columns
            // are only ever appended in order.
            monthlyEntries.GetChild(monthlyEntries.childCount - 1).GetComponent<FinancesMonthColumn>().updateBalances(transactions[transactions.Count - 1], lastT, this);
        }

        public void toggleGroup(MonthlyTransactions.Group group, bool enabled)
        {
            // A group is written to closedFinanceGroups only once, however often it is closed, and
            // removed when it is opened again.
            if (!enabled)
            {
                if (!Settings.Instance.closedFinanceGroups.Contains(group))
                {
                    Settings.Instance.closedFinanceGroups.Add(group);
                }
            }
            else
            {
                Settings.Instance.closedFinanceGroups.Remove(group);
            }

            // Listeners, for example other columns, react to the toggle; nothing is raised when no
            // listener is attached.
            if (OnGroupToggled != null)
            {
                OnGroupToggled(group, enabled);
            }
        }

        public bool isOpen(MonthlyTransactions.Group group)
        {
            return !Settings.Instance.closedFinanceGroups.Contains(group);
        }
    }
}
