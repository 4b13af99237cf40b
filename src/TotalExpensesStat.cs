/// <summary>
/// Describes a money-typed statistic with key TOTAL_EXPENSES, whose display label is localized
/// through I18N.
/// </summary>
internal class TotalExpensesStat : Stat
{
    public override string getName()
    {
        return "TOTAL_EXPENSES";
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Total expenses");
    }

    public override Stat.StatType getStatType()
    {
        return Stat.StatType.MONEY;
    }
}
