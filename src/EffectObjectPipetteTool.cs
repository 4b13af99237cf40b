/*
 * A pipette that picks only buildable objects carrying an IEffect component; null never qualifies.
 */
using Parkitect.UI;

public class EffectObjectPipetteTool : AbstractPipetteTool
{
    /// <inheritdoc />
    protected override bool isPickableObject(BuildableObject buildableObject)
    {
        return buildableObject?.GetComponent<IEffect>() != null;
    }
}
