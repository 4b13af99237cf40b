/// <summary>
/// Describes the guests-crashed stat: its GUESTS_CRASHED key, a localized display label, and
/// integer values.
/// </summary>
class GuestsCrashedStat : Stat
{
    public override string getName()
    {
        return Stats.GUESTS_CRASHED;
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Total guests crashed");
    }

    public override StatType getStatType()
    {
        return StatType.INT;
    }
}
