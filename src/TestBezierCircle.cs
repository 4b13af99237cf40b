/*
 * Builds a cubic Bézier from fixed test values in Start, then each frame draws it as 20 green
 * segments, with its two handles in yellow.
 */
using UnityEngine;

public class TestBezierCircle : MonoBehaviour
{
    public Vector3 p0 = Vector3.zero;
    public Vector3 p1 = Vector3.zero;
    public Vector3 p2 = Vector3.zero;
    public Vector3 p3 = Vector3.zero;

    private void Start()
    {
        var startDirection = Vector3.right;
        var endDirection = Vector3.right;
        var angle = 45f;
        var side = 1;
        
        // AS -> AE
        float theta = Mathf.Deg2Rad * 90f;

        var sign = Mathf.Sign(angle);
        
        var dist = 1.0f;
        // With radius 2.5, dist 1 and theta 90°, distanceFromCenter is √7.25 ≈ 2.69 and subAngle
        // is asin(1/2.69) ≈ 21.8°. Both directions are equal, so the dot test leaves it unchanged.
        var radius = 2.5f;
        // AO->SO∠ = 180° - ∠ AOO' - ∠ O'OS
        // ∠ AOO' = 90°
        // ∠ O'OS = ∠ AO'S° - ∠ AOO' right angle
        // ∠ O'OS = ∠ AO'S° - 90° = 180° - ∠AO'O - 90°
        // ∠AO'O = asin((dist/radius) * sin(90))
    
        // |BA| = sqrt(radius² + dist² - 2 * dist * radius * cos(theta))
        var distanceFromCenter = Mathf.Sqrt(radius * radius + dist * dist - 2 * dist * radius * Mathf.Cos(theta));
        // AO'B
        // A
        // |  \ hyp (dist)
        // |   \  B       
        // | O'  \    radius
        // | T    \  |
        //O-------S-E Origin
        //o->s° = asin((dist/hyp) * sin(angle))
        var subAngle = Mathf.Asin(dist * Mathf.Sin(theta) / distanceFromCenter) * Mathf.Rad2Deg;

        // Check where segment should start
        if (Vector3.Dot(startDirection, endDirection) < 0.8f)
        {
            // other direction
            subAngle = 45f - subAngle;
        }

        subAngle *= sign;

        var distanceBetweenSandE = dist + radius;
        // 4/3·tan(angle/4) is the usual handle length for a cubic Bézier approximating a circular
        // arc; for 45° it is about 0.265.
        var L = ((4 * (Mathf.Tan(angle * Mathf.Deg2Rad / 4))) / 3f);
        Debug.Log("L: " + L);
        
        this.p0 = Vector3.zero;
        // p1 lies 3.5 × 0.265 ≈ 0.93 along the start direction. p3 is the start direction turned
        // by subAngle and scaled to 2.69, giving (2.5, 0, -1). p2 steps back from p3 by the same
        // handle length along the start direction turned by angle.
        this.p1 = p0 + startDirection * distanceBetweenSandE * L * side;
        this.p3 = p0 + Quaternion.AngleAxis(subAngle, Vector3.up) * startDirection * distanceFromCenter * side;
        this.p2 = p3 - Quaternion.AngleAxis(angle, Vector3.up) * startDirection * distanceBetweenSandE * L * side;
    }

    private void Update()
    {
        Vector3 prevPosition = getPoint(0);
        float t = 20;
        for (int i = 1; i <= t; i++)
        {
            Vector3 nextPosition = getPoint(i / t);
            Debug.DrawLine(prevPosition, nextPosition, Color.green);

            prevPosition = nextPosition;
        }
        
        Debug.DrawLine(this.p0, this.p1, Color.yellow);
        Debug.DrawLine(this.p2, this.p3, Color.yellow);
    }

    public Vector3 getPoint(float t)
    {
        // Bernstein form of the cubic: t 0 gives p0 and t 1 gives p3.
        Vector3 pos = Mathf.Pow(1 - t, 3) * p0 + 3 * Mathf.Pow(1 - t, 2) * t * p1 + 3 * (1 - t) * Mathf.Pow(t, 2) * p2 + Mathf.Pow(t, 3) * p3;
        return pos;
    }
}
