/*
 * Aims two linked parts of a hydraulic piston at each other every frame by turning each about its
 * local X axis, and runs only while its renderer is visible.
 */
using UnityEngine;

public class HydraulicPiston : MonoBehaviour {
    public Transform partA;
    public int partAAngleOffset;
    public Transform partB;
    public int partBAngleOffset = 180;

    // Use this for initialization
    private void Start() {
        // Starts disabled; Unity re-enables it through OnBecameVisible once the renderer is seen.
        OnBecameInvisible();
    }

    // Update is called once per frame
    private void Update() {
        // Rotations are cleared first so the angles below are measured from the unrotated parts,
        // not from last frame's pose.
        partA.localRotation = Quaternion.identity;
        partB.localRotation = Quaternion.identity;

        Vector3 pointA = partA.InverseTransformPoint(partB.transform.position);
        // Example: B straight along A's local +Z gives 90 degrees, and B along +Y gives 0.
        float rangeA = 90 - Mathf.Atan2(pointA.y, pointA.z) * Mathf.Rad2Deg;

        partA.transform.localRotation = Quaternion.Euler(rangeA + partAAngleOffset, 0, 0);
        Vector3 pointB = partB.InverseTransformPoint(partA.transform.position);
        float rangeB = 90 - Mathf.Atan2(pointB.y, pointB.z) * Mathf.Rad2Deg;
        partB.transform.localRotation = Quaternion.Euler(rangeB + partBAngleOffset, 0, 0);
    }

    private void OnBecameVisible() {
        enabled = true;
    }

    private void OnBecameInvisible() {
        enabled = false;
    }
}
