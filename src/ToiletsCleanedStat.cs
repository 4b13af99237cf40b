/// <summary>
/// Describes an integer statistic with key TOILETS_CLEANED, whose display label is localized
/// through I18N.
/// </summary>
internal class ToiletsCleanedStat : Stat
{
    public override string getName()
    {
        return "TOILETS_CLEANED";
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Toilets cleaned");
    }

    public override Stat.StatType getStatType()
    {
        return Stat.StatType.INT;
    }
}
