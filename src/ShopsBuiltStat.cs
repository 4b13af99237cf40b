/// <summary>
/// Describes an integer statistic with key BUILT_SHOPS and a label localized through I18N.
/// </summary>
internal class ShopsBuiltStat : Stat
{
    public override string getName()
    {
        return "BUILT_SHOPS";
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Shops built");
    }

    public override Stat.StatType getStatType()
    {
        return Stat.StatType.INT;
    }
}
