/// <summary>
/// Describes the food-sold stat: its SOLD_FOOD key, a localized display label, and integer values.
/// </summary>
class FoodSold : Stat
{
    public override string getName()
    {
        return Stats.SOLD_FOOD;
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Food sold");
    }

    public override StatType getStatType()
    {
        return StatType.INT;
    }
}
