/*
 * Builds a suspended train track from two extruded profiles: a flat plate with a downward stem,
 * above a separate I-shaped beam. prepare sets crossBeamSpacing, builds the profiles and a closed
 * build-volume box, and registers the two profiles. sampleAt extrudes both profiles at the pivot
 * for parameter t, and getMesh merges them, so prepare must come before the other two. No lift
 * extruders are fed here and no collision mesh is produced.
 */
using UnityEngine;

public class SuspendedTrainMeshGenerator : MeshGenerator {
    private ShapeExtruder topTubeExtruder;
    private ShapeExtruder bottomTubeExtruder;

    private const float buildVolumeWidth = 0.65f;
    private const float buildVolumeHeight = - 1.05f;

    protected override void Initialize() {
        base.Initialize();
        this.trackWidth = 0.0313f;
    }

    public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
        base.prepare(trackSegment, putMeshOnGO);
        // Assigned after base.prepare returns, so base.prepare sees whatever value
        // crossBeamSpacing held before this call.
        this.crossBeamSpacing = 0.166f;
        putMeshOnGO.GetComponent<Renderer>().sharedMaterial = this.material;

        topTubeExtruder = new ShapeExtruder();
        // Top profile: a plate trackWidth wide (0.0313, edges at ±0.01565) and 0.01242 thick, with
        // a 0.00906-wide stem down to y -0.04206. It reads trackWidth, so the value from
        // Initialize must already be set.
        topTubeExtruder.setShape(new Vector3[]{
            new Vector3(- this.trackWidth / 2, 0, 0),
            new Vector3(this.trackWidth / 2, 0, 0),
            new Vector3(this.trackWidth / 2, - 0.01242f, 0),
            new Vector3(0.00453f, - 0.01242f, 0),
            new Vector3(0.00453f, - 0.04206f, 0),
            new Vector3(- 0.00453f, - 0.04206f, 0),
            new Vector3(- 0.00453f, - 0.01242f, 0),
            new Vector3(- this.trackWidth / 2, - 0.01242f, 0),
        }, true);
        topTubeExtruder.setUV(15, 14);

        bottomTubeExtruder = new ShapeExtruder();
        bottomTubeExtruder.setShape(new Vector3[]{
            new Vector3(- 0.03247f, - 0.05333f, 0),
            new Vector3(0.03247f, - 0.05333f, 0),
            new Vector3(0.03247f, - 0.06112f, 0),
            new Vector3(0.00767f, - 0.06112f, 0),
            new Vector3(0.00767f, - 0.12051f, 0),
            new Vector3(0.03247f, - 0.12051f, 0),
            new Vector3(0.03247f, - 0.12784f, 0),
            new Vector3(- 0.03247f, - 0.12784f, 0),
            new Vector3(- 0.03247f, - 0.12051f, 0),
            new Vector3(- 0.00767f, - 0.12051f, 0),
            new Vector3(- 0.00767f, - 0.06112f, 0),
            new Vector3(- 0.03247f, - 0.06112f, 0),
        }, true);
        bottomTubeExtruder.setUV(15, 14);
        this.buildVolumeMeshExtruder =
            new BoxExtruder(buildVolumeWidth, buildVolumeHeight); //extruder that generates the build prism
        this.buildVolumeMeshExtruder.closeEnds = true;

        this.setModelExtruders(new Extruder[] {
            topTubeExtruder,
            bottomTubeExtruder
        });
    }

    public override void sampleAt(TrackSegment4 trackSegment, float t) {
        base.sampleAt(trackSegment, t);
        Vector3 up = trackSegment.getNormal(t);
        // Both profiles are placed at the same pivot; their vertical separation comes only from
        // the y values in the shapes.
        Vector3 pos = getTrackPivot(trackSegment.getPoint(t, 0), up);
        Vector3 tangentPoint = trackSegment.getTangentPoint(t);
        topTubeExtruder.extrude(pos, tangentPoint, up);
        bottomTubeExtruder.extrude(pos, tangentPoint, up);
    }

    public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
        base.afterExtrusion(trackSegment, putMeshOnGO);
    }

    public override Mesh getMesh(GameObject putMeshOnGO) {
        return MeshCombiner.start().add(topTubeExtruder, bottomTubeExtruder)
            .end(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Mesh getCollisionMesh(GameObject putMeshOnGO) {
        return null;
    }

    public override Extruder getBuildVolumeMeshExtruder() {
        return this.buildVolumeMeshExtruder;
    }

    public override float getCenterPointOffsetY() {
        return 0.04751f;
    }

    public override float trackOffsetY() {
        return 1.45048f;
    }

    public override float getTunnelOffsetY() {
        return 0.35f;
    }

    /// <summary>
    /// Fixed width, 0.2 more than the 0.65-wide build volume.
    /// </summary>
    public override float getTunnelWidth(TrackSegment4 trackSegment, float t) {
        return 0.85f;
    }

    public override float getTunnelHeight() {
        return 1.5f;
    }

    public override int getInverted() {
        return - 1;
    }

    protected override float railHalfHeight() {
        return 0f;
    }
}
