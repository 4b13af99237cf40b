/// <summary>
/// Limits the pipette tool to picking objects that are attractions.
/// </summary>
public class AttractionPipetteTool : AbstractPipetteTool
{
    protected override bool isPickableObject(BuildableObject buildableObject)
    {
        return buildableObject is Attraction;
    }
}
