/*
 * Builds the meshes for a water-channel track segment and for its water, white water, terrain cut
 * and optional side waterfalls. prepare creates a fresh set of extruders for the segment. sampleAt
 * is then called at each parameter t and adds one cross-section to each active extruder.
 * afterExtrusion turns the filled extruders into child GameObjects, each with its own mesh and
 * material. The tube and waterfall-wall extruders are registered as model extruders, and getMesh
 * merges them into the main mesh. The channel widens or narrows with getRailWidth, so the tube
 * profiles are re-stretched at every sample; the three calls share the extruder fields and must
 * run in that order.
 */
using System;
using UnityEngine;

public class RiverRapidsMeshGenerator : MeshGenerator
{
    [SerializeField] private Material waterMaterial;
    [SerializeField] private Material whiteWaterMaterial;
    [SerializeField] private Material waterfallMaterial;
    [SerializeField] private Material cutTerrainMaterial;
    [SerializeField] private ParticleSystem rapidsSplashParticlesGO;

    /// <summary>
    /// Every extruder below is replaced in prepare for each segment, so values from the previous
    /// segment never carry over.
    /// </summary>
    private ShapeExtruder outerTubeExtruder;
    private ShapeExtruder innerTubeExtruder;

    private PlaneExtruder waterExtruder;
    private PlaneExtruder whiteWaterExtruder;
    private PlaneExtruder cutTerrainExtruder;

    private PlaneExtruder leftWaterfallExtruder;
    private PlaneExtruder rightWaterfallExtruder;
    private ShapeExtruder leftWaterfallWallExtruder;
    private ShapeExtruder rightWaterfallWallExtruder;
    
    /// <summary>
    /// Default build volume height; prepare raises it for segments with a waterfall on either side.
    /// </summary>
    private const float buildVolumeHeight = 0.85f;

    private const float waterHeight = 0.2f;
    private const float channelHeight = 0.303134f;
    /// <summary>
    /// Y of the channel rim, shared by the tube profiles and the bottom edge of both waterfall wall
    /// profiles.
    /// </summary>
    private const float channelOffset = 0.10313399f;
    private const float waterfallHeight = 1f;
    private const float extraChannelWidth = 0.03f;

    private const float rapidsParticleLaneSeparation = 0.25f;
    private const float rapidsParticleLaneBuffer = 0.15f;

    /// <summary>
    /// Tag put on the Water object and both waterfall objects in afterExtrusion.
    /// </summary>
    public const string waterTag = "RiverRapidsWater";
    
    /// <summary>
    /// Scratch buffers that getStretchedShape overwrites on every sample, so sampling allocates no
    /// new arrays.
    /// </summary>
    private Vector3[] innerTubeShapeStretched;
    private Vector3[] outerTubeShapeStretched;

    protected override void Initialize()
    {
        base.Initialize();
        liftFrictionWheelSpacing = 0.08f;
        crossBeamSpacing = 1f;
        trackWidth = 0.999f;
        // The buffers must have the same length as the base shapes, because getStretchedShape
        // indexes both arrays with one loop counter.
        outerTubeShapeStretched = new Vector3[outerTubeShape.Length];
        innerTubeShapeStretched = new Vector3[innerTubeShape.Length];
    }

    /// <summary>
    /// Creates this segment's extruders from its flags (rapids, left and right decoration) and
    /// picks the build volume size; all of this must happen before the first sampleAt call.
    /// </summary>
    public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.prepare(trackSegment, putMeshOnGO);

        putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;
        outerTubeExtruder = new ShapeExtruder();
        outerTubeExtruder.setShape(outerTubeShape);
        // The tube profiles are open U shapes whose first and last points are rim ends, so joining
        // them would draw a face across the channel top.
        outerTubeExtruder.connectLastVertexToFirst = false;
        outerTubeExtruder.setUV(15, 14);
        innerTubeExtruder = new ShapeExtruder();
        innerTubeExtruder.setShape(innerTubeShape);
        innerTubeExtruder.connectLastVertexToFirst = false;
        innerTubeExtruder.setUV(14, 14);

        waterExtruder = new PlaneExtruder(trackWidth);
        waterExtruder.setUVRange(0, 1, trackSegment.getLength(), 1f);

        // White water gets one extra cross-section 0.38 units behind the segment start, along the
        // start tangent, so it overlaps the previous segment; afterExtrusion adds a matching one
        // 0.38 past the end.
        if (trackSegment.isRapids)
        {
            whiteWaterExtruder = new PlaneExtruder(trackWidth - 0.04f);
            whiteWaterExtruder.setUVRange(0, 1, trackSegment.getLength(), 1f);
            //first white water extrusion is always with startpoint
            Vector3 normalStart = trackSegment.getNormal(0);
            Vector3 railPivot = getTrackPivot(trackSegment.getPoint(0), normalStart);
            Vector3 tangentStart = trackSegment.getTangentPoint(0);
            Vector3 startPos = railPivot - tangentStart * 0.38f;

            whiteWaterExtruder.extrude(startPos, tangentStart, normalStart);
            //extrude always uses 2 uv3s
            whiteWaterExtruder.uv3.Add(Vector2.zero);
            whiteWaterExtruder.uv3.Add(Vector2.zero);            
        }

        cutTerrainExtruder = new PlaneExtruder(trackWidth);
        cutTerrainExtruder.setUVRange(0, 1, trackSegment.getLength(), 1f);

        // Fixed atlas points used as flat colours on the wall faces; on both sides the top
        // coordinate goes to the two points of the inner face at x = ±0.48373.
        Vector2 topSurfaceTextureCoord = new Vector2(29f / 32f, 3f / 32f);
        Vector2 bottomSurfaceTextureCoord = new Vector2(31f / 32f, 3f / 32f);

        if (trackSegment.isDecoratedLeft)
        {
            leftWaterfallExtruder = new PlaneExtruder(1f);
            leftWaterfallExtruder.setUVRange(0, 1, trackSegment.getLength(), 1f);
            leftWaterfallWallExtruder = new ShapeExtruder();
            leftWaterfallWallExtruder.setShape(leftWaterfallWallShape, false);
            leftWaterfallWallExtruder.closeEnds = true;
            // One coordinate per point of the six-point wall profile, in the same order as
            // leftWaterfallWallShape.
            leftWaterfallWallExtruder.setUVCoords(new[]
                {
                    bottomSurfaceTextureCoord, bottomSurfaceTextureCoord, bottomSurfaceTextureCoord,
                    topSurfaceTextureCoord, topSurfaceTextureCoord, bottomSurfaceTextureCoord
                }
            );
            leftWaterfallWallExtruder.setUVRepeat(1, 0);
        }
        else
        {
            // Clearing both fields stops afterExtrusion's null checks from picking up a waterfall
            // left over from an earlier segment.
            leftWaterfallExtruder = null;
            leftWaterfallWallExtruder = null;
        }

        if (trackSegment.isDecoratedRight)
        {
            rightWaterfallExtruder = new PlaneExtruder(1f);
            rightWaterfallExtruder.setUVRange(0, 1, trackSegment.getLength(), 1f);
            rightWaterfallWallExtruder = new ShapeExtruder();
            rightWaterfallWallExtruder.setShape(rightWaterfallWallShape, false);
            rightWaterfallWallExtruder.closeEnds = true;
            rightWaterfallWallExtruder.setUVCoords(new[]
                {
                    bottomSurfaceTextureCoord, bottomSurfaceTextureCoord, topSurfaceTextureCoord,
                    topSurfaceTextureCoord, bottomSurfaceTextureCoord, bottomSurfaceTextureCoord
                }
            );
            rightWaterfallWallExtruder.setUVRepeat(1, 0);
        }
        else
        {
            rightWaterfallExtruder = null;
            rightWaterfallWallExtruder = null;
        }
        
        // This local hides the constant of the same name. For decorated segments it is 1.103134,
        // close to waterfallHeight plus channelOffset, so the volume reaches the top of the
        // waterfall walls.
        float buildVolumeHeight = RiverRapidsMeshGenerator.buildVolumeHeight;
        if (trackSegment.isDecoratedLeft || trackSegment.isDecoratedRight)
        {
            buildVolumeHeight = 1f + 0.103134f;
        }
        
        // Width starts at 95% of trackWidth; beforeBuildVolumeExtrusion resets it at every sample
        // to 95% of the current rail width.
        buildVolumeMeshExtruder = new BoxExtruder(trackWidth * 0.95f, buildVolumeHeight);
        buildVolumeMeshExtruder.closeEnds = true;
        // The waterfall wall entries are null when that side is not decorated.
        setModelExtruders(new Extruder[] { outerTubeExtruder, innerTubeExtruder, leftWaterfallWallExtruder, rightWaterfallWallExtruder });
    }

    /// <summary>
    /// Adds one cross-section at t to every active extruder. All pieces share the same pivot,
    /// tangent and normal, so they stay aligned along the curve.
    /// </summary>
    public override void sampleAt(TrackSegment4 trackSegment, float t)
    {
        base.sampleAt(trackSegment, t);
        // The profiles must be re-stretched before extrude, because the rail width can change
        // along the segment and extrude uses whatever shape is current.
        outerTubeExtruder.setShape(getStretchedShape(trackSegment, outerTubeShape, outerTubeShapeStretched, t));
        innerTubeExtruder.setShape(getStretchedShape(trackSegment, innerTubeShape, innerTubeShapeStretched, t));

        var width = getRailWidth(trackSegment, t);
        // With trackWidth 0.999 at factor 1, waterWidth is 0.949. The visible water is 0.9395
        // wide, the white water 0.909, and the cut terrain the full 0.949.
        float waterWidth = width - 0.05f;
        waterExtruder.setWidth(waterWidth * 0.99f);
        cutTerrainExtruder.setWidth(waterWidth);

        Vector3 normal = trackSegment.getNormal(t);
        Vector3 railPivot = getTrackPivot(trackSegment.getPoint(t), normal);
        Vector3 tangent = trackSegment.getTangentPoint(t);
        Vector3 pos = railPivot;

        outerTubeExtruder.extrude(pos, tangent, normal);
        innerTubeExtruder.extrude(pos, tangent, normal);

        foreach (var liftExtruder in liftExtruders)
        {
            // getFrictionWheelOffsetY returns 0.015, so the conveyor belts sit 0.025 below the
            // pivot along the normal.
            liftExtruder.extrude(pos + normal * (getFrictionWheelOffsetY() - 0.04f), tangent, normal);
        }

        // Lift hills and stations get no water surface, so afterExtrusion finds no water vertices
        // and builds neither Water nor WhiteWater for them.
        if (!trackSegment.isLifthill && !(trackSegment is Station))
        {
            waterExtruder.extrude(pos, tangent, normal);
        }

        if (trackSegment.isRapids)
        {
            whiteWaterExtruder.setWidth(waterWidth - 0.04f);
            whiteWaterExtruder.extrude(pos, tangent, normal);
        }

        // Cross(normal, tangent) points to the left side; the left pieces add this vector and the
        // right pieces subtract it.
        Vector3 perpToCenterDirection = Vector3.Cross(normal, tangent).normalized;
        if (trackSegment.isDecoratedLeft)
        {
            // The waterfall plane sits 0.07 inside the rail edge and is lowered by half of
            // waterfallHeight. The sideways direction is passed as its normal.
            leftWaterfallExtruder.extrude(
                pos + perpToCenterDirection * (width / 2f - 0.07f) - normal * (waterfallHeight / 2f),
                tangent, perpToCenterDirection);
            // The wall profiles are written for trackWidth, so they are shifted by half the extra
            // width. At width factor 1.2 the rail width is 1.1988, which gives a shift of 0.0999.
            leftWaterfallWallExtruder.extrude(pos + perpToCenterDirection * ((width - trackWidth) / 2f), tangent, normal);
        }

        if (trackSegment.isDecoratedRight)
        {
            rightWaterfallExtruder.extrude(pos - perpToCenterDirection * (width / 2f - 0.07f) - normal * (waterfallHeight / 2f), tangent,
                -perpToCenterDirection);
            rightWaterfallWallExtruder.extrude(pos - perpToCenterDirection * ((width - trackWidth) / 2f), tangent, normal);
        }

        // Terrain is cut on every sample, including on lift hills and stations.
        cutTerrainExtruder.extrude(pos, tangent, normal);
    }

    /// <summary>
    /// The conveyor belt is 60% of trackWidth, which is 0.5994.
    /// </summary>
    protected override Extruder instantiateLiftExtruder(TrackSegment4 trackSegment)
    {
        return new ConveyorBeltExtruder(trackWidth * 0.6f);
    }

    /// <summary>
    /// Turns the filled extruders into child objects under putMeshOnGO and registers each mesh with
    /// addGeneratedMesh. White water is built only inside the water branch, so it needs water
    /// vertices as well as the rapids flag.
    /// </summary>
    public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.afterExtrusion(trackSegment, putMeshOnGO);

        // Stations get lift friction wheels here; lift hills are handled by the base class.
        if (trackSegment is Station)
        {
            addLiftFrictionWheels(trackSegment, putMeshOnGO);
        }

        if (waterExtruder.vertices.Count > 0)
        {
            // One uv3 value per water vertex: ones on rapids segments, zeros elsewhere.
            Vector2 direction = Vector2.zero;
            if (trackSegment.isRapids)
            {
                direction = Vector2.one;
            }

            for (int i = 0; i < waterExtruder.vertices.Count; i++)
            {
                waterExtruder.uv3.Add(direction);
            }

            Mesh waterMesh = waterExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
            trackSegment.addGeneratedMesh(waterMesh);
            GameObject waterGO = new GameObject("Water")
            {
                transform =
                {
                    parent = putMeshOnGO.transform, localPosition = Vector3.zero, localRotation = Quaternion.identity
                },
                tag = RiverRapidsMeshGenerator.waterTag
            };

            MeshRenderer waterMeshRenderer = waterGO.AddComponent<MeshRenderer>();
            waterMeshRenderer.sharedMaterial = waterMaterial;
            MaterialPropertyBlock waterMaterialProperitesPropertyBlock = new MaterialPropertyBlock();
            waterMeshRenderer.GetPropertyBlock(waterMaterialProperitesPropertyBlock);
            // Flow speed is the ride's target velocity times 0.2777778 and then 0.33333334. A
            // target velocity of 36 gives about 3.33.
            waterMaterialProperitesPropertyBlock.SetFloat("_FlowSpeed",
                trackSegment.track.TrackedRide.targetVelocity * 0.2777778f * 0.33333334f);
            waterMeshRenderer.SetPropertyBlock(waterMaterialProperitesPropertyBlock);
            waterGO.AddComponent<MeshFilter>().mesh = waterMesh;

            if (trackSegment.isRapids)
            {
                // The loop starts after the two zero entries added in prepare, so only the sampled
                // vertices get ones and uv3 stays aligned with vertices before the end section is
                // added.
                for (int i = whiteWaterExtruder.uv3.Count; i < whiteWaterExtruder.vertices.Count; i++)
                {
                    whiteWaterExtruder.uv3.Add(Vector3.one);
                }
                
                //2nd white water with endpoint
                Vector3 normalEnd = trackSegment.getNormal(1f);
                Vector3 railPivotEnd = getTrackPivot(trackSegment.getPoint(1f), normalEnd);
                Vector3 tangentEnd = trackSegment.getTangentPoint(1f);
                // End overlap, 0.38 past the segment end along the end tangent; it mirrors the
                // start section built in prepare.
                Vector3 endPos = railPivotEnd + tangentEnd * 0.38f;

                whiteWaterExtruder.extrude(endPos, tangentEnd, normalEnd);
                //extrude always uses 2 uv3s
                whiteWaterExtruder.uv3.Add(Vector2.zero);
                whiteWaterExtruder.uv3.Add(Vector2.zero);            
                
                Mesh whiteWaterMesh = whiteWaterExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
                trackSegment.addGeneratedMesh(whiteWaterMesh);
                
                GameObject whiteWaterGO = new GameObject("WhiteWater")
                {
                    transform =
                    {
                        parent = putMeshOnGO.transform, localPosition = Vector3.zero, localRotation = Quaternion.identity
                    },
                    layer = (int) Layers.PreviewBuildVolume
                };

                MeshRenderer whiteWaterMeshRenderer = whiteWaterGO.AddComponent<MeshRenderer>();
                whiteWaterMeshRenderer.sharedMaterial = whiteWaterMaterial;
                MaterialPropertyBlock whiteWaterMaterialProperitesPropertyBlock = new MaterialPropertyBlock();
                whiteWaterMeshRenderer.GetPropertyBlock(whiteWaterMaterialProperitesPropertyBlock);
                whiteWaterMaterialProperitesPropertyBlock.SetFloat("_FlowSpeed",
                    trackSegment.track.TrackedRide.targetVelocity * 0.2777778f * 0.33333334f);
                whiteWaterMeshRenderer.SetPropertyBlock(whiteWaterMaterialProperitesPropertyBlock);
                whiteWaterGO.AddComponent<MeshFilter>().mesh = whiteWaterMesh;             
            }
        }
        // The cut terrain mesh goes on the TerrainCutter layer with cutTerrainMaterial.
        if (cutTerrainExtruder.vertices.Count > 0)
        {
            Mesh terrainMesh = cutTerrainExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
            trackSegment.addGeneratedMesh(terrainMesh);
            GameObject terrainGO = new GameObject("CutTerrain")
            {
                transform =
                {
                    parent = putMeshOnGO.transform, localPosition = Vector3.zero, localRotation = Quaternion.identity
                },
                layer = (int) Layers.TerrainCutter
            };

            terrainGO.AddComponent<MeshRenderer>().sharedMaterial = cutTerrainMaterial;
            terrainGO.AddComponent<MeshFilter>().mesh = terrainMesh;
        }

        // The null check covers undecorated sides; the vertex check covers decorated sides that
        // were never sampled.
        if (leftWaterfallExtruder != null && leftWaterfallExtruder.vertices.Count > 0)
        {
            // Swaps U and V and flips the new V, so (0.2, 0.7) becomes (0.7, 0.8). The right side
            // swaps without flipping, so the same point becomes (0.7, 0.2), mirroring the texture
            // for the plane that faces the other way.
            for (int i = 0; i < leftWaterfallExtruder.uv.Count; i++)
            {
                Vector3 uv = leftWaterfallExtruder.uv[i];
                float oldX = uv.x;
                uv.x = uv.y;
                uv.y = 1 - oldX;
                leftWaterfallExtruder.uv[i] = uv;
            }
            
            GameObject waterfallGO = new GameObject("WaterfallLeft")
            {
                transform =
                {
                    parent = putMeshOnGO.transform, localPosition = Vector3.zero, localRotation = Quaternion.identity
                },
               tag = RiverRapidsMeshGenerator.waterTag
            };
            waterfallGO.AddComponent<MeshRenderer>().sharedMaterial = waterfallMaterial;
            Mesh waterfallMesh = leftWaterfallExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
            trackSegment.addGeneratedMesh(waterfallMesh);
            waterfallGO.AddComponent<MeshFilter>().mesh = waterfallMesh;
        }
        
        if (rightWaterfallExtruder != null && rightWaterfallExtruder.vertices.Count > 0)
        {
            for (int i = 0; i < rightWaterfallExtruder.uv.Count; i++)
            {
                Vector3 uv = rightWaterfallExtruder.uv[i];
                float oldX = uv.x;
                uv.x = uv.y;
                uv.y = oldX;
                rightWaterfallExtruder.uv[i] = uv;
            }
            
            GameObject waterfallGO = new GameObject("WaterfallRight")
            {
                transform =
                {
                    parent = putMeshOnGO.transform, localPosition = Vector3.zero, localRotation = Quaternion.identity
                },
                tag = RiverRapidsMeshGenerator.waterTag
            };
            waterfallGO.AddComponent<MeshRenderer>().sharedMaterial = waterfallMaterial;
            Mesh waterfallMesh = rightWaterfallExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
            trackSegment.addGeneratedMesh(waterfallMesh);
            waterfallGO.AddComponent<MeshFilter>().mesh = waterfallMesh;
        }
    }

    /// <summary>
    /// Places a splash particle system at the segment start, offset sideways by offsetPercentage of
    /// the rail width. It walks the lane in 0.1 steps and stores each step's displacement as
    /// velocity-over-lifetime keys, so particles follow the lane. A size curve is built only when
    /// both fade values are non-zero.
    /// </summary>
    private void addRapidsParticles(TrackSegment4 trackSegment, GameObject putMeshOnGO, float offsetPercentage, float fadeInStart = 0, float fadeInEnd = 0)
    {
        var particleSystem = Instantiate(rapidsSplashParticlesGO);
        particleSystem.transform.parent = putMeshOnGO.transform;
        particleSystem.transform.localRotation = Quaternion.identity;

        AnimationCurve velocityXCurve = new AnimationCurve();
        AnimationCurve velocityYCurve = new AnimationCurve();
        AnimationCurve velocityZCurve = new AnimationCurve();
        AnimationCurve sizeFactor = new AnimationCurve();

        float sampleDistance = 0.1f;
        float currentDistance = sampleDistance;

        Vector3 oldPoint = trackSegment.getStartpoint();
        Vector3 normal = trackSegment.getNormal(0);
        Vector3 tangent = trackSegment.getTangentPoint(0);
        Vector3 perpToCenterDirection = Vector3.Cross(normal, tangent).normalized;
        float width = getRailWidth(trackSegment, 0);
        oldPoint = oldPoint + perpToCenterDirection * (width * offsetPercentage);

        // Raised by waterHeight along world up rather than along the track normal.
        particleSystem.transform.position = oldPoint + Vector3.up * waterHeight;

        float length = trackSegment.getLength();
        float lengthCurveFactor = length / trackSegment.getLength();
        float invSampleDistance = 1f / sampleDistance;
        // Samples run from 0.1 up to, but not including, the segment length; key times are the
        // curve parameter t.
        while (currentDistance < trackSegment.getLength())
        {
            float t = trackSegment.getTForDistance(currentDistance);
            Vector3 newPoint = trackSegment.getPoint(t);

            Vector3 normalNew = trackSegment.getNormal(t);
            Vector3 tangentNew = trackSegment.getTangentPoint(t);
            Vector3 perpCenter = Vector3.Cross(normalNew, tangentNew).normalized;

            width = getRailWidth(trackSegment, t);
            Vector3 lanePoint = perpCenter * (width * offsetPercentage);
            newPoint = newPoint + lanePoint;

            // The step displacement times 10 gives the velocity per unit distance. A step of
            // (0.05, 0, 0.08) becomes a key of (0.5, 0, 0.8).
            Vector3 diff = newPoint - oldPoint;
            oldPoint = newPoint;

            float curveValueT = t / lengthCurveFactor;
            velocityXCurve.AddKey(curveValueT, diff.x * invSampleDistance);
            velocityYCurve.AddKey(curveValueT, diff.y * invSampleDistance);
            velocityZCurve.AddKey(curveValueT, diff.z * invSampleDistance);
            if (fadeInStart != 0 && fadeInEnd != 0)
            {
                // lanePoint.magnitude * 2 equals width * |offsetPercentage| * 2. For width 1 and
                // offset 0.25 that is 0.5, and InverseLerp(0.4, 0.6, 0.5) gives a size of 0.5.
                sizeFactor.AddKey(curveValueT, Mathf.InverseLerp(fadeInStart, fadeInEnd, lanePoint.magnitude * 2));
            }

            currentDistance += sampleDistance;
        }

        // The first sample lies at distance 0.1, so each curve has no key at time 0; this copies
        // the first value to time 0.
        velocityXCurve.AddKey(0, velocityXCurve.keys[0].value);
        velocityYCurve.AddKey(0, velocityYCurve.keys[0].value);
        velocityZCurve.AddKey(0, velocityZCurve.keys[0].value);
        if (sizeFactor.keys.Length > 0)
        {
            sizeFactor.AddKey(0, sizeFactor.keys[0].value);
        }

        var velocityMod = particleSystem.velocityOverLifetime;
        ParticleSystem.MinMaxCurve velocityCurveRapids = new ParticleSystem.MinMaxCurve(1.0f, velocityXCurve);
        ParticleSystem.MinMaxCurve velocityCurveRapids1 = new ParticleSystem.MinMaxCurve(1.0f, velocityYCurve);
        ParticleSystem.MinMaxCurve velocityCurveRapids2 = new ParticleSystem.MinMaxCurve(1.0f, velocityZCurve);
        velocityMod.x = velocityCurveRapids;
        velocityMod.y = velocityCurveRapids1;
        velocityMod.z = velocityCurveRapids2;

        var sizeMod = particleSystem.sizeOverLifetime;
        if (sizeFactor.keys.Length > 0)
        {
            sizeMod.enabled = true;
            ParticleSystem.MinMaxCurve sizeCurve = new ParticleSystem.MinMaxCurve(1.0f, sizeFactor);
            sizeMod.size = sizeCurve;
        }
        else
        {
            sizeMod.enabled = false;
        }

        var main = particleSystem.main;
        // Lifetime equals the segment length, and the particle cap scales with it: a cap of 100 on
        // a 2.5-long segment becomes 250.
        main.startLifetime = length;
        main.maxParticles = Mathf.RoundToInt(main.maxParticles * length);
    }

    /// <summary>
    /// Only the tube and waterfall-wall profiles form the main mesh; water, white water, terrain
    /// cut and waterfalls are separate child objects built in afterExtrusion.
    /// </summary>
    public override Mesh getMesh(GameObject putMeshOnGO)
    {
        return MeshCombiner
            .start()
            .add(outerTubeExtruder, innerTubeExtruder, leftWaterfallWallExtruder, rightWaterfallWallExtruder)
            .end(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Mesh getCollisionMesh(GameObject putMeshOnGO)
    {
        // This generator returns no collision mesh.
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

    public override float getFrictionWheelOffsetY()
    {
        return 0.015f;
    }

    public override float trackOffsetY()
    {
        return 0.26f;
    }

    protected override float getBuildVolumeOffsetY(TrackSegment4 trackSegment)
    {
        return -0.15f;
    }

    public override float getSupportOffsetY()
    {
        return 0.275f;
    }

    public override float getTunnelOffsetY()
    {
        return waterHeight;
    }

    public override float getTunnelSampleOffsetY(TrackSegment4 trackSegment)
    {
        return 0;
    }

    public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
    {
        return getRailWidth(trackSegment, t);
    }
    
    public override float getTunnelSampleWidth(TrackSegment4 trackSegment, float t)
    {
        return 0.99f * getRailWidth(trackSegment, t);
    }

    public override float getTunnelHeight()
    {
        return 1.15f;
    }

    protected override float railHalfHeight()
    {
        return 0;
    }

    protected override Material[] getLiftMaterials()
    {
        return new[] {liftMaterial};
    }

    /// <summary>
    /// Keeps each base point's y and z and recomputes its x relative to the side that the sign of x
    /// selects. It writes into the caller's buffer and returns that buffer, so the result is
    /// overwritten by the next call with the same buffer.
    /// </summary>
    private Vector3[] getStretchedShape(TrackSegment4 trackSegment, Vector3[] baseShape, Vector3[] stretchedShape, float t)
    {
        for (int i = 0; i < stretchedShape.Length; i++)
        {
            stretchedShape[i] = baseShape[i];
            stretchedShape[i].x = getStretchedChannelXCoordinate(trackSegment,  baseShape[i].x > 0 ? trackWidth / 2f : -trackWidth / 2f, baseShape[i].x, t);
        }

        return stretchedShape;
    }
    
    private float getStretchedChannelXCoordinate(TrackSegment4 trackSegment, float relativeToSide, float baseX, float t)
    {
        float lerpedWidth = getRailWidth(trackSegment, t);
        // Keeps each point a fixed distance inside its side edge. At factor 1: 0.4995 * 0.999 -
        // (0.4995 - 0.48373) = 0.48323.
        return relativeToSide * lerpedWidth - (relativeToSide - baseX);
    }

    protected override void beforeBuildVolumeExtrusion(TrackSegment4 trackSegment, float t)
    {
        buildVolumeMeshExtruder.setWidth(getRailWidth(trackSegment, t) * 0.95f);
    }

    public override float getRailWidth(TrackSegment4 trackSegment, float t)
    {
        // Eases between the segment's start and end width factors and scales the result by
        // trackWidth. With factors 1 and 1.2 at t = 0.5, the factor is 1.1 and the width 1.0989.
        return Mathfx.Hermite(trackSegment.specialValueSegmentStartWidth, trackSegment.specialValueSegmentEndWidth, t) * trackWidth;
    }

    /// <summary>
    /// Crossbeams stretch along x to the current rail width; friction wheels use the same scaling.
    /// </summary>
    public override Vector3 getCrossbeamScaling(TrackSegment4 trackSegment, float t)
    {
        return new Vector3(getRailWidth(trackSegment, t), 1f, 1f);
    }

    public override Vector3 getFrictionWheelScaling(TrackSegment4 trackSegment, float t)
    {
        return getCrossbeamScaling(trackSegment, t);
    }

    #region Shape Generation
    /// <summary>
    /// Inner channel profile, symmetric about x = 0, running from the left rim down to the floor at
    /// -0.194 and up to the right rim. No point has x = 0, so each one is stretched toward a side.
    /// </summary>
    [NonSerialized]
    private Vector3[] innerTubeShape = new Vector3[10]
    {
        new Vector3(-0.48373f, channelOffset, 0f),
        new Vector3(-0.484007f, -0.07799801f, 0.0f),
        new Vector3(-0.468987f, -0.13719401f, 0f),
        new Vector3(-0.427194f, -0.17898701f, 0f),
        new Vector3(-0.367998f, -0.194007f, 0f),
        new Vector3(0.367998f, -0.194007f, 0f),
        new Vector3(0.427194f, -0.17898701f, 0f),
        new Vector3(0.468987f, -0.13719401f, 0f),
        new Vector3(0.484007f, -0.07799801f, 0f),
        new Vector3(0.48373f, channelOffset, 0f)
    };

    /// <summary>
    /// Outer shell profile, running from the right inner rim out to x = 0.53, down to -0.21, across
    /// the bottom and back up to the left inner rim.
    /// </summary>
    [NonSerialized] private Vector3[] outerTubeShape = new Vector3[12]
    {
        new Vector3(0.48373f, channelOffset, 0f),
        new Vector3(0.53f, channelOffset, 0f),
        new Vector3(0.53f, channelOffset, 0f),
        new Vector3(0.53f, -0.08010301f, 0f),
        new Vector3(0.513467f, -0.203505f, 0f),
        new Vector3(0.506045f, -0.21000002f, 0f),
        new Vector3(-0.506045f, -0.21000002f, 0f),
        new Vector3(-0.513467f, -0.203505f, 0f),
        new Vector3(-0.53f, -0.08010301f, 0f),
        new Vector3(-0.53f, channelOffset, 0f),
        new Vector3(-0.53f, channelOffset, 0f),
        new Vector3(-0.48373f, channelOffset, 0f)
    };

    /// <summary>
    /// Waterfall wall profile, rising from the channel rim to waterfallHeight with a 0.03-thick top
    /// lip that reaches inward to x = ±0.4. The right profile is the left one mirrored and
    /// traversed in the opposite order.
    /// </summary>
    [NonSerialized] private Vector3[] leftWaterfallWallShape = new Vector3[6]
    {
        new Vector3(-0.53f, waterfallHeight, 0f),
        new Vector3(-0.4f, waterfallHeight, 0f),
        new Vector3(-0.4f, waterfallHeight - 0.03f, 0f),
        new Vector3(-0.48373f, waterfallHeight - 0.03f, 0f),
        new Vector3(-0.48373f, channelOffset, 0f),
        new Vector3(-0.53f, channelOffset, 0f)
    };

    [NonSerialized] private Vector3[] rightWaterfallWallShape = new Vector3[6]
    {
        new Vector3(0.53f, waterfallHeight, 0f),
        new Vector3(0.53f, channelOffset, 0f),
        new Vector3(0.48373f, channelOffset, 0f),
        new Vector3(0.48373f, waterfallHeight - 0.03f, 0f),
        new Vector3(0.4f, waterfallHeight - 0.03f, 0f),
        new Vector3(0.4f, waterfallHeight, 0f)
    };
    #endregion
}
