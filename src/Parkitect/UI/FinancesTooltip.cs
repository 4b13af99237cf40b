/*
 * Pop-up tooltip that shows the last three months of finances next to the mouse and fades in and
 * out. Awake places it on top of the menu canvas, starts it invisible and subscribes to money and
 * month events. At each month end it destroys and rebuilds all its columns, and on each money
 * change it refreshes the newest column. show and hide cancel each other's running fade, and hide
 * destroys the tooltip once its fade ends. Group toggling is switched off: toggleGroup does
 * nothing, and isOpen hides a fixed set of groups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I18NTranslations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class FinancesTooltip : MonoBehaviour, ITransactionGroupToggle
    {
        /// <summary>
        /// Starts with every group open except OPERATING and OVERALL.
        /// </summary>
        public Dictionary<MonthlyTransactions.Group, bool> openGroups { get; private set; }

        private CanvasGroup canvasGroup;

        public Transform monthlyEntries;

        public GroupToggledHandler OnGroupToggled { get; set; }
        public bool showToggles => false;

        private void Awake()
        {
            openGroups = new Dictionary<MonthlyTransactions.Group, bool>();

            foreach (MonthlyTransactions.Group group in Enum.GetValues(typeof(MonthlyTransactions.Group)))
            {
                openGroups[group] = true;
                if (group == MonthlyTransactions.Group.OPERATING || group == MonthlyTransactions.Group.OVERALL)
                {
                    openGroups[group] = false;
                }
            }

            RectTransform rt = GetComponent<RectTransform>();
            // Reparented under the menu controller's rect and placed at the current mouse
            // position; false keeps its local layout values.
            rt.SetParent(UIMenuController.Instance.rectTransform, false);
            rt.transform.position = Input.mousePosition;
            // Last sibling, so it draws above the other menu elements.
            rt.SetAsLastSibling();

            canvasGroup = GetComponent<CanvasGroup>();
            // Starts hidden; only show makes it visible.
            canvasGroup.alpha = 0;

            EventManager.Instance.OnMoneyChanged += onMoneyChanged;
            EventManager.Instance.OnMonthlyTransactionsFinished += onMonthlyTransactionsFinished;
            rebuildMonthlyEntries();
        }

        private void OnDestroy()
        {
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
            // All columns are rebuilt each month end, unlike the overview tab, which only appends;
            // this keeps the window fixed at three months.
            foreach (Transform t in monthlyEntries)
            {
                Destroy(t.gameObject);
            }

            List<MonthlyTransactions> transactions = GameController.Instance.park.parkInfo.getMonthlyTransactions();

            //only display last 3 months
            for (int i = Mathf.Max(0, transactions.Count - 3); i < transactions.Count; i++)
            {
                MonthlyTransactions t = transactions[i];

                MonthlyTransactions lastT;
                if (i >= 1)
                {
                    lastT = transactions[i - 1];
                }
                else
                {
                    // The first month is compared with itself rather than with null, so its rows
                    // get a previous-month value.
                    lastT = transactions[i];
                }

                FinancesMonthColumn monthColumn = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.financesMonthColumnGO, monthlyEntries, false);
                monthColumn.setMonthlyTransactions(t, lastT, this);
            }
        }

        private void updateCurrentMonth()
        {
            List<MonthlyTransactions> transactions = GameController.Instance.park.parkInfo.getMonthlyTransactions();

            MonthlyTransactions lastT = null;
            if (transactions.Count > 1)
            {
                lastT = transactions[transactions.Count - 2];
            }

            // Assumes at least one column exists, which holds once a month record is present,
            // because rebuildMonthlyEntries runs in Awake.
            monthlyEntries.GetChild(monthlyEntries.childCount - 1).GetComponent<FinancesMonthColumn>().updateBalances(transactions[transactions.Count - 1], lastT, this);
        }

        public void show()
        {
            // Stopping coroutines first means a show cuts off a pending hide, including the
            // destroy at its end, and the fade goes on from the current alpha.
            StopAllCoroutines();
            StartCoroutine(animateShow());
        }

        public void hide()
        {
            StopAllCoroutines();
            StartCoroutine(animateHide());
        }

        private IEnumerator animateShow()
        {
            // Unscaled delays and time keep the fade going while the game is paused or its time
            // scale is changed.
            yield return StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(0.5f));

            float t = 0;
            while (t < 1)
            {
                // t grows by real seconds and is clamped, so the loop ends after about one second,
                // when Lerp with t = 1 lands exactly on the target alpha.
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime);
                canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 1, t);
                yield return null;
            }
        }

        private IEnumerator animateHide()
        {
            yield return StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(0.25f));

            float t = 0;
            while (t < 1)
            {
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime);
                canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 0, t);
                yield return null;
            }

            // Ends at zero even when the last Lerp step fell short, then removes the tooltip, so
            // it is used only once.
            canvasGroup.alpha = 0;
            Destroy(gameObject);
        }

        /// <summary>
        /// Does nothing; groups cannot be collapsed in the tooltip.
        /// </summary>
        public void toggleGroup(MonthlyTransactions.Group group, bool enabled)
        {
        }

        public bool isOpen(MonthlyTransactions.Group group)
        {
            // OPERATING, OTHER and OVERALL are always reported as collapsed, whatever openGroups
            // holds.
            return (group != MonthlyTransactions.Group.OPERATING && group != MonthlyTransactions.Group.OTHER &&
                    group != MonthlyTransactions.Group.OVERALL);
        }
    }
}
