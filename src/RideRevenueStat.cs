/// <summary>
/// Describes the ride-revenue stat: its RIDE_REVENUE key, a localized display label, and money
/// values.
/// </summary>
class RideRevenueStat : Stat
{
    public override string getName()
    {
        return Stats.RIDE_REVENUE;
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Ride revenue");
    }

    public override StatType getStatType()
    {
        return StatType.MONEY;
    }
}
