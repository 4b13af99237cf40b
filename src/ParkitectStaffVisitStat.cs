/// <summary>
/// Describes the staff-visits stat: its PARKITECT_STAFF_VISITS key, a localized display label, and
/// integer values.
/// </summary>
class ParkitectStaffVisitStat : Stat
{
    public override string getName()
    {
        return Stats.PARKITECT_STAFF_VISITS;
    }

    public override string getDisplayName()
    {
        return I18N.GetString("Parkitect staff visits");
    }

    public override StatType getStatType()
    {
        return StatType.INT;
    }
}
