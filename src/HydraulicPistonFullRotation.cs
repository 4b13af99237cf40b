/*
 * Each frame, points partA's up axis along the line from partA to partB and partB's along the
 * reverse, allowing full turns, and runs only while visible.
 */
using UnityEngine;

public class HydraulicPistonFullRotation : MonoBehaviour {
    public Transform partA;
    public int partADirection = 1;
    public Transform partB;
    public int partBDirection = -1;

    // Use this for initialization
    private void Start() {
        // Disabled until the renderer becomes visible.
        OnBecameInvisible();
    }

    // Update is called once per frame
    private void Update() {
        Vector3 direction = partB.transform.position - partA.transform.position;
        partA.transform.up = direction * partADirection;
        partB.transform.up = direction * partBDirection;
    }

    private void OnBecameVisible() {
        enabled = true;
    }

    private void OnBecameInvisible() {
        enabled = false;
    }
}
