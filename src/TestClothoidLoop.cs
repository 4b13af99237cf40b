/*
 * Draws test track shapes as chains of cubic Bézier curves every frame, in edit mode as well as in
 * play mode. Update builds a double loop from segments made by getQuarterCircle, moves their
 * endpoints and handles, and passes the list to draw. drawAngledLoop does the same with arcs from
 * getAnyCircle. Bezier holds the four control points and evaluates the curve, and draw samples it
 * and joins the samples with debug lines. Those lines last one frame, so the whole picture is
 * rebuilt on each Update.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class TestClothoidLoop : MonoBehaviour
{
    void Update()
    {
        List<Bezier> segments = new List<Bezier>();
        
        Bezier seg = new Bezier();
        seg.p0 = new Vector3(-2, 0, 0);
        seg.p3 = seg.p0 + Vector3.right * 1 + Vector3.forward * 1;
        seg.p1 = seg.p0 + new Vector3(1, 1, 0) * 8 * 1;
        seg.p2 = seg.p3 - new Vector3(1, 1, 0) * 8 *1;
        seg.p2.y = seg.p1.y;
        segments.Add(seg);
        
        segments = new List<Bezier>();

        float size = 6;
        seg = getQuarterCircle(size, new Vector3(2, 0, 0), Vector3.right, Vector3.up);
        segments.Add(seg);

        seg = getQuarterCircle(size / 2, seg.p3, Vector3.up, Vector3.left);
        segments.Add(seg);
        
        seg = getQuarterCircle(size / 2, seg.p3, Vector3.left, Vector3.down);
        segments.Add(seg);
        
        seg = getQuarterCircle(size, seg.p3, Vector3.down, Vector3.right);
        segments.Add(seg);
        
        
        //
        // DoubleLoop njumm loop
        //
        float start = 1.05f;
        float top = 1.2f;
        float scaleCorrection = 1.41f;
        
        // With size 6 this gives 6 × 1.41 = 8.46. Below, the forward shift size·(start−1) is then
        // 0.423 and the drop size·(top−1) is 1.692. The sideways shift is 1.41/4 = 0.3525 for an
        // end point and 1.41/8 = 0.17625 for its handle.
        size *= scaleCorrection;

        Vector3 forwardDir = new Vector3(1, 0, 0).normalized;
        Vector3 right = Vector3.Cross(Vector3.up, forwardDir).normalized;
        
        segments = new List<Bezier>();
        seg = getQuarterCircle(size + 0.5f, new Vector3(size*2, 0, 0), forwardDir, Vector3.up);
        // The end point and its inner handle move by the same forward and downward amounts, which
        // keeps the end tangent's direction within the loop plane. The handle's smaller sideways
        // shift tilts that tangent slightly to the side.
        seg.p3 -= forwardDir * size * (start - 1);
        seg.p2 -= forwardDir * size * (start - 1);
        seg.p3 -= Vector3.up * size * (top - 1);
        seg.p2 -= Vector3.up * size * (top- 1);
        seg.p3 += right * scaleCorrection / 2 / 2;
        seg.p2 += right * scaleCorrection / 2 / 4;
        segments.Add(seg);

        Bezier seg2 = getQuarterCircle(size / 2, seg.p3, Vector3.up, -forwardDir);
        seg2.p3 += forwardDir * size * (start - 1);
        seg2.p2 += forwardDir * size * (start - 1);
        seg2.p3 += right * scaleCorrection / 2 / 2;
        seg2.p2 += right * scaleCorrection / 2 / 4;
        // The first handle is rebuilt along the previous segment's end tangent, seg.p2 to seg.p3,
        // keeping its original length, so the two curves meet without a kink.
        seg2.p1 = seg2.p0 + (seg.p3 - seg.p2).normalized * (seg2.p1 - seg2.p0).magnitude;
        segments.Add(seg2);
        
        // The second half mirrors the first: it starts size + 1 further along forwardDir and
        // scaleCorrection to the side, runs against forwardDir, and applies every offset with the
        // opposite sign.
        Bezier seg3 = getQuarterCircle(size + 0.5f, seg.p0 + forwardDir * (size+1) + right * scaleCorrection, -forwardDir, Vector3.up);
        seg3.p3 += forwardDir * size * (start - 1);
        seg3.p2 += forwardDir * size * (start - 1);
        seg3.p3 -= Vector3.up * size * (top - 1);
        seg3.p2 -= Vector3.up * size * (top- 1);
        seg3.p3 -= right * scaleCorrection / 2 / 2;
        seg3.p2 -= right * scaleCorrection / 2 / 4;

        Bezier seg4 = getQuarterCircle(size / 2, seg3.p3, Vector3.up, forwardDir);
        seg4.p3 -= forwardDir * size * (start - 1);
        seg4.p2 -= forwardDir * size * (start - 1);
        seg4.p3 -= right * scaleCorrection / 2 / 2;
        seg4.p2 -= right * scaleCorrection / 2 / 4;
        seg4.p1 = seg4.p0 + (seg3.p3 - seg3.p2).normalized * (seg4.p1 - seg4.p0).magnitude;
        
        //swap
        Vector3 tmp = seg3.p3;
        Vector3 prev = seg3.p2;
        seg3.p3 = seg3.p0;
        seg3.p2 = seg3.p1;
        seg3.p0 = tmp;
        seg3.p1 = prev;
        tmp = seg4.p3;
        prev = seg4.p2;
        seg4.p3 = seg4.p0;
        seg4.p2 = seg4.p1;
        seg4.p0 = tmp;
        seg4.p1 = prev;
        
        segments.Add(seg4);
        segments.Add(seg3);

        draw(segments);
        
        drawAngledLoop();
    }

    private void drawAngledLoop()
    {
        float offset = 1f;
        float radius = 6;
        
        List<Bezier> segments = new List<Bezier>();

        Vector3 forwardDir = new Vector3(1, 0, 0).normalized;
        Vector3 right = Vector3.Cross(Vector3.up, forwardDir).normalized;
        
        float angle = 45;
        var seg = getAnyCircle(radius, angle, new Vector3(radius*2, 0, 0), new Vector3(1, 1, 0).normalized, Vector3.up);
        segments.Add(seg);

        
        Bezier seg2 = getQuarterCircle(radius / 2, seg.p3, Vector3.up, -forwardDir);
        segments.Add(seg2);

        Bezier seg3 = getAnyCircle(radius, 45, seg.p0 + forwardDir * radius + right * offset, new Vector3(1, -1, 0).normalized, Vector3.up);

        Bezier seg4 = getQuarterCircle(radius/ 2, seg3.p3, Vector3.up, forwardDir);
        
        //swap
        Vector3 tmp = seg3.p3;
        Vector3 prev = seg3.p2;
        seg3.p3 = seg3.p0;
        seg3.p2 = seg3.p1;
        seg3.p0 = tmp;
        seg3.p1 = prev;
        tmp = seg4.p3;
        prev = seg4.p2;
        seg4.p3 = seg4.p0;
        seg4.p2 = seg4.p1;
        seg4.p0 = tmp;
        seg4.p1 = prev;
        
        segments.Add(seg4);
        segments.Add(seg3);

        draw(segments);
    }

    /// <summary>
    /// The corner sits at start + direction·size and the end at corner + up·size. Both handles lie
    /// on the legs toward the corner at 0.55191505 of their length, the usual factor for
    /// approximating a quarter circle with one cubic. Example: size 6, start (2,0,0), direction
    /// right, up up gives p1 (5.31,0,0), corner (8,0,0), p2 (8,2.69,0) and p3 (8,6,0).
    /// </summary>
    Bezier getQuarterCircle(float size, Vector3 start, Vector3 direction, Vector3 up)
    {
        var seg = new Bezier();
        seg.p0 = start;
        Vector3 circleEnd = seg.p0 + direction*size;
        seg.p1 = seg.p0 + (circleEnd - seg.p0) * 0.55191505f;
        seg.p3 = circleEnd + up * size;
        seg.p2 = seg.p3 - (seg.p3 - circleEnd) * 0.55191505f;
        
        return seg;
    }
    
    /// <summary>
    /// Builds an arc that turns by angle degrees, with the sign of angle also setting the sign of
    /// lowerAngle. The end lies at distance c from start, rotated by lowerAngle about right. Each
    /// handle is (rad1 + rad2)·len long, and the end handle is rotated by the full angle. Because
    /// the cos 90° term is zero, c is the hypotenuse of rad1 and rad2, and lowerAngle is
    /// asin(rad1/c). Example: size 6 and angle 45 give rad1 2, rad2 5, c ≈ 5.385, lowerAngle ≈
    /// 21.8°, len = 4/3·tan(11.25°) ≈ 0.265 and handles ≈ 1.86.
    /// </summary>
    Bezier getAnyCircle(float size, float angle, Vector3 start, Vector3 direction, Vector3 up)
    {
        var seg = new Bezier();

        float circleAngle = angle / 2;
        Vector3 circleDir = direction;
        var rotSign = Mathf.Sign(angle);
        float rad1 = 1 * size / 3f;
        float rad2 = 2.5f * size / 3f;
        float c = Mathf.Sqrt(rad2*rad2 + rad1*rad1 - 2*rad1*rad2*Mathf.Cos(90*Mathf.Deg2Rad));
        float lowerAngle = Mathf.Asin(rad1 * Mathf.Sin(90 * Mathf.Deg2Rad) / c) * Mathf.Rad2Deg;
        lowerAngle *= rotSign;
        float circleEnd = rad1 + rad2;
        float len = 4 * Mathf.Tan(Mathf.Abs(angle) * Mathf.Deg2Rad / 4) / 3;
        Vector3 right = Vector3.Cross(direction, up);
        seg.p0 = start;
        seg.p1 = seg.p0 + circleDir * circleEnd * len;
        seg.p3 = seg.p0 + Quaternion.AngleAxis(lowerAngle, right) * circleDir * c;
        seg.p2 = seg.p3 - Quaternion.AngleAxis(angle, right) * circleDir * circleEnd * len;
        
        return seg;
    }

    /// <summary>
    /// Needs at least one segment, since the first sample line starts at the first segment's p0.
    /// Each segment takes the color at its position in the list, and grey lines show its two
    /// handles. lastPoint carries over between segments, so any gap between one segment's end and
    /// the next one's start is also drawn as a line.
    /// </summary>
    void draw(List<Bezier> bezierSegments)
    {
        Color[] colors = { Color.red, Color.yellow, Color.blue, Color.red };
        int colorIndex = 0;
        Vector3 lastPoint = bezierSegments[0].p0;
        foreach (Bezier segment in bezierSegments)
        {
            Debug.DrawLine(segment.p0, segment.p1, Color.gray);
            Debug.DrawLine(segment.p2, segment.p3, Color.gray);

            float t = 0;
            while (t < 1)
            {
                // Steps of 0.005 give 200 lines per segment. The clamp keeps the last sample at t
                // = 1 instead of letting accumulated rounding carry it past the curve's end.
                t += 0.005f;
                t = Mathf.Min(t, 1);
                Vector3 p = segment.getPoint(t);
                Debug.DrawLine(lastPoint, p, colors[colorIndex]);
                lastPoint = p;
            }

            colorIndex++;
        }
    }
}

class Bezier
{
    public Vector3 p0 = Vector3.zero, p1 = Vector3.zero, p2 = Vector3.zero, p3 = Vector3.zero;
    
    /// <summary>
    /// Evaluates the cubic in Bernstein form with u = 1 − t; at t = 0.5 the weights are 0.125,
    /// 0.375, 0.375 and 0.125.
    /// </summary>
    public Vector3 getPoint(float t)
    {
        float u = 1 - t;
        return (u * u * u * p0) + (3 * u * u * t * p1) + (3 * u * t * t * p2) + (t * t * t * p3);

    }
}
