/*
 * Builds the track mesh for one segment from two stacked extruded profiles: a narrow top beam
 * resting on a wider bottom beam. prepare creates both profiles and a closed build-volume box.
 * sampleAt pushes both profiles, and any lift extruders, to the pivot at parameter t. getMesh
 * merges only the two beams. The extruder fields are assigned in prepare, so prepare has to run
 * before sampleAt or getMesh, and the remaining overrides return fixed offsets and sizes, with no
 * collision mesh.
 */
using UnityEngine;

public class SubmarineRideMeshGenerator : MeshGenerator {
    private ShapeExtruder topBeamExtruder;
    private ShapeExtruder bottomBeamExtruder;

    private const float buildVolumeHeight = 1.45f;
    private const float buildVolumeWidth = 1.2f;

    protected override void Initialize() {
        base.Initialize();
        this.trackWidth = 0.15616f;
        createUnderwaterTunnels = false;
    }

    public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
        base.prepare(trackSegment, putMeshOnGO);
        putMeshOnGO.GetComponent<Renderer>().sharedMaterial = this.material;
        bottomBeamExtruder = new ShapeExtruder();
        // Bottom beam profile: a flat top 0.13298 wide at y -0.02639, chamfered out to 0.14776
        // wide and running down to y -0.1085. Its top edge meets the top beam's lower edge.
        bottomBeamExtruder.setShape(new Vector3[]{
            new Vector3(- 0.06649f, - 0.02639f, 0),
            new Vector3(0.06649f, - 0.02639f, 0),
            new Vector3(0.07388f, - 0.03378f, 0),
            new Vector3(0.07388f, - 0.1085f, 0),
            new Vector3(- 0.07388f, - 0.1085f, 0),
            new Vector3(- 0.07388f, - 0.03378f, 0),
        }, true);
        bottomBeamExtruder.setUV(15, 14);
        topBeamExtruder = new ShapeExtruder();
        // Top beam profile: a trapezoid 0.02778 wide at the pivot height, widening to 0.05002 at y
        // -0.02639.
        topBeamExtruder.setShape(new Vector3[]{
            new Vector3(- 0.01389f, 0, 0),
            new Vector3(0.01389f, 0, 0),
            new Vector3(0.02501f, - 0.02639f, 0),
            new Vector3(- 0.02501f, - 0.02639f, 0),
        }, true);
        topBeamExtruder.setUV(14, 14);
        this.buildVolumeMeshExtruder = new BoxExtruder(buildVolumeWidth, buildVolumeHeight);
        this.buildVolumeMeshExtruder.closeEnds = true;
        this.setModelExtruders(new Extruder[] {
            bottomBeamExtruder,
            topBeamExtruder
        });
    }

    public override void sampleAt(TrackSegment4 trackSegment, float t) {
        base.sampleAt(trackSegment, t);
        Vector3 up = trackSegment.getNormal(t);
        Vector3 pos = getTrackPivot(trackSegment.getPoint(t, 0), up);
        Vector3 tangentPoint = trackSegment.getTangentPoint(t);
        bottomBeamExtruder.extrude(pos, tangentPoint, up);
        topBeamExtruder.extrude(pos, tangentPoint, up);

        // Lift extruders hang half of chainLiftHeight below the pivot along up; with
        // chainLiftHeight 0.1 that is 0.05.
        foreach (Extruder extruder in this.liftExtruders) {
            extruder.extrude(pos - up * (this.chainLiftHeight/2), tangentPoint, up);
        }
    }

    public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
        base.afterExtrusion(trackSegment, putMeshOnGO);
    }

    public override Mesh getMesh(GameObject putMeshOnGO) {
        return MeshCombiner.start().add(bottomBeamExtruder, this.topBeamExtruder).end(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Mesh getCollisionMesh(GameObject putMeshOnGO) {
        return null;
    }

    public override Extruder getBuildVolumeMeshExtruder() {
        return this.buildVolumeMeshExtruder;
    }

    public override float trackOffsetY() {
        return - 0.6f;
    }

    public override float getTunnelOffsetY() {
        return 0.15f;
    }

    /// <summary>
    /// Fixed width, 0.1 more than the 1.2-wide build volume, and the same for every segment and t.
    /// </summary>
    public override float getTunnelWidth(TrackSegment4 trackSegment, float t) {
        return 1.3f;
    }

    public override float getTunnelHeight() {
        return 1.6f;
    }

    protected override float getBuildVolumeOffsetY(TrackSegment4 trackSegment) {
        return -0.1f;
    }

    protected override float railHalfHeight() {
        return 0f;
    }

    public override float getSupportOffsetY()
    {
        return 0.11f;
    }
}
