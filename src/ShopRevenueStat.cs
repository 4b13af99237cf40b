/// <summary>
/// Describes the shop-revenue stat: its SHOP_REVENUE key, a localized display label, and money
/// values.
/// </summary>
class ShopRevenueStat : Stat
{
    public override string getName()
    {
        return Stats.SHOP_REVENUE;
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Shop revenue");
    }

    public override StatType getStatType()
    {
        return StatType.MONEY;
    }
}
