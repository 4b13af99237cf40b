/// <summary>
/// Describes the peak guest count stat: its HIGHEST_GUESTS key, a localized display label, and
/// integer values.
/// </summary>
class HighestGuestStat : Stat
{
    public override string getName()
    {
        return Stats.HIGHEST_GUESTS;
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Highest guest count");
    }

    public override StatType getStatType()
    {
        return StatType.INT;
    }
}
