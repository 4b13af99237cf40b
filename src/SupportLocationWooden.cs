/*
 * A wooden support location that builds from a crossed tile instead of sampling the track.
 */
using UnityEngine;

public class SupportLocationWooden : SupportLocation
{
    [System.NonSerialized] public int crossedSides;

    public CrossedTileInfo crossedTile;

    protected new void Awake()
    {
        base.Awake();

        // Turning off track sampling makes rebuild take the first support setting.
        collectTrackSegmentInfo = false;
    }

    protected override Support instantiateSupport(Support supportGO, MeshGenerator meshGenerator, TrackSegment4 trackSegment, float t, Vector3 point, Vector3 normal, Vector3 tangent, Vector3 left, Vector3 centerTubeMiddle)
    {
        SupportWooden support = Instantiate(supportGO) as SupportWooden;

        support.crossedSides = crossedSides;
        // The support gets the tile's world x and z and the lowest rail height on that tile.
        support.x = crossedTile.getWorldX();
        support.y = crossedTile.getMinYOnRails();
        support.z = crossedTile.getWorldZ();

        return support;
    }
}
