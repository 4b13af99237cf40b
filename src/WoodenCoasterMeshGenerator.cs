/*
 * Builds the meshes for one wooden coaster segment: two side beams and a collision strip on every
 * segment, plus level walkways with handrails, crossbeams and handrail posts. The walkways,
 * handrails and posts are skipped on a Station. prepare creates the extruders and assigns two
 * materials. sampleAt then adds one cross-section per sample, and afterExtrusion walks the segment
 * again at crossBeamSpacing to build crossbeams and, on every third one, a pair of posts. The
 * sampler field holds the frame at one t and is overwritten by sampleAt, afterExtrusion and
 * getRailEdge, each of which resamples before reading it. The walkway width is solved per sample
 * so the layout spans totalTrackWidth horizontally.
 */
using UnityEngine;

/// <summary>
/// Mesh Generator for wooden coasters
/// </summary>
public class WoodenCoasterMeshGenerator : MeshGenerator {
    /// <summary>
    /// Second renderer material, placed after material.
    /// </summary>
    public Material beamMaterial;
    /// <summary>
    /// The walkway boxes are created without a size; their width and height are passed with each
    /// sample in sampleAt.
    /// </summary>
    BoxExtruder leftBeamExtruder, rightBeamExtruder, leftWalkwayExtruder, rightWalkwayExtruder,
    leftHandrailExtruder, rightHandrailExtruder, handrailSupportExtruder, handrailSupportConnectorExtruder, crossBeamExtruder;

    PlaneExtruder collisionMeshExtruder;

    private const float sideBeamWidth = 0.05701f;
    private const float sideBeamHeight = 0.04032f;
    private const float walkwayHeight = 0.02781f;
    private const float walkwayDistance = 0.08f;
    private const float handrailHeight = 0.01859f;
    private const float handrailWidth = 0.07f;
    private const float handrailVerticalBeamWidth = 0.05f;
    private const float crossBeamWidth = 0.0401f;
    private const float crossBeamHeight = 0.06483f;
    /// <summary>
    /// Raises the handrails from their base. Because the crossBeamHeight drop is applied first,
    /// each handrail ends up 0.3 - 0.06483 = 0.23517 above the track edge, the same height the
    /// posts in afterExtrusion reach.
    /// </summary>
    private const float handrailOffsetY = 0.3f;
    private const float buildVolumeHeight = 0.7f;
    /// <summary>
    /// Horizontal span that the sampler solves the walkway width against. It is also returned as
    /// the rail width and tunnel height, and it sets the build-volume width.
    /// </summary>
    private const float totalTrackWidth = 0.9f;

    protected override void Initialize() {
        base.Initialize();
        // Distance between the side beam centers.
        trackWidth = 0.33523f;
    }

    public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
        base.prepare(trackSegment, putMeshOnGO);
        // One crossbeam per sixth of a unit; afterExtrusion rounds the count so the beams fit the
        // segment evenly.
        crossBeamSpacing = 0.166666666f;
        // getMesh combines two add groups, and the renderer receives two materials in this order.
        Material[] mats = { material, beamMaterial };
        putMeshOnGO.GetComponent<Renderer>().sharedMaterials = mats;

        leftBeamExtruder = new BoxExtruder(sideBeamWidth, sideBeamHeight);
        leftBeamExtruder.setUV(0, 9);
        rightBeamExtruder = new BoxExtruder(sideBeamWidth, sideBeamHeight);
        rightBeamExtruder.setUV(0, 9);

        leftWalkwayExtruder = new BoxExtruder();
        leftWalkwayExtruder.setUV(15, 14);
        rightWalkwayExtruder = new BoxExtruder();
        rightWalkwayExtruder.setUV(15, 14);

        leftHandrailExtruder = new BoxExtruder(handrailWidth, handrailHeight);
        leftHandrailExtruder.setUV(15, 14);
        rightHandrailExtruder = new BoxExtruder(handrailWidth, handrailHeight);
        rightHandrailExtruder.setUV(15, 14);
        handrailSupportExtruder = new BoxExtruder(handrailVerticalBeamWidth, crossBeamWidth);
        handrailSupportExtruder.setUV(15, 14);
        // The connector runs across the track between each pair of posts.
        handrailSupportConnectorExtruder = new BoxExtruder(handrailWidth * 0.857142857f, 0.0802f);
        handrailSupportConnectorExtruder.setUV(15, 15);
        handrailSupportConnectorExtruder.closeEnds = true;

        crossBeamExtruder = new BoxExtruder(crossBeamWidth, crossBeamHeight);
        crossBeamExtruder.setUV(14, 15);
        crossBeamExtruder.closeEnds = true;

        collisionMeshExtruder = new PlaneExtruder(trackWidth);
        
        // getRailWidth returns totalTrackWidth here, so the build volume is 0.9 wide.
        buildVolumeMeshExtruder = new BoxExtruder(getRailWidth(trackSegment), buildVolumeHeight);
        buildVolumeMeshExtruder.closeEnds = true;
        setModelExtruders(
            leftBeamExtruder, rightBeamExtruder,
            leftWalkwayExtruder, rightWalkwayExtruder,
            leftHandrailExtruder, rightHandrailExtruder, handrailSupportExtruder, handrailSupportConnectorExtruder, crossBeamExtruder 
        );
    }

    /// <summary>
    /// The lift chain uses the same UV cell (0, 9) as the side beams.
    /// </summary>
    protected override Extruder instantiateLiftExtruder(TrackSegment4 trackSegment) {
        Extruder e = base.instantiateLiftExtruder(trackSegment);
        e.setUV(0, 9);
        return e;
    }

    /// <summary>
    /// The track's frame at one t, shared by sampleAt, afterExtrusion and getRailEdge so that all
    /// three place parts the same way.
    /// </summary>
    struct SegmentSampler {
        public Vector3 point, normal, tangent, left, leftCorner, rightCorner;
        public Vector3 leftTrackEdge, rightTrackEdge;
        public float horizontalTrackWidth, walkwayWidth;

        public void sampleAt(TrackSegment4 trackSegment, MeshGenerator meshGenerator, float t) {
            normal = trackSegment.getNormal(t);
            point = meshGenerator.getTrackPivot(trackSegment.getPoint(t), normal);
            tangent = trackSegment.getTangentPoint(t);
            left = Vector3.Cross(normal, tangent).normalized;

            leftCorner = point + left * meshGenerator.trackWidth / 2f;
            rightCorner = point - left * meshGenerator.trackWidth / 2f;
            // Each track edge is a beam corner offset half a beam height along the normal and half
            // a beam width outward.
            leftTrackEdge = leftCorner + normal * sideBeamHeight / 2 + (left * sideBeamWidth / 2);
            rightTrackEdge = rightCorner + normal * sideBeamHeight / 2 - (left * sideBeamWidth / 2);
            // horizontalTrackWidth is twice the horizontal distance from the pivot to the left
            // edge. On level track that distance is 0.167615 + 0.028505 = 0.19612, giving 0.39224,
            // so walkwayWidth is (0.9 - 0.39224 - 0.16 - 0.1) / 2 = 0.12388. When banking changes
            // the horizontal width, the walkways absorb the difference.
            var tmp = (leftTrackEdge - point); tmp.y = 0;
            horizontalTrackWidth = tmp.magnitude * 2;

            walkwayWidth = (totalTrackWidth - horizontalTrackWidth - (walkwayDistance * 2) - (handrailVerticalBeamWidth * 2)) / 2;
        }
    }

    /// <summary>
    /// Reused scratch state; each user calls sampler.sampleAt before reading it.
    /// </summary>
    SegmentSampler sampler;

    public override void sampleAt(TrackSegment4 trackSegment, float t) {
        base.sampleAt(trackSegment, t);

        // Fills the shared frame for this t before anything below reads it.
        sampler.sampleAt(trackSegment, this, t);

        Vector3 centerPoint = sampler.point + sampler.normal * getCenterPointOffsetY();

        leftBeamExtruder.extrude(sampler.leftCorner, sampler.tangent, sampler.normal);
        rightBeamExtruder.extrude(sampler.rightCorner, sampler.tangent, sampler.normal);

        collisionMeshExtruder.extrude(sampler.point, sampler.tangent, sampler.normal);

        // Stations get no walkways or handrails here. leftNoY is the side axis flattened onto the
        // ground plane, so walkways and handrails stay level on banked track. If the side axis is
        // vertical, Normalize leaves it zero and the offsets collapse onto the track edges.
        if (!(trackSegment is Station)) {
            Vector3 leftNoY = sampler.left;
            leftNoY.y = 0; leftNoY.Normalize();
            Vector3 walkPointLeft = sampler.leftTrackEdge + leftNoY * (walkwayDistance + sampler.walkwayWidth / 2) + Vector3.up * walkwayHeight / 2;
            // Each walkway box is centered walkwayDistance plus half a walkway width out from its
            // edge and raised half its height, so its lower face is at edge height. It uses world
            // down as its normal and takes the sampled width and height.
            leftWalkwayExtruder.extrude(walkPointLeft, sampler.tangent, Vector3.down, sampler.walkwayWidth, walkwayHeight);
            Vector3 walkPointRight = sampler.rightTrackEdge - leftNoY * (walkwayDistance + sampler.walkwayWidth / 2) + Vector3.up * walkwayHeight / 2;
            rightWalkwayExtruder.extrude(walkPointRight, sampler.tangent, Vector3.down, sampler.walkwayWidth, walkwayHeight);
            // The handrails sit over the post positions, walkwayDistance + walkwayWidth + half a
            // post width out from each edge.
            Vector3 handrailLeft = sampler.leftTrackEdge + leftNoY * (walkwayDistance + sampler.walkwayWidth + handrailVerticalBeamWidth / 2) - Vector3.up * crossBeamHeight;
            Vector3 handrailRight = sampler.rightTrackEdge - leftNoY * (walkwayDistance + sampler.walkwayWidth + handrailVerticalBeamWidth / 2) - Vector3.up * crossBeamHeight;
            leftHandrailExtruder.extrude(handrailLeft + Vector3.up * handrailOffsetY, sampler.tangent, Vector3.down);
            rightHandrailExtruder.extrude(handrailRight + Vector3.up * handrailOffsetY, sampler.tangent, Vector3.down);
        }
        //lift
        foreach (var e in liftExtruders) {
            //needs to be perfectly center because hiding tricks one side rendering only
            e.extrude(centerPoint - sampler.normal * 0.01f, sampler.tangent, sampler.normal);
        }
    }

    /// <summary>
    /// Walks the segment at even distance steps from 0 up to, but not including, the length. The
    /// count is the length divided by crossBeamSpacing and rounded: a length of 1.0 gives 6 beams
    /// 0.1667 apart, at 0 through 0.8333. A segment shorter than 1/12 rounds to 0, the step becomes
    /// infinite, and only the beam at distance 0 is built.
    /// </summary>
    public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
        base.afterExtrusion(trackSegment, putMeshOnGO);

        // The crossed tiles supply heights that can set where the posts start.
        CrossedTiles crossedTiles = trackSegment.getCrossedTiles();

        int crossbeamCount = Mathf.RoundToInt(trackSegment.getLength(0) / crossBeamSpacing);
        float divideValue = trackSegment.getLength(0) / crossbeamCount;

        float i = 0;
        int crossBeamIndex = 0;
        while(i < trackSegment.getLength(0)) {
            float lengthPos = trackSegment.getTForDistance(i);
            i += divideValue;

            sampler.sampleAt(trackSegment, this, lengthPos);
            Vector3 leftNoY = sampler.left;
            leftNoY.y = 0; leftNoY.Normalize();

            //handrails support, #reuse from generator, needs optimization
            //but does not affect gameplay that much
            if (!(trackSegment is Station) && crossBeamIndex % 3 == 0) {
                // Posts are built on every third crossbeam (index 0, 3, 6 and so on) outside
                // stations. The base height starts at the pivot height. A crossed tile under the
                // left post replaces it with that tile's lowest rail height, and a tile under the
                // right post can raise it to that tile's value. The result is then capped at the
                // lower of the two walk points.
                float beamHeight = sampler.point.y;

                Vector3 walkPointLeft = sampler.leftTrackEdge + leftNoY * (walkwayDistance + sampler.walkwayWidth + handrailVerticalBeamWidth / 2);
                Vector3 walkPointRight = sampler.rightTrackEdge - leftNoY * (walkwayDistance + sampler.walkwayWidth + handrailVerticalBeamWidth / 2);

                float walkingHeight = Mathf.Min(walkPointLeft.y, walkPointRight.y);

                int posX = Mathf.FloorToInt(walkPointLeft.x);
                int posZ = Mathf.FloorToInt(walkPointLeft.z);
                if (crossedTiles.isCrossed(posX, posZ)) {
                    beamHeight = crossedTiles.getCrossedTile(posX, posZ).getMinYOnRails();
                }
                posX = Mathf.FloorToInt(walkPointRight.x);
                posZ = Mathf.FloorToInt(walkPointRight.z);
                if (crossedTiles.isCrossed(posX, posZ)) {
                    beamHeight = Mathf.Max(beamHeight, crossedTiles.getCrossedTile(posX, posZ).getMinYOnRails());
                }

                beamHeight = Mathf.Min(beamHeight, walkingHeight);

                // The base is snapped with a 0.5 step. If the snapped value falls below the
                // terrain height at the track point, the post instead starts one crossbeam height
                // below the lower walk point.
                float beamHeightSnapped = MathUtility.floorToNearest(beamHeight, 0.5f);
                if (beamHeightSnapped < GameController.Instance.park.getHeightAt(sampler.point)) {
                    beamHeightSnapped = walkingHeight - crossBeamHeight;
                }

                Vector3 supportLeftStart = walkPointLeft; supportLeftStart.y = beamHeightSnapped;
                Vector3 supportRightStart = walkPointRight; supportRightStart.y = beamHeightSnapped;
                // Each post is a vertical box running from its base to 0.23517 above its walk
                // point, the height the handrails reach in sampleAt. Calling end() after each pair
                // of points keeps the left and right posts as separate pieces.
                handrailSupportExtruder.extrude(supportLeftStart, Vector3.up, sampler.tangent);
                handrailSupportExtruder.extrude(walkPointLeft + Vector3.up * 0.23517f, Vector3.up, sampler.tangent);
                handrailSupportExtruder.end();
                handrailSupportExtruder.extrude(supportRightStart, Vector3.up, sampler.tangent);
                handrailSupportExtruder.extrude(walkPointRight + Vector3.up * 0.23517f, Vector3.up, sampler.tangent);
                handrailSupportExtruder.end();

                // The connector joins the two post bases along the line between them and extends
                // walkwayDistance beyond each.
                Vector3 dir = (supportRightStart - supportLeftStart).normalized;
                handrailSupportConnectorExtruder.extrude(supportLeftStart - dir * walkwayDistance, dir, Vector3.down);
                handrailSupportConnectorExtruder.extrude(supportRightStart + dir * walkwayDistance, dir, Vector3.down);
                handrailSupportConnectorExtruder.end();
            }

            // Crossbeams run sideways along leftNoY, from the outer edge of the right walkway to
            // that of the left one, half a crossbeam height below the edges.
            Vector3 pointRight = sampler.rightTrackEdge - leftNoY * (walkwayDistance + sampler.walkwayWidth) - Vector3.up * (crossBeamHeight/2);
            Vector3 right = Vector3.Cross(sampler.tangent, leftNoY).normalized;
            crossBeamExtruder.extrude(pointRight, leftNoY, right);
            //all optimization above didnt work in vertical areas, and not in trackelements; dont be lazy
            if (Vector3.Angle(Vector3.down, sampler.normal) > 1 || Vector3.Angle(Vector3.down, trackSegment.getNormal(1)) > 1) {
                // Extra vertices at both track edges keep the outer parts level under the walkways
                // while the middle follows the edges' heights. They are added when this sample's
                // normal, or the segment's end normal, is more than 1 degree from straight down.
                // Otherwise the beam keeps its two end points only.
                crossBeamExtruder.extrude(sampler.rightTrackEdge - Vector3.up * (crossBeamHeight / 2), leftNoY, right);
                crossBeamExtruder.extrude(sampler.leftTrackEdge - Vector3.up * (crossBeamHeight / 2), leftNoY, right);
            }
            Vector3 pointLeft = sampler.leftTrackEdge + leftNoY * (walkwayDistance + sampler.walkwayWidth) - Vector3.up * (crossBeamHeight / 2);
            crossBeamExtruder.extrude(pointLeft, leftNoY, right);

            crossBeamExtruder.end();

            // UV2 data is added to the three extruders used here, with this sample's t, after each
            // beam and post set.
            addExtruderUV2(handrailSupportExtruder, lengthPos);
            addExtruderUV2(handrailSupportConnectorExtruder, lengthPos);
            addExtruderUV2(crossBeamExtruder, lengthPos);

            crossBeamIndex++;
        }
    }

    /// <summary>
    /// The first add group holds the walkways, handrails, posts, connectors and crossbeams, and the
    /// second holds the side beams. prepare assigned material and then beamMaterial. The collision
    /// strip and build volume are not part of this mesh.
    /// </summary>
    public override Mesh getMesh(GameObject putMeshOnGO) {
        return MeshCombiner
            .start()
            .add(leftWalkwayExtruder, rightWalkwayExtruder, leftHandrailExtruder, rightHandrailExtruder, handrailSupportExtruder, handrailSupportConnectorExtruder, crossBeamExtruder)
            .add(leftBeamExtruder, rightBeamExtruder)
            .end(putMeshOnGO.transform.worldToLocalMatrix);
    }

    /// <summary>
    /// Returns the outer edge of a walkway, raised half the walkway height: the left side for dir
    /// &gt;= 0 and the right side for negative dir. dir also scales the outward offset, so 1 and -1
    /// give the two walkway edges, and 0 gives the raised left track edge.
    /// </summary>
    public override Vector3 getRailEdge(TrackSegment4 trackSegment, float t, int dir) {
        sampler.sampleAt(trackSegment, this, t);
        Vector3 talPoint = sampler.leftTrackEdge;
        if(dir < 0) talPoint = sampler.rightTrackEdge;
        Vector3 leftNoY = sampler.left;
        leftNoY.y = 0; leftNoY.Normalize();
        Vector3 heightOffset = Vector3.up * walkwayHeight / 2;
        return talPoint + leftNoY * dir * (walkwayDistance + sampler.walkwayWidth) + heightOffset;
    }

    public override Mesh getCollisionMesh(GameObject putMeshOnGO) {
        return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Extruder getBuildVolumeMeshExtruder() {
        return buildVolumeMeshExtruder;
    }

    public override float getCenterPointOffsetY() {
        return 0.02016f;
    }

    public override float trackOffsetY() {
        return 0.09436f;
    }

    public override float getTunnelOffsetY() {
        return 0.06f;
    }

    public override float getTunnelWidth(TrackSegment4 trackSegment, float t) {
        return 0.96f;
    }

    public override float getTunnelHeight() {
        return totalTrackWidth;
    }

    /// <summary>
    /// Ignores the segment and t; the width is fixed at totalTrackWidth.
    /// </summary>
    public override float getRailWidth(TrackSegment4 trackSegment, float t = 0) {
        return totalTrackWidth;
    }

    protected override float railHalfHeight() {
        return 0.02016f;
    }
}
