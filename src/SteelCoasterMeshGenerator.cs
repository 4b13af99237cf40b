/*
 * Builds a steel track of three tubes around a pivot: a centre tube raised along the normal, two
 * side tubes half the track width to each side, and a flat collision plane through the pivot.
 * prepare creates the extruders for each segment and has to run before sampleAt, getMesh and
 * getCollisionMesh, which combine the tubes and return the plane.
 */
using UnityEngine;

public class SteelCoasterMeshGenerator : MeshGenerator
{
    private TubeExtruder centerTubeExtruder;
    private TubeExtruder leftTubeExtruder;
    private TubeExtruder rightTubeExtruder;
    private PlaneExtruder collisionMeshExtruder;

    private const float sideTubesRadius = 0.02665f;
    private const int sideTubesVertCount = 6;
    private const float centerTubeRadius = 0.06613f;
    private const int centerTubeVertCount = 8;

    private const float buildVolumeHeight = 0.8f;

    protected override void Initialize()
    {
        base.Initialize();
        // Only the width is overridden; crossbeam spacing keeps the base value.
        trackWidth = 0.45234f;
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

        collisionMeshExtruder = new PlaneExtruder(trackWidth, false);

        // The build volume takes the track width (0.45234) as its width, with a height of 0.8.
        buildVolumeMeshExtruder = new BoxExtruder(trackWidth, buildVolumeHeight);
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

        // The side tubes land 0.22617 to either side of the pivot, with v1 on the +right side.
        var right = Vector3.Cross(normal, forward).normalized;
        var v1 = pivot + (right * (trackWidth / 2));
        var v2 = pivot -(right * (trackWidth / 2));
        // The centre tube sits 0.08027 along the normal from the pivot.
        var point = pivot + normal * getCenterPointOffsetY();
        centerTubeExtruder.extrude(point, forward, normal);
        leftTubeExtruder.extrude(v1, forward, normal);
        rightTubeExtruder.extrude(v2, forward, normal);
        collisionMeshExtruder.extrude(pivot, forward, normal);

        foreach (var liftExtruder in liftExtruders)
        {
            // The lift sits below the centre tube, offset by the tube radius 0.06613 plus half the
            // chain lift height.
            liftExtruder.extrude(point - normal * (centerTubeRadius + chainLiftHeight / 2), forward, normal);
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
        // The plane is sampled at the pivot and converted into the parent's local space.
        return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Extruder getBuildVolumeMeshExtruder()
    {
        return buildVolumeMeshExtruder;
    }

    public override float getCenterPointOffsetY()
    {
        return 0.08027f;
    }

    public override float trackOffsetY()
    {
        // 0.25 plus heartlineOffset, so a change in heartlineOffset shifts the track offset by the
        // same amount.
        return 0.25f + heartlineOffset;
    }

    public override float getTunnelOffsetY()
    {
        return 0.2f;
    }

    public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
    {
        return 0.7f;
    }

    public override float getTunnelHeight()
    {
        return 1f;
    }

    protected override float railHalfHeight()
    {
        // Rail half height equals the side tube radius, 0.02665.
        return sideTubesRadius;
    }
}
