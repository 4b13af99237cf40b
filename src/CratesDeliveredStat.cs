/// <summary>
/// Describes the crates-delivered stat: its CRATES_DELIVERED key, a localized display label, and
/// integer values.
/// </summary>
class CratesDeliveredStat : Stat
{
    public override string getName()
    {
        return Stats.CRATES_DELIVERED;
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Crates delivered");
    }

    public override StatType getStatType()
    {
        return StatType.INT;
    }
}
