/// <summary>
/// Describes the guests-entertained stat: its GUESTS_ENTERTAINED key, a localized display label,
/// and integer values.
/// </summary>
class GuestsEntertainedStat : Stat
{
    public override string getName()
    {
        return Stats.GUESTS_ENTERTAINED;
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Guests entertained");
    }

    public override StatType getStatType()
    {
        return StatType.INT;
    }
}
