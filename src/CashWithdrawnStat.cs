/// <summary>
/// Describes the cash-withdrawn stat: its CASH_WITHDRAWN key, a localized display label, and money
/// values.
/// </summary>
class CashWithdrawnStat : Stat
{
    public override string getName()
    {
        return Stats.CASH_WITHDRAWN;
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Cash withdrawn");
    }

    public override StatType getStatType()
    {
        return StatType.MONEY;
    }
}
