/*
 * Builds one collapsible group row of a monthly money balance. setValues sums the group's
 * transactions, compares them with last month to choose an up, down or hidden arrow, and for
 * groups other than OVERALL and OPERATING either creates one detail row per transaction or updates
 * the existing rows by name. A call with add true must come before any call with add false,
 * because updates look rows up by name. From Start to OnDestroy the entry listens to the toggle
 * and expands or collapses only when its own group is toggled.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Parkitect.UI {

public class MoneyBalanceEntry : MonoBehaviour
{
    public TextMeshProUGUI overallText;
    public Image overalImage;
    public RectTransform details;
    public RectTransform line;

    public ITransactionGroupToggle transactionGroupToggle;

    /// <summary>
    /// Maps a transaction's display name to its detail row. With add false, a name that was never
    /// added throws KeyNotFoundException.
    /// </summary>
    private Dictionary<string, MoneyBalanceDetailsEntry> texts = new Dictionary<string, MoneyBalanceDetailsEntry>();

    public void Start()
    {
        transactionGroupToggle.OnGroupToggled += OnGroupToggled;
    }

    public void OnDestroy()
    {
        transactionGroupToggle.OnGroupToggled -= OnGroupToggled;
    }

    private void OnGroupToggled(MonthlyTransactions.Group group, bool enabled)
    {
        // group is only set by setValues, so toggles that arrive before the first setValues
        // compare against the enum's default value.
        if (this.group == group)
        {
            toggle(enabled);
        }
    }

    private MonthlyTransactions.Group group;

    public void setValues(MonthlyTransactions.Group group, MonthlyTransactions monthlyTransactions, MonthlyTransactions lastMonthlyTransactions, bool add = true)
    {
        this.group = group;
        float value = 0;
        float lastValue = 0;

        foreach (TransactionValue transactionValue in monthlyTransactions.getTransactionsForGroup(group))
        {
            ArrowState arrowState = ArrowState.HIDE;

            if (lastMonthlyTransactions != null)
            {
                TransactionValue? lastTransactionValue =
                    lastMonthlyTransactions.getTransactionForTransactionType(group, transactionValue.transaction);
                if (lastTransactionValue != null)
                {
                    arrowState = getArrowState(transactionValue.value, lastTransactionValue.Value.value);
                }
            }

            // OVERALL and OPERATING get no detail rows, but their transactions still count toward
            // the summed value.
            if (group != MonthlyTransactions.Group.OVERALL && group != MonthlyTransactions.Group.OPERATING)
            {
                if (add)
                {
                    addEntry(GameController.Instance.park.parkInfo.getTransactionName(transactionValue.transaction), transactionValue.value, arrowState);
                }
                else
                {
                    MoneyBalanceDetailsEntry detailsEntry = texts[GameController.Instance.park.parkInfo.getTransactionName(transactionValue.transaction)];
                    updateMoneyEntry(transactionValue.value, detailsEntry.moneyText, detailsEntry.arrow, arrowState);
                }
            }

            value += transactionValue.value;
        }

        // Applies the toggle's current open state, so a rebuilt entry matches what the user last
        // chose for this group.
        toggle(transactionGroupToggle.isOpen(group));

        // Without last month's data, lastValue stays 0 and the overall arrow is judged against
        // zero.
        if (lastMonthlyTransactions != null)
        {
            foreach (TransactionValue transactionValue in lastMonthlyTransactions.getTransactionsForGroup(group))
            {
                lastValue += transactionValue.value;
            }
        }

        updateMoneyEntry(value, overallText, overalImage, getArrowState(value, lastValue));
    }

    public enum ArrowState { UP, DOWN, HIDE }

    private ArrowState getArrowState(float value, float lastValue)
    {
        ArrowState arrowState = ArrowState.HIDE;

        float difference = value - lastValue;

        // Differences under 4% of lastValue hide the arrow. For lastValue 1000, a value of 1030
        // (difference 30 < 40) gives HIDE and 1050 gives UP. If lastValue is zero or negative, no
        // difference is below the threshold, so any nonzero change shows an arrow and an equal
        // value falls through to HIDE.
        if (Mathf.Abs(difference) < (lastValue / 25.0f))
            return ArrowState.HIDE;

        if (difference < 0)
        {
            arrowState = ArrowState.DOWN;
        }
        else if (difference > 0)
        {
            arrowState = ArrowState.UP;
        }

        return arrowState;
    }

    private void addEntry(string label, float value, ArrowState arrowState)
    {
        MoneyBalanceDetailsEntry entry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.moneyBalanceDetailsEntryGO);

        updateMoneyEntry(value, entry.moneyText, entry.arrow, arrowState);

        entry.transform.SetParent(this.details, false);

        entry.tooltip.text = label;
        texts[label] = entry;
    }

    private void updateMoneyEntry(float value, TMP_Text text, Image arrow, ArrowState arrowState)
    {

        text.text = TextUtility.formatMoney(value);

        if (arrowState == ArrowState.HIDE)
        {
            // Hiding only disables the arrow; the branch below re-enables it when a later update
            // needs it shown.
            arrow.enabled = false;
        }
        else
        {
            arrow.enabled = true;
            // DOWN turns the arrow 180 degrees about x, flipping it vertically.
            arrow.transform.rotation = Quaternion.Euler(new Vector3(arrowState == ArrowState.UP ? 0 : 180, 0, 0));
        }

        // Zero counts as a gain and is drawn green.
        if (value >= 0)
        {
            text.color = new Color32(0, 105, 62, 255);
        }
        else
        {
            text.color = new Color32(196, 2, 51, 255);
        }

        // Any state other than UP turns the arrow red, including HIDE, where it is disabled
        // anyway.
        if (arrowState == ArrowState.UP)
        {
            arrow.color = new Color32(0, 105, 62, 255);
        }
        else
        {
            arrow.color = new Color32(196, 2, 51, 255);
        }
    }

    public void toggle(bool enabled)
    {
        this.details.gameObject.SetActive(enabled);
        this.line.gameObject.SetActive(enabled);

        // Padding is 19 top and 0 bottom when expanded, and 5 top and 3 bottom when collapsed.
        this.GetComponent<VerticalLayoutGroup>().padding.top = enabled ? 19 : 5;
        this.GetComponent<VerticalLayoutGroup>().padding.bottom = enabled ? 0 : 3;

        //lines above the expendible groups operating and overall
        if (group == MonthlyTransactions.Group.OPERATING || group == MonthlyTransactions.Group.OVERALL)
        {
            // This overrides the SetActive above, so these two groups keep their separator line
            // even when collapsed, and their collapsed bottom padding becomes 1 instead of 3.
            this.line.gameObject.SetActive(true);
            line.GetComponent<LayoutElement>().minHeight = 2.0f;
            this.GetComponent<VerticalLayoutGroup>().padding.bottom = enabled ? 0 : 1;
        }
    }
}}
