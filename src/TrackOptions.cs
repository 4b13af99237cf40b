/// <summary>
/// Bundles one availability record for each track-building option and combines two bundles field by
/// field. merge calls each field's own merge directly on that field, so the record is updated in
/// place and the returned copy is dropped. A record changes only when the other side's option is
/// unavailable. For example, if this canSlope is available and the other's carries reason "x", then
/// this canSlope gains "x" and reports unavailable. An available option on the other side leaves
/// this one as it was. Because TrackOptions is a struct, calling merge on a copy changes only that
/// copy.
/// </summary>
public struct TrackOptions
{
    public TrackOptionAvailability canCurve45;
    public TrackOptionAvailability canCurve90;
    public TrackOptionAvailability canSlope;
    public TrackOptionAvailability canBuildStraight;
    public TrackOptionAvailability canBuildSpecial;
    public TrackOptionAvailability canBuildStation;
    public TrackOptionAvailability canBuildBrakes;
    public TrackOptionAvailability canBuildHoldingBrakes;
    public TrackOptionAvailability canBuildLifts;
    public TrackOptionAvailability canBuildLSMLaunch;
    public TrackOptionAvailability canBuildMagneticKicker;
    public TrackOptionAvailability canIncreaseSize;
    public TrackOptionAvailability canDecreaseSize;
    public TrackOptionAvailability canBank;
    public TrackOptionAvailability canChangeSegmentWidth;
    public TrackOptionAvailability canRemove;
    public TrackOptionAvailability canBuildRapids;
    public TrackOptionAvailability canBuildWaterfalls;

    public void merge(TrackOptions other)
    {
        this.canCurve45.merge(other.canCurve45);
        this.canCurve90.merge(other.canCurve90);
        this.canSlope.merge(other.canSlope);
        this.canBuildStraight.merge(other.canBuildStraight);
        this.canBuildSpecial.merge(other.canBuildSpecial);
        this.canBuildStation.merge(other.canBuildStation);
        this.canBuildBrakes.merge(other.canBuildBrakes);
        this.canBuildHoldingBrakes.merge(other.canBuildHoldingBrakes);
        this.canBuildLifts.merge(other.canBuildLifts);
        this.canBuildLifts.merge(other.canBuildLifts);
        this.canBuildLSMLaunch.merge(other.canBuildLSMLaunch);
        this.canBuildMagneticKicker.merge(other.canBuildMagneticKicker);
        this.canIncreaseSize.merge(other.canIncreaseSize);
        this.canDecreaseSize.merge(other.canDecreaseSize);
        this.canBank.merge(other.canBank);
        this.canChangeSegmentWidth.merge(other.canChangeSegmentWidth);
        this.canRemove.merge(other.canRemove);
        this.canBuildRapids.merge(other.canBuildRapids);
        this.canBuildWaterfalls.merge(other.canBuildWaterfalls);
    }
}
