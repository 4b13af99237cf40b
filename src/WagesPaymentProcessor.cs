/// <summary>
/// Reports the monthly amount due as the summed wage of every park employee, booked as a WAGES
/// transaction.
/// </summary>
public class WagesPaymentProcessor : PaymentProcessor
{
	protected override float getMonthlyDueAmount()
	{
		int wages = 0;
		foreach (Employee staff in GameController.Instance.park.getEmployees())
		{
			wages += staff.wage;
		}
		return wages;
	}

	protected override MonthlyTransactions.Transaction getTransactionType()
	{
		return MonthlyTransactions.Transaction.WAGES;
	}
}
