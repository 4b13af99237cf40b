/*
 * Places the seesaw tilt-support prefab on a Seesaw segment at its pivot, raised by the ride's
 * seesaw offset and facing the base start direction, then hands the support's tilt arm transform
 * to the segment. Any other segment type is ignored.
 */
using UnityEngine;

public class SeesawMeshGenerator
{
    public void addToSegment(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        Seesaw seesaw = trackSegment as Seesaw;
        if (seesaw == null) return;

        seesaw.initBaseValues();

        TiltSupport tiltSupport = Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.trackSeesawGO, putMeshOnGO.transform);
        tiltSupport.transform.SetPositionAndRotation(seesaw.getPivotPoint() + Vector3.up * seesaw.track.TrackedRide.meshGenerator.trackSeesawOffsetY(),
            Quaternion.LookRotation(seesaw.baseStartDirection));
        Transform pivotPoint = tiltSupport.transform.Find("tilt_arm");
        // Moves the support by the arm's offset from its root, so the tilt_arm child lands on the
        // placed pivot point.
        tiltSupport.transform.position -= pivotPoint.position - tiltSupport.transform.position;
        tiltSupport.setSize(trackSegment.getLength());

        seesaw.tiltArmTransform = pivotPoint;
    }
}
