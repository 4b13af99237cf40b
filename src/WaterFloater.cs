using UnityEngine;

public class WaterFloater : MonoBehaviour {
    public bool sway;

    [OnlyVisibleIf("sway", true)]
    public float width, length;
    private Vector3 position;
    private SerializedMonoBehaviour smb;
    private LandPatch landPatch;

    /// <summary>
    /// Floaters and their direct children are moved to layer 29. Grandchildren keep their own
    /// layer.
    /// </summary>
    private void Awake() {
        gameObject.layer = 29;

        foreach (Transform t in transform) {
            t.gameObject.layer = 29;
        }
    }

    private void Start() {
        smb = GetComponentInParent<SerializedMonoBehaviour>();
        landPatch = GameController.Instance.park.getTerrain(transform.position);

        if (landPatch == null || (smb != null && smb.isPreview)) {
            // Destroy ourselves if we're not on a land patch, or if we're a blueprint preview. We don't want
            // the ObjectScaler preview made from a blueprint to be floating in the air...
            Destroy(this);
            return;
        }

        // Starts disabled; OnBecameVisible turns Update back on. This keeps off-screen floaters
        // from updating every frame.
        OnBecameInvisible();
    }

    private void Update() {
        updateOffset();
    }

    private void updateOffset() {
        if (smb != null && smb.isPreview) {
            // It might be possible the landPatch is null here when 'smb.isPreview' is true.
            // There is no bounds checking because of blueprints, since they may be connected to a very large set of land patches
            // that won't exist in the park.
            // This can happen when using the ObjectScaler which generates a blueprint preview inside.
            landPatch = GameController.Instance.park.getTerrain(transform.position);
        }

        position = transform.position;
        // landPatch is not null-checked here. Start has already destroyed any floater that has no
        // tile.
        position.y = landPatch.WaterHeight + Utility.getWaveOffset(position) + 0.0001f; // 0.0001f to avoid z-fighting
        transform.position = position;

        // Samples the wave at three corners of the width-by-length footprint. The plane through
        // those points sets the tilt, and the front-minus-back edge sets the heading.
        if (sway) {
            Vector3 ballpos1 = transform.TransformPoint(Vector3.forward * (length / 2) -
                                                        Vector3.right * (width / 2));
            ballpos1.y = landPatch.WaterHeight + Utility.getWaveOffset(ballpos1);
            Vector3 ballpos2 = transform.TransformPoint(Vector3.forward * (length / 2) +
                                                        Vector3.right * (width / 2));
            ballpos2.y = landPatch.WaterHeight + Utility.getWaveOffset(ballpos2);
            Vector3 ballpos3 = transform.TransformPoint(-Vector3.forward * (length / 2) -
                                                        Vector3.right * (width / 2));
            ballpos3.y = landPatch.WaterHeight + Utility.getWaveOffset(ballpos3);

            Vector3 up = Vector3.Cross(ballpos2 - ballpos1, ballpos3 - ballpos1);
            transform.rotation = Quaternion.LookRotation(ballpos1 - ballpos3, up);
        }
    }

    private void OnBecameVisible() {
        // Skipped until Start has found a tile.
        if (landPatch == null) return;

        enabled = true;
        updateOffset(); // Update the offset while transitioning from invisible to visible
    }

    private void OnBecameInvisible() {
        enabled = false;
    }
}
