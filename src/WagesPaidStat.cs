/// <summary>
/// Describes a money-typed statistic with key WAGES_PAID, whose display label is localized through
/// I18N.
/// </summary>
internal class WagesPaidStat : Stat
{
    public override string getName()
    {
        return "WAGES_PAID";
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Wages paid");
    }

    public override Stat.StatType getStatType()
    {
        return Stat.StatType.MONEY;
    }
}
