/*
 * Builds a spinning-coaster track from two thin side tubes plus a flat collision plane, following
 * the same prepare, sampleAt and afterExtrusion sequence as the other generators. prepare creates
 * the extruders and sizes the build volume, which is taller for elevator segments. sampleAt adds
 * one cross-section per t to each extruder and to the lift extruders. afterExtrusion places a
 * spin-lock indicator on segments that toggle spinning. Only the tubes form the visual mesh; the
 * plane is returned as the collision mesh.
 */
using UnityEngine;

public class SpinningCoasterMeshGenerator : MeshGenerator
{
    [SerializeField] private GameObject toggleSpinLockIndicatorGO;

    private TubeExtruder leftTubeExtruder, rightTubeExtruder;
    private PlaneExtruder collisionMeshExtruder;

    /// <summary>
    /// The tube radius doubles as railHalfHeight.
    /// </summary>
    private const float sideTubesRadius = 0.022835f;
    private const int sideTubesVertCount = 8;
    private const float buildVolumeHeight = 0.8f;
    private const float buildVolumeWidth = 0.9f;

    protected override void Initialize()
    {
        base.Initialize();
        trackWidth = 0.376f;
        crossBeamSpacing = 0.33333334f;
        bendCrossBeamsToTrackShape = true;
    }

    public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.prepare(trackSegment, putMeshOnGO);

        putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;
        leftTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
        leftTubeExtruder.setUV(15, 14);
        rightTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
        rightTubeExtruder.setUV(15, 14);
        collisionMeshExtruder = new PlaneExtruder(trackWidth);

        // For elevators the height covers the lift distance and takes the sign of sideDirection.
        // For example, elevatorHeight -3 with sideDirection -1 gives -3.8, and
        // getBuildVolumeOffsetY then returns 0.8 for that negative direction.
        if (trackSegment is ElevatorStraight)
        {
            buildVolumeMeshExtruder = new BoxExtruder(trackWidth,
                (buildVolumeHeight + Mathf.Abs((trackSegment as ElevatorStraight).elevatorHeight)) *
                (trackSegment as ElevatorStraight).sideDirection);
        }
        else
        {
            buildVolumeMeshExtruder = new BoxExtruder(trackWidth, buildVolumeHeight);
        }

        buildVolumeMeshExtruder.closeEnds = true;
        setModelExtruders(new Extruder[] {leftTubeExtruder, rightTubeExtruder});
    }

    public override void sampleAt(TrackSegment4 trackSegment, float t)
    {
        base.sampleAt(trackSegment, t);

        Vector3 normal = trackSegment.getNormal(t);
        Vector3 center = getTrackPivot(trackSegment.getPoint(t), normal);
        Vector3 tangent = trackSegment.getTangentPoint(t);
        // The tubes sit at ±trackWidth/2 along this sideways vector, which is 0.188 either side of
        // the centre.
        Vector3 lane = Vector3.Cross(normal, tangent).normalized;
        Vector3 sideTubesCenter = center + lane * trackWidth / 2f;
        Vector3 otherTubeCenter = center - lane * trackWidth / 2f;
        // Lift extruders run at the centre, raised along the normal by getCenterPointOffsetY.
        Vector3 centerNormalOffset = center + normal * getCenterPointOffsetY();

        leftTubeExtruder.extrude(sideTubesCenter, tangent, normal);
        rightTubeExtruder.extrude(otherTubeCenter, tangent, normal);
        // The full-width plane is used only by getCollisionMesh and is not part of getMesh.
        collisionMeshExtruder.extrude(center, tangent, normal);

        foreach (var liftExtruder in liftExtruders)
        {
            liftExtruder.extrude(centerNormalOffset, tangent, normal);
        }
    }

    public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.afterExtrusion(trackSegment, putMeshOnGO);

        // Needs both the segment flag and an assigned prefab; the indicator sits at the segment
        // start, raised along the normal, with -normal as its up vector.
        if (trackSegment.isToggleSpinning && toggleSpinLockIndicatorGO != null)
        {
            Vector3 normal = trackSegment.getNormal(0);
            Vector3 railPos = getTrackPivot(trackSegment.getPoint(0), normal);
            Vector3 tangent = trackSegment.getTangentPoint(0);

            GameObject indicatorGO = Object.Instantiate(toggleSpinLockIndicatorGO);
            indicatorGO.transform.parent = putMeshOnGO.transform;
            indicatorGO.transform.position = railPos + normal * getRotationIndicatorOffsetY();
            indicatorGO.transform.rotation = Quaternion.LookRotation(tangent, -normal);
        }
    }

    public override Mesh getMesh(GameObject putMeshOnGO)
    {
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

    protected override float getBuildVolumeOffsetY(TrackSegment4 trackSegment)
    {
        if (trackSegment is ElevatorStraight &&
            (trackSegment as ElevatorStraight).sideDirection < 0)
            return buildVolumeHeight;

        return 0f;
    }

    public override float trackOffsetY()
    {
        return 0.15f;
    }

    public override float trackElevatorCarOffsetY()
    {
        return 0.07f;
    }

    public override float getSupportOffsetY()
    {
        return 0.05f;
    }

    public override float getElevatorSupportOffsetY()
    {
        return 0.023f;
    }

    public override float getTunnelOffsetY()
    {
        return 0.03f;
    }

    /// <summary>
    /// A fixed width of 0.9, whatever the segment or t.
    /// </summary>
    public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
    {
        return buildVolumeWidth;
    }

    public override float getTunnelHeight()
    {
        return buildVolumeHeight;
    }

    protected override float railHalfHeight()
    {
        return sideTubesRadius;
    }
}
