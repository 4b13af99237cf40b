/*
 * Builds one segment of a flat car track: a road plane with a box bumper on each side and a box
 * beam along the centre, plus any lift extruders placed at a centre point off the road. prepare
 * creates the extruders and a closed build-volume box as wide as the road. sampleAt extrudes every
 * part from the pivot frame at each t, and getMesh combines the four road parts into one mesh. No
 * collision mesh is produced.
 */
using UnityEngine;

public class CarRideMeshGenerator : MeshGenerator
{
    private PlaneExtruder roadExtruder;
    private BoxExtruder rightBumperExtruder;
    private BoxExtruder leftBumperExtruder;
    private BoxExtruder centerBeamExtruder;

    private const float sideTubesRadius = 0.01272f;
    private const float buildVolumeHeight = 0.81f;
    private const float bumperWidth = 0.0241f;
    private const float bumperHeight = 0.03827f;
    private const float bumperOffsetY = 0.00798f;
    private const float centerBeamWidth = 0.03658f;
    private const float centerBeamHeight = 0.03172f;

    private Vector3 previousTangent;

    protected override void Initialize()
    {
        base.Initialize();

        trackWidth = 0.75f;
    }

    public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.prepare(trackSegment, putMeshOnGO);

        putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;

        // The road spans the full 0.75 track width.
        roadExtruder = new PlaneExtruder(trackWidth, true);
        roadExtruder.setUVRange(0.01f, 0.865f, 1f, 1f);

        rightBumperExtruder = new BoxExtruder(bumperWidth, bumperHeight);
        rightBumperExtruder.setUV(14, 15);

        leftBumperExtruder = new BoxExtruder(bumperWidth, bumperHeight);
        leftBumperExtruder.setUV(14, 15);

        centerBeamExtruder = new BoxExtruder(centerBeamWidth, centerBeamHeight);
        centerBeamExtruder.setUV(15, 14);

        buildVolumeMeshExtruder = new BoxExtruder(trackWidth, buildVolumeHeight);
        buildVolumeMeshExtruder.closeEnds = true;

        previousTangent = trackSegment.getTangentPoint(0);

        setModelExtruders(new Extruder[] { roadExtruder, rightBumperExtruder, leftBumperExtruder, centerBeamExtruder });
    }

    public override void sampleAt(TrackSegment4 trackSegment, float t)
    {
        base.sampleAt(trackSegment, t);

        Vector3 normal = trackSegment.getNormal(t);
        Vector3 pivot = getTrackPivot(trackSegment.getPoint(t), normal);
        Vector3 tangent = trackSegment.getTangentPoint(t);
        Vector3 left = Vector3.Cross(normal, tangent).normalized;

        // Lift extruders use this point, offset by the inherited centre-point height, instead of
        // the road pivot.
        Vector3 c = pivot + (normal * getCenterPointOffsetY());
        
        roadExtruder.extrude(pivot, tangent, normal);
        // Each bumper's centre sits half the track width plus half a bumper width to the side,
        // 0.375 + 0.01205 = 0.38705, and 0.00798 back along the normal. The right bumper subtracts
        // the side axis and the left one adds it.
        rightBumperExtruder.extrude(pivot - left * (trackWidth / 2f + bumperWidth / 2) - normal * bumperOffsetY, tangent, normal);
        leftBumperExtruder.extrude(pivot + left * (trackWidth / 2f + bumperWidth / 2) - normal * bumperOffsetY, tangent, normal);
        // Shifted half the beam height, 0.01586, against the normal, so one face of the box lies
        // at the pivot.
        centerBeamExtruder.extrude(pivot - normal * centerBeamHeight / 2, tangent, normal);

        foreach (Extruder extruder in liftExtruders)
        {
            extruder.extrude(c, tangent, normal);
        }

        previousTangent = tangent;
    }

    public override Mesh getMesh(GameObject putMeshOnGO)
    {
        return
            MeshCombiner.start()
            .add(roadExtruder, rightBumperExtruder, leftBumperExtruder, centerBeamExtruder)
            .end(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Mesh getCollisionMesh(GameObject putMeshOnGO)
    {
        return null;
    }

    public override Extruder getBuildVolumeMeshExtruder()
    {
        return buildVolumeMeshExtruder;
    }

    public override float getSupportOffsetY()
    {
        return 0.03f;
    }

    public override float trackOffsetY()
    {
        return 0.02f;
    }
    public override float getTunnelOffsetY()
    {
        return 0.0175f;
    }

    public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
    {
        return 0.75f;
    }

    public override float getTunnelHeight()
    {
        // Tunnel height follows the build volume height of 0.81.
        return buildVolumeHeight;
    }

    protected override float railHalfHeight()
    {
        return 0;
    }
}
