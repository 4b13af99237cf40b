/*
 * Fills the column under a turntable, from the terrain's lowest height up to the track pivot less
 * the turntable offset. It stacks whole tiles, then a half tile, then a vertically scaled fill
 * piece, each facing the flattened tangent. If the ground is at or above that height, nothing is
 * built.
 */
using System.Linq;
using UnityEngine;

public class SupportTurntable : SupportTrackedRide
{
    public GameObject supportTileGO;
    public GameObject supportHalfGO;
    public GameObject supportFillGO;

    protected override bool build()
    {
        transform.position = origin;
        transform.rotation = Unity.Mathematics.quaternion.LookRotation(tangent, -normal);

        var forward = tangent;
        forward.y = 0;

        LandPatch terrain = GameController.Instance.park.getTerrain(origin);
        if (terrain == null)
            return false;

        float terrainLowestHeight = terrain.getLowestHeight();
        float pivotY = track.TrackedRide.meshGenerator.getTrackPivot(origin, normal).y;
        pivotY -= track.TrackedRide.meshGenerator.getTurntableSupportOffsetY();

        // No support is needed when the ground already reaches the pivot height.
        if (terrainLowestHeight >= pivotY)
            return false;

        setBottom(new Vector3(origin.x, terrainLowestHeight, origin.z));
        addBoundingBox(new Vector3(origin.x, pivotY, origin.z), 1);

        Vector3 source = origin;
        source.y = terrainLowestHeight;
        // For example, lowest 0 and pivot 2.7 give tiles at 0 and 1, a half tile at 2, and a fill
        // scaled to 0.2 at 2.5, after which source jumps to the pivot and the loop ends. A
        // remainder of 0.01 or less adds no fill.
        while (source.y < pivotY)
        {
            float remainingHeight = pivotY - source.y;
            float heightDelta = Mathf.Min(remainingHeight, 1.0f);
            GameObject supportInstance = null;
            // Approximately absorbs float error, so a remainder just under 1 or 0.5 still uses the
            // full or half piece.
            if (Mathf.Approximately(heightDelta, 1.0f))
            {
                supportInstance = Instantiate(supportTileGO, instance.transform);
                supportInstance.transform.position = source;
                source.y += 1;
            }
            else if (heightDelta > 0.5f || Mathf.Approximately(heightDelta, 0.5f))
            {
                supportInstance = Instantiate(supportHalfGO, instance.transform);
                supportInstance.transform.position = source;
                source.y += 0.5f;
            }
            else
            {
                if (heightDelta > 0.01f)
                {
                    supportInstance = Instantiate(supportFillGO, instance.transform);
                    supportInstance.transform.localScale = new Vector3(1, heightDelta, 1);
                    supportInstance.transform.position = source;
                }
                source.y = pivotY;
            }

            if (supportInstance != null)
                supportInstance.transform.forward = forward;
        }

        boundingVolumes.AddRange(GetComponentsInChildren<BoundingVolume>());

        return true;
    }
}
