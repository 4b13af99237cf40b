/*
 * Represents one loan offer and, once taken, the running loan. take pays the amount into the park
 * and starts a LoanPaymentProcessor, which charges monthlyAmount each month as LOAN_FEES. pay
 * reduces the principal, and paying it down to zero ends the loan. Each change of state is
 * announced through onLoanPlanStateChanged.
 */
using System;
using System.Collections.Generic;

public class LoanPlan : SerializedRawObject, IComparable
{
    public delegate void OnLoanPlanStateChangedHandler();

    [Serialized] public int id = -1;

    [Serialized] public int bankIndex;

    [Serialized] public float amount;

    [Serialized] public float interest;

    [Serialized] public int months;

    [Serialized] public bool isActive;

    [Serialized] public float paidAmount;

    [Serialized] public int appearedTime;

    [Serialized] private LoanPaymentProcessor paymentProcessor;


    public event OnLoanPlanStateChangedHandler onLoanPlanStateChanged;


    /// <summary>
    /// The monthly fee is the interest rate times the outstanding principal, so it shrinks as the
    /// loan is repaid. Example: 10000 at 0.02 costs 200 before any repayment and 100 once 5000 has
    /// been repaid.
    /// </summary>
    public float monthlyAmount => amountLeft * interest;


    public float amountLeft => amount - paidAmount;

    /// <summary>
    /// A repaid plan keeps paidAmount above zero, so it cannot be taken again.
    /// </summary>
    public bool canBeTaken => !isActive && paidAmount == 0f;


    public void take()
    {
        if (isActive || !GameController.Instance.park.loanController.mayTakeAnotherLoan())
        {
            return;
        }

        //NOTE: Does not check if mayDoPurchase() because have to take example loans
        GameController.Instance.park.parkInfo.moneyTransaction(amount, MonthlyTransactions.Transaction.LOAN);
        GameController.Instance.park.loanController.totalLoansTaken++;
        isActive = true;
        paidAmount = 0f;

        // The processor is serialized with the plan, and deserialize reconnects it after loading.
        paymentProcessor = new LoanPaymentProcessor(this);
        paymentProcessor.initialize();

        if (onLoanPlanStateChanged != null)
        {
            onLoanPlanStateChanged();
        }
    }

    public void pay(float amount)
    {
        // Example: pay(5000) with 3000 left moves only 3000.
        amount = UnityEngine.Mathf.Min(amount, amountLeft); //make sure does not overpay

        // Nothing happens for an inactive loan or when the park may not spend the amount.
        if (isActive && GameController.Instance.park.parkInfo.mayDoPurchase(amount))
        {
            GameController.Instance.park.parkInfo.moneyTransaction(-amount, MonthlyTransactions.Transaction.LOAN);
            paidAmount += amount;

            if (amountLeft <= 0)
            {
                end(); //payment limits to amountLeft so there is no overpayment
            }
            else
            {
                onLoanPlanStateChanged?.Invoke();
            }
        }
    }

    private void end()
    {
        if (!isActive)
        {
            return;
        }

        isActive = false;
        GameController.Instance.park.loanController.totalLoansPayedBack++;
        EventManager.Instance.RaiseOnLoanPaidBack(this);

        if (paymentProcessor != null)
        {
            paymentProcessor.kill();
            paymentProcessor = null;
        }

        if (onLoanPlanStateChanged != null)
        {
            onLoanPlanStateChanged.Invoke();
        }
    }


    //use only for sorting, do not use this to test equality with array index!
    public int CompareTo(object obj)
    {
        // Orders by amount only; obj must be a LoanPlan.
        return amount.CompareTo((obj as LoanPlan).amount);
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        // A loaded processor gets its plan reference set again and is initialized, just as after
        // take.
        if (paymentProcessor != null)
        {
            paymentProcessor.plan = this;
            paymentProcessor.initialize();
        }
    }

    private class LoanPaymentProcessor : PaymentProcessor
    {
        public LoanPlan plan;

        public LoanPaymentProcessor() {}

        public LoanPaymentProcessor(LoanPlan plan)
        {
            this.plan = plan;
        }

        protected override float getMonthlyDueAmount()
        {
            return plan.monthlyAmount;
        }

        /// <summary>
        /// Loan fees are charged monthly, never weekly.
        /// </summary>
        public override bool shouldPayWeekly()
        {
            return false;
        }

        protected override MonthlyTransactions.Transaction getTransactionType()
        {
            return MonthlyTransactions.Transaction.LOAN_FEES;
        }
    }
}
