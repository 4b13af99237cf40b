/// <summary>
/// Only track segments of tracked rides can be picked.
/// </summary>
public class TrackSegmentPipetteTool : AbstractPipetteTool
{
    protected override bool isPickableObject(BuildableObject buildableObject)
    {
        return buildableObject is TrackSegment4;
    }
}
