/*
 * UI row for one LoanPlan: the bank's logo and name, the amount left, the monthly fee, a take
 * button and, for an active loan, a repay panel. setObject binds the entry to a plan and
 * subscribes to the plan's state changes and to the loan controller's active-loan changes; unbind
 * removes those same handlers. Taking and repaying are not done here but sent as commands to
 * CommandController. A repayment is first capped at the amount left and checked against the park's
 * money. A preview line shows the remaining loan and the fee that the typed amount would leave.
 */
using I18NTranslations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class LoanPlanEntry : UIEntry<LoanPlan>
    {
        [SerializeField] private Image bankLogo;
        [SerializeField] private TextMeshProUGUI nameLabel;
        [SerializeField] private TextMeshProUGUI amountLabel;
        [SerializeField] private TextMeshProUGUI infoLabel;
        [SerializeField] private TextMeshProUGUI repayInfoLabel;
        [SerializeField] private Button takeButton;
        [SerializeField] private RectTransform repayPanel;
        [SerializeField] private UIUnitInputField repayAmountInput;
        [SerializeField] private InputFieldValidatorInteger repayAmountValidator;
        
        private UITooltip tooltip;

        private void Awake()
        {
            takeButton.onClick.AddListener(clickedTakeButton);

            // The tooltip sits on the take button and is switched on only when the button is
            // disabled by the loan limit.
            tooltip = takeButton.gameObject.AddComponent<UITooltip>();
        }

        private void OnGUI()
        {
            // Enter repays only while the repay field has focus, so pressing Enter elsewhere does
            // not trigger a payment.
            if (Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter))
            {
                if (repayAmountInput.inputField.isFocused)
                {
                    repay();
                }
            }
        }

        public override void setObject(LoanPlan loanPlan)
        {
            base.setObject(loanPlan);
            // Cleared on each bind so a value typed for an earlier plan is not carried over.
            repayAmountInput.setValue(0);

            // updateRepayInfo is subscribed too, so the preview follows the new amount left after
            // a repayment is processed.
            loanPlan.onLoanPlanStateChanged += updateLabels;
            loanPlan.onLoanPlanStateChanged += updateRepayInfo;

            // A loan taken through any entry changes whether this plan's button may be used, so
            // every entry listens to the controller.
            GameController.Instance.park.loanController.onActiveLoansChanged += updateButtonState;
            updateLabels();
        }

        protected override void unbind()
        {
            base.unbind();
            // Removes exactly the handlers added in setObject, using the still-bound plan.
            getObject().onLoanPlanStateChanged -= updateLabels;
            getObject().onLoanPlanStateChanged -= updateRepayInfo;
            GameController.Instance.park.loanController.onActiveLoansChanged -= updateButtonState;
        }

        private void updateButtonState()
        {
            takeButton.interactable = true;
            tooltip.enabled = false;

            // Plans that cannot be taken show no button; interactable and the tooltip were reset
            // above, so a later state always starts clean.
            if (!getObject().canBeTaken)
            {
                //either active or finished --> hide take button
                takeButton.gameObject.SetActive(false);
            }
            else
            {
                takeButton.gameObject.SetActive(true);
                // The button stays visible but greyed out, and the tooltip names the controller's
                // maxLoans limit.
                if (!GameController.Instance.park.loanController.mayTakeAnotherLoan())
                {
                    //not inactive and max loans reached --> disable button
                    takeButton.interactable = false;
                    tooltip.enabled = true;
                    tooltip.text = I18N.GetString("You may not take more than {0} loans at once", 
                        GameController.Instance.park.loanController.maxLoans);
                }

                takeButton.GetComponentInChildren<TextMeshProUGUI>().text = I18N.GetString("Take");
            }
        }

        private void updateLabels()
        {
            LoanController.Bank bank = GameController.Instance.park.loanController.getBank(getObject().bankIndex);
            bankLogo.sprite = bank.getLogo();
            nameLabel.text = bank.getName();
            float amount = getObject().amountLeft;
            amountLabel.text = TextUtility.formatMoney(amount);
            // The monthly fee is amountLeft times interest; for example, 10,000 at 0.02 gives 200.
            infoLabel.text = I18N.GetString("<b>Monthly Fee:</b> {0}", TextUtility.formatPercentage(getObject().interest, 2)) +
                             "\n= " + TextUtility.formatMoney(amount * getObject().interest);

            if (getObject().isActive)
            {
                repayPanel.gameObject.SetActive(true);
                // The cast truncates, so with 1,234.75 left the validator caps input at 1,234.
                repayAmountValidator.maxValue = (int) getObject().amountLeft;            
            }
            else
            {
                repayPanel.gameObject.SetActive(false);
            }

            updateButtonState();
        }

        private void clickedTakeButton()
        {
            if (getObject().canBeTaken)
            {
                CommandController.Instance.addCommand(new LoanTakeCommand(getObject()));
            }
        }

        public void repay()
        {
            // Capped at the amount left: typing 5,000 against 3,000 remaining repays 3,000. Zero
            // or negative input does nothing.
            float repayAmount = Mathf.Min(repayAmountInput.getValue(), getObject().amountLeft);
            if (repayAmount <= 0)
            {
                return;
            }

            // The money check is done before the command is queued; a failed check shows the
            // not-enough-money message and leaves the input as it was.
            if (!GameController.Instance.park.parkInfo.mayDoPurchase(repayAmount))
            {
                ErrorMessageController.showErrorMessage(GlobalStrings.NOT_ENOUGH_MONEY);
                return;
            }

            CommandController.Instance.addCommand(new LoanRepayCommand(getObject(), repayAmount));
            // The field is cleared only after a repayment is queued.
            repayAmountInput.setValue(0);
        }

        private void updateRepayInfo()
        {
            float repayAmount = repayAmountInput.getValue();
            if (repayAmount != 0)
            {
                repayInfoLabel.gameObject.SetActive(true);
                // Clamped at zero so an amount above the balance previews 0 remaining and a 0 fee;
                // an input of 0 hides the preview.
                float newRemainingLoan = Mathf.Max(0, getObject().amountLeft - repayAmount);
                repayInfoLabel.text = I18N.GetString("<b>Remaining loan:</b> {0}", TextUtility.formatMoney(newRemainingLoan)) + 
                                      "\n" + I18N.GetString("<b>Monthly Fee:</b> {0}",
                                          TextUtility.formatMoney(newRemainingLoan * getObject().interest));
            }
            else
            {
                repayInfoLabel.gameObject.SetActive(false);
            }
        }
        
        public void onRepayAmountChanged()
        {
            updateRepayInfo();
        }
    }
}
