/// <summary>
/// Describes the average profit stat: its AVERAGE_PROFIT key, a localized label, money values, and
/// a moving-average flag set true.
/// </summary>
class AverageProfitStat : Stat
{
    public override string getName()
    {
        return Stats.AVERAGE_PROFIT;
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Average profit");
    }

    public override StatType getStatType()
    {
        return StatType.MONEY;
    }

    public override bool isMovingAverage()
    {
        return true;
    }
}
