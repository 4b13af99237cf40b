/*
 * Scrolls the renderer's main texture vertically at a rate tied to the assigned ride's lift speed,
 * and runs only while the renderer is visible. Initialize and setTrackedRide must both be called
 * before the first visible frame, because Update reads the material and the ride.
 */
using UnityEngine;

public class ChainLiftAnimator : MonoBehaviour {
    private Vector2 uvOffset = Vector2.zero;
    private const int frameCount = 3;

    private Material materialInstance;
    private TrackedRide trackedRide;
    private int texturePropertyID;

    public void Initialize() {
        materialInstance = GetComponent<Renderer>().material;
    }

    void Awake() {
        // Starts disabled, so Update runs only after OnBecameVisible.
        OnBecameInvisible();
        texturePropertyID = Shader.PropertyToID("_MainTex");
    }

    private void Update() {
        // Moves the offset downward by liftSpeed / 3 * 8 per second; for a liftSpeed of 3, the
        // offset drops by 8 each second.
        uvOffset.y += -trackedRide.liftSpeed / frameCount * 8 * Time.deltaTime;
        materialInstance.SetTextureOffset(texturePropertyID, uvOffset);
    }

    public void setTrackedRide(TrackedRide trackedRide) {
        this.trackedRide = trackedRide;
    }

    void OnBecameVisible() {
        enabled = true;
    }

    void OnBecameInvisible() {
        enabled = false;
    }
}
