/// <summary>
/// Describes the guests-drowned stat: its GUESTS_DROWNED key, a localized display label, and
/// integer values.
/// </summary>
class GuestsDrownedStat : Stat
{
    public override string getName()
    {
        return Stats.GUESTS_DROWNED;
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Total guests drowned");
    }

    public override StatType getStatType()
    {
        return StatType.INT;
    }
}
