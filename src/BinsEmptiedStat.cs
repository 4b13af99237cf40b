/// <summary>
/// Describes the bins-emptied stat: its BINS_EMPTIED key, a localized display label, and integer
/// values.
/// </summary>
class BinsEmptiedStat : Stat
{
    public override string getName()
    {
        return Stats.BINS_EMPTIED;
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Bins emptied");
    }

    public override StatType getStatType()
    {
        return StatType.INT;
    }
}
