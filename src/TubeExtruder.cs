/*
 * Extrudes a round tube with circleVertCount sides. Each extrude call adds one ring at
 * middlePoint, created by rotating the normal around the tangent and scaling it by radius, then
 * joins that ring to the previous one with two triangles per side. The ended flag separates tubes:
 * while it is set, the next extrude starts a new tube, optionally with a start cap, and does not
 * link back. end() adds the optional end cap from the last saved frame and sets ended again, so it
 * must be called before a new unconnected tube can begin.
 */
using UnityEngine;

/** Extrude points into rings. Closes the ends with a face, if closeEnds is set */
public class TubeExtruder : Extruder {
    public bool faceSmoothing = false;
    public bool closeEnds = false;

    private float radius = 0; // the tubes radius
    private int circleVertCount = 0; // the vertex count of each ring

    private bool ended = true;
    private Vector3 previousMiddlePoint;
    private Vector3 previousTangent;
    private Vector3 previousNormal;
    /// <summary>
    /// Grows by at least 1 on every extrude call.
    /// </summary>
    private int totalLength = 0;

    public TubeExtruder(float radius, int circleVertCount) {
        this.radius = radius;
        this.circleVertCount = circleVertCount;
    }

    public override void extrude (Vector3 middlePoint, Vector3 tangent, Vector3 normal) {
        // Three units per unit of distance, rounded and never below 1. For example, rings 0.5
        // apart give 1.5, which rounds to 2.
        int rangeUV = Mathf.RoundToInt((middlePoint-previousMiddlePoint).magnitude*3);
        if (rangeUV < 1) { rangeUV = 1; }
        this.totalLength += rangeUV;

        // Start cap
        if (ended && this.closeEnds) {
            for (int cc = 0; cc < circleVertCount; cc++) {
                // Steps backward around the tangent; with 6 sides, cc = 1 is at 300° and cc = 2 at
                // 240°.
                Vector3 normalOfOrigin = Quaternion.AngleAxis(360-((360f/circleVertCount)*cc), tangent)*normal;
                Vector3 point = middlePoint+normalOfOrigin*radius;
                vertices.Add(point);
                uv.Add(this.uvCoord);
                // Cap vertices are separate copies with normals facing back along the tangent, so
                // the cap is shaded flat while the ring beside it keeps its radial normals.
                normals.Add(-tangent);
            }

            // Linking the faces
            for (int cc = 0; cc < circleVertCount-1; cc++) {
                // Triangle fan anchored on the first cap vertex.
                indizes.Add(vertices.Count-circleVertCount);
                indizes.Add(vertices.Count-circleVertCount+cc);
                indizes.Add(vertices.Count-circleVertCount+cc+1);
            }
        }

        // Extrude to ring
        for (int cc = 0; cc < circleVertCount; cc++) {
            Vector3 normalOfOctagoneCorner = Quaternion.AngleAxis(360-((360f/circleVertCount)*cc), tangent)*normal;
            Vector3 point = middlePoint+normalOfOctagoneCorner*radius;
            vertices.Add(point);
            uv.Add(this.uvCoord);
            // Radial normals give the tube side smooth shading.
            normals.Add(normalOfOctagoneCorner);
        }

        // only if 2nd time mesh building. otherwise there is no ring for linking anyway.
        if (!ended && vertices.Count > circleVertCount) {
            // Linking the faces
            for (int cc = 0; cc < circleVertCount; cc+=1) {
                // The previous ring is the last circleVertCount vertices before the ring just
                // added; this holds because only the start cap, and never an earlier link, is
                // added ahead of the ring.
                int afterFirstVert = vertices.Count-2*circleVertCount;
                int afterSecondVert = vertices.Count-circleVertCount;
                indizes.Add(afterFirstVert+cc);
                indizes.Add(afterSecondVert+cc);
                // The modulo closes the tube: with 6 sides, cc = 5 links back to vertex 0.
                indizes.Add(afterFirstVert+((cc+1)%circleVertCount));

                indizes.Add(afterSecondVert+cc);
                indizes.Add(afterSecondVert+((cc+1)%circleVertCount));                
                indizes.Add(afterFirstVert+((cc+1)%circleVertCount));
            }
        }

        // Saving values for outer link
        this.previousMiddlePoint = middlePoint;
        this.previousTangent = tangent;
        // Saved so that end() can build the closing cap at the last ring's position and
        // orientation.
        this.previousNormal = normal;
        // Cleared so the next extrude links to this ring and adds no new start cap.
        this.ended = false;
    }

    public override void end() {
        // Calling end() again, or before any extrude, adds nothing.
        if (ended) { return; }

        // Adding end frontage
        if (this.closeEnds) {
            for (int cc = 0; cc < circleVertCount; cc++) {
                Vector3 normalOfOrigin = Quaternion.AngleAxis(360-((360f/circleVertCount)*cc), previousTangent)*previousNormal;
                Vector3 point = previousMiddlePoint+normalOfOrigin*radius;
                vertices.Add(point);
                uv.Add(this.uvCoord);
                // The end cap faces forward along the tangent, the opposite of the start cap.
                normals.Add(previousTangent);
            }

            // Linking the faces
            for (int cc = 0; cc < circleVertCount-1; cc++) {
                // Winding is reversed from the start cap so that both caps face outward.
                indizes.Add(vertices.Count-circleVertCount+cc+1);
                indizes.Add(vertices.Count-circleVertCount+cc);
                indizes.Add(vertices.Count-circleVertCount);
            }
        }

        this.ended = true;
    }
}
