/// <summary>
/// Describes an integer statistic with key TOTAL_MECHANICS, whose display label is localized
/// through I18N.
/// </summary>
internal class TotalMechanicsStat : Stat
{
    public override string getName()
    {
        return "TOTAL_MECHANICS";
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Total mechanics hired");
    }

    public override Stat.StatType getStatType()
    {
        return Stat.StatType.INT;
    }
}
