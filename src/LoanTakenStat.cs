/// <summary>
/// Describes the loan-taken stat: its LOAN_TAKEN key, a localized display label, and money values.
/// </summary>
class LoanTakenStat : Stat
{
    public override string getName()
    {
        return Stats.LOAN_TAKEN;
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Loan taken");
    }

    public override StatType getStatType()
    {
        return StatType.MONEY;
    }
}
