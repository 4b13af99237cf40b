/// <summary>
/// Describes an integer statistic with key TOTAL_JANITORS, whose display label is localized through
/// I18N.
/// </summary>
internal class TotalJanitorsStat : Stat
{
    public override string getName()
    {
        return "TOTAL_JANITORS";
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Total janitors hired");
    }

    public override Stat.StatType getStatType()
    {
        return Stat.StatType.INT;
    }
}
