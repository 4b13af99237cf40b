/// <summary>
/// Describes the average guest count stat: its AVERAGE_GUESTS key, a localized label, float values,
/// and a moving-average flag set true.
/// </summary>
class AverageGuestStat : Stat
{
    public override string getName()
    {
        return Stats.AVERAGE_GUESTS;
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Average guest count");
    }

    public override StatType getStatType()
    {
        return StatType.FLOAT;
    }

    public override bool isMovingAverage()
    {
        return true;
    }
}
