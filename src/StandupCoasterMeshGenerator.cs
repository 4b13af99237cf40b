/*
 * Builds a three-tube track. sampleAt places a thick centre tube above the pivot, two thin side
 * tubes half the track width to each side, and a flat collision plane through the pivot. prepare
 * creates these extruders for each segment and has to run first; getMesh merges the three tubes
 * and getCollisionMesh returns the plane. Every fourth crossbeam uses a separate prefab.
 */
using UnityEngine;

public class StandupCoasterMeshGenerator : MeshGenerator
{
    /// <summary>
    /// Prefab used for beams whose number is divisible by 4.
    /// </summary>
    public GameObject crossBeamVariationGO;

    private TubeExtruder centerTubeExtruder;
    private TubeExtruder leftTubeExtruder;
    private TubeExtruder rightTubeExtruder;
    private PlaneExtruder collisionMeshExtruder;

    private const float sideTubesRadius = 0.02399f;
    private const int sideTubesVertCount = 6;
    private const float centerTubeRadius = 0.058687f;
    private const int centerTubeVertCount = 8;

    private const float buildVolumeWidth = 0.55f;
    private const float buildVolumeHeight = 0.95f;

    protected override void Initialize()
    {
        base.Initialize();
        // 0.401454 between the side tube centres, with crossbeams every 0.25.
        trackWidth = 0.401454f;
        crossBeamSpacing = 0.25f;
    }

    public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.prepare(trackSegment, putMeshOnGO);
        putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;

        centerTubeExtruder = new TubeExtruder(centerTubeRadius, centerTubeVertCount);
        centerTubeExtruder.setUV(15, 14);
        centerTubeExtruder.closeEnds = true;

        leftTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
        leftTubeExtruder.setUV(15, 14);
        leftTubeExtruder.closeEnds = true;

        rightTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
        rightTubeExtruder.setUV(15, 14);
        rightTubeExtruder.closeEnds = true;

        // Collision plane as wide as the track, read only by getCollisionMesh.
        collisionMeshExtruder = new PlaneExtruder(trackWidth, false);


        buildVolumeMeshExtruder = new BoxExtruder(buildVolumeWidth, buildVolumeHeight);
        buildVolumeMeshExtruder.closeEnds = true;

        setModelExtruders(new[]
        {
            centerTubeExtruder,
            leftTubeExtruder,
            rightTubeExtruder,
        });
    }

    public override void sampleAt(TrackSegment4 trackSegment, float t)
    {
        base.sampleAt(trackSegment, t);

        var normal = trackSegment.getNormal(t);
        var pivot = getTrackPivot(trackSegment.getPoint(t), normal);
        var forward = trackSegment.getTangentPoint(t);

        // In Unity, Cross(normal, forward) points to the track's right, so v1 lies on the right
        // and v2 on the left, each 0.200727 from the pivot.
        var right = Vector3.Cross(normal, forward).normalized;
        var v1 = pivot + (right * (trackWidth / 2));
        var v2 = pivot - (right * (trackWidth / 2));
        // The centre tube sits getCenterPointOffsetY (0.156383) along the normal from the pivot.
        var point = pivot + normal * getCenterPointOffsetY();

        centerTubeExtruder.extrude(point, forward, normal);
        leftTubeExtruder.extrude(v1, forward, normal);
        rightTubeExtruder.extrude(v2, forward, normal);
        collisionMeshExtruder.extrude(pivot, forward, normal);

        foreach (var liftExtruder in liftExtruders)
        {
            // The lift hangs just below the centre tube: the offset is its radius 0.058687 plus
            // half the chain lift height.
            liftExtruder.extrude(point - normal * (centerTubeRadius + chainLiftHeight / 2), forward, normal);
        }
    }

    protected override GameObject getCrossbeamVariation(TrackSegment4 trackSegment, int beamNumber)
    {
        // Beams 0, 4, 8 and so on get the variation; all others fall back to the base choice.
        if (beamNumber % 4 == 0)
        {
            return crossBeamVariationGO;
        }
        else
        {
            return base.getCrossbeamVariation(trackSegment, beamNumber);
        }
    }

    public override Mesh getMesh(GameObject putMeshOnGO)
    {
        return MeshCombiner.start().add(new[]
        {
            centerTubeExtruder,
            leftTubeExtruder,
            rightTubeExtruder,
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

    public override float getCenterPointOffsetY()
    {
        return 0.156383f;
    }

    public override float trackOffsetY()
    {
        // 0.25 plus heartlineOffset, so a change in heartlineOffset shifts the track offset by the
        // same amount.
        return 0.25f + heartlineOffset;
    }

    protected override float getBuildVolumeOffsetY(TrackSegment4 trackSegment)
    {
        return -0.2f;
    }

    public override float getSupportOffsetY()
    {
        return 0.1f;
    }

    public override float getTunnelOffsetY()
    {
        return 0.2f;
    }

    public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
    {
        return 0.65f;
    }

    public override float getTunnelHeight()
    {
        return 1.0f;
    }

    protected override float railHalfHeight()
    {
        // Rail half height equals the side tube radius (0.02399).
        return sideTubesRadius;
    }
}
