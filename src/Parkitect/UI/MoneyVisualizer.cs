/*
 * Shows park money and last month's operating profit, each colored by sign, and opens the finance
 * window on click. Both labels are updated by event-manager events and seeded once in Start.
 * Hovering opens a finances tooltip, created on first use, and reveals the real balance, which
 * otherwise reads Unlimited while neither the park's money setting nor the sandbox money setting
 * is on.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
    public class MoneyVisualizer : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [SerializeField] private Color positiveMoneyColor;
        [SerializeField] private Color negativeMoneyColor;
        [SerializeField] private Color positiveProfitColor;
        [SerializeField] private Color negativeProfitColor;
        [SerializeField] private TextMeshProUGUI moneyText;
        [SerializeField] private TextMeshProUGUI profitText;
        [SerializeField] private FinancesTooltip financesTooltipGO;
        
        private FinancesTooltip financesTooltipInstance;
        
        
        private bool hovered;

        
        /// <summary>
        /// When false, the money label shows Unlimited instead of the balance.
        /// </summary>
        private bool showMoney => hovered || GameController.Instance.park.settings.moneyEnabled || Settings.Instance.sandboxMoney;

        void Awake()
        {
            EventManager.Instance.OnOperatingProfitChanged += UpdateOperatingProfit;
            EventManager.Instance.OnMoneyChanged += updateMoney;
        }

        private void Start()
        {
            float operatingProfit = 0f;
            var montlyTransactions = GameController.Instance.park.parkInfo.getMonthlyTransactions();
            
            if(montlyTransactions.Count > 1) // we do not want to show the current month, so we display the operating profit of last month
                operatingProfit = montlyTransactions[montlyTransactions.Count-2].getOperatingProfit();
                
            UpdateOperatingProfit(operatingProfit);
            updateMoney();
        }

        private void UpdateOperatingProfit(float newOperatingProfit)
        {
            string text = TextUtility.formatMoney(newOperatingProfit);
            // Zero counts as positive, so it gets the leading plus and the positive color.
            if (newOperatingProfit >= 0)
            {
                text = "+" + text;
            }
            
            profitText.text = text;
            
            if (newOperatingProfit < 0)
            {
                profitText.color = negativeProfitColor;
            }
            else
            {
                profitText.color = positiveProfitColor;
            }
        }

        /// <summary>
        /// Reads the balance from park info, so callers without a value, such as the hover
        /// handlers, can refresh the label.
        /// </summary>
        public void updateMoney()
        {
            var money = GameController.Instance.park.parkInfo.money;
            updateMoney(money);
        }
        
        private void updateMoney(double newMoney)
        {
            if (!showMoney)
            {
                moneyText.color = positiveMoneyColor;
                moneyText.text = I18N.GetString("Unlimited");
            }
            else
            {
                setMoneyText(newMoney);
            }
        }

        private void setMoneyText(double money)
        {
            moneyText.text = TextUtility.formatMoney(money);

            if (money < 0)
            {
                moneyText.color = negativeMoneyColor;
            }
            else
            {
                moneyText.color = positiveMoneyColor;
            }
        }
        
        public void OnPointerClick(PointerEventData eventData)
        {
            UIWindowsController.Instance.spawnWindowFromPrefab(UIAssetManager.Instance.parkFinanceWindowGo);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            hovered = true;
            // Refreshing here reveals the real balance while the pointer is over the label,
            // because showMoney reads hovered.
            updateMoney();

            if (financesTooltipInstance == null)
            {
                // Created once on first hover and reused afterwards, only shown or hidden.
                financesTooltipInstance = Instantiate(financesTooltipGO);
            }
            
            financesTooltipInstance.show();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            hovered = false;
            updateMoney();
            if (financesTooltipInstance != null)
            {
                financesTooltipInstance.hide();
            }
        }
    }
}
