/*
 * Places a turntable prefab for turntable segments and ignores all others. The prefab is parented
 * to the given object, raised above the pivot by the ride's offset, faced along the start
 * direction, and its "rotator" child is stored on the segment.
 */
using UnityEngine;

public class TurntableMeshGenerator
{
    public void addToSegment(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        Turntable aSegment = trackSegment as Turntable;
        if (aSegment == null)
        {
            return;
        }

        aSegment.initBaseValues();

        var turntable = GameObject.Instantiate(AssetManager.Instance.trackTurntableGO, putMeshOnGO.transform);

        turntable.transform.SetPositionAndRotation(
            aSegment.getPivotPoint() + Vector3.up * aSegment.track.TrackedRide.meshGenerator.trackTurntableOffsetY(),
            Quaternion.LookRotation(aSegment.baseStartDirection));

        Transform turntableRotator = turntable.transform.Find("rotator");

        aSegment.turntableTransform = turntableRotator;
    }
}
