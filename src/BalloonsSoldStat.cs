/// <summary>
/// Describes the balloons-sold stat: its SOLD_BALLOONS key, a localized display label, and integer
/// values.
/// </summary>
class BalloonsSoldStat : Stat
{
    public override string getName()
    {
        return Stats.SOLD_BALLOONS;
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Balloons sold");
    }

    public override StatType getStatType()
    {
        return StatType.INT;
    }
}
