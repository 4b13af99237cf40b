/*
 * Builds a rectangular tube mesh by sweeping a width-by-height cross-section along a path. Each
 * extrude call adds one ring of vertices, one pair per enabled side, and stitches it to the
 * previous ring. end finishes the strip. The ended flag separates strips: the first extrude after
 * end, or after construction, starts a fresh strip, resets the running length used for V texture
 * coordinates and, with closeEnds, adds a start cap, while end adds the matching end cap. Geometry
 * goes into the vertices, normals, uv and indizes lists inherited from Extruder.
 */
using UnityEngine;

public class BoxExtruder : Extruder
{
    public float width { get; private set;}
    public float height { get; private set; }

    public bool closeEnds;
    public bool closeTop = true;
    public bool closeRight = true;
    public bool closeBottom = true;
    public bool closeLeft = true;

    /// <summary>
    /// Position, tangent and normal of the latest ring; end uses them to place the closing cap.
    /// </summary>
    private Vector3 lastMiddlePoint;
    private Vector3 lastTangent;
    private Vector3 lastNormal;
    /// <summary>
    /// Distance travelled along the current strip, feeding the V coordinate in addVerts.
    /// </summary>
    private float totalLength;

    private int extrusions = 0;

    /// <summary>
    /// Starts true so the first extrude opens a new strip with no triangles back to an earlier
    /// ring.
    /// </summary>
    private bool ended = true;

    private float uvLeft;
    private float uvRight;
    private float uvRepeatDistance;
    private float uvRepeatCount;

    public BoxExtruder(float width, float height)
    {
        setWidth(width);
        setHeight(height);
    }

    public void setWidth(float width)
    {
        this.width = width;
    }

    public void setHeight(float height)
    {
        this.height = height;
    }

    public BoxExtruder()
    {
    }

    /// <summary>
    /// With uvRepeatDistance above zero, side vertices get U values uvLeft and uvRight and a V that
    /// grows with strip length; otherwise they all use uvCoord.
    /// </summary>
    public void setUVRange(float uvLeft, float uvRight, float uvRepeatDistance, float uvRepeatCount)
    {
        this.uvLeft = uvLeft;
        this.uvRight = uvRight;
        this.uvRepeatDistance = uvRepeatDistance;
        this.uvRepeatCount = uvRepeatCount;
    }

    public override void extrude(Vector3 middlePoint, Vector3 tangent, Vector3 normal)
    {
        extrude(middlePoint, tangent, normal, width, height);
    }

    public void extrude(Vector3 middlePoint, Vector3 tangent, Vector3 normal, float width, float height)
    {
        // Length is added before the reset below, so on the first ring of a new strip the added
        // distance is discarded and the strip starts at 0.
        if (extrusions > 0)
        {
            totalLength += (middlePoint - lastMiddlePoint).magnitude;
        }

        if (ended)
        {
            totalLength = 0;
            extrusions = 0;
        }

        // right is normal × tangent; the four corners sit half the width along right and half the
        // height along normal from middlePoint.
        Vector3 right = Vector3.Cross(normal, tangent).normalized;

        Vector3 rightMiddle = middlePoint + right * width / 2f;
        Vector3 leftMiddle = middlePoint - right * width / 2f;

        Vector3 rmBottom = rightMiddle - normal * height / 2f;
        Vector3 lmBottom = leftMiddle - normal * height / 2f;

        Vector3 lmTop = leftMiddle + normal * height / 2f;
        Vector3 rmTop = rightMiddle + normal * height / 2f;

        // Start cap: a quad facing back along the path, made of two triangles over its four new
        // vertices.
        if (ended && closeEnds)
        {
            vertices.Add(rmBottom);
            vertices.Add(lmBottom);
            vertices.Add(lmTop);
            vertices.Add(rmTop);
            normals.Add(-tangent);
            normals.Add(-tangent);
            normals.Add(-tangent);
            normals.Add(-tangent);
            uv.Add(uvCoord);
            uv.Add(uvCoord);
            uv.Add(uvCoord);
            uv.Add(uvCoord);

            //triangles

            indizes.Add(vertices.Count - 4);
            indizes.Add(vertices.Count - 2);
            indizes.Add(vertices.Count - 1);

            indizes.Add(vertices.Count - 4);
            indizes.Add(vertices.Count - 3);
            indizes.Add(vertices.Count - 2);
        }

        // Each enabled side adds its two corners through addVerts, which also links them to the
        // same side of the previous ring, then two normals perpendicular to that edge and to the
        // tangent.
        if (closeTop)
        {
            addVerts(rmBottom, lmBottom);
            //edgeDown
            Vector3 rotatedNormal = -Vector3.Cross(lmBottom - rmBottom, tangent).normalized;
            normals.Add(rotatedNormal);
            normals.Add(rotatedNormal);
        }

        if (closeRight)
        {
            addVerts(lmBottom, lmTop);
            //edgeLeft
            Vector3 rotatedNormal = Vector3.Cross(lmBottom - lmTop, tangent).normalized;
            normals.Add(rotatedNormal);
            normals.Add(rotatedNormal);
        }

        if (closeBottom)
        {
            addVerts(lmTop, rmTop);
            //edgeUp
            Vector3 rotatedNormal = Vector3.Cross(lmBottom - rmBottom, tangent).normalized;
            normals.Add(rotatedNormal);
            normals.Add(rotatedNormal);
        }

        if (closeLeft)
        {
            addVerts(rmTop, rmBottom);
            //edgeRight
            Vector3 rotatedNormal = -Vector3.Cross(lmBottom - lmTop, tangent).normalized;
            normals.Add(rotatedNormal);
            normals.Add(rotatedNormal);
        }

        extrusions++;

        lastMiddlePoint = middlePoint;
        lastTangent = tangent;
        lastNormal = normal;
        ended = false;
    }

    private void addVerts(Vector3 v0, Vector3 v1)
    {
        // Vertices per ring; the same side of the previous ring lies exactly this many entries
        // back, so the close flags must stay unchanged while a strip is built.
        var vertOffset = getVertCount();

        vertices.Add(v0);
        vertices.Add(v1);

        if(uvRepeatDistance > 0)
        {
            // V rises with strip length, scaled by a whole number; e.g. distance 2 and count 1.5
            // give round(3) = 3, so after 1 unit of length V is 0.5 × 3 = 1.5.
            float v = (totalLength / uvRepeatDistance) * Mathf.RoundToInt(uvRepeatDistance * uvRepeatCount);
            uv.Add(new Vector2(uvLeft, v));
            uv.Add(new Vector2(uvRight, v));
        }
        else
        {
            uv.Add(uvCoord);
            uv.Add(uvCoord);
        }

        // Two triangles join this side's edge to the same edge one ring back; e.g. with all four
        // sides (offset 8) and the first ring at indices 0–7, the second ring's first pair makes
        // Count 10, giving triangles (0,8,1) and (8,9,1).
        if (!ended)
        {
            //previous quad
            indizes.Add(vertices.Count - vertOffset - 2);
            //first triangle
            indizes.Add(vertices.Count - 2);
            indizes.Add(vertices.Count - vertOffset - 2 + 1);
            //second triangle
            indizes.Add(vertices.Count - 2);
            indizes.Add(vertices.Count - 2 + 1);
            indizes.Add(vertices.Count - vertOffset - 2 + 1);
        }
    }

    private int getVertCount()
    {
        int count = 0;
        if (closeTop)
        {
            count += 2;
        }
        if(closeRight)
        {
            count += 2;
        }
        if (closeBottom)
        {
            count += 2;
        }
        if (closeLeft)
        {
            count += 2;
        }

        return count;
    }

    /// <summary>
    /// Repeated calls do nothing until another extrude opens a strip.
    /// </summary>
    public override void end()
    {
        if (ended)
        {
            return;
        }

        // The end cap uses the width and height properties at the last ring, faces along the last
        // tangent and has its winding reversed from the start cap.
        if (closeEnds)
        {
            Vector3 right = Vector3.Cross(lastNormal, lastTangent).normalized;

            Vector3 rightMiddle = lastMiddlePoint + right * width / 2f;
            Vector3 leftMiddle = lastMiddlePoint - right * width / 2f;

            Vector3 rmBottom = rightMiddle - lastNormal * height / 2f;
            Vector3 lmBottom = leftMiddle - lastNormal * height / 2f;

            Vector3 lmTop = leftMiddle + lastNormal * height / 2f;
            Vector3 rmTop = rightMiddle + lastNormal * height / 2f;

            vertices.Add(rmBottom);
            vertices.Add(lmBottom);
            vertices.Add(lmTop);
            vertices.Add(rmTop);
            normals.Add(lastTangent);
            normals.Add(lastTangent);
            normals.Add(lastTangent);
            normals.Add(lastTangent);
            uv.Add(uvCoord);
            uv.Add(uvCoord);
            uv.Add(uvCoord);
            uv.Add(uvCoord);

            //triangles
            indizes.Add(vertices.Count - 4);
            indizes.Add(vertices.Count - 1);
            indizes.Add(vertices.Count - 2);

            indizes.Add(vertices.Count - 4);
            indizes.Add(vertices.Count - 2);
            indizes.Add(vertices.Count - 3);
        }
        ended = true;
    }
}
