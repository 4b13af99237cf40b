/// <summary>
/// Describes the highest-cash stat: its HIGHEST_MONEY key, a localized display label, and money
/// values.
/// </summary>
class HighestMoneyStat : Stat
{
    public override string getName()
    {
        return Stats.HIGHEST_MONEY;
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Highest cash");
    }

    public override StatType getStatType()
    {
        return StatType.MONEY;
    }
}
