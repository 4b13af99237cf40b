/*
 * Builds one segment of a water channel ride: an open trough made of an outer and an inner
 * profile, a water surface plane, a cut-terrain plane and conveyor-belt lifts. prepare creates all
 * of these extruders and the build volume, and sampleAt extrudes them at the pivot frame for each
 * t. afterExtrusion then turns the water and cut-terrain planes into child objects with their own
 * materials, adds friction wheels at stations and registers the generated meshes with the segment.
 * getMesh returns only the trough, and no collision mesh is produced.
 */
using UnityEngine;

public class CalmRiverRideMeshGenerator : MeshGenerator
{
    /// <summary>
    /// Given to the child objects made in afterExtrusion, not to the trough itself.
    /// </summary>
    [SerializeField] private Material waterMaterial;
    [SerializeField] private Material cutTerrainMaterial;
    
    private ShapeExtruder outerTubeExtruder, innerTubeExtruder;
    private PlaneExtruder waterExtruder;
    private PlaneExtruder cutTerrainExtruder;

    private const float buildVolumeWidth = 0.95f;
    private const float buildVolumeHeight = 1.17f;

    protected override void Initialize()
    {
        base.Initialize();

        liftFrictionWheelSpacing = 0.08f;        
        crossBeamSpacing = 1.0f;
        // Also sets the width of the water and cut-terrain planes and the base of the conveyor
        // belt width.
        trackWidth = 0.91346f;
    }

    public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.prepare(trackSegment, putMeshOnGO);

        putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;

        outerTubeExtruder = new ShapeExtruder();
        // Open outline from the positive-x inner rim out across the top lip, down the outside,
        // across the floor at -0.27997 and back up to the negative-x rim. Its end points match the
        // inner profile's, so the two meet along both rims.
        outerTubeExtruder.setShape(new Vector3[]
            {
                new Vector3(0.45673f, 0.07547f, 0f),
                new Vector3(0.46538f, 0.08412f, 0f),
                new Vector3(0.495f, 0.08412f, 0),
                new Vector3(0.495f, -0.25059f, 0),
                new Vector3(0.47062f, -0.27997f, 0f),
                new Vector3(-0.47062f, -0.27997f, 0f),
                new Vector3(-0.495f, -0.25059f, 0),
                new Vector3(-0.495f, 0.08412f, 0f),
                new Vector3(-0.46538f, 0.08412f, 0f),
                new Vector3(-0.45673f, 0.07547f, 0f)
            },
            true
        );
        outerTubeExtruder.connectLastVertexToFirst = false;
        outerTubeExtruder.setUV(15, 14);

        innerTubeExtruder = new ShapeExtruder();
        // Inner wall and floor of the trough, from the negative-x rim down to the floor at
        // -0.23246 and back up to the positive-x rim.
        innerTubeExtruder.setShape(new Vector3[]
            {
                new Vector3(-0.45673f, 0.07547f, 0f),
                new Vector3(-0.45673f, -0.20308f, 0f),
                new Vector3(-0.42735f, -0.23246f, 0f),
                new Vector3(0.42735f, -0.23246f, 0f),
                new Vector3(0.45673f, -0.20308f, 0f),
                new Vector3(0.45673f, 0.07547f, 0f)
            },
            true
        );
        innerTubeExtruder.connectLastVertexToFirst = false;
        innerTubeExtruder.setUV(14, 14);

        waterExtruder = new PlaneExtruder(trackWidth);
        // The UV range takes the segment length, so it is fixed for the whole segment when prepare
        // runs.
        waterExtruder.setUVRange(0, 1, trackSegment.getLength(), 1);
        
        cutTerrainExtruder = new PlaneExtruder(trackWidth);
        cutTerrainExtruder.setUVRange(0, 1, trackSegment.getLength(), 1);

        buildVolumeMeshExtruder = new BoxExtruder(buildVolumeWidth, buildVolumeHeight);
        buildVolumeMeshExtruder.closeEnds = true;

        setModelExtruders(new Extruder[] { outerTubeExtruder, innerTubeExtruder });
    }

    protected override Extruder instantiateLiftExtruder(TrackSegment4 trackSegment)
    {
        // The belt is 60% of the track width: 0.6 × 0.91346 ≈ 0.548.
        return new ConveyorBeltExtruder(trackWidth * 0.6f);
    }

    public override void sampleAt(TrackSegment4 trackSegment, float t)
    {
        base.sampleAt(trackSegment, t);

        Vector3 normal = trackSegment.getNormal(t);
        Vector3 pivot = getTrackPivot(trackSegment.getPoint(t), normal);
        Vector3 tangent = trackSegment.getTangentPoint(t);

        Vector3 bottomPivot = pivot;

        outerTubeExtruder.extrude(bottomPivot, tangent, normal);
        innerTubeExtruder.extrude(bottomPivot, tangent, normal);

        foreach (Extruder extruder in liftExtruders)
        {
            // Belts sit 0.04 against the normal from the trough pivot.
            extruder.extrude(bottomPivot - normal * 0.04f, tangent, normal);
        }

        // Lift hills and stations get no water, so the water plane stays empty for them and
        // afterExtrusion skips its child object.
        if (!trackSegment.isLifthill && !(trackSegment is Station))
        {
            waterExtruder.extrude(bottomPivot, tangent, normal);
        }
        
        // getTunnelSampleOffsetY returns 0 here, so the cut-terrain plane lies at the pivot; it is
        // extruded on every segment, stations and lifts included.
        cutTerrainExtruder.extrude(bottomPivot + normal * getTunnelSampleOffsetY(trackSegment), tangent, normal);
    }

    public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.afterExtrusion(trackSegment, putMeshOnGO);

        // useFrictionWheels returns true for this ride, and the wheels are added only on station
        // segments.
        if (trackSegment is Station)
        {
            addLiftFrictionWheels(trackSegment, putMeshOnGO);
        }

        // The vertex count is the only check, so a water object appears exactly on the segments
        // where sampleAt extruded water.
        if (waterExtruder.vertices.Count > 0)
        {
            Mesh mesh = waterExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
            trackSegment.addGeneratedMesh(mesh);

            // Parented at zero local position and identity rotation, so the mesh built with
            // putMeshOnGO's worldToLocalMatrix lines up with no further transform.
            GameObject waterGameObject = new GameObject("Water")
            {
                transform =
                {
                    parent = putMeshOnGO.transform,
                    localPosition = Vector3.zero,
                    localRotation = Quaternion.identity
                }
            };

            MeshRenderer renderer = waterGameObject.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = waterMaterial;
            // A property block sets the flow speed on this renderer alone, without changing the
            // shared water material.
            MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(materialPropertyBlock);
            // Example: a target velocity of 36 gives 36 × 0.2777778 = 10, and a third of that is
            // about 3.33.
            materialPropertyBlock.SetFloat("_FlowSpeed",
                trackSegment.track.TrackedRide.targetVelocity * 0.2777778f * 0.33333334f); // 0.2777778 = KPH_TO_MPS
            renderer.SetPropertyBlock(materialPropertyBlock);

            MeshFilter renderMesh = waterGameObject.AddComponent<MeshFilter>();
            renderMesh.mesh = mesh;
        }

        if (cutTerrainExtruder.vertices.Count > 0)
        {
            Mesh mesh = cutTerrainExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
            trackSegment.addGeneratedMesh(mesh);

            // Same child setup as the water, but on layer 25, with the cut-terrain material and no
            // property block.
            GameObject cutTerrainGameObject = new GameObject("CutTerrain")
            {
                layer = 25,
                transform =
                {
                    parent = putMeshOnGO.transform,
                    localPosition = Vector3.zero,
                    localRotation = Quaternion.identity
                }
            };

            MeshRenderer renderer = cutTerrainGameObject.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = cutTerrainMaterial;

            MeshFilter renderMesh = cutTerrainGameObject.AddComponent<MeshFilter>();
            renderMesh.mesh = mesh;
        }
    }

    public override Mesh getMesh(GameObject putMeshOnGO)
    {
        return
            MeshCombiner.start()
            .add(outerTubeExtruder, innerTubeExtruder)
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

    protected override bool useFrictionWheels()
    {
        return true;
    }

    public override float getCrossBeamOffsetY()
    {
        return 0;
    }

    public override float trackOffsetY()
    {
        // Equals the depth of the outer profile's floor, -0.27997.
        return 0.27997f;
    }

    protected override float getBuildVolumeOffsetY(TrackSegment4 trackSegment)
    {
        return -0.27f;
    }

    public override float getSupportOffsetY()
    {
        return 0.29f;
    }
    public override float getTunnelOffsetY()
    {
        return 0.27f;
    }

    /// <summary>
    /// Zero keeps the cut-terrain plane at the pivot in sampleAt.
    /// </summary>
    public override float getTunnelSampleOffsetY(TrackSegment4 trackSegment)
    {
        return 0f;
    }

    public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
    {
        return 1f;
    }

    public override float getTunnelSampleWidth(TrackSegment4 trackSegment, float t)
    {
        return 0.99f;
    }

    public override float getTunnelHeight()
    {
        return 1.2f;
    }

    protected override float railHalfHeight()
    {
        return 0;
    }

    protected override Material[] getLiftMaterials()
    {
        // A single material for the conveyor-belt lift.
        return new[] {liftMaterial};
    }
}
