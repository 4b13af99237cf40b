/// <summary>
/// Describes an integer statistic with key TOTAL_HAULERS, whose display label is localized through
/// I18N.
/// </summary>
internal class TotalHaulersStat : Stat
{
    public override string getName()
    {
        return "TOTAL_HAULERS";
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Total haulers hired");
    }

    public override Stat.StatType getStatType()
    {
        return Stat.StatType.INT;
    }
}
