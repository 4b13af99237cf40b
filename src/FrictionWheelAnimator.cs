/*
 * Spins its transform around a configured axis at 200 degrees per second times direction, and
 * setReverse negates the spin. Awake disables it, so it spins only while the renderer is visible.
 */
using UnityEngine;

public class FrictionWheelAnimator : MonoBehaviour {
    [SerializeField]
    private Vector3 rotationAxis = Vector3.up;
    [SerializeField]
    private int direction;
    private bool isReversed;
 
    void Awake() {
        OnBecameInvisible();
    }

    public void setReverse(bool reverse) {
        isReversed = reverse;
    }

    // Update is called once per frame
    void Update() {
        // If direction is left at 0, the wheel does not turn.
        transform.Rotate(rotationAxis * (Time.deltaTime * 200f * direction * ((isReversed) ? -1 : 1)));
    }

    void OnBecameVisible() {
        enabled = true;
    }

    void OnBecameInvisible() {
        enabled = false;
    }
}
