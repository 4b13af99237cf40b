/// <summary>
/// Describes an integer statistic with key TOTAL_ENTERTAINERS, whose display label is localized
/// through I18N lookup.
/// </summary>
internal class TotalEntertainersStat : Stat
{
    public override string getName()
    {
        return "TOTAL_ENTERTAINERS";
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Total entertainers hired");
    }

    public override Stat.StatType getStatType()
    {
        return Stat.StatType.INT;
    }
}
