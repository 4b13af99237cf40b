/*
 * Builds the render, collision and build-volume meshes for one wing coaster track segment by
 * extruding cross-section shapes along its curve. prepare must run first: it stores the segment
 * and creates a fresh set of extruders, adding the walkway, beam and handrail extruders only when
 * the segment is a lift hill. sampleAt is then called once per sample t and pushes one
 * cross-section into each extruder, placed from the track pivot, the normal and a sideways axis.
 * afterExtrusion adds crossbeam objects and a separate Walkway child mesh on lift hills. getMesh
 * and getCollisionMesh combine the extruders into meshes in the target object's local space.
 */
using UnityEngine;

/// <summary>
/// The Mesh Generator for wing coasters
/// </summary>
public class WingCoasterMeshGenerator : MeshGenerator {

    /// <summary>
    /// The center spine uses an octagonal profile; the two side rails are thin six-sided tubes set
    /// half the track width to either side.
    /// </summary>
    private ShapeExtruder centerTubeExtruder;
    private TubeExtruder leftTubeExtruder, rightTubeExtruder;
    /// <summary>
    /// A flat strip of trackWidth laid along the pivot line; it is the only source of the collision
    /// mesh.
    /// </summary>
    private PlaneExtruder collisionMeshExtruder;

    /// <summary>
    /// Created in prepare only for lift-hill segments. The beams and handrail tops join the track
    /// mesh, while the walkway and handrail planes go into the separate Walkway object.
    /// </summary>
    private BoxExtruder leftWalkwayBeamInnerExtruder, leftWalkwayBeamOuterExtruder, rightWalkwayBeamInnerExtruder, rightWalkwayBeamOuterExtruder;
    private PlaneExtruder leftWalkwayExtruder, rightWalkwayExtruder, leftHandrailExtruder, rightHandrailExtruder;
    private ShapeExtruder leftHandrailTopExtruder, rightHandrailTopExtruder;

    /// <summary>
    /// Prefab placed at roughly one-unit spacing along lift hills in afterExtrusion.
    /// </summary>
    public GameObject liftBeamGO;
    /// <summary>
    /// Prefab returned for every fourth crossbeam number: 0, 4, 8 and so on.
    /// </summary>
    public GameObject crossBeamVariationGO;
    public Material walkwayMaterial;

    private const float sideTubesRadius = 0.02665f;
    private const int sideTubesVertCount = 6;
    private const float centerTubeRadius = 0.09385f;
    const float walkwayWidth = 1.03553f; //apply offset from riding track: from rider height to wing + offset of walk from bbox
    const float walkwayDistance = 0.40658f; //the walk offset from the track is stupidly high because of the wings, but we cant go below the wing, so it has to be at least that much offset
    const float walkwayBeamWidth = 0.03054f;
    const float walkwayBeamHeight = 0.05333f;
    const float handrailHeight = 0.21237f;

    /// <summary>
    /// The build volume is widened on lift hills to take in the walkways. The lift width is also
    /// returned as the tunnel width for every segment.
    /// </summary>
    const float buildVolumeWidthLift = 2.8f;
    const float buildVolumeWidth = 1.75f;
    const float buildVolumeHeight = 0.55f;

    /// <summary>
    /// Segment from the last prepare call. getMesh reads it to decide whether lift-hill parts are
    /// included, so prepare must run before getMesh.
    /// </summary>
    TrackSegment4 trackSegment;

    protected override void Initialize() {
        base.Initialize();
        // Distance between the side rail centers; sampleAt puts each rail half of this from the
        // pivot.
        trackWidth = 0.45234f;
    }

    public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
        base.prepare(trackSegment, putMeshOnGO);
        this.trackSegment = trackSegment;
        // The track object gets only the main material; the walkways get walkwayMaterial on their
        // own child object.
        putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;

        centerTubeExtruder = new ShapeExtruder();
        // The eight points trace an octagon around the center, with flat sides at plus or minus
        // centerTubeRadius joined by corners at plus or minus 0.08746.
        centerTubeExtruder.setShape(new Vector3[] {
            new Vector3(-centerTubeRadius, 0.08746f, 0), //stuttgart ride uses -0.08382, but multiple steps needs to be higher
            new Vector3(-0.08746f, centerTubeRadius, 0), //stuttgart ride uses -0.08382
            new Vector3(0.08746f, centerTubeRadius, 0),
            new Vector3(centerTubeRadius, 0.08746f, 0),
            new Vector3(centerTubeRadius, -0.08746f, 0),
            new Vector3(0.08746f, -centerTubeRadius, 0),
            new Vector3(-0.08746f, -centerTubeRadius, 0),
            new Vector3(-centerTubeRadius, -0.08746f, 0)
        }, true);
        centerTubeExtruder.setUV(15, 14);
        centerTubeExtruder.closeEnds = true;
        leftTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
        leftTubeExtruder.setUV(15, 14);
        leftTubeExtruder.closeEnds = true;
        rightTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
        rightTubeExtruder.setUV(15, 14);
        rightTubeExtruder.closeEnds = true;

        collisionMeshExtruder = new PlaneExtruder(trackWidth);

        // Default build-volume width. Lift hills swap in the wider value before the box is created
        // after the branch.
        float buildVolumeW = buildVolumeWidth;
        if (trackSegment.isLifthill) {
            buildVolumeW = buildVolumeWidthLift;

            leftWalkwayExtruder = new PlaneExtruder(walkwayWidth, true);
            // Walkway and handrail planes use adjacent strips of the texture's U range (0 to
            // 0.7753906 and 0.7792969 to 1), and the segment length is passed as the V extent.
            leftWalkwayExtruder.setUVRange(0, 0.7753906f, trackSegment.getLength(0), 1f);
            leftWalkwayBeamInnerExtruder = new BoxExtruder(walkwayBeamWidth, walkwayBeamHeight);
            leftWalkwayBeamInnerExtruder.setUV(15, 14);
            leftWalkwayBeamOuterExtruder = new BoxExtruder(walkwayBeamWidth, walkwayBeamHeight);
            leftWalkwayBeamOuterExtruder.setUV(15, 14);
            leftHandrailExtruder = new PlaneExtruder(handrailHeight, true);
            leftHandrailExtruder.setUVRange(0.7792969f, 1, trackSegment.getLength(0), 1f);

            rightWalkwayExtruder = new PlaneExtruder(walkwayWidth, true);
            rightWalkwayExtruder.setUVRange(0, 0.7753906f, trackSegment.getLength(0), 1f);
            rightWalkwayBeamInnerExtruder = new BoxExtruder(walkwayBeamWidth, walkwayBeamHeight);
            rightWalkwayBeamInnerExtruder.setUV(15, 14);
            rightWalkwayBeamOuterExtruder = new BoxExtruder(walkwayBeamWidth, walkwayBeamHeight);
            rightWalkwayBeamOuterExtruder.setUV(15, 14);
            rightHandrailExtruder = new PlaneExtruder(handrailHeight, true);
            rightHandrailExtruder.setUVRange(0.7792969f, 1, trackSegment.getLength(0), 1f);

            // Triangular profile extruded along one edge of each handrail plane.
            Vector3[] handrailTopShape = {
                new Vector3(0, 0.0125f),
                new Vector3(0.01083f, -0.00625f),
                new Vector3(-0.01083f, -0.00625f)
            };
            leftHandrailTopExtruder = new ShapeExtruder();
            leftHandrailTopExtruder.setShape(handrailTopShape, true);
            leftHandrailTopExtruder.setUV(15, 14);
            rightHandrailTopExtruder = new ShapeExtruder();
            rightHandrailTopExtruder.setShape(handrailTopShape, true);
            rightHandrailTopExtruder.setUV(15, 14);

            // The walkway and handrail planes are left out of the model extruders because
            // afterExtrusion combines them into the Walkway object.
            setModelExtruders(
                centerTubeExtruder, leftTubeExtruder, rightTubeExtruder,
                leftWalkwayBeamInnerExtruder, leftWalkwayBeamOuterExtruder, rightWalkwayBeamInnerExtruder, rightWalkwayBeamOuterExtruder,
                leftHandrailTopExtruder, rightHandrailTopExtruder
            );
        } else {
            setModelExtruders(
                centerTubeExtruder, leftTubeExtruder, rightTubeExtruder
            );
        }

        // Created for every segment, using the width chosen above.
        buildVolumeMeshExtruder = new BoxExtruder(buildVolumeW, buildVolumeHeight);
        buildVolumeMeshExtruder.closeEnds = true;
    }

    /// <summary>
    /// Runs once per sample t after prepare. horizontalLeft is perpendicular to both the normal and
    /// the tangent, so it tilts with a banked track. Every sideways offset below is measured along
    /// it, and the right side mirrors the left by subtracting it.
    /// </summary>
    public override void sampleAt(TrackSegment4 trackSegment, float t) {
        base.sampleAt(trackSegment, t);
        Vector3 normal = trackSegment.getNormal(t);
        Vector3 pivotPoint = getTrackPivot(trackSegment.getPoint(t), normal);
        Vector3 tangent = trackSegment.getTangentPoint(t);
        Vector3 horizontalLeft = Vector3.Cross(normal, tangent).normalized;

        Vector3 leftPoint = pivotPoint + horizontalLeft * trackWidth / 2f;
        Vector3 rightPoint = pivotPoint - horizontalLeft * trackWidth / 2f;
        // The center spine sits getCenterPointOffsetY (0.1367) along the normal from the pivot,
        // while the side rails stay level with the pivot.
        Vector3 centerPoint = pivotPoint + normal * getCenterPointOffsetY();

        centerTubeExtruder.extrude(centerPoint, tangent, normal);
        leftTubeExtruder.extrude(leftPoint, tangent, normal);
        rightTubeExtruder.extrude(rightPoint, tangent, normal);

        // The collision strip follows the pivot itself, not the offset spine.
        collisionMeshExtruder.extrude(pivotPoint, tangent, normal);

        // Lift extruders go on the far side of the center tube from walkWayBase: one tube radius
        // plus half the chain height from the tube center, so the chain lies against the tube
        // surface.
        foreach (var e in liftExtruders) {
            e.extrude(centerPoint - normal * (centerTubeRadius + chainLiftHeight / 2f), tangent, normal);
        }

        // walkWayBase is the tube surface on the normal side. Measured sideways from it, the inner
        // beam ends at walkwayDistance, the walkway spans walkwayDistance to walkwayDistance +
        // walkwayWidth (0.40658 to 1.44211), and the outer beam and handrail sit just past that.
        if (trackSegment.isLifthill) {
            Vector3 walkWayBase = centerPoint + normal * centerTubeRadius;
            //walk
            leftWalkwayExtruder.extrude(walkWayBase + horizontalLeft * (walkwayDistance + walkwayWidth / 2f) - normal * 0.01f, tangent, normal);
            //walk beam inner
            leftWalkwayBeamInnerExtruder.extrude(walkWayBase + horizontalLeft * (walkwayDistance - walkwayBeamWidth / 2f) - normal * walkwayBeamHeight / 2f, tangent, normal);
            //walk beam outer
            leftWalkwayBeamOuterExtruder.extrude(walkWayBase + horizontalLeft * (walkwayDistance + walkwayWidth + walkwayBeamWidth / 2f) - normal * walkwayBeamHeight / 2f, tangent, normal);
            //handrail
            Vector3 handrailBase = walkWayBase + horizontalLeft * (walkwayDistance + walkwayWidth + walkwayBeamWidth / 2f) - normal * 0.159515f;
            // The handrail plane gets horizontalLeft instead of normal as its orientation vector,
            // which turns it a quarter turn relative to the walkway plane. Its top profile is
            // placed half the handrail height from the base along the negative normal.
            leftHandrailExtruder.extrude(handrailBase, tangent, horizontalLeft);
            leftHandrailTopExtruder.extrude(handrailBase - normal * handrailHeight / 2f, tangent, normal);

            // The right side repeats the left placements with horizontalLeft negated.
            rightWalkwayExtruder.extrude(walkWayBase - horizontalLeft * (walkwayDistance + walkwayWidth / 2f) - normal * 0.01f, tangent, normal);
            rightWalkwayBeamInnerExtruder.extrude(walkWayBase - horizontalLeft * (walkwayDistance - walkwayBeamWidth / 2f) - normal * walkwayBeamHeight / 2f, tangent, normal);
            rightWalkwayBeamOuterExtruder.extrude(walkWayBase - horizontalLeft * (walkwayDistance + walkwayWidth + walkwayBeamWidth / 2f) - normal * walkwayBeamHeight / 2f, tangent, normal);
            handrailBase = walkWayBase - horizontalLeft * (walkwayDistance + walkwayWidth + walkwayBeamWidth / 2f) - normal * 0.159515f;
            rightHandrailExtruder.extrude(handrailBase, tangent, horizontalLeft);
            rightHandrailTopExtruder.extrude(handrailBase - normal * handrailHeight / 2f, tangent, normal);
        }
    }

    /// <summary>
    /// Adds parts only on lift hills. The beam count is the length rounded to whole units, and the
    /// spacing spreads the beams evenly. For example, a length of 4.3 gives 4 beams 1.075 apart, at
    /// 1.075, 2.15, 3.225 and 4.3, with none at 0. A segment shorter than 0.5 rounds to 0 beams,
    /// the spacing becomes infinite and the loop places none.
    /// </summary>
    public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
        base.afterExtrusion(trackSegment, putMeshOnGO);
        if (trackSegment.isLifthill) {
            float min = 1;
            int beamCount = Mathf.RoundToInt(trackSegment.getLength(0) / min);
            float spacing = trackSegment.getLength(0) / (beamCount);

            //crossbeams
            for (float point = spacing; point <= trackSegment.getLength(0); point += spacing) {
                float lengthPos = trackSegment.getTForDistance(point);
                Vector3 normal = trackSegment.getNormal(lengthPos);
                Vector3 pivotPoint = getTrackPivot(trackSegment.getPoint(lengthPos), normal);
                Vector3 tangent = trackSegment.getTangentPoint(lengthPos);

                // Each beam sits 0.001 beyond the center tube surface on the walkway side and is
                // rotated to face along the tangent, with the negative normal as its up vector.
                Vector3 position = pivotPoint + normal * (getCenterPointOffsetY() + centerTubeRadius + 0.001f);
                var beamGO = Instantiate(liftBeamGO, position, Quaternion.LookRotation(tangent, -normal));
                beamGO.transform.parent = putMeshOnGO.transform;
            }

            //walkway
            GameObject walkwayGO = new GameObject("Walkway");
            walkwayGO.transform.parent = putMeshOnGO.transform;
            walkwayGO.transform.localPosition = Vector3.zero;
            walkwayGO.transform.localRotation = Quaternion.identity;
            var renderer = walkwayGO.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = walkwayMaterial;
            MeshFilter meshFilter = walkwayGO.AddComponent<MeshFilter>();
            meshFilter.mesh = MeshCombiner
                .start()
                .add(
                    leftWalkwayExtruder, rightWalkwayExtruder, leftHandrailExtruder, rightHandrailExtruder
                ).end(putMeshOnGO.transform.worldToLocalMatrix);
            //walkway GO end
        }
    }

    /// <summary>
    /// Every beam number divisible by 4, including 0, uses crossBeamVariationGO; the others fall
    /// back to the base choice.
    /// </summary>
    protected override GameObject getCrossbeamVariation(TrackSegment4 trackSegment, int beamNumber) {
        if (beamNumber % 4 == 0) {
            return crossBeamVariationGO;
        }
        return base.getCrossbeamVariation(trackSegment, beamNumber);
    }

    /// <summary>
    /// Collision uses only the flat pivot strip, not the tube geometry.
    /// </summary>
    public override Mesh getCollisionMesh(GameObject putMeshOnGO) {
        return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Extruder getBuildVolumeMeshExtruder() {
        return buildVolumeMeshExtruder;
    }

    /// <summary>
    /// On lift hills this adds the beams and handrail tops, matching the setModelExtruders lists in
    /// prepare. The walkway planes are left out because afterExtrusion already put them in the
    /// Walkway mesh.
    /// </summary>
    public override Mesh getMesh(GameObject putMeshOnGO) {
        if (trackSegment.isLifthill) {
            return MeshCombiner
                .start()
                .add(
                    centerTubeExtruder, leftTubeExtruder, rightTubeExtruder,
                    leftWalkwayBeamInnerExtruder, leftWalkwayBeamOuterExtruder, rightWalkwayBeamInnerExtruder, rightWalkwayBeamOuterExtruder,
                    leftHandrailTopExtruder, rightHandrailTopExtruder
                ).end(putMeshOnGO.transform.worldToLocalMatrix);
        } else {
            return MeshCombiner
                .start()
                .add(
                    centerTubeExtruder, leftTubeExtruder, rightTubeExtruder
                ).end(putMeshOnGO.transform.worldToLocalMatrix);
        }
    }

    public override float getCenterPointOffsetY() {
        return 0.1367f;
    }

    public override float trackOffsetY() {
        return 0.60723996f;
    }

    public override float getTunnelOffsetY() {
        return 0.23f;
    }

    /// <summary>
    /// Returns the lift-hill build width for every segment and t, whether or not the segment is a
    /// lift hill.
    /// </summary>
    public override float getTunnelWidth(TrackSegment4 trackSegment, float t) {
        return buildVolumeWidthLift;
    }

    public override float getTunnelHeight() {
        return 1f;
    }

    /// <summary>
    /// The side tubes are the rails, so half the rail height is their radius.
    /// </summary>
    protected override float railHalfHeight() {
        return sideTubesRadius;
    }
}
