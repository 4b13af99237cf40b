/// <summary>
/// Limits the pipette to picking Path objects and rejects every other buildable object.
/// </summary>
public class PathPipetteTool : AbstractPipetteTool
{
    protected override bool isPickableObject(BuildableObject buildableObject)
    {
        return buildableObject is Path;
    }
}
