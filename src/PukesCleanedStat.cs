/// <summary>
/// Describes the pukes-cleaned stat: its PUKES_CLEANED key, a localized display label, and integer
/// values.
/// </summary>
class PukesCleanedStat : Stat
{
    public override string getName()
    {
        return Stats.PUKES_CLEANED;
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Pukes cleaned");
    }

    public override StatType getStatType()
    {
        return StatType.INT;
    }
}
