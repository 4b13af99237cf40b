/// <summary>
/// Describes the deco-built stat: its BUILT_DECO key, a localized display label, and integer
/// values.
/// </summary>
class BuiltDecoStat : Stat
{
    public override string getName()
    {
        return Stats.BUILT_DECO;
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Deco objects built");
    }

    public override StatType getStatType()
    {
        return StatType.INT;
    }
}
