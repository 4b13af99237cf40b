/*
 * Repays part of a loan plan found by its id in the park's loan controller.
 */
using UnityEngine;

public class LoanRepayCommand : OrderedCommand
{

	[SerializeField]
    private int loanPlanID;

    [SerializeField]
    private float repayAmount;

    public LoanRepayCommand()
    {
    }

    public LoanRepayCommand(LoanPlan loanPlan, float repayAmount)
    {
        this.loanPlanID = loanPlan.id;
        this.repayAmount = repayAmount;
    }
    
    public override void run()
    {
        LoanPlan loanPlan = GameController.Instance.park.loanController.getLoanPlan(this.loanPlanID);
        if (loanPlan == null)
        {
            Debug.LogWarning("Dropped command. Could not find loan plan by id: " + this.loanPlanID);
            return;
        }
        
        // The amount is capped at what is left, e.g. 500 requested with 300 left becomes 300; the
        // capped value overwrites the field.
        this.repayAmount = Mathf.Min(this.repayAmount, loanPlan.amountLeft);

        // A zero or negative amount does nothing.
        if (this.repayAmount <= 0f)
        {
            return;
        }

        // If the park cannot afford the amount, the command returns without a log.
        if (!GameController.Instance.park.parkInfo.mayDoPurchase(this.repayAmount))
        {
            return;
        }
        
        loanPlan.pay(this.repayAmount);
    }
}
