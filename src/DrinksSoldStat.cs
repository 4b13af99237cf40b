/// <summary>
/// Describes the drinks-sold stat: its SOLD_DRINKS key, a localized display label, and integer
/// values.
/// </summary>
class DrinksSoldStat : Stat
{
    public override string getName()
    {
        return Stats.SOLD_DRINKS;
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Drinks sold");
    }

    public override StatType getStatType()
    {
        return StatType.INT;
    }
}
