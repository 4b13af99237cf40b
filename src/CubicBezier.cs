/*
 * Holds the four serialized control points of a cubic Bezier and evaluates positions and unit
 * tangents from them. inverseTransform converts the points into a transform's local space.
 */
using UnityEngine;

public class CubicBezier : SerializedRawObject {
    [Serialized]
    public Vector3 p0;
    [Serialized]
    public Vector3 p1;
    [Serialized]
    public Vector3 p2;
    [Serialized]
    public Vector3 p3;

    public void drawDebug(Transform transform) {
        // Draws both handle lines in world space.
        Debug.DrawLine(transform.TransformPoint(p0), transform.TransformPoint(p1), Color.cyan);
        Debug.DrawLine(transform.TransformPoint(p2), transform.TransformPoint(p3), Color.yellow);
    }

    public override string ToString() {
        return string.Format("[CubicBezier] " + p0.ToString("R") + " / " + p1.ToString("R") + " / " + p2.ToString("R") + " / " + p3.ToString("R"));
    }

    public Vector3 getPoint(float t) {
        float inverseT = 1f - t;
        float inverseTSquared = inverseT * inverseT;
        float tSquared = t * t;
        // Bernstein form: t = 0 returns p0 and t = 1 returns p3.
        return inverseTSquared * inverseT * p0 + 3f * inverseTSquared * t * p1 + 3f * inverseT * tSquared * p2 + tSquared * t * p3;
    }

    public Vector3 getTangentPoint(float t) {
        Vector3 firstDelta = p1 - p0;
        Vector3 secondDelta = p2 - p1;
        Vector3 thirdDelta = p3 - p2;
        float inverseT = 1f - t;
        // Normalized derivative 3(1-t)²(p1-p0) + 6(1-t)t(p2-p1) + 3t²(p3-p2); coinciding points
        // yield a zero vector.
        return (inverseT * inverseT * 3f * firstDelta + 2f * inverseT * t * 3f * secondDelta + t * t * 3f * thirdDelta).normalized;
    }

    public void inverseTransform(Transform transform) {
        // Four identical points trigger a warning, but the transform still runs.
        if (p0 == p1 && p0 == p2 && p0 == p3) {
            Debug.LogWarning("The control points on this curve appear to have not been set.");
        }

        p0 = transform.InverseTransformPoint(p0);
        p1 = transform.InverseTransformPoint(p1);
        p2 = transform.InverseTransformPoint(p2);
        p3 = transform.InverseTransformPoint(p3);
    }
}
