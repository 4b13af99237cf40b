/// <summary>
/// Describes a money-typed statistic with key TOTAL_INCOME, labelled Revenue through I18N lookup.
/// </summary>
internal class TotalRevenueStat : Stat
{
    public override string getName()
    {
        return "TOTAL_INCOME";
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Revenue");
    }

    public override Stat.StatType getStatType()
    {
        return Stat.StatType.MONEY;
    }
}
