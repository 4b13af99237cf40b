/*
 * Loans tab of the finance window: it lists an entry for every loan plan and shows the count of
 * active loans against the limit, plus the total still owed. When money is disabled for the park,
 * it shows only a notice and never subscribes to loan events. While enabled and active, it
 * rebuilds all plan entries whenever the plan list changes and recounts its labels whenever active
 * loans change.
 */
using I18NTranslations;
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    public class LoanTab : MonoBehaviour
    {
        [SerializeField] private RectTransform tabContent;
        [SerializeField] private RectTransform loansContent;
        [SerializeField] private LoanPlanEntry loanPlanEntryGO;
        [SerializeField] private TextMeshProUGUI disabledText;

        public TextMeshProUGUI activeLoansLabel;
        public TextMeshProUGUI totalPaymentLabel;

        private void Awake()
        {
            // The notice and the content are opposites, so exactly one of them is shown.
            disabledText.gameObject.SetActive(!GameController.Instance.park.settings.moneyEnabled);
            tabContent.gameObject.SetActive(GameController.Instance.park.settings.moneyEnabled);
        }

        private void OnEnable()
        {
            // The same moneyEnabled check in OnEnable and OnDisable keeps subscribing and
            // unsubscribing in pairs.
            if (!GameController.Instance.park.settings.moneyEnabled)
            {
                return;
            }
            
            GameController.Instance.park.loanController.onLoanPlansChanged += refreshPlans;
            GameController.Instance.park.loanController.onActiveLoansChanged += refreshLabels;
            
            refreshPlans();
            refreshLabels();
        }

        private void OnDisable()
        {
            if (!GameController.Instance.park.settings.moneyEnabled)
            {
                return;
            }
            
            GameController.Instance.park.loanController.onLoanPlansChanged -= refreshPlans;
            GameController.Instance.park.loanController.onActiveLoansChanged -= refreshLabels;
        }

        private void refreshLabels()
        {
            int activeLoans = 0;
            float totalPayment = 0;
            
            // Only active plans count; their amountLeft values are summed, so the total is what is
            // still owed across them.
            for (int i = 0; i < GameController.Instance.park.loanController.loanPlans.Length; i++)
            {
                LoanPlan plan = GameController.Instance.park.loanController.loanPlans[i];
                if (plan.isActive)
                {
                    activeLoans++;
                    
                    totalPayment += plan.amountLeft;
                }
            }

            // Shown as active/maximum, for example "2/3".
            activeLoansLabel.text = activeLoans.ToString() + "/" + GameController.Instance.park.loanController.maxLoans.ToString();
            totalPaymentLabel.text = TextUtility.formatMoney(totalPayment);
        }

        private void refreshPlans()
        {
            // All existing entries are destroyed and recreated, so each plan gets a fresh, freshly
            // bound entry.
            LoanPlanEntry[] entries = loansContent.GetComponentsInChildren<LoanPlanEntry>();
            foreach (LoanPlanEntry entry in entries)
            {
                Destroy(entry.gameObject);
            }
            
            foreach (LoanPlan loanPlan in GameController.Instance.park.loanController.loanPlans)
            {
                LoanPlanEntry loanPlanEntry = Instantiate(loanPlanEntryGO);
                // Bound before it is parented; setObject also subscribes the entry to its plan's
                // events.
                loanPlanEntry.setObject(loanPlan);
                loanPlanEntry.transform.SetParent(loansContent, false);
            }
        }
    }
}
