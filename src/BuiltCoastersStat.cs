/// <summary>
/// Describes the coasters-built stat: its BUILT_COASTERS key, a localized display label, and
/// integer values.
/// </summary>
class BuiltCoastersStat : Stat
{
    public override string getName()
    {
        return Stats.BUILT_COASTERS;
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Coasters built");
    }

    public override StatType getStatType()
    {
        return StatType.INT;
    }
}
