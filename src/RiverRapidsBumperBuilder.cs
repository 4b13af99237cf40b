/// <summary>
/// Track attachment tool for river rapids bumpers. A surface is valid only when the base check
/// passes and the hit object is tagged RiverRapidsWater, and every preview re-rotates after each
/// new ghost target position.
/// </summary>
public class RiverRapidsBumperBuilder : TrackAttachmentBuilder
{
    protected override void onNewGhostTargetPosition(UnityEngine.Vector3 worldPosition)
    {
        base.onNewGhostTargetPosition(worldPosition);
        foreach (var instance in actualBuiltObjects)
        {
            (instance as RiverRapidsBumper).updateRotation();
        }
    }

    protected override bool isValidTrackSurface()
    {
        return base.isValidTrackSurface() && currentMousePositionInfo.hitObject.CompareTag("RiverRapidsWater");
    }
}
