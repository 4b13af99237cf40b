/// <summary>
/// Describes the loan-paid stat: its LOAN_PAID key, a localized display label, and money values.
/// </summary>
class LoanPaidStat : Stat
{
    public override string getName()
    {
        return Stats.LOAN_PAID;
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Loan paid");
    }

    public override StatType getStatType()
    {
        return StatType.MONEY;
    }
}
