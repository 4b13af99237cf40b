/// <summary>
/// Describes the advertisements-ran stat: its ADVERTISEMENTS_RAN key, a localized display label,
/// and integer values.
/// </summary>
class AdvertisementsRanStat : Stat
{
    public override string getName()
    {
        return Stats.ADVERTISEMENTS_RAN;
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Advertisements ran");
    }

    public override StatType getStatType()
    {
        return StatType.INT;
    }
}
