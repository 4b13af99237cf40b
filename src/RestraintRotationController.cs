/*
 * Animates restraints by rotation. Each end pose is the neutral rotation times an Euler offset
 * given in degrees. Transitions slerp over defaultTranslationTime from a snapshot taken when they
 * start to that pose. The pose chosen by startClosed counts as the neutral one, so its angles are
 * forced to zero.
 */
using Unity.Mathematics;
using UnityEngine;

public class RestraintRotationController : RestraintController {
    public bool startClosed;
    [OnlyVisibleIf("startClosed", false)] public Vector3 closedAngles;
    [OnlyVisibleIf("startClosed", true)] public Vector3 openAngles;

    private Quaternion[] startLocalRotations;
    private float remainingTranslationTime;

    protected override void Awake() {
        base.Awake();
        // With startClosed set, the neutral pose is the closed one and the restraints snap to it;
        // otherwise the neutral pose is the opened one.
        if (startClosed) {
            closedAngles = Vector3.zero;
            setToClosedPosition();
        } else {
            openAngles = Vector3.zero;
        }
        // Allocated after base.Awake, which fills restraints.
        startLocalRotations = new Quaternion[restraints.Length];
    }

    void updateStartLocalRotations() {
        for (int i = 0; i < restraints.Length; i++) {
            startLocalRotations[i] = restraints[i].transform.localRotation;
        }
    }

    protected override float startClosing() {
        // Snapshotting the current rotations lets a reversed transition continue smoothly from
        // mid-swing.
        updateStartLocalRotations();
        return remainingTranslationTime = defaultTranslationTime;
    }

    protected override float startOpening() {
        updateStartLocalRotations();
        return remainingTranslationTime = defaultTranslationTime;
    }

    protected override bool reachedClosedState() {
        return rotateTo(closedAngles);
    }

    protected override bool reachedOpenedState() {
        return rotateTo(openAngles);
    }

    bool rotateTo(Vector3 rotateToAngles) {
        remainingTranslationTime -= Time.deltaTime;
        // Example: 0.9 remaining minus a 0.3 tick leaves 0.6, giving 1 - 0.667 = 0.333. The clamp
        // holds the value at 1 once time goes negative, and that is when this returns true.
        float position01 = 1f - Mathf.Clamp01(remainingTranslationTime / defaultTranslationTime);
        float sinerp = Mathfx.Sinerp(0f, 1f, position01);

        // Unity.Mathematics quaternion.Euler takes radians, hence the conversion.
        Quaternion neutralToTargetRotation = quaternion.Euler(rotateToAngles * Mathf.Deg2Rad);

        for (int i = 0; i < restraints.Length; i++) {
            restraints[i].transform.localRotation = Quaternion.Slerp(startLocalRotations[i], restraints[i].neutralRotation * neutralToTargetRotation, sinerp);
        }

        return position01 >= 1f;
    }

    protected override void setToClosedPosition() {
        foreach (Restraint restraint in restraints) {
            Quaternion neutralToTargetRotation = quaternion.Euler(closedAngles * Mathf.Deg2Rad);
            restraint.transform.localRotation = restraint.neutralRotation * neutralToTargetRotation;
        }
    }

    protected override void setToOpenedPosition() {
        foreach (Restraint restraint in restraints) {
            Quaternion neutralToTargetRotation = quaternion.Euler(openAngles * Mathf.Deg2Rad);
            restraint.transform.localRotation = restraint.neutralRotation * neutralToTargetRotation;
        }
    }
}
