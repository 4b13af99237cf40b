/// <summary>
/// Describes the flatrides-built stat: its BUILT_FLATRIDES key, a localized display label, and
/// integer values.
/// </summary>
class BuiltFlatridesStat : Stat
{
    public override string getName()
    {
        return Stats.BUILT_FLATRIDES;
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Flatrides built");
    }

    public override StatType getStatType()
    {
        return StatType.INT;
    }
}
