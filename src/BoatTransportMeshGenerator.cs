/*
 * Generates the boat transport track: two thin side tubes, a flat collision plane and a closed
 * build-volume box, all as wide as `trackWidth`. `prepare` builds fresh extruders per segment, and
 * `sampleAt` extrudes them at each sample. `getMesh` then merges the two tubes, and
 * `getCollisionMesh` meshes the plane.
 */
using UnityEngine;

public class BoatTransportMeshGenerator : MeshGenerator
{        
    private TubeExtruder leftTubeExtruder;
    private TubeExtruder rightTubeExtruder;

    private PlaneExtruder collisionMeshExtruder;
    /// <summary>
    /// Tube radius and ring vertex count; `railHalfHeight` reports the same radius.
    /// </summary>
    private const float sideTubesRadius = 0.01f;
    private const int sideTubesVertCount = 5;

    private const float buildVolumeHeight = 1.15f;

    protected override void Initialize()
    {
        base.Initialize();

        trackWidth = 0.92446f;
    }

    public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.prepare(trackSegment, putMeshOnGO);
        
        putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;

        this.leftTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
        this.leftTubeExtruder.setUV(15, 14);
        this.rightTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
        this.rightTubeExtruder.setUV(15, 14);
        
        this.collisionMeshExtruder = new PlaneExtruder(trackWidth, false);

        // The build volume is as wide as the track, 0.92446, and 1.15 tall, with closed ends.
        this.buildVolumeMeshExtruder = new BoxExtruder(trackWidth, buildVolumeHeight);
        this.buildVolumeMeshExtruder.closeEnds = true;

        setModelExtruders(new Extruder[]{this.leftTubeExtruder, this.rightTubeExtruder});
    }
    
    public override void sampleAt(TrackSegment4 trackSegment, float t)
    {
        base.sampleAt(trackSegment, t);

        Vector3 up = trackSegment.getNormal(t);
        Vector3 trackPivot = getTrackPivot(trackSegment.getPoint(t), up);
        
        Vector3 forward = trackSegment.getTangentPoint(t);

        Vector3 right = Vector3.Cross(up, forward).normalized;
            
        //this is actually the draw offset for the beams
        Vector3 toRight = trackPivot + (right * trackWidth / 2);
        Vector3 toLeft = trackPivot - (right * trackWidth / 2);
        
        this.leftTubeExtruder.extrude(toRight, forward, up);
        this.rightTubeExtruder.extrude(toLeft, forward, up);
        // The collision plane follows the pivot at full track width.
        collisionMeshExtruder.extrude(trackPivot, forward, up);
    }

    public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
        base.afterExtrusion(trackSegment, putMeshOnGO);
    }

    public override Mesh getMesh(GameObject putMeshOnGO)
    {
        return MeshCombiner.start().add(new Extruder[] {
            this.leftTubeExtruder, 
            this.rightTubeExtruder  
        }).end(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Mesh getCollisionMesh(GameObject putMeshOnGO)
    {
        return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Extruder getBuildVolumeMeshExtruder()
    {
        return buildVolumeMeshExtruder;
    }

    public override float trackOffsetY()
    {
        // A negative offset, unlike the 0.075 used by the dark ride generator.
        return -0.075f;
    }

    public override float getTunnelOffsetY()
    {
        return 0.1f;
    }

    public override float getTunnelSampleOffsetY(TrackSegment4 trackSegment)
    {
        return -0.1f;
    }

    public override float getSupportOffsetY()
    {
        return 0.1f;
    }

    public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
    {
        // A fixed width of 1.35, wider than the 0.92446 build volume.
        return 1.35f;
    }

    public override float getTunnelHeight()
    {
        // 1.15 + 0.15 gives a tunnel 1.3 tall.
        return buildVolumeHeight + 0.15f;
    }

    protected override float railHalfHeight()
    {
        return sideTubesRadius;
    }
}
