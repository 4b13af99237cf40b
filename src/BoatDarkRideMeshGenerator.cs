/*
 * Generates the boat dark ride track meshes: plain beam track, a water trough for splashdown
 * segments, or both on a splashdown height change. `prepare` reads the segment and sets the
 * `normalTrack` and `waterTrack` flags. It then rebuilds the extruders each mode needs, and every
 * later call branches on those flags. `sampleAt` extrudes every active part at each sample and
 * hands water sampling to the nested `WaterTrackExtruder`. `afterExtrusion` turns the water and
 * cut-terrain planes into separate child objects, and `getMesh` merges the beams and trough into
 * one model mesh. `Initialize` must run before `prepare`, since it creates the water helper.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoatDarkRideMeshGenerator : MeshGenerator
{
    [SerializeField] private Material waterMaterial;

    [SerializeField] private Material cutTerrainMaterial;

    [SerializeField] private GameObject tubeCapGO;

    private BoxExtruder leftTopBeamExtruder;
    private BoxExtruder rightTopBeamExtruder;
    private ShapeExtruder leftBottomBeamExtruder;
    private ShapeExtruder rightBottomBeamExtruder;

    private PlaneExtruder collisionMeshExtruder;
    private WaterTrackExtruder waterTrackExtruder;
    /// <summary>
    /// Beam offsets and sizes in track space around the pivot: top beams sit 0.055032 below it and
    /// 0.401422 to each side, and bottom beams sit level with it, 0.162553 to each side.
    /// </summary>
    private const float sideBeamWidth = 0.01131f;
    private const float sideBeamHeight = 0.03599f;
    private const float sideBeamOffsetY = 0.055032f;
    private const float sideBeamOffsetSide = 0.401422f;
    private const float bottomBeamOffsetSide = 0.162553f;

    private const float buildVolumeHeight = 0.7f;
    private const float buildVolumeWidth = 0.95f;

    /// <summary>
    /// A splashdown `ChangeHeight4` sets both flags, so beams and trough are built together on that
    /// segment.
    /// </summary>
    private bool normalTrack = true;
    private bool waterTrack = false;

    protected override void Initialize()
    {
        base.Initialize();

        // The collision plane is this wide except on turntables, and the lift code reads
        // `crossBeamSpacing` from the base class.
        trackWidth = 0.325106f;
        crossBeamSpacing = 0.33333332538604736328125f;

        // Created once per generator; `prepare` replaces its inner extruders for each water
        // segment.
        this.waterTrackExtruder = new WaterTrackExtruder(this);
    }

    public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.prepare(trackSegment, putMeshOnGO);
        
        putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;

        // Mode cases: not a splashdown gives beams only; a splashdown that is a `ChangeHeight4`
        // gives beams and water; any other splashdown gives water only.
        this.waterTrack = trackSegment.isSplashdown;
        this.normalTrack = !this.waterTrack || trackSegment is ChangeHeight4;

        if (this.normalTrack)
        {
            // Fresh extruders per segment, so vertices from the previous segment never carry over.
            this.leftTopBeamExtruder = new BoxExtruder(sideBeamWidth, sideBeamHeight);
            this.leftTopBeamExtruder.setUV(14, 14);
            this.rightTopBeamExtruder = new BoxExtruder(sideBeamWidth, sideBeamHeight);
            this.rightTopBeamExtruder.setUV(14, 14);

            this.leftBottomBeamExtruder = new ShapeExtruder();
            // Eight-point profile, symmetric about x = 0: a flat top 0.076086 wide and 0.012095
            // deep over a narrower web 0.054682 wide reaching 0.055841 down. The right beam uses
            // the same profile.
            this.leftBottomBeamExtruder.setShape(new Vector3[]
            {
                new Vector3(-0.038043f, 0, 0),
                new Vector3(0.038043f, 0, 0),
                new Vector3(0.038043f, -0.012095f, 0),
                new Vector3(0.027341f, -0.012095f, 0),

                new Vector3(0.027341f, -0.055841f, 0),
                new Vector3(-0.027341f, -0.055841f, 0),

                new Vector3(-0.027341f, -0.012095f, 0),
                new Vector3(-0.038043f, -0.012095f, 0),
            }, false);
            this.leftBottomBeamExtruder.setUV(15, 14);

            this.rightBottomBeamExtruder = new ShapeExtruder();
            this.rightBottomBeamExtruder.setShape(new Vector3[]
            {
                new Vector3(-0.038043f, 0, 0),
                new Vector3(0.038043f, 0, 0),
                new Vector3(0.038043f, -0.012095f, 0),
                new Vector3(0.027341f, -0.012095f, 0),

                new Vector3(0.027341f, -0.055841f, 0),
                new Vector3(-0.027341f, -0.055841f, 0),

                new Vector3(-0.027341f, -0.012095f, 0),
                new Vector3(-0.038043f, -0.012095f, 0),
            }, false);
            this.rightBottomBeamExtruder.setUV(15, 14);
        }
        
        if (this.waterTrack)
        {
            // Builds the trough, water and cut-terrain extruders and sizes their UV range to this
            // segment's length.
            this.waterTrackExtruder.prepare(trackSegment, putMeshOnGO);
        }

        if (trackSegment is Turntable)
        {
            // A turntable widens both volumes to at least the segment length. A length of 1.2
            // gives a 1.2-wide plane and box; a length of 0.2 keeps 0.325106 and 0.95.
            this.collisionMeshExtruder = new PlaneExtruder(Mathf.Max(this.trackWidth, trackSegment.getLength(0)), false);
            this.buildVolumeMeshExtruder = new BoxExtruder(Mathf.Max(buildVolumeWidth, trackSegment.getLength(0)), buildVolumeHeight);
        }
        else
        {
            this.collisionMeshExtruder = new PlaneExtruder(this.trackWidth, false);
            this.buildVolumeMeshExtruder = new BoxExtruder(buildVolumeWidth, buildVolumeHeight);
        }
        this.buildVolumeMeshExtruder.closeEnds = true;

        // `extruderList` is shared with `getMesh`, so it is cleared before it is refilled for this
        // segment's flags.
        extruderList.Clear();

        if (this.normalTrack)
        {
            extruderList.Add(leftTopBeamExtruder);
            extruderList.Add(rightTopBeamExtruder);

            extruderList.Add(leftBottomBeamExtruder);
            extruderList.Add(rightBottomBeamExtruder);
        }
        
        if (this.waterTrack)
        {
            // Only the trough joins the model mesh; the water and cut-terrain planes are meshed on
            // their own in `afterExtrusion`.
            extruderList.Add(this.waterTrackExtruder.tubeExtruder);
        }
        
        setModelExtruders(extruderList.ToArray());
    }

    protected override Extruder instantiateLiftExtruder(TrackSegment4 trackSegment)
    {
        if (this.normalTrack)
        {
            // On beam track, two 0.12-wide belts are created at plus and minus the bottom beam
            // offset. One is added to `liftExtruders` here, and the other is returned to the base
            // caller. `sampleAt` extrudes whatever `liftExtruders` holds.
            ConveyorBeltExtruder ex = new ConveyorBeltExtruder(0.12f);
            ex.offsetLeft = bottomBeamOffsetSide;
            this.liftExtruders.Add(ex);
            return new ConveyorBeltExtruder(0.12f) { offsetLeft = -bottomBeamOffsetSide };
        }
        return base.instantiateLiftExtruder(trackSegment);
    }

    public override void sampleAt(TrackSegment4 trackSegment, float t)
    {
        base.sampleAt(trackSegment, t);

        Vector3 up = trackSegment.getNormal(t);
        Vector3 trackPivot = getTrackPivot(trackSegment.getPoint(t), up);
        
        Vector3 forward = trackSegment.getTangentPoint(t);

        if (this.normalTrack)
        {
            // With up (0,1,0) and forward (0,0,1), the cross product gives (1,0,0), so `right`
            // points to the track's right side.
            Vector3 right = Vector3.Cross(up, forward).normalized;

            // Lift belts sit half of `chainLiftHeight` below this point, which is raised from the
            // pivot by the base class center offset.
            Vector3 liftRailsPivot = trackPivot + up * this.getCenterPointOffsetY();

            // Both left-named beams are placed at plus `right`, and both right-named beams at
            // minus `right`.
            this.leftTopBeamExtruder.extrude(trackPivot - up * sideBeamOffsetY + right * sideBeamOffsetSide, forward, up);
            this.rightTopBeamExtruder.extrude(trackPivot - up * sideBeamOffsetY- right * sideBeamOffsetSide, forward, up);
            this.leftBottomBeamExtruder.extrude(trackPivot + right * bottomBeamOffsetSide, forward, up);
            this.rightBottomBeamExtruder.extrude(trackPivot - right * bottomBeamOffsetSide, forward, up);
            foreach (var extruder in this.liftExtruders)
            {
                extruder.extrude(liftRailsPivot - up * (this.chainLiftHeight / 2), forward, up);
            }
        }
       
        // Water sampling flattens the track to its lower end, so it uses its own pivot instead of
        // `trackPivot`.
        if(this.waterTrack)
        {
            this.waterTrackExtruder.sampleAt(trackSegment, t);
        }
        
        // The collision plane is extruded at every sample in every mode, so `getCollisionMesh`
        // always has a surface along the path.
        collisionMeshExtruder.extrude(trackPivot, forward, up);
    }

    public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.afterExtrusion(trackSegment, putMeshOnGO);

        // The vertex checks skip empty planes. This can happen because the helper returns early
        // for interior samples of a height change.
        if (this.waterTrack)
        {
            // Water
            if (this.waterTrackExtruder.waterExtruder.vertices.Count > 0)
            {
                // The mesh is converted to the local space of `putMeshOnGO`, so the child below
                // gets a zero local position and identity rotation to keep it aligned.
                Mesh waterMesh = this.waterTrackExtruder.waterExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
                trackSegment.addGeneratedMesh(waterMesh);
                
                GameObject water = new GameObject("Water");
                water.transform.parent = putMeshOnGO.transform;
                water.transform.localPosition = Vector3.zero;
                water.transform.localRotation = Quaternion.identity;

                MeshRenderer waterRenderer = water.AddComponent<MeshRenderer>();
                waterRenderer.sharedMaterial = this.waterMaterial;

                MaterialPropertyBlock properties = new MaterialPropertyBlock();
                waterRenderer.GetPropertyBlock(properties);
                
                var trackedRide = trackSegment.track.TrackedRide;
                // The flow speed is `targetVelocity` times 0.2777778 and then one third. For
                // example, 36 gives 10 and then about 3.33.
                properties.SetFloat("_FlowSpeed", trackedRide.targetVelocity * 0.2777778f * 0.33333334f);
                waterRenderer.SetPropertyBlock(properties);

                MeshFilter filter = water.AddComponent<MeshFilter>();
                filter.mesh = waterMesh;
            }
            
            // Cut terrain
            if (this.waterTrackExtruder.cutTerrainExtruder.vertices.Count > 0)
            {
                Mesh cutTerrainMesh = this.waterTrackExtruder.cutTerrainExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
                trackSegment.addGeneratedMesh(cutTerrainMesh);
                
                GameObject cutTerrain = new GameObject("CutTerrain");
                cutTerrain.transform.parent = putMeshOnGO.transform;
                cutTerrain.transform.localPosition = Vector3.zero;
                cutTerrain.transform.localRotation = Quaternion.identity;
                // Unlike the water object, the cut-terrain object is put on layer 25.
                cutTerrain.layer = 25;
                
                MeshRenderer cutTerrainRenderer = cutTerrain.AddComponent<MeshRenderer>();
                cutTerrainRenderer.sharedMaterial = this.cutTerrainMaterial;

                MeshFilter filter = cutTerrain.AddComponent<MeshFilter>();
                filter.mesh = cutTerrainMesh;
            }
        }
    }

    protected override CrossbeamData instantiateCrossbeams(TrackSegment4 trackSegment)
    {
        if (this.normalTrack)
        {
            return base.instantiateCrossbeams(trackSegment);
        }
        // Water-only segments get an empty `CrossbeamData` instead of the base crossbeams.
        return new CrossbeamData();
    }

    public override Mesh getMesh(GameObject putMeshOnGO)
    {
        // Rebuilds the same list as `prepare`, so it follows the flags set by the last `prepare`.
        extruderList.Clear();

        if (this.normalTrack)
        {
            extruderList.Add(leftTopBeamExtruder);
            extruderList.Add(rightTopBeamExtruder);

            extruderList.Add(leftBottomBeamExtruder);
            extruderList.Add(rightBottomBeamExtruder);
        }

        if (this.waterTrack)
        {
            extruderList.Add(this.waterTrackExtruder.tubeExtruder);
        }
        
        // Merges the active extruders into one mesh in the local space of `putMeshOnGO`.
        return MeshCombiner.start().add(extruderList.ToArray()).end(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Mesh getCollisionMesh(GameObject putMeshOnGO)
    {
        return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Extruder getBuildVolumeMeshExtruder()
    {
        return buildVolumeMeshExtruder;
    }

    public override float trackOffsetY()
    {
        return 0.075f;
    }

    public override bool shouldCreateTunnel(TrackSegment4 trackSegment, Vector3 samplePoint, float obstacleY)
    {
        //THIS IS A WORKAROUND TO FIX THE TUNNELS NOT BEING CREATED PROPERLY DUE TO THE TRACK_OFFSETY OF 0.075
        // the trick is to create the tunnels at the height of the lower end of the track segment
        if (trackSegment.isSplashdown)
        {
            // On a splashdown, the sample is dropped to the lower end's height, where the water
            // track is built. For example, with ends at 2.0 and 1.0, if the pivot there lands at
            // 1.0, the water top is 1.22; an obstacle at 1.15 then gets no tunnel.
            float startHeight = trackSegment.getStartpoint().y;
            float endHeight = trackSegment.getEndpoint().y;
            float lowerEnd = Mathf.Min(startHeight, endHeight);

            Vector3 sampleAtLowerEnd = samplePoint;
            sampleAtLowerEnd.y = lowerEnd;

            sampleAtLowerEnd = getTrackPivot(sampleAtLowerEnd, Vector3.down);
            if (sampleAtLowerEnd.y + WaterTrackExtruder.waterHeight > obstacleY)
            {
                return false;
            }
        }

        // Every other case, and any splashdown where the water top stays at or below the obstacle,
        // falls through to the base check.
        return base.shouldCreateTunnel(trackSegment, samplePoint, obstacleY);
    }

    public override float getTunnelOffsetY()
    {
        return 0.05f;
    }

    public override float getTunnelSampleOffsetY(TrackSegment4 trackSegment)
    {
        if (trackSegment.isSplashdown)
        {
            // Splashdown tunnel samples are taken 0.1 lower; all other segments use the base
            // offset.
            return -0.1f;
        }
        else
        {
            return base.getTunnelSampleOffsetY(trackSegment);
        }
    }

    public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
    {
        // 0.95 + 0.015 gives a tunnel 0.965 wide, slightly wider than the build volume.
        return buildVolumeWidth + 0.015f;
    }

    public override float getTunnelHeight()
    {
        // 0.7 + 0.1 gives a tunnel 0.8 tall.
        return buildVolumeHeight + 0.1f;
    }

    protected override float railHalfHeight()
    {
        return 0f;
    }

    public override float getSupportOffsetY()
    {
        return 0.05f;
    }

    public override float getTurntableSupportOffsetY()
    {
        return 0.075f;
    }
    
    protected override Material[] getLiftMaterials()
    {
        // Lifts use only the single lift material.
        return new[] {this.liftMaterial};
    }
    
    /// <summary>
    /// Reused list of model extruders, filled by both `prepare` and `getMesh`.
    /// </summary>
    private List<Extruder> extruderList = new List<Extruder>();

    /// <summary>
    /// Builds the water section of a splashdown: a trough shape, a water surface plane and a
    /// cut-terrain plane. All three are laid flat at the segment's lower end height. It keeps the
    /// outer generator for `getTrackPivot` and the tube cap prefab.
    /// </summary>
    private class WaterTrackExtruder
    {
        /// <summary>
        /// Public so the outer `shouldCreateTunnel` can test the water top against obstacles.
        /// </summary>
        public const float waterHeight = 0.22f;

        private const float centerPointOffsetY = 0f;
        private const float waterWidth = 0.98f;

        public ShapeExtruder tubeExtruder;
        public PlaneExtruder waterExtruder;
        public PlaneExtruder cutTerrainExtruder;

        private BoatDarkRideMeshGenerator meshGenerator;

        public WaterTrackExtruder(BoatDarkRideMeshGenerator meshGenerator)
        {
            this.meshGenerator = meshGenerator;
        }

        public void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
        {
            this.tubeExtruder = new ShapeExtruder();
            // Eighteen-point profile, symmetric about x = 0, about 0.99 wide and 0.26 tall, with
            // an inner floor rounding up into the walls. It passes `true` where the beam shapes
            // pass `false`.
            this.tubeExtruder.setShape(new Vector3[]
            {
                new Vector3(0.479659f, 0.243826f, 0f),
                new Vector3(0.495929f, 0.243826f, 0f),
                new Vector3(0.495929f, 0.113903f, 0f),

                new Vector3(0.479396f, -0.009499f, 0f),
                new Vector3(0.471974f, -0.015993f, 0f),

                new Vector3(-0.471974f, -0.015993f, 0f),
                new Vector3(-0.479396f, -0.009499f, 0f),

                new Vector3(-0.495929f, 0.113903f, 0f),
                new Vector3(-0.495929f, 0.243826f, 0f),
                new Vector3(-0.479659f, 0.243826f, 0f),

                new Vector3(-0.479936f, 0.116009f, 0f),
                new Vector3(-0.464916f, 0.056813f, 0f),
                new Vector3(-0.423123f, 0.015020f, 0f),
                new Vector3(-0.363928f, 0, 0),

                new Vector3(0.363928f, 0, 0),
                new Vector3(0.423123f, 0.015020f, 0f),
                new Vector3(0.464916f, 0.056813f, 0f),
                new Vector3(0.479936f, 0.116009f, 0f),
            }, true);
            this.tubeExtruder.setUV(15, 14);
           
            this.waterExtruder = new PlaneExtruder(waterWidth, false);         
            // The UV range starts at the full segment length; for a height change, `sampleAt`
            // narrows it to the flat splash stretch.
            this.waterExtruder.setUVRange(0, 1, trackSegment.getLength(0), 1);

            this.cutTerrainExtruder = new PlaneExtruder(waterWidth, false);         
            this.cutTerrainExtruder.setUVRange(0, 1, trackSegment.getLength(0), 1);
        }


        public void sampleAt(TrackSegment4 trackSegment, float t)
        {
            float startHeight = trackSegment.getStartpoint().y;
            float endHeight = trackSegment.getEndpoint().y;
            // Every water sample uses this lower height, so the trough stays level even on a
            // sloped segment.
            float lowerEnd = Mathf.Min(startHeight, endHeight);

            if (trackSegment is ChangeHeight4)
            {
                // Interior samples of a height change are skipped, so at most two extrusions are
                // made, one from each end sample.
                if (t > 0 && t < 1) return;

                bool goingDown = startHeight > endHeight;

                // this is the first splashdown sample. Find the end of the splashdown.
                if ((goingDown && t == 0) || (!goingDown && t == 1))
                {
                    float lowerT = 0;
                    float higherT = t;

                    Vector3 lowerPoint = trackSegment.getStartpoint();
                    // Walks the segment in 0.25 steps and tests each point against `lowerEnd` +
                    // 0.42. For example, with ends at 3 and 1, the threshold is 1.42.
                    for (float d = 0; d < trackSegment.getLength(0); d += 0.25f)
                    {
                        float t2 = trackSegment.getTForDistance(d);

                        Vector3 point = trackSegment.getPoint(t2);

                        // Going down, the loop stops at the first point below the threshold, and
                        // `higherT` becomes the last t above it. Going up, it stops at the first
                        // point above the threshold, and `higherT` becomes that t. If the loop
                        // never breaks, t is kept and the full-length UV range stays.
                        if ((point.y > lowerEnd + waterHeight + 0.2f) != goingDown)
                        {
                            //two cases:
                            //   * going down --> check interval from start..higher; t2 is higher; lowerT highest value where the same is not true.
                            //   * going up --> check interval lower..end; t2 is t, lowerT is lower; highest value where the same is not true
                            higherT = lowerT;
                            Vector3 lower = lowerPoint;
                            Vector3 higher = trackSegment.getEndpoint();
                            if (!goingDown)
                            {
                                higherT = t2;
                                lower = trackSegment.getStartpoint();
                                higher = point;
                            }

                            // Replacing t moves this end sample's extrusion below to the threshold
                            // crossing instead of the segment end.
                            t = higherT;
                            // Heights are zeroed so only horizontal distance counts. For example,
                            // (0,2,0) to (3,1,4) gives 5.
                            lower.y = 0;
                            higher.y = 0;
                            float distance = Vector3.Distance(lower, higher);
                            //update the distance of the splashdown so the wave texture is stretched correctly.
                            this.waterExtruder.setUVRange(0, 1, distance, 1);
                            this.cutTerrainExtruder.setUVRange(0, 1, distance, 1);

                            break;
                        }

                        lowerT = t2;
                        lowerPoint = point;
                    }

                    // `getTrackPivot` is called with down here, so -up is world up for
                    // `LookRotation`.
                    Vector3 up = Vector3.down;
                    Vector3 point1 = trackSegment.getPoint(higherT);
                    point1.y = lowerEnd;
                    Vector3 trackPivot = meshGenerator.getTrackPivot(point1, up);
                    Vector3 forward = trackSegment.getTangentPoint(higherT);
                    forward.y = 0;
                    forward.Normalize();

                    // The cap is placed at the crossing, at lower-end height, facing along the
                    // flattened tangent, and parented to the segment.
                    GameObject GO = UnityEngine.Object.Instantiate(meshGenerator.tubeCapGO, trackPivot, Quaternion.LookRotation(forward, -up));
                    GO.transform.parent = trackSegment.transform;
                }
            }
            
            Vector3 up1 = Vector3.down;
            
            Vector3 cPoint = trackSegment.getPoint(t);
            cPoint.y = lowerEnd;
            // As in the cap code, the point is dropped to `lowerEnd` and the pivot is taken with
            // up pointing down.
            Vector3 trackPivot1 = meshGenerator.getTrackPivot(cPoint, up1);
            
            Vector3 forward1 = trackSegment.getTangentPoint(t);
            forward1.y = 0;
            forward1.Normalize();
            
            Vector3 centerpoint = trackPivot1 + up1 * centerPointOffsetY;

            this.tubeExtruder.extrude(centerpoint, forward1, up1);
            // Because up1 is world down, subtracting it raises the planes: water sits 0.22 above
            // the trough center and cut terrain 0.21 above it.
            this.waterExtruder.extrude(centerpoint - up1 * waterHeight, forward1, up1);
            this.cutTerrainExtruder.extrude(centerpoint - up1 * (waterHeight - 0.01f), forward1, up1);
        }
    }
}
