/// <summary>
/// Bills a building's maintenance through the base payment processor: the monthly due is
/// building.getMaintenanceCost(), it is booked as BUILDING_MAINTENANCE, and a paid amount is passed
/// back to building.onMaintenancePaid.
/// </summary>
public class BuildingMaintenancePaymentProcessor : PaymentProcessor
{
    public IBuildingMaintenance building;

    protected override float getMonthlyDueAmount()
    {
        return building.getMaintenanceCost();
    }

    protected override MonthlyTransactions.Transaction getTransactionType()
    {
        return MonthlyTransactions.Transaction.BUILDING_MAINTENANCE;
    }

    protected override void onPaid(float amount)
    {
        building.onMaintenancePaid(amount);
    }
}
