/*
 * Builds the track mesh for a water-channel style ride from samples taken along a TrackSegment4.
 * prepare creates four profile extruders plus separate water and cut-terrain planes. sampleAt is
 * called for each sample and feeds the same pivot frame to all of them, and afterExtrusion turns
 * the two planes into child GameObjects with their own materials. Only the four profiles are
 * registered as model extruders and merged by getMesh. Every field is rebuilt in prepare, so
 * prepare has to run before sampleAt, afterExtrusion and getMesh for each segment.
 */
using UnityEngine;

public class SplashBattleMeshGenerator : MeshGenerator
{
    /// <summary>
    /// Prefab cloned in afterExtrusion at the segment start when the segment is toggle-aiming; if
    /// it is left unset, no indicator is placed.
    /// </summary>
    [SerializeField]
    private GameObject toggleAimingIndicatorGO;

    /// <summary>
    /// Assigned to the Water child's renderer; _FlowSpeed is set per renderer through a property
    /// block, not on this shared material.
    /// </summary>
    [SerializeField]
    private Material waterMaterial;

    [SerializeField]
    private Material cutTerrainMaterial;

    private ShapeExtruder leftTopExtruder;
    private ShapeExtruder rightTopExtruder;
    private ShapeExtruder bottomTubeOuterExtruder;
    private ShapeExtruder bottomTubeInnerExtruder;
    private PlaneExtruder waterExtruder;
    private PlaneExtruder cutTerrainExtruder;

    /// <summary>
    /// Height of the build-volume box, also returned by getTunnelHeight so tunnels match it.
    /// </summary>
    private const float buildVolumeHeight = 1.55f;
    private const float buildVolumeWidth = 0.95f;

    protected override void Initialize()
    {
        base.Initialize();
        // Set after base.Initialize so these values replace whatever the base assigned.
        liftFrictionWheelSpacing = 0.08f;
        crossBeamSpacing = 1.0f;
        trackWidth = 0.9575f;
    }

    public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.prepare(trackSegment, putMeshOnGO);
        putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;

        leftTopExtruder = new ShapeExtruder();
        // One upper lip of the channel, spanning x 0.47875 to 0.499 and y -0.02226 to 0.04452 in
        // the cross-section plane; it is an open polyline, so connectLastVertexToFirst is cleared
        // below.
        leftTopExtruder.setShape(new Vector3[]
        {
            new Vector3(0.47875f, -0.02226f, 0f),
            new Vector3(0.47875f, 0.04452f, 0f),
            new Vector3(0.4895f, 0.04452f, 0f),
            new Vector3(0.499f, 0.03709f, 0f),
            new Vector3(0.499f, 0.02226f, 0f),
            new Vector3(0.4895f, 0.02226f, 0f),
            new Vector3(0.4895f, 0f, 0f),
            new Vector3(0.499f, 0f, 0f),
            new Vector3(0.499f, -0.02226f, 0f)
        }, false);
        leftTopExtruder.connectLastVertexToFirst = false;
        leftTopExtruder.setUV(14, 14);

        rightTopExtruder = new ShapeExtruder();
        // The left profile mirrored across x = 0 and listed in reverse order, so the mirrored
        // outline runs in the same rotational sense as the left one.
        rightTopExtruder.setShape(new Vector3[]
        {
            new Vector3(-0.499f, -0.02226f, 0),
            new Vector3(-0.499f, 0f, 0),
            new Vector3(-0.4895f, 0f, 0),
            new Vector3(-0.4895f, 0.02226f, 0),
            new Vector3(-0.499f, 0.02226f, 0),
            new Vector3(-0.499f, 0.03709f, 0),
            new Vector3(-0.4895f, 0.04452f, 0),
            new Vector3(-0.47875f, 0.04452f, 0),
            new Vector3(-0.47875f, -0.02226f, 0)
        }, false);
        rightTopExtruder.connectLastVertexToFirst = false;
        rightTopExtruder.setUV(14, 14);
        

        bottomTubeOuterExtruder = new ShapeExtruder();
        // Outer skin of the channel floor: it starts at the right lip bottom (0.499, -0.02226),
        // drops to y -0.13624, crosses to the mirrored side and rises again, giving an open U
        // about 0.998 wide.
        bottomTubeOuterExtruder.setShape(new Vector3[]
        {
            new Vector3(0.49900f, -0.02226f, 0.00000f),
            new Vector3(0.49900f, -0.10009f, 0.00000f),
            new Vector3(0.46385f, -0.13624f, 0.00000f),
            new Vector3(-0.46385f, -0.13624f, 0.00000f),
            new Vector3(-0.49900f, -0.10009f, 0.00000f),
            new Vector3(-0.49900f, -0.02226f, 0.00000f)
        }, false);
        bottomTubeOuterExtruder.connectLastVertexToFirst = false;
        bottomTubeOuterExtruder.setUV(15, 14);

        bottomTubeInnerExtruder = new ShapeExtruder();
        // Inner skin, inset to x ±0.47875 and down to y -0.11624, traced in the opposite x
        // direction to the outer skin; its end points coincide with the inner lower corners of the
        // two top profiles at y -0.02226.
        bottomTubeInnerExtruder.setShape(new Vector3[]
        {
            new Vector3(-0.47875f, -0.02226f, 0f),
            new Vector3(-0.47875f, -0.09181f, 0f),
            new Vector3(-0.45557f, -0.11624f, 0f),
            new Vector3(0.45557f, -0.11624f, 0f),
            new Vector3(0.47875f, -0.09181f, 0f),
            new Vector3(0.47875f, -0.02226f, 0f)
        }, true);
        bottomTubeInnerExtruder.connectLastVertexToFirst = false;
        bottomTubeInnerExtruder.setUV(14, 14);

        // Flat plane the full track width (0.9575) for the water surface, with
        // trackSegment.getLength(0) passed into its UV range.
        waterExtruder = new PlaneExtruder(trackWidth, false);
        waterExtruder.setUVRange(0f, 1f, trackSegment.getLength(0), 1f);

        // Same plane settings as the water, but sampled lower in sampleAt and rendered with the
        // cut-terrain material.
        cutTerrainExtruder = new PlaneExtruder(trackWidth, false);
        cutTerrainExtruder.setUVRange(0f, 1f, trackSegment.getLength(0), 1f);

        // Box 0.95 wide by 1.55 tall, closed at both ends.
        buildVolumeMeshExtruder = new BoxExtruder(buildVolumeWidth, buildVolumeHeight);
        buildVolumeMeshExtruder.closeEnds = true;

        // Water and cut terrain are left out of this list and out of getMesh; they get their own
        // objects in afterExtrusion.
        setModelExtruders(new[]
        {
            leftTopExtruder,
            rightTopExtruder,
            bottomTubeOuterExtruder,
            bottomTubeInnerExtruder,
        });
    }

    protected override Extruder instantiateLiftExtruder(TrackSegment4 trackSegment)
    {
        // The conveyor belt is 60% of the track width: 0.9575 × 0.6 = 0.5745.
        return new ConveyorBeltExtruder(trackWidth * 0.6f);
    }

    public override void sampleAt(TrackSegment4 trackSegment, float t)
    {
        base.sampleAt(trackSegment, t);

        var normal = trackSegment.getNormal(t);
        var pivot = getTrackPivot(trackSegment.getPoint(t), normal);
        var forward = trackSegment.getTangentPoint(t);

        // All four profiles share the unshifted pivot; the y coordinates inside each profile set
        // its height.
        var point = pivot;

        leftTopExtruder.extrude(point, forward, normal);
        rightTopExtruder.extrude(point, forward, normal);
        bottomTubeOuterExtruder.extrude(point, forward, normal);
        bottomTubeInnerExtruder.extrude(point, forward, normal);

        foreach (var liftExtruder in liftExtruders)
        {
            // The belt runs 0.04 below the pivot along the normal.
            liftExtruder.extrude(point - normal * 0.04f, forward, normal);
        }

        waterExtruder.extrude(point, forward, normal);
        // getTunnelSampleOffsetY returns -0.05, so the cut-terrain plane runs 0.05 below the water
        // plane along the normal.
        cutTerrainExtruder.extrude(point + normal * getTunnelSampleOffsetY(trackSegment), forward, normal);
    }

    public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.afterExtrusion(trackSegment, putMeshOnGO);

        // An extruder that received no samples produces no child object.
        if(waterExtruder.vertices.Count > 0)
        {
            // worldToLocalMatrix brings world-space samples into the parent's local space, which
            // is why the child sits at zero local position with identity local rotation.
            var waterMesh = waterExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
            trackSegment.addGeneratedMesh(waterMesh);

            var waterGO = new GameObject("Water");
            waterGO.transform.parent = putMeshOnGO.transform;
            waterGO.transform.localPosition = Vector3.zero;
            waterGO.transform.localRotation = Quaternion.identity;
            var waterMeshRenderer = waterGO.AddComponent<MeshRenderer>();
            waterMeshRenderer.sharedMaterial = waterMaterial;
            var waterMeshFilter = waterGO.AddComponent<MeshFilter>();

            var propertyBlock = new MaterialPropertyBlock();
            // Reading the current block first keeps any per-renderer values that are already set.
            waterMeshRenderer.GetPropertyBlock(propertyBlock);
            // Example: a targetVelocity of 36 gives 36 × 0.2777778 = 10, then ÷ 3 ≈ 3.33.
            propertyBlock.SetFloat("_FlowSpeed", trackSegment.track.TrackedRide.targetVelocity * 0.2777778f * (1f / 3f)); //KPH to m/s / 3
            waterMeshRenderer.SetPropertyBlock(propertyBlock);

            waterMeshFilter.mesh = waterMesh;
        }

        if (cutTerrainExtruder.vertices.Count > 0)
        {
            var cutMesh = cutTerrainExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
            trackSegment.addGeneratedMesh(cutMesh);

            var cutMeshGO = new GameObject("CutTerrain");
            cutMeshGO.transform.parent = putMeshOnGO.transform;
            cutMeshGO.transform.localPosition = Vector3.zero;
            cutMeshGO.transform.localRotation = Quaternion.identity;
            cutMeshGO.layer = 25;
            var cutMeshRenderer = cutMeshGO.AddComponent<MeshRenderer>();
            cutMeshRenderer.sharedMaterial = cutTerrainMaterial;
            var cutMeshFilter = cutMeshGO.AddComponent<MeshFilter>();

            cutMeshFilter.mesh = cutMesh;
        }

        // place toggle aiming indicator if needed
        if (trackSegment.isToggleAiming && toggleAimingIndicatorGO != null)
        {
            // The frame is rebuilt at t = 0 so the indicator sits at the segment start, raised
            // along the normal by getRotationIndicatorOffsetY.
            var normal = trackSegment.getNormal(0);
            var pivot = getTrackPivot(trackSegment.getPoint(0), normal);
            var forward = trackSegment.getTangentPoint(0);

            GameObject toggleAimingIndicator = GameObject.Instantiate(toggleAimingIndicatorGO);
            toggleAimingIndicator.transform.parent = putMeshOnGO.transform;
            toggleAimingIndicator.transform.position = pivot + normal*getRotationIndicatorOffsetY();
            // The indicator faces along the track tangent with its up axis set to the reversed
            // normal.
            toggleAimingIndicator.transform.rotation = Quaternion.LookRotation(forward, -normal);
        }
    }

    public override Mesh getMesh(GameObject putMeshOnGO)
    {
        // Combines the four profile extruders into one mesh in the parent's local space.
        return MeshCombiner.start().add(new[]
        {
            leftTopExtruder,
            rightTopExtruder,
            bottomTubeOuterExtruder,
            bottomTubeInnerExtruder,
        }).end(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Mesh getCollisionMesh(GameObject putMeshOnGO)
    {
        // This track type provides no collision mesh.
        return null;
    }

    public override Extruder getBuildVolumeMeshExtruder()
    {
        return buildVolumeMeshExtruder;
    }

    protected override bool useFrictionWheels()
    {
        return true;
    }

    public override float getCrossBeamOffsetY()
    {
        return 0f;
    }

    public override float trackOffsetY()
    {
        return 0.02f;
    }

    protected override float getBuildVolumeOffsetY(TrackSegment4 trackSegment)
    {
        return -0.14f;
    }

    public override float getTunnelOffsetY()
    {
        return 0.145f;
    }

    public override float getTunnelSampleOffsetY(TrackSegment4 trackSegment)
    {
        return -0.05f;
    }

    /// <summary>
    /// The same 0.98 for every t, slightly wider than the 0.95 build volume.
    /// </summary>
    public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
    {
        return 0.98f;
    }

    public override float getTunnelHeight()
    {
        return buildVolumeHeight;
    }

    public override float getSupportOffsetY()
    {
        return 0.15f;
    }

    protected override float railHalfHeight()
    {
        // Zero, whereas the tubular generators return their side-tube radius.
        return 0f;
    }
}
