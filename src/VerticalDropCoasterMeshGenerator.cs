using UnityEngine;

public class VerticalDropCoasterMeshGenerator : MeshGenerator
{
    public GameObject flatCrossbeamGO;

    private TubeExtruder centerTubeExtruder, leftTubeExtruder, rightTubeExtruder;
    private PlaneExtruder collisionMeshExtruder;

    /// <summary>
    /// The tube radius also serves as railHalfHeight, so rail spacing matches the tube size.
    /// </summary>
    private const float tubesRadius = 0.03421f;
    private const int tubesVertCount = 6;
    private const float buildVolumeWidth = 0.92f;
    private const float buildVolumeHeight = 0.85f;

    #region MeshGenerator variables and methods

    protected override void Initialize()
    {
        base.Initialize();

        this.trackWidth = 0.47472f;
        this.crossBeamSpacing = 0.33333334f;
        this.bendCrossBeamsToTrackShape = true;
    }

    /**Called before sampling track positions, to create the required handlers
     * in this.trackPointExtruderHandler to perform the actual track mesh creation.
     * */
    public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.prepare(trackSegment, putMeshOnGO);

        // Set before extruding so the renderer already has the coaster material when the mesh is
        // assigned.
        putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;

        centerTubeExtruder = new TubeExtruder(tubesRadius, tubesVertCount);
        centerTubeExtruder.setUV(15, 14);
        centerTubeExtruder.closeEnds = true;

        leftTubeExtruder = new TubeExtruder(tubesRadius, tubesVertCount);
        leftTubeExtruder.setUV(15, 14);
        leftTubeExtruder.closeEnds = true;

        rightTubeExtruder = new TubeExtruder(tubesRadius, tubesVertCount);
        rightTubeExtruder.setUV(15, 14);
        rightTubeExtruder.closeEnds = true;

        collisionMeshExtruder = new PlaneExtruder(trackWidth);

        buildVolumeMeshExtruder = new BoxExtruder(buildVolumeWidth, buildVolumeHeight);
        buildVolumeMeshExtruder.closeEnds = true;

        // Only the three tubes are model extruders. The collision plane and the build volume are
        // handled separately.
        this.setModelExtruders(new Extruder[] {centerTubeExtruder, leftTubeExtruder, rightTubeExtruder });
    }

    /**Query the sampling method in this.trackPointExtruderHandler for a point along the track,
     * and perform the needed extrudes.
     * */
    public override void sampleAt(TrackSegment4 trackSegment, float t)
    {
        base.sampleAt(trackSegment, t);
        
        //samples on a single point
        Vector3 normal = trackSegment.getNormal(t);

        Vector3 trackPivot = this.getTrackPivot(trackSegment.getPoint(t), normal);

        Vector3 tangentPoint = trackSegment.getTangentPoint(t);
        // Sideways axis of the track, used to offset the two rails by half of trackWidth each.
        // With 0.47472, each rail sits 0.23736 from the pivot.
        Vector3 tangentVectorNormalized = Vector3.Cross(normal, tangentPoint).normalized;
        Vector3 leftPoint = trackPivot + tangentVectorNormalized * this.trackWidth / 2;
        Vector3 rightPoint = trackPivot - tangentVectorNormalized * this.trackWidth / 2;

        //do actual extrudes
        if (!useFlatTrackType(trackSegment))
        {
            // The center tube is skipped on near-vertical track, in step with the flat crossbeams
            // chosen in getCrossbeamVariation.
            Vector3 center = trackPivot + normal * getCenterPointOffsetY();
            this.centerTubeExtruder.extrude(center, tangentPoint, normal);
        }

        this.leftTubeExtruder.extrude(leftPoint, tangentPoint, normal);
        this.rightTubeExtruder.extrude(rightPoint, tangentPoint, normal);

        this.collisionMeshExtruder.extrude(trackPivot, tangentPoint, normal);

        //lift
        foreach (Extruder extruder in this.liftExtruders)
        {
            // The chain lift hangs half of chainLiftHeight below the pivot.
            extruder.extrude(trackPivot - normal * (this.chainLiftHeight / 2f), tangentPoint, normal);
        }
    }

    protected override GameObject getCrossbeamVariation(TrackSegment4 trackSegment, int beamNumber)
    {
        if (this.useFlatTrackType(trackSegment))
        {
            return flatCrossbeamGO;
        }

        return base.getCrossbeamVariation(trackSegment, beamNumber);
    }

    /// <summary>
    /// Should be aligned with the actual shape of the track, whether it uses flat or tube extruders this method determines.
    /// </summary>
    private bool useFlatTrackType(TrackSegment4 trackSegment)
    {
        // The segment counts as flat type when either the first curve's start tangent or the
        // segment direction is within about 11.5° of vertical (|dot| > 0.98). Crossbeams and the
        // center tube must use this same test.
        return Mathf.Abs(Vector3.Dot((trackSegment.curves[0].p1 - trackSegment.curves[0].p0).normalized, Vector3.up)) > 0.98f
               || Mathf.Abs(Vector3.Dot(trackSegment.getDirection(), Vector3.up)) > 0.98f;
    }

    /**Retrieves the final mesh ready for rendering.
     * The sub-meshes should be complete at this point, and will be in local position.
     * This class combines the sub-meshes and returns a final mesh representing the entire model.
     * */
    public override Mesh getMesh(GameObject putMeshOnGO)
    {
        return MeshCombiner.start().add(this.centerTubeExtruder, this.leftTubeExtruder, this.rightTubeExtruder).end(putMeshOnGO.transform.worldToLocalMatrix);
    }

    /**Same thing for the collision mesh
     * */
    public override Mesh getCollisionMesh(GameObject putMeshOnGO)
    {
        return this.collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Extruder getBuildVolumeMeshExtruder()
    {
        return this.buildVolumeMeshExtruder;
    }

    public override float getCenterPointOffsetY()
    {
        return 0.33222f;
    }

    public override float getCrossBeamOffsetY()
    {
        return 0f;
    }

    public override float trackOffsetY()
    {
        return 0.41f;
    }

    public override float getTunnelOffsetY()
    {
        return 0.35f;
    }

    public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
    {
        return 0.95f;
    }

    public override float getTunnelHeight()
    {
        return 1.3f;
    }

    protected override float railHalfHeight()
    {
        return tubesRadius;
    }

    #endregion
}
