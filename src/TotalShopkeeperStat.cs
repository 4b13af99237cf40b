/// <summary>
/// Describes an integer statistic with key TOTAL_SHOPKEEPERS, whose display label is localized
/// through I18N.
/// </summary>
internal class TotalShopkeeperStat : Stat
{
    public override string getName()
    {
        return "TOTAL_SHOPKEEPERS";
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Total shopkeepers");
    }

    public override Stat.StatType getStatType()
    {
        return Stat.StatType.INT;
    }
}
