using UnityEngine;

/// <summary>
/// Takes a loan plan found by its id in the park's loan controller. It returns quietly when the
/// plan cannot be taken, and drops the command with a warning when the plan is missing.
/// </summary>
public class LoanTakeCommand : OrderedCommand
{
	[SerializeField]
    private int loanPlanID;

    public LoanTakeCommand()
    {
    }

    public LoanTakeCommand(LoanPlan loanPlan)
    {
        this.loanPlanID = loanPlan.id;
    }
    
    public override void run()
    {
        LoanPlan loanPlan = GameController.Instance.park.loanController.getLoanPlan(this.loanPlanID);
        if (loanPlan == null)
        {
            Debug.LogWarning("Dropped command. Could not find loan plan by id: " + this.loanPlanID);
            return;
        }

        if (loanPlan.canBeTaken)
        {
            loanPlan.take();
        }
    }
}
