/// <summary>
/// Describes an integer statistic with key TOILET_VISITS, whose display label is localized through
/// I18N.
/// </summary>
internal class ToiletsVisitsStat : Stat
{
    public override string getName()
    {
        return "TOILET_VISITS";
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Toilet visits");
    }

    public override Stat.StatType getStatType()
    {
        return Stat.StatType.INT;
    }
}
