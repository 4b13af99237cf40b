/*
 * Generates a suspended coaster track from three extruded tubes and a flat collision strip. A
 * thick centre tube is offset along up from the pivot, and two thin side tubes sit half the track
 * width to either side. prepare creates the extruders and a closed build-volume box, sampleAt
 * feeds all of them one cross-section at parameter t, and getMesh and getCollisionMesh read the
 * results, so prepare must run first. getInverted returns -1, which sampleAt uses to flip the lift
 * extruders' offset and up vector.
 */
using UnityEngine;

public class SuspendedCoasterMeshGenerator : MeshGenerator {
    public GameObject crossBeamVariationGO;

    private TubeExtruder centerTubeExtruder;
    private TubeExtruder leftTubeExtruder;
    private TubeExtruder rightTubeExtruder;

    private PlaneExtruder collisionMeshExtruder;

    private const float sideTubesRadius = 0.02575f;
    private const int sideTubesVertCount = 6;

    private const float centerTubeRadius = 0.07314f;
    private const int centerTubeVertCount = 8;

    private const float buildVolumeWidth = 0.95f;
    private const float buildVolumeHeight = - 1.2f;

    protected override void Initialize() {
        base.Initialize();
        this.trackWidth = 0.45234f;
    }

    public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
        base.prepare(trackSegment, putMeshOnGO);
        putMeshOnGO.GetComponent<Renderer>().sharedMaterial = this.material;

        centerTubeExtruder = new TubeExtruder(centerTubeRadius, centerTubeVertCount);
        centerTubeExtruder.setUV(15, 14);
        centerTubeExtruder.closeEnds = true;

        leftTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
        leftTubeExtruder.setUV(15, 14);
        leftTubeExtruder.closeEnds = true;

        rightTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
        rightTubeExtruder.setUV(15, 14);
        rightTubeExtruder.closeEnds = true;

        this.collisionMeshExtruder = new PlaneExtruder(this.trackWidth);

        this.buildVolumeMeshExtruder =
            new BoxExtruder(buildVolumeWidth, buildVolumeHeight); //extruder that generates the build prism
        this.buildVolumeMeshExtruder.closeEnds = true;

        this.setModelExtruders(new Extruder[] {
            centerTubeExtruder,
            leftTubeExtruder,
            rightTubeExtruder
        });
    }

    public override void sampleAt(TrackSegment4 trackSegment, float t) {
        base.sampleAt(trackSegment, t);

        Vector3 up = trackSegment.getNormal(t);
        Vector3 pos = getTrackPivot(trackSegment.getPoint(t, 0), up);
        Vector3 tangentPoint = trackSegment.getTangentPoint(t);
        // Sideways axis from up crossed with the tangent, normalised so that the trackWidth
        // offsets below are true distances.
        Vector3 toRight = Vector3.Cross(up, tangentPoint).normalized;

        // With trackWidth 0.45234 the side tubes sit 0.22617 on each side of the pivot, one tube
        // per extruder.
        Vector3 posRight = pos + toRight * this.trackWidth / 2;
        Vector3 posLeft = pos - toRight * this.trackWidth / 2;

        // getCenterPointOffsetY is -0.14587, so the centre tube runs 0.14587 from the pivot
        // against up.
        Vector3 adjustedPosition = pos + up * this.getCenterPointOffsetY();

        centerTubeExtruder.extrude(adjustedPosition, tangentPoint, up);
        leftTubeExtruder.extrude(posRight, tangentPoint, up);
        rightTubeExtruder.extrude(posLeft, tangentPoint, up);
        // The collision strip follows the unshifted pivot, not the centre tube.
        collisionMeshExtruder.extrude(pos, tangentPoint, up);

        foreach (Extruder extruder in this.liftExtruders) {
            // Because getInverted is -1, the subtraction becomes an addition. Lift extruders sit
            // centerTubeRadius plus half of chainLiftHeight from the centre tube along up, and
            // they receive a flipped up vector.
            extruder.extrude(adjustedPosition - up * (centerTubeRadius + this.chainLiftHeight / 2) * getInverted(), tangentPoint,
                up * getInverted());
        }
    }

    public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
        base.afterExtrusion(trackSegment, putMeshOnGO);
    }

    protected override GameObject getCrossbeamVariation(TrackSegment4 trackSegment, int beamNumber) {
        // Beams 0, 4, 8 and so on use crossBeamVariationGO; every other number defers to the base
        // choice.
        if (beamNumber % 4 == 0) return crossBeamVariationGO;

        return base.getCrossbeamVariation(trackSegment, beamNumber);
    }

    public override Mesh getMesh(GameObject putMeshOnGO) {
        return MeshCombiner.start().add(centerTubeExtruder, leftTubeExtruder, rightTubeExtruder)
            .end(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Mesh getCollisionMesh(GameObject putMeshOnGO) {
        // Only the plane from collisionMeshExtruder is used for collision, not the tubes.
        return this.collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Extruder getBuildVolumeMeshExtruder() {
        return this.buildVolumeMeshExtruder;
    }

    public override float getCenterPointOffsetY() {
        return - 0.14587f;
    }

    public override float trackOffsetY() {
        return 1.4f;
    }

    public override float getTunnelOffsetY() {
        return 0.25f;
    }

    public override float getTunnelWidth(TrackSegment4 trackSegment, float t) {
        return 1.65f;
    }

    public override float getTunnelHeight() {
        return 1.5f;
    }

    protected override float railHalfHeight() {
        return sideTubesRadius;
    }

    public override int getInverted() {
        return - 1;
    }
}
