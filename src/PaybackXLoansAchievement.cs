/*
 * Unlocks after a set number of loans are paid back. Each payback event increments a counter,
 * which is saved and restored with the achievement's values so progress persists.
 */
using System.Collections.Generic;

public class PaybackXLoansAchievement : AbstractAchievement
{
    private int paidBackCount;
    private readonly int unlockValue;

    public PaybackXLoansAchievement(string name, int unlockValue) : base(name)
    {
        this.unlockValue = unlockValue;
    }
    
    public override void initialize()
    {
        EventManager.Instance.OnLoanPaidBack += check;
    }

    private void check(LoanPlan loanPlan)
    {
        // Any LoanPlan counts; with unlockValue 2, the second payback completes and later ones
        // call setCompleted again.
        if (++paidBackCount >= unlockValue) setCompleted();
    }

    public override void deInitialize()
    {
        if (EventManager.Exists)
        {
            EventManager.Instance.OnLoanPaidBack -= check;
        }
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);
        values["paidBackCount"] = paidBackCount;
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);
        // The value must unbox as long; without the key the count is unchanged.
        if (values.ContainsKey("paidBackCount")) paidBackCount = (int) (long)values["paidBackCount"];
    }
}
