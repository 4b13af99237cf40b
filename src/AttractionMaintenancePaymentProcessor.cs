/*
 * Charges an attraction's monthly maintenance cost as a ride maintenance transaction and logs each
 * payment in the attraction's own transaction history.
 */
using UnityEngine;

public class AttractionMaintenancePaymentProcessor : PaymentProcessor
{
    public Attraction attraction;
    
    protected override float getMonthlyDueAmount()
    {
        return attraction.getMaintenanceCost(true);
    }

    protected override MonthlyTransactions.Transaction getTransactionType()
    {
        return MonthlyTransactions.Transaction.RIDE_MAINTENANCE;
    }

    protected override void onPaid(float amount)
    {
        // Negated so the payment is recorded as an expense.
        attraction.addTransaction(-amount);
    }	
    
    public override string ToString()
    {
        return base.ToString() + "(" + attraction?.getReferenceName() + ")";
    }
}
