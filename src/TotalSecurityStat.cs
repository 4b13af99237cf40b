/// <summary>
/// Describes an integer statistic with key TOTAL_SECURITY, whose display label is localized through
/// I18N.
/// </summary>
internal class TotalSecurityStat : Stat
{
    public override string getName()
    {
        return "TOTAL_SECURITY";
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Total guards hired");
    }

    public override Stat.StatType getStatType()
    {
        return Stat.StatType.INT;
    }
}
