/// <summary>
/// Describes an integer statistic with key UNLOCKED_RIDES, whose display label is localized through
/// I18N.
/// </summary>
internal class UnlockedRidesStat : Stat
{
    public override string getName()
    {
        return "UNLOCKED_RIDES";
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Rides researched");
    }

    public override Stat.StatType getStatType()
    {
        return Stat.StatType.INT;
    }
}
