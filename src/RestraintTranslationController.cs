/*
 * Animates restraints by moving them. Opened is the neutral local position and closed is neutral
 * plus closedTranslation. Transitions lerp over defaultTranslationTime from the positions
 * snapshotted when they begin.
 */
using UnityEngine;

public class RestraintTranslationController : RestraintController {
    public Vector3 closedTranslation;

    private Vector3[] startLocalPositions;
    private float remainingTranslationTime;

    protected override void Awake() {
        base.Awake();
        startLocalPositions = new Vector3[restraints.Length];
    }

    void updateStartLocalPositions() {
        for (int i = 0; i < restraints.Length; i++) {
            startLocalPositions[i] = restraints[i].transform.localPosition;
        }
    }

    protected override float startClosing() {
        // Recording the current positions lets a reversal start from mid-travel.
        updateStartLocalPositions();
        return remainingTranslationTime = defaultTranslationTime;
    }

    protected override float startOpening() {
        updateStartLocalPositions();
        return remainingTranslationTime = defaultTranslationTime;
    }

    protected override bool reachedClosedState() {
        return translateTo(closedTranslation);
    }

    protected override bool reachedOpenedState() {
        return translateTo(Vector3.zero);
    }

    /// <summary>
    /// The parameter is the target offset and shadows the field; opening passes zero. The base
    /// coroutine's per-frame check drives this method.
    /// </summary>
    bool translateTo(Vector3 closedTranslation) {
        remainingTranslationTime -= Time.deltaTime;
        // Example: after ticks totalling 0.45 of 0.9 seconds, position01 is 0.5; it clamps at 1
        // when time runs out, and the method then reports arrival.
        float position01 = 1f - Mathf.Clamp01(remainingTranslationTime / defaultTranslationTime);
        float sinerp = Mathfx.Sinerp(0f, 1f, position01);
        for (int i = 0; i < restraints.Length; i++) {
            restraints[i].transform.localPosition = Vector3.Lerp(startLocalPositions[i], restraints[i].neutralPosition + closedTranslation, sinerp);
        }
        return position01 >= 1f;
    }

    protected override void setToClosedPosition() {
        foreach (Restraint restraint in restraints) {
            Vector3 neutralToTargetPosition = closedTranslation;
            // Example: neutral (0, 1, 0) with closedTranslation (0, -0.2, 0) gives (0, 0.8, 0).
            restraint.transform.localPosition = restraint.neutralPosition + neutralToTargetPosition;
        }
    }

    protected override void setToOpenedPosition() {
        foreach (Restraint restraint in restraints) {
            Vector3 neutralToTargetPosition = Vector3.zero;
            restraint.transform.localPosition = restraint.neutralPosition + neutralToTargetPosition;
        }
    }
}
