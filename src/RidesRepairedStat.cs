/// <summary>
/// Describes the rides-repaired stat: its RIDES_REPAIRED key, a localized display label, and
/// integer values.
/// </summary>
class RidesRepairedStat : Stat
{
    public override string getName()
    {
        return Stats.RIDES_REPAIRED;
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Rides repaired");
    }

    public override StatType getStatType()
    {
        return StatType.INT;
    }
}
