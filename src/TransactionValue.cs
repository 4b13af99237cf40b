/// <summary>
/// Pairs one MonthlyTransactions.Transaction value with a float amount.
/// </summary>
public struct TransactionValue
{
  public MonthlyTransactions.Transaction transaction;
  public float value;
}
