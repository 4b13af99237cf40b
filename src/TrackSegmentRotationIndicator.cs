/*
 * Copies a segment's car rotation angle into the indicator object's local Y rotation, keeping its
 * X and Z angles.
 */
using UnityEngine;

public class TrackSegmentRotationIndicator : MonoBehaviour
{
    public Transform rotationIndicationObject;

    public void setTrackSegment(TrackSegment4 trackSegment)
    {
        Vector3 eulerAngles = rotationIndicationObject.localEulerAngles;
        eulerAngles.y = trackSegment.specialValueCarRotationAngle;
        rotationIndicationObject.localEulerAngles = eulerAngles;
    }
}
