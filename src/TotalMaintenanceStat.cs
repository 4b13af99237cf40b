/// <summary>
/// Describes a money-typed statistic with key TOTAL_MAINTENANCE, whose display label is localized
/// through I18N.
/// </summary>
internal class TotalMaintenanceStat : Stat
{
    public override string getName()
    {
        return "TOTAL_MAINTENANCE";
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Total maintenance");
    }

    public override Stat.StatType getStatType()
    {
        return Stat.StatType.MONEY;
    }
}
