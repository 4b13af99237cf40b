/*
 * Builds a monorail track mesh from one closed beam profile and a thin power rail tube beside it,
 * both extruded per sample in sampleAt. A box of trackWidth by 0.1 serves as the collision mesh,
 * and a separate 0.55 by 0.65 box serves as the build volume. prepare has to run before sampling,
 * because it creates all of these extruders.
 */
using UnityEngine;

public class MiniMonorailMeshGenerator : MeshGenerator
{
    private ShapeExtruder beamExtruder;
    private BoxExtruder powerRailTubeExtruder;
    private BoxExtruder collisionMeshExtruder;

    /// <summary>
    /// Small box section placed 0.035971 opposite the left vector and 0.034688 along the normal
    /// from the pivot.
    /// </summary>
    private const float powerRailTubeWidth = 0.0074f;
    private const float powerRailTubeHeight = 0.00948f;
    private const float powerRailTubeOffsetNormal = 0.034688f;
    private const float powerRailTubeOffsetLeft = -0.035971f;
    
    private const float buildVolumeWidth = 0.55f;
    private const float buildVolumeHeight = 0.65f;

    protected override void Initialize()
    {
        base.Initialize();
        trackWidth = 0.25068f;
    }
    
    public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.prepare(trackSegment, putMeshOnGO);
        
        putMeshOnGO.GetComponent<Renderer>().sharedMaterial = this.material;

        beamExtruder = new ShapeExtruder();
        // Symmetric eight-point section, 0.062152 wide and 0.093972 deep in -y from the center
        // point. Its corners are cut 0.006215 across and 0.00744 down, and its ends are closed.
        beamExtruder.setShape(new Vector3[]
        {
            new Vector3(0.0248610f, 0.000000f, 0f),
            new Vector3(0.0310760f, -0.007440f, 0f),
            new Vector3(0.0310760f, -0.086532f, 0f),
            new Vector3(0.0248610f, -0.093972f, 0f),
            new Vector3(-0.0248610f, -0.093972f, 0f),
            new Vector3(-0.0310760f, -0.086532f, 0f),
            new Vector3(-0.0310760f, -0.007440f, 0f),
            new Vector3(-0.0248610f, 0.000000f, 0f)
        }, true);
        beamExtruder.setUV(14, 15);
        beamExtruder.closeEnds = true;
        
        powerRailTubeExtruder = new BoxExtruder(powerRailTubeWidth, powerRailTubeHeight);
        powerRailTubeExtruder.setUV(14, 15);

        // Collision uses a 0.1-high box at the pivot rather than a flat strip.
        collisionMeshExtruder = new BoxExtruder(trackWidth, 0.1f);
        
        buildVolumeMeshExtruder = new BoxExtruder(buildVolumeWidth, buildVolumeHeight);
        buildVolumeMeshExtruder.closeEnds = true;
        
        setModelExtruders(beamExtruder, powerRailTubeExtruder);
    }

    public override void sampleAt(TrackSegment4 trackSegment, float t)
    {
        base.sampleAt(trackSegment, t);
        
        Vector3 normal = trackSegment.getNormal(t);
        Vector3 startTrackPivot = getTrackPivot(trackSegment.getPoint(t), normal);
        Vector3 tangent = trackSegment.getTangentPoint(t);

        Vector3 left = Vector3.Cross(normal, tangent).normalized;

        Vector3 powerRailPoint = startTrackPivot + left * powerRailTubeOffsetLeft;

        // The beam follows the base class's center point; lift geometry uses the same point
        // shifted half of chainLiftHeight against the normal.
        Vector3 centerPoint = startTrackPivot + normal * getCenterPointOffsetY();
        beamExtruder.extrude(centerPoint, tangent, normal);
        powerRailTubeExtruder.extrude(powerRailPoint + normal * powerRailTubeOffsetNormal, tangent, normal);
        collisionMeshExtruder.extrude(startTrackPivot, tangent, normal);

        foreach (Extruder liftExtrude in liftExtruders)
        {
            liftExtrude.extrude(centerPoint - normal * (chainLiftHeight / 2), tangent, normal);
        }
    }

    public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.afterExtrusion(trackSegment, putMeshOnGO);
    }
    
    public override Mesh getMesh(GameObject putMeshOnGO)
    {
        // Beam and power rail tube form the visible mesh, transformed into putMeshOnGO's local
        // space.
        return MeshCombiner.start()
            .add(beamExtruder, powerRailTubeExtruder)
            .end(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Mesh getCollisionMesh(GameObject putMeshOnGO)
    {
        // Returns the collision box accumulated by sampleAt.
        return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Extruder getBuildVolumeMeshExtruder()
    {
        return buildVolumeMeshExtruder;
    }

    public override float getCrossBeamOffsetY()
    {
        return 0.12703f;
    }

    public override float getSupportOffsetY()
    {
        return 0.10f;
    }

    public override float trackOffsetY()
    {
        return 0.11f;
    }

    public override float getTunnelOffsetY()
    {
        return 0.1f;
    }
    
    public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
    {
        return 0.6f;
    }
    
    public override float getTunnelHeight()
    {
        return 0.85f;
    }
    
    protected override float railHalfHeight()
    {
        return 0;
    }
}
