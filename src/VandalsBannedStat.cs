/// <summary>
/// Describes an integer statistic with key VANDALS_BANNED, whose display label is localized through
/// I18N.
/// </summary>
internal class VandalsBannedStat : Stat
{
    public override string getName()
    {
        return "VANDALS_BANNED";
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Vandals banned");
    }

    public override Stat.StatType getStatType()
    {
        return Stat.StatType.INT;
    }
}
