/*
 * Builds the mini coaster track mesh from two mirrored rail profiles, which sampleAt extrudes at
 * each sample point. It also builds a flat collision strip and a closed build volume box. prepare
 * has to run first, since it creates the extruders that sampleAt feeds and that getMesh and
 * getCollisionMesh read back. afterExtrusion adds nothing beyond the base class.
 */
using UnityEngine;

public class MiniCoasterMeshGenerator : MeshGenerator
{
    private ShapeExtruder leftTubeExtruder;
    private ShapeExtruder rightTubeExtruder;
    private PlaneExtruder collisionMeshExtruder;

    private const float buildVolumeHeight = 0.75f;

    protected override void Initialize()
    {
        base.Initialize();
        trackWidth = 0.2798f;
    }
    
    public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.prepare(trackSegment, putMeshOnGO);
        
        putMeshOnGO.GetComponent<Renderer>().sharedMaterial = this.material;
        
        leftTubeExtruder = new ShapeExtruder();
        // Profile across the track, relative to the rail point. It has an edge at x = 0 running
        // 0.06481 in -y, flanges at the top and bottom reaching x = -0.02672, and a web at x =
        // -0.0063 joining them.
        leftTubeExtruder.setShape(new Vector3[]
        {
            new Vector3(0.000000f, 0.000000f, 0f),
            new Vector3(0.000000f, -0.064810f, 0f),
            new Vector3(-0.026720f, -0.064810f, 0f),
            new Vector3(-0.026720f, -0.059150f, 0f),
            new Vector3(-0.006300f, -0.059150f, 0f),
            new Vector3(-0.006300f, -0.005670f, 0f),
            new Vector3(-0.026720f, -0.005670f, 0f),
            new Vector3(-0.026720f, 0.000000f, 0f)
        }, false);
        leftTubeExtruder.setUV(15, 14);
        
        rightTubeExtruder = new ShapeExtruder();
        // The left profile with x negated; this extruder is also marked inverted.
        rightTubeExtruder.setShape(new Vector3[]
        {
            new Vector3(0.000000f, 0.000000f, 0f),
            new Vector3(0.000000f, -0.064810f, 0f),
            new Vector3(0.026720f, -0.064810f, 0f),
            new Vector3(0.026720f, -0.059150f, 0f),
            new Vector3(0.006300f, -0.059150f, 0f),
            new Vector3(0.006300f, -0.005670f, 0f),
            new Vector3(0.026720f, -0.005670f, 0f),
            new Vector3(0.026720f, 0.000000f, 0f)
        }, false);
        rightTubeExtruder.setInverted(true);
        rightTubeExtruder.setUV(15, 14);

        // Strip as wide as the track, 0.2798, extruded at the pivot.
        collisionMeshExtruder = new PlaneExtruder(trackWidth);
        
        // Build volume width matches trackWidth here, with a height of 0.75.
        buildVolumeMeshExtruder = new BoxExtruder(trackWidth, buildVolumeHeight);
        buildVolumeMeshExtruder.closeEnds = true;

        setModelExtruders(leftTubeExtruder, rightTubeExtruder);
    }

    public override void sampleAt(TrackSegment4 trackSegment, float t)
    {
        base.sampleAt(trackSegment, t);
        
        Vector3 normal = trackSegment.getNormal(t);
        Vector3 startTrackPivot = getTrackPivot(trackSegment.getPoint(t), normal);
        Vector3 tangent = trackSegment.getTangentPoint(t);

        Vector3 left = Vector3.Cross(normal, tangent).normalized;
        
        // Rails sit ±0.1399 along left, half the track width either side of the pivot.
        Vector3 leftRailPoint = startTrackPivot + left * trackWidth * 0.5f;
        Vector3 rightRailPoint = startTrackPivot - left * trackWidth * 0.5f;

        leftTubeExtruder.extrude(leftRailPoint, tangent, normal);
        rightTubeExtruder.extrude(rightRailPoint, tangent, normal);
        collisionMeshExtruder.extrude(startTrackPivot, tangent, normal);

        foreach (Extruder liftExtrude in liftExtruders)
        {
            Vector3 centerPoint = startTrackPivot + normal * getCenterPointOffsetY();
            // Lift geometry is placed at the 0.03 center point, shifted against the normal by half
            // of chainLiftHeight.
            liftExtrude.extrude(centerPoint - normal * (chainLiftHeight / 2), tangent, normal);
        }
    }

    public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.afterExtrusion(trackSegment, putMeshOnGO);
    }
    
    public override Mesh getMesh(GameObject putMeshOnGO)
    {
        // Only the two rails form the visible mesh, transformed into putMeshOnGO's local space.
        return MeshCombiner.start()
            .add(leftTubeExtruder, rightTubeExtruder)
            .end(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Mesh getCollisionMesh(GameObject putMeshOnGO)
    {
        return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Extruder getBuildVolumeMeshExtruder()
    {
        return buildVolumeMeshExtruder;
    }

    public override float getCenterPointOffsetY()
    {
        return 0.03f;
    }

    /// <summary>
    /// Friction wheels share the 0.03 center point offset.
    /// </summary>
    public override float getFrictionWheelOffsetY()
    {
        return getCenterPointOffsetY();
    }

    public override float trackOffsetY()
    {
        return 0.14f;
    }

    public override float getTunnelOffsetY()
    {
        return 0.065f;
    }
    
    public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
    {
        return 0.650f;
    }
    
    public override float getTunnelHeight()
    {
        return 0.800f;
    }
    
    protected override float railHalfHeight()
    {
        return 0;
    }

    public override float getSupportOffsetY()
    {
        return 0.06f;
    }
}
