/// <summary>
/// Describes an integer statistic with key TOTAL_GUESTS, whose display label is localized through
/// I18N.
/// </summary>
internal class TotalGuestStat : Stat
{
    public override string getName()
    {
        return "TOTAL_GUESTS";
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Total guests");
    }

    public override Stat.StatType getStatType()
    {
        return Stat.StatType.INT;
    }
}
