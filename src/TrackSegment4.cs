/*
 * Models one piece of ride track as a chain of cubic Bézier curves kept in the segment's local
 * space, and derives everything else from them: world points, tangents, banked normals, per-lane
 * arc-length tables, gravity samples, the tiles it covers, its mesh and its build checks. A
 * segment is tied to a ride by setTrack, oriented from its predecessor by
 * initiateFromPreviousSegment, and needs calculateLengthAndNormals before distance, length or
 * normal queries give meaningful values, since those read cached arrays. Initialize then builds
 * the mesh and registers the segment under each crossed tile in park registries, which onKill
 * undoes. Specials such as lifts, launches and brakes are bits in one integer that steer pricing,
 * maintenance, speed limits and train events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Parkitect.UI;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Abstract base for all track pieces. Subclasses implement initiate, which
/// initiateFromPreviousSegment calls with the predecessor after startBinormal and the inherited
/// part of directionAngle are set, and before totalRotation and the start width are taken over.
/// </summary>
[SerializedPosition]
[SerializedRotation]
public abstract class TrackSegment4 : BuildableObject, IExtractDebugInfo, ITerraformListener, ITileSolidCoverChange, IWaterChangedListener, IBeforeDeserialize, IVisibilityTrackingObject
{
    /// <summary>
    /// Holds the last two samples of one sampling function so that consecutive positions can be
    /// joined into a line for tile tracing. advance moves the current sample to previous, then
    /// evaluates the function at the new t with the sampler's fixed side value.
    /// </summary>
    private class CrossedTileSampler
    {
        private Func<float, int, Vector3> sampleMethod;
        private int dir;

        public Vector3 previousPoint;
        public Vector3 currentPoint;

        public CrossedTileSampler(Func<float, int, Vector3> sampleMethod, int dir)
        {
            this.sampleMethod = sampleMethod;
            this.dir = dir;
        }

        public void advance(float t)
        {
            previousPoint = currentPoint;
            currentPoint = sampleMethod.Invoke(t, dir);
        }
    }

    /// <summary>
    /// Number of intervals in the arc-length, normal and gravity tables. Each table has lengthCount
    /// + 1 entries, one for each t = i / lengthCount, so with 100 the samples sit at t = 0, 0.01,
    /// ..., 1. The normals array is sized from this value when the segment is constructed.
    /// </summary>
    public static int lengthCount = 100;

    /// <summary>
    /// Requested size, turned into the effective size by getRealSize, which clamps it to
    /// 1..getMaximumSize.
    /// </summary>
    [NonSerialized, Serialized] public int size = 1;

    /// <summary>
    /// Curves in local space, ordered from start to end; addCurve converts them from world space.
    /// Each curve covers an equal share of the segment-wide t range (see curveIndex), whatever its
    /// actual length.
    /// </summary>
    [NonSerialized, Serialized] public List<CubicBezier> curves = new List<CubicBezier>();

    [NonSerialized] public bool isInitiated = false;

    /// <summary>
    /// Bank angle in degrees at the segment end: the predecessor's totalRotation plus deltaRotation
    /// plus getAdditionalTotalRotation, as set in initiateFromPreviousSegment.
    /// getSegmentStartRotation reverses that sum.
    /// </summary>
    [NonSerialized, Serialized, DontSerializeIfValue(0f)]
    public float totalRotation = 0f;

    /// <summary>
    /// Bank change in degrees across this segment. getNormal eases it in with a Hermite curve over
    /// the fraction of arc length covered, and getMeshExtrusionSamplePositions samples more densely
    /// once its absolute value reaches 360.
    /// </summary>
    [NonSerialized, Serialized, DontSerializeIfValue(0f)]
    public float deltaRotation = 0f;

    /// <summary>
    /// Heading in degrees, rounded to quarter degrees and including the logic transform's yaw;
    /// getWorldDirectionAngle subtracts that yaw again.
    /// </summary>
    [NonSerialized, Serialized] public float directionAngle = 0;

    /// <summary>
    /// Binormal at t = 0 in local space. calculateLength carries it along the curve to build every
    /// entry of normals, so changing it needs clearLength and a recalculation.
    /// </summary>
    [Serialized] private Vector3 startBinormal = Vector3.zero;

    /// <summary>
    /// Bit set of SpecialFlags, read and written through the is* properties; 0 means no specials.
    /// </summary>
    [Serialized, DontSerializeIfValue(0)] private int specials = 0;

    [NonSerialized, Serialized, DontSerializeIfValue(-1f)]
    public float specialValueTrainTargetVelocity = -1f;

    [NonSerialized, Serialized, DontSerializeIfValue(0)]
    public int specialValueCarRotationAngle = 0;

    [NonSerialized, Serialized, DontSerializeIfValue(-1f)]
    public float specialValueLaunchSpeed = -1f;

    [NonSerialized, Serialized, DontSerializeIfValue(-1f)]
    public float specialValueLaunchAcceleration = -1f;

    /// <summary>
    /// Holding-brake length copied into specialValueRemainingHoldingBrakeDuration when the front
    /// car enters; -1 means not set.
    /// </summary>
    [NonSerialized, Serialized, DontSerializeIfValue(-1)]
    public int specialValueHoldingBrakeDuration = -1;

    /// <summary>
    /// Countdown for the holding brake: onCarEnters resets it, onTrainTick lowers it while the
    /// train stands still, and getMaxSpeed returns 0 while it is still &gt;= 0.
    /// </summary>
    [NonSerialized, Serialized, DontSerializeIfValue(0f)]
    public float specialValueRemainingHoldingBrakeDuration = 0f;

    /// <summary>
    /// Taken over from the predecessor's end width in initiateFromPreviousSegment; isConnectedTo
    /// requires the two to match within 0.05 when the ride allows width changes.
    /// </summary>
    [NonSerialized, Serialized, DontSerializeIfValue(1f)]
    public float specialValueSegmentStartWidth = 1f;

    [NonSerialized, Serialized, DontSerializeIfValue(1f)]
    public float specialValueSegmentEndWidth = 1f;

    /// <summary>
    /// Read by updateRainProtection as a share of getLength and by isUnderground, where any
    /// non-zero value marks the segment as underground.
    /// </summary>
    [NonSerialized] public float undergroundLength = 0f;
    [NonSerialized] public int index = 0;

    /// <summary>
    /// Speed cap applied by trim brakes through getSpeedLimit; set from the special segment
    /// settings for block and trim brakes.
    /// </summary>
    [Serialized] public float maxSpeed { get; protected set; } = 2.777778f;

    private MeshGenerator meshGenerator;
    /// <summary>
    /// Meshes this segment owns: the extruded track mesh plus any registered through
    /// addGeneratedMesh. OnDestroy destroys each one.
    /// </summary>
    private List<Mesh> generatedMeshes = new List<Mesh>();
    /// <summary>
    /// Collision mesh produced by generateMesh and consumed in eventStart, which hands it to
    /// MouseCollisions and destroys it.
    /// </summary>
    private Mesh colliderMesh;

    /// <summary>
    /// Visibility score over all tracker positions, recomputed in onDecoScoreChanged; left out of
    /// blueprint serialization.
    /// </summary>
    [NonSerialized, Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)] public float decoResultScore;
    /// <summary>
    /// Positions whose visibility grid cells this segment listens to; onKill removes one listener
    /// per entry.
    /// </summary>
    [NonSerialized] public readonly List<Vector3> decoScoreTrackerPositions = new List<Vector3>();
    /// <summary>
    /// Share of the segment protected from rain, from 0 to 1, computed in updateRainProtection.
    /// </summary>
    private float rainProtection;

    /// <summary>
    /// Raised from onCarEnters and onCarLeaves for every car before the segment's own brake and
    /// sound handling runs.
    /// </summary>
    public event OnCarEntersHandler OnCarEnters;
    public delegate void OnCarEntersHandler(Train train, int carNumber);

    public event OnCarLeavesHandler OnCarLeaves;
    public delegate void OnCarLeavesHandler(Train train, int carNumber);

    /// <summary>
    /// Raised at the end of onKill, whether or not the segment was initialized or is a preview.
    /// </summary>
    public event OnDeleteSegmentHandler OnDeleteSegment;
    public delegate void OnDeleteSegmentHandler();

    /// <summary>
    /// Set only in onPositionedForPreview, and only while the park disallows underground building;
    /// otherwise it keeps its previous value.
    /// </summary>
    private bool hasUndergroundSection = false;
    /// <summary>
    /// Set by findHeadChoppers when a build volume is found along the track's clearance ray.
    /// </summary>
    [NonSerialized] public bool isHeadChopper = false;
    [NonSerialized] public float airtime = 0f;

    [NonSerialized] public List<TrackedRide.DataPoint> statsDataPoints = new List<TrackedRide.DataPoint>(20);
    
    /// <summary>
    /// Cumulative chord length from t = 0 to t = i / lengthCount, indexed [lane, i]. Row 0 is the
    /// centre line, rows 1.. follow laneOffsets. null means stale; calculateLength rebuilds it on
    /// demand and clearLength discards it.
    /// </summary>
    private float[,] arcLengths; 

    /// <summary>
    /// Unbanked local-space normals at each table sample, built by calculateLength; getNormal adds
    /// the deltaRotation bank on top.
    /// </summary>
    private Vector3[] normals = new Vector3[lengthCount + 1];

    /// <summary>
    /// Share of gravity along the track at each table sample; null until calculateGravitationValues
    /// runs, and reset to null by clearLength.
    /// </summary>
    private float[] gravitationValues;
    /// <summary>
    /// Sum of all entries of gravitationValues, reset to 0 on every recalculation.
    /// </summary>
    public double gravitationValuesChecksum = 0;

    private Vector3 previousTangent;

    private bool __isConnectedToNextSegment;
    private bool __isConnectedToPreviousSegment;

    public bool isConnectedToNextSegment
    {
        get { return __isConnectedToNextSegment; }
        set { __isConnectedToNextSegment = value; }
    }

    public bool isConnectedToPreviousSegment
    {
        get { return __isConnectedToPreviousSegment; }
        set { __isConnectedToPreviousSegment = value; }
    }

    /// <summary>
    /// Each flag is its own bit so several specials can be combined in specials; for example a lift
    /// hill that is also a trim brake stores 1 | 2048 = 2049.
    /// </summary>
    [Flags]
    public enum SpecialFlags
    {
        LIFTHILL = 1 << 0,
        CHANGE_CAR_ROTATION = 1 << 1,
        CHANGE_TRAIN_TARGET_VELOCITY = 1 << 2,
        TOGGLE_SPINNING = 1 << 3,
        TOGGLE_AIMING = 1 << 4,
        SPLASHDOWN = 1 << 5,
        LAUNCH = 1 << 6,
        HOLDING_BRAKE = 1 << 7,
        RAPIDS = 1 << 8,
        DECORATED_LEFT = 1 << 9,
        DECORATED_RIGHT = 1 << 10,
        TRIM_BRAKE = 1 << 11,
        BLOCK_BRAKE = 1 << 12,
        MAGNETIC_KICKER = 1 << 13
    }

    /// <summary>
    /// Each is* property below reads or writes exactly one bit of specials through hasSpecial and
    /// setSpecial.
    /// </summary>
    public bool isLifthill
    {
        get { return hasSpecial(SpecialFlags.LIFTHILL); }
        set { setSpecial(SpecialFlags.LIFTHILL, value); }
    }

    public bool isChangeCarRotation
    {
        get { return hasSpecial(SpecialFlags.CHANGE_CAR_ROTATION); }
        set { setSpecial(SpecialFlags.CHANGE_CAR_ROTATION, value); }
    }

    public bool isToggleSpinning
    {
        get { return hasSpecial(SpecialFlags.TOGGLE_SPINNING); }
        set { setSpecial(SpecialFlags.TOGGLE_SPINNING, value); }
    }

    public bool isToggleAiming
    {
        get { return hasSpecial(SpecialFlags.TOGGLE_AIMING); }
        set { setSpecial(SpecialFlags.TOGGLE_AIMING, value); }
    }

    public bool isChangeTrainTargetVelocity
    {
        get { return hasSpecial(SpecialFlags.CHANGE_TRAIN_TARGET_VELOCITY); }
        set { setSpecial(SpecialFlags.CHANGE_TRAIN_TARGET_VELOCITY, value); }
    }

    public bool isSplashdown
    {
        get { return hasSpecial(SpecialFlags.SPLASHDOWN); }
        set { setSpecial(SpecialFlags.SPLASHDOWN, value); }
    }

    public bool isLaunch
    {
        get { return hasSpecial(SpecialFlags.LAUNCH); }
        set { setSpecial(SpecialFlags.LAUNCH, value); }
    }

    public bool isHoldingBrake
    {
        get { return hasSpecial(SpecialFlags.HOLDING_BRAKE); }
        set { setSpecial(SpecialFlags.HOLDING_BRAKE, value); }
    }

    public bool isRapids
    {
        get { return hasSpecial(SpecialFlags.RAPIDS); }
        set { setSpecial(SpecialFlags.RAPIDS, value); }
    }

    public bool isDecoratedLeft
    {
        get { return hasSpecial(SpecialFlags.DECORATED_LEFT); }
        set { setSpecial(SpecialFlags.DECORATED_LEFT, value); }
    }

    public bool isDecoratedRight
    {
        get { return hasSpecial(SpecialFlags.DECORATED_RIGHT); }
        set { setSpecial(SpecialFlags.DECORATED_RIGHT, value); }
    }

    public bool isTrimBrake
    {
        get { return hasSpecial(SpecialFlags.TRIM_BRAKE); }
        set { setSpecial(SpecialFlags.TRIM_BRAKE, value); }
    }

    public bool isBlockBrake
    {
        get { return hasSpecial(SpecialFlags.BLOCK_BRAKE); }
        set { setSpecial(SpecialFlags.BLOCK_BRAKE, value); }
    }

    public bool isMagneticKicker
    {
        get { return hasSpecial(SpecialFlags.MAGNETIC_KICKER); }
        set { setSpecial(SpecialFlags.MAGNETIC_KICKER, value); }
    }

    /// <summary>
    /// For a segment that is both block brake and trim brake, getSpeedLimit applies maxSpeed only
    /// when this is true; set from the special segment settings for block brakes.
    /// </summary>
    [Serialized] public bool hasSpeedLimit { get; protected set; }

    public Track4 track { get; private set; }

    public bool dontRenderTunnels { get; set; } = false;

    /// <summary>
    /// Called from initiateFromPreviousSegment only when a predecessor exists; the first segment of
    /// a track never reaches it there.
    /// </summary>
    protected abstract void initiate(TrackSegment4 previousSegment);

    public CustomColors customColors { get; private set; }
    public MeshFilter meshFilter { get; private set; }

    public List<TrackAttachment> trackAttachments { get; private set; }

    public GameObject trackGameObject { get; protected set; }

    /// <summary>
    /// When true, calculateLength flips the binormal instead of rotating it wherever the top-down
    /// tangent turns by more than about 154 degrees (dot product below -0.9).
    /// </summary>
    protected virtual bool ignoreFlippedTangent
    {
        get { return false; }
    }

    /// <summary>
    /// One extrusion position in segment t. isEnd marks the end of a mesh part; isLast marks the
    /// end of the final part, where generateMesh does not call endModelExtruders.
    /// </summary>
    protected struct MeshExtrusionSamplePoint
    {
        public float t;
        public bool isEnd;
        public bool isLast;
    }

    /// <summary>
    /// Range of segment t that gets track mesh. Segments that do not implement
    /// IMultiPartTrackSegment use a single part from 0 to 1.
    /// </summary>
    public struct MeshExtrusionPart
    {
        public float startT;
        public float endT;

        public MeshExtrusionPart(float startT, float endT)
        {
            this.startT = startT;
            this.endT = endT;
        }
    }

    /// <summary>
    /// Reuses an existing CustomColors component or adds one, so customColors is set before
    /// Initialize applies colours.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        customColors = gameObject.GetComponent<CustomColors>();
        if (customColors == null)
        {
            customColors = gameObject.AddComponent<CustomColors>();
        }
    }

    /// <summary>
    /// Selection goes to the track's root object; a segment not yet attached to a track returns
    /// null.
    /// </summary>
    public override SerializedMonoBehaviour getRootObject(ObjectSelectionTool.SelectionType selectionType)
    {
        if (track == null)
        {
            return null;
        }

        return track.getRootObject(selectionType);
    }

    /// <summary>
    /// Curves must be added in order from start to end. The first call moves the segment's
    /// transform onto the curve start before any conversion, so every later curve is stored
    /// relative to that position.
    /// </summary>
    public void addCurve(CubicBezier curve)
    {
        // special case for the very first curve, because we need the position before we can transform the curves
        if (curves.Count <= 0)
        {
            transform.position = curve.p0;
            updatePositionAndLogicTransform();
        }

        // After the first curve, the transform has been snapped by
        // updatePositionAndLogicTransform, so the stored p0 of the first curve is its offset from
        // the snapped position.
        curve.inverseTransform(transform);
        curves.Add(curve);
    }

    /// <summary>
    /// Maps a segment-wide t to a curve index and rewrites t to that curve's own t. With 3 curves
    /// and t = 0.5, step = 0.333, index = 1 and t becomes 0.5; t = 1 gives 3, which clamps to index
    /// 2 with local t = 1.
    /// </summary>
    protected int curveIndex(ref float t)
    {
        float tt = t;
        float step = 1.0f / curves.Count;
        int index = Mathf.Min((int) (tt / step), curves.Count - 1);
        t = tt / step - index;
        return index;
    }

    /// <summary>
    /// Uses logicTransform rather than the Unity transform; subclasses may override how local
    /// points map to world space.
    /// </summary>
    public virtual Vector3 transformPoint(Vector3 point)
    {
        return logicTransform.TransformPoint(point);
    }

    public virtual Vector3 transformDirection(Vector3 direction)
    {
        return logicTransform.TransformDirection(direction);
    }

    /// <summary>
    /// Centre-line point without the heartline lift that getPoint adds.
    /// </summary>
    internal Vector3 getPointRaw(float t)
    {
        int index = curveIndex(ref t);
        Vector3 point = curves[index].getPoint(t);

        return transformPoint(point);
    }

    /// <summary>
    /// Lane 0 is the centre line, lifted along the banked normal by the mesh generator's
    /// heartlineOffset when that is positive. globalT is kept because curveIndex rewrites t, while
    /// getNormal needs the segment-wide value. Other lanes use laneOffsets[lane - 1], so lane 1 is
    /// the first offset.
    /// </summary>
    public Vector3 getPoint(float t, int lane = 0)
    {
        if (lane == 0)
        {
            float globalT = t;
            int index = curveIndex(ref t);
            Vector3 point = curves[index].getPoint(t);

            if (meshGenerator.heartlineOffset > 0)
            {
                point += getNormal(globalT) * meshGenerator.heartlineOffset;
            }

            return transformPoint(point);
        }
        else
        {
            return getPointWithSideOffset(t, track.TrackedRide.laneOffsets[lane - 1]);
        }
    }

    /// <summary>
    /// The side vector is normal × tangent, normalized, and the offset along it is added after
    /// transformPoint, in world units; a negative sideOffset moves to the other side.
    /// </summary>
    public Vector3 getPointWithSideOffset(float t, float sideOffset)
    {
        Vector3 normal = getNormal(t);
        Vector3 tangent = getTangentPoint(t);
        Vector3 binormal = Vector3.Cross(normal, tangent).normalized;

        int index = curveIndex(ref t);

        Vector3 point = curves[index].getPoint(t);
        if (meshGenerator.heartlineOffset > 0)
        {
            point += normal * meshGenerator.heartlineOffset;
        }

        return transformPoint(point) + binormal * sideOffset;
    }

    /// <summary>
    /// Picks the owning curve with curveIndex and converts its tangent from local to world
    /// direction.
    /// </summary>
    public Vector3 getTangentPoint(float t)
    {
        int index = curveIndex(ref t);
        return transformDirection(curves[index].getTangentPoint(t));
    }

    /// <summary>
    /// Linearly blends the two nearest table normals: t = 0.257 gives tPos 25 and weight 0.7
    /// between normals[25] and normals[26]. t = 1 returns the last entry directly because tPos + 1
    /// would be past the end. The result carries no bank and is not renormalized.
    /// </summary>
    public virtual Vector3 getNormalPoint(float t)
    {
        int tPos = (int) (t * lengthCount);
        float tt = t * lengthCount - tPos;
        if (tPos == lengthCount)
        {
            return transformDirection(normals[lengthCount]);
        }

        if (tPos + 1 >= normals.Length || tPos < 0)
        {
            Debug.LogError("Index out of range! Trying to get normal at point t=" + t + ", index=" + tPos +
                           ", normals array length=" + normals.Length);
        }

        return transformDirection(normals[tPos] + (normals[tPos + 1] - normals[tPos]) * tt);
    }

    /// <summary>
    /// Adds the bank: the table normal is rotated about the tangent by a Hermite ease from 0 to
    /// deltaRotation over the fraction of arc length covered, so a 90 degree deltaRotation gives 45
    /// degrees halfway along the distance. The distance lookup needs arcLengths to be calculated.
    /// </summary>
    public Vector3 getNormal(float t)
    {
        Vector3 normal = getNormalPoint(t);
        if (deltaRotation != 0)
        {
            Vector3 tangent = getTangentPoint(t);
            float totalDistance = getDistanceForT(t);
            float normalizedDistance = totalDistance / getLength();
            normal = (Quaternion) quaternion.AxisAngle(tangent, Mathfx.Hermite(0, deltaRotation, normalizedDistance) * Mathf.Deg2Rad) * normal;
        }

        return normal.normalized;
    }

    /// <summary>
    /// End direction taken from the last curve's p2 to p3 handle, so it reflects only the segment
    /// end.
    /// </summary>
    public virtual Vector3 getDirection()
    {
        CubicBezier bezier = curves[curves.Count - 1];
        return transformDirection(bezier.p3 - bezier.p2).normalized;
    }

    public virtual Vector3 getUpDirection()
    {
        return Vector3.up;
    }

    /// <summary>
    /// Heading of the segment end on the ground plane; dropping y and renormalizing turns (0, 0.6,
    /// 0.8) into (0, 0, 1). For ends within the 0.98 dot threshold of vertical, the stored
    /// direction angle plus the optional extra angle is used instead.
    /// </summary>
    public Vector3 getHorizontalDirection(float additionalDeltaDirectionAngle = 0f)
    {
        Vector3 direction = getDirection();

        // this check is need to avoid flipping, when the vector points to almost opposite direction
        // in that case, we rotate it around the down axis, so that we get a valid vector+
        if (Mathf.Abs(Vector3.Dot(Vector3.down, direction)) > 0.98f)
        {
            direction = (Quaternion) quaternion.AxisAngle(Vector3.down, (getWorldDirectionAngle() + additionalDeltaDirectionAngle) * Mathf.Deg2Rad) * Vector3.forward;
        }

        direction.y = 0f;
        direction.Normalize();

        return direction;
    }

    /// <summary>
    /// Snaps the horizontal heading to the nearer world axis: (0.6, 0, 0.8) becomes (0, 0, 1). On
    /// an exact 45 degree tie the z axis wins, because zeroing z needs a strictly larger |x|.
    /// </summary>
    public Vector3 getAxisDirection()
    {
        // no rotation needed, because we want to be without rotation to call this the "axis direction"
        Vector3 direction = getHorizontalDirection(0f);
        if (Mathf.Abs(direction.x) > Mathf.Abs(direction.z))
        {
            direction.z = 0;
        }
        else
        {
            direction.x = 0;
        }

        direction.Normalize();

        return direction;
    }

    /// <summary>
    /// Kills the segment and throws if setTrack was never called. Otherwise it builds the mesh,
    /// gives freshly built segments a copy of the ride's track colours (Clone keeps the ride's
    /// array separate), and for non-preview segments clears ground decorators at track level and
    /// registers the segment under every crossed tile, which onKill reverses.
    /// </summary>
    public override void Initialize()
    {
        if (track == null || track.TrackedRide == null)
        {
            Kill();
            throw new NonFatalException("TrackSegment (" + getDebugData() + ") doesn't belong to any track! Killed.");
        }

        generateMesh(meshGenerator);
        if (!isDeserialized)
        {
            applyCustomColors((Color[]) (track.TrackedRide.trackColors.Clone()));
        }

        if (!isPreview)
        {
            // remove ground decorators
            if (track.TrackedRide.removeGroundDecorators)
            {
                foreach (CrossedTileInfo crossedTile in getCrossedTiles().crossedTilesInfo)
                {
                    LandPatch terrain = gameController.park.getTerrain(crossedTile.getWorldX(), crossedTile.getWorldZ());
                    if (terrain != null)
                    {
                        // Decorators are removed when the track's lowest or highest sample on the
                        // tile lies within 0.3 of the terrain's lowest or highest height there, so
                        // only track running at ground level clears them.
                        if (Mathf.Abs(crossedTile.getMaxY() - terrain.getHighestHeight()) < 0.3f || Mathf.Abs(crossedTile.getMaxY() - terrain.getLowestHeight()) < 0.3f ||
                            Mathf.Abs(crossedTile.getMinY() - terrain.getHighestHeight()) < 0.3f || Mathf.Abs(crossedTile.getMinY() - terrain.getLowestHeight()) < 0.3f)
                        {
                            terrain.removeGroundDecorators();
                        }
                    }
                }
            }

            // register tile listener
            foreach (CrossedTileInfo crossedTile in getCrossedTiles().crossedTilesInfo)
            {
                gameController.park.trackSegmentRegistry.addObject(this, crossedTile.getWorldX(), crossedTile.getWorldZ());
                gameController.park.tileSolidCoverChangeRegistry.addObject(this, crossedTile.getWorldX(), crossedTile.getWorldZ());

                if (track.TrackedRide.canOnlyPlaceOnWater)
                {
                    gameController.park.tileTerraformingChangeRegistry.addObject(track.TrackedRide, crossedTile.getWorldX(), crossedTile.getWorldZ());
                }

                // Objects already registered on each tile get onTileObjectChanged queued through
                // ExecuteOnceThisFrame; null entries are skipped.
                foreach (var tileObjectPlaceRegistryObject in gameController.park.tileObjectPlacedRegistry.getObjects(crossedTile.getWorldX(), crossedTile.getWorldZ()))
                {
                    if (tileObjectPlaceRegistryObject!=null)
                    {
                        ExecuteOnceThisFrame.add(tileObjectPlaceRegistryObject.gameObject, tileObjectPlaceRegistryObject.onTileObjectChanged);
                    }
                }
            }
        }

        base.Initialize();
    }
    
    /// <summary>
    /// Rain protection is first computed here, after start, and later refreshed when tile cover
    /// changes; previews skip it.
    /// </summary>
    public override void eventFixedStart()
    {
        base.eventFixedStart();
        
        if (!isPreview)
        {
            updateRainProtection();
        }
    }

    /// <summary>
    /// Previews, brakes and lift hills report false; subclasses can narrow this further.
    /// </summary>
    protected virtual bool canUseMeshChunk()
    {
        return !isPreview && !isBrake() && !isLifthill;
    }

    /// <summary>
    /// The lock guards the list while the position is added; the listener is then registered on
    /// that position's visibility grid cell and removed again in onKill.
    /// </summary>
    public void addDecoScoreTracker(Vector3 position)
    {
        lock (decoScoreTrackerPositions)
        {
            decoScoreTrackerPositions.Add(position);
        }
        gameController.park.visibilityGrid.addScoreChangedListener(new VisibilityGridCell(position), this, onDecoScoreChanged);
    }

    /// <summary>
    /// Recomputes the score from all tracked positions, not only the changed cell, then lets the
    /// ride refresh the scores of all its segments.
    /// </summary>
    private void onDecoScoreChanged(VisibilityGridCell cell)
    {
        decoResultScore = GameController.Instance.park.visibilityGrid.getScore(decoScoreTrackerPositions);
        track.TrackedRide.updateDecoScoreOnAllSegments();
    }

    /// <summary>
    /// Drives the mesh generator through its phases in a fixed order: prepare, then sampleAt and
    /// afterSamplingAt for each sample point, endModelExtruders at inner part ends, afterExtrusion,
    /// getMesh and afterMeshGeneration. It then builds a BoundingMesh on the build-volume layer and
    /// keeps the collision mesh for eventStart. getLength needs arcLengths already calculated; a
    /// zero length only logs a warning and continues.
    /// </summary>
    public virtual void generateMesh(MeshGenerator meshGenerator)
    {
        if (getLength() <= 0)
        {
            Debug.LogWarning("Can't extrude this segment! Has a length of 0.");
        }

        if (trackGameObject == null)
        {
            trackGameObject = gameObject;
        }

        meshGenerator.prepare(this, gameObject);

        foreach (MeshExtrusionSamplePoint samplePoint in yieldMultiPartMeshExtrusionSamplePoints())
        {
            float t = samplePoint.t;

            meshGenerator.sampleAt(this, t);
            meshGenerator.afterSamplingAt(this, t);

            // Closes the model extruders at every part end except the last one, so a multi-part
            // segment starts fresh extruders at the next part's start.
            if (samplePoint.isEnd && !samplePoint.isLast)
            {
                meshGenerator.endModelExtruders(this, t);
            }
        }

        meshGenerator.afterExtrusion(this, gameObject);

        meshFilter = gameObject.GetComponent<MeshFilter>();
        Mesh mesh = meshGenerator.getMesh(gameObject);
        generatedMeshes.Add(mesh);
        meshFilter.sharedMesh = mesh;
        meshGenerator.afterMeshGeneration(this, gameObject);

        // The build-volume extruder is finished and moved into the object's local space before its
        // vertices and indices go into the BoundingMesh.
        Extruder buildObjectMeshExtruder = meshGenerator.getBuildVolumeMeshExtruder();
        buildObjectMeshExtruder.end();
        buildObjectMeshExtruder.transform(gameObject.transform.worldToLocalMatrix);
        BoundingMesh boundingMesh = gameObject.AddComponent<BoundingMesh>();
        boundingMesh.setSerializedMonoBehaviour(this);
        boundingMesh.layers = BoundingVolume.Layers.Buildvolume;
        boundingMesh.setMesh(buildObjectMeshExtruder.vertices.ToArray(), buildObjectMeshExtruder.indizes.ToArray());

        colliderMesh = meshGenerator.getCollisionMesh(gameObject);
    }

    /// <summary>
    /// Relies on generateMesh having set colliderMesh during Initialize. Previews neither register
    /// the collider nor destroy the mesh.
    /// </summary>
    public override void eventStart()
    {
        base.eventStart();
        
        // add collider, if we have one
        if (!isPreview && colliderMesh != null)
        {
            MouseCollisions.Instance.addCollider(this, gameObject, colliderMesh, false);
            Destroy(colliderMesh);
        }
    }

    /// <summary>
    /// Rebuilds tunnels from scratch: existing TrackTunnel children are destroyed first, then the
    /// tunnel generator samples the same positions used for mesh extrusion unless a subclass opts
    /// out. The elevator tunnel generator runs whenever the ride's mesh generator has one,
    /// regardless of that opt-out.
    /// </summary>
    public void regenerateTunnels()
    {
        foreach (TrackTunnel trackTunnel in GetComponentsInChildren<TrackTunnel>())
        {
            DestroyPart(trackTunnel.gameObject);
        }

        if (!preventsTunnelGeneration())
        {
            meshGenerator.tunnelMeshGenerator.prepare(this);
            foreach (float geometricT in getMeshExtrusionSamplePositions())
            {
                meshGenerator.tunnelMeshGenerator.sampleAt(this, geometricT);
            }

            meshGenerator.tunnelMeshGenerator.afterMeshGeneration(this);
        }

        if (meshGenerator.elevatorTunnelMeshGenerator != null)
        {
            meshGenerator.elevatorTunnelMeshGenerator.prepare(this);
            meshGenerator.elevatorTunnelMeshGenerator.generateBySegment(this);
            meshGenerator.elevatorTunnelMeshGenerator.afterMeshGeneration(this);
        }
    }

    protected virtual bool preventsTunnelGeneration()
    {
        return false;
    }

    /// <summary>
    /// Registers a mesh for destruction in OnDestroy.
    /// </summary>
    public void addGeneratedMesh(Mesh generatedMesh)
    {
        generatedMeshes.Add(generatedMesh);
    }

    public void onTerraformed()
    {
        regenerateTunnels();
    }

    /// <summary>
    /// Stops at the first sample position reported as underground, so hasUndergroundSection ends
    /// true if any sample is underground. The position is snapped afterwards in either case.
    /// </summary>
    public override void onPositionedForPreview()
    {
        base.onPositionedForPreview();

        // check for underground
        if (gameController.park.settings.disallowUndergroundBuilding)
        {
            float maxUndergroundDistance = 0f;
            foreach (float geometricT in getMeshExtrusionSamplePositions())
            {
                hasUndergroundSection = meshGenerator.tunnelMeshGenerator.hasUndergroundSection(this, geometricT, ref maxUndergroundDistance);
                if (hasUndergroundSection)
                {
                    // just one section makes us underground, no need to continue calculating
                    break;
                }
            }
        }

        updatePositionAndLogicTransform();
    }

    /// <summary>
    /// Tunnels are rebuilt on water changes only for rides whose mesh generator creates underwater
    /// tunnels.
    /// </summary>
    public void onWaterChanged()
    {
        if (track.TrackedRide.meshGenerator.createUnderwaterTunnels)
        {
            regenerateTunnels();
        }
    }

    /// <summary>
    /// Merges the adaptive sample positions with the mesh parts: positions before a part's startT
    /// are skipped, then startT itself, each position below endT, and endT marked isEnd are yielded
    /// before moving to the next part. With parts [0.1, 0.4] and [0.6, 1] and positions 0, 0.25,
    /// 0.5, 0.75, 1 the output is 0.1, 0.25, 0.4 (end), 0.6, 0.75, 1 (end, last). A watchdog of
    /// 10000 passes bounds the loop.
    /// </summary>
    private IEnumerable<MeshExtrusionSamplePoint> yieldMultiPartMeshExtrusionSamplePoints()
    {
        IEnumerator<float> samplePositionsIterator = getMeshExtrusionSamplePositions().GetEnumerator();

        MeshExtrusionPart[] segmentParts;
        if (this is IMultiPartTrackSegment multiPartTrackSegment)
        {
            segmentParts = multiPartTrackSegment.getTrackMeshParts();
        }
        else
        {
            segmentParts = new[]
            {
                new MeshExtrusionPart(
                    0f,
                    1f
                )
            };
        }

        bool inPart = false;
        bool endReached = false;

        int segmentPartIndex = 0;
        MeshExtrusionPart segmentPart = segmentParts[segmentPartIndex];
        bool isLastPart = segmentPartIndex == segmentParts.Length - 1;

        // Positions always begin with 0, so this first MoveNext always has a value.
        samplePositionsIterator.MoveNext();
        int watchdog = 10000;
        while (watchdog-- > 0)
        {
            float samplePosition = samplePositionsIterator.Current;

            if (!inPart)
            {
                if (samplePosition < segmentPart.startT)
                {
                    samplePositionsIterator.MoveNext();
                    continue;
                }
                else if (samplePosition >= segmentPart.startT)
                {
                    yield return new MeshExtrusionSamplePoint()
                    {
                        t = segmentPart.startT
                    };
                    inPart = true;
                }
            }

            if (inPart)
            {
                if (samplePosition < segmentPart.endT)
                {
                    yield return new MeshExtrusionSamplePoint()
                    {
                        t = samplePosition
                    };

                    samplePositionsIterator.MoveNext();
                }
                else
                {
                    yield return new MeshExtrusionSamplePoint()
                    {
                        t = segmentPart.endT,
                        isEnd = true,
                        isLast = isLastPart
                    };

                    inPart = false;
                    segmentPartIndex++;
                    if (segmentPartIndex >= segmentParts.Length)
                    {
                        endReached = true;
                    }
                    else
                    {
                        segmentPart = segmentParts[segmentPartIndex];
                        isLastPart = segmentPartIndex == segmentParts.Length - 1;
                    }

                    // segmentPart may already point at the next part here; a position equal to its
                    // endT is consumed before the next pass.
                    if (samplePosition == segmentPart.endT)
                    {
                        samplePositionsIterator.MoveNext();
                    }
                }
            }

            if (endReached)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Calculates the places where to generate new mesh containers. Ensures that there are not too long extruded blocks.
    /// </summary>
    private IEnumerable<float> getMeshExtrusionSamplePositions()
    {
        // Walks t forward adaptively from 0. Each step starts as the whole remaining range and is
        // halved once if the chord turns more than 5 degrees from the end tangent, the bank
        // reaches 360 degrees, or a nearly flat segment's chord rises more than 0.0625. It is
        // capped at 0.125 when the widths differ, then halved repeatedly while tangents or normals
        // turn too much. A flat, straight, unbanked segment yields just 0 and 1.
        yield return 0;
        float travelledDistance = 0;
        float currentWorkingPosition = 0;
        Vector3 endTangent = getTangentPoint(1);
        // A total rise below 0.25 counts as nearly flat for the height-based halving below.
        float segmentHeightDifference = Mathf.Abs(getPoint(1, 0).y - getPoint(0, 0).y);

        int i = 0;
        int count = 0;
        // currentPos tracks the last accepted point so that the 0.225 distance test measures the
        // candidate step's chord.
        var currentPos = getStartpoint();

        const int iterationLimit = 300; // limit the iterations so that it doesn't freeze-lock
        const int maxSpacingCheckLoops = 50;
        do
        {
            float dstep = 1 - currentWorkingPosition;
            // Zoom (down) if more than 5 degrees change
            // also zoom (down) for segments rotating 360 degrees or more
            // and for flat segments whose height changes by more than 0.0625
            if (
                dstep >= 0.05f &&
                (
                    Vector3.Angle(endTangent, (getPoint(currentWorkingPosition + dstep) - getPoint(currentWorkingPosition))) > 5
                    ||
                    Mathf.Abs(deltaRotation) >= 360
                    ||
                    (
                        segmentHeightDifference < 0.25f
                        &&
                        Mathf.Abs(getPoint(currentWorkingPosition + dstep).y - getPoint(currentWorkingPosition).y) > 0.0625f
                    )
                )
            )
            {
                dstep = dstep / 2;
            }

            // zoom (down) if the width changes.
            if (track.TrackedRide.canChangeSegmentWidth && specialValueSegmentStartWidth != specialValueSegmentEndWidth)
            {
                dstep = Mathf.Min(0.125f, dstep);
            }

            float difAngle = 0f;
            int loopLimiter = 0;
            // The inner loop halves at most 50 times and stops once the step is 0.01 or less; the
            // test combines tangent and normal turn, taking the larger angle.
            Vector3 candidatePos = getPoint(currentWorkingPosition + dstep, 0);
            difAngle = Vector3.Angle(getTangentPoint(currentWorkingPosition), getTangentPoint(currentWorkingPosition + dstep));
            difAngle = Mathf.Max(difAngle,
                Vector3.Angle(getNormal(currentWorkingPosition), getNormal(currentWorkingPosition + dstep)));
            while (
                dstep > 0.01f &&
                (
                    difAngle > 10 || // Zoom (down) if more than 10 degrees change
                    (
                        difAngle > 2 &&
                        (candidatePos - currentPos).magnitude > 0.225f
                    )
                )
            )
            {
                count++;
                dstep = dstep / 2;
                candidatePos = getPoint(currentWorkingPosition + dstep);
                difAngle = Vector3.Angle(getTangentPoint(currentWorkingPosition), getTangentPoint(currentWorkingPosition + dstep));
                difAngle = Mathf.Max(difAngle,
                    Vector3.Angle(getNormal(currentWorkingPosition), getNormal(currentWorkingPosition + dstep)));
                loopLimiter++;
                //limit the loops
                if (loopLimiter > maxSpacingCheckLoops)
                {
                    break;
                }
            }

            travelledDistance += (candidatePos - currentPos).magnitude;
            currentWorkingPosition += dstep;
            currentPos = candidatePos;

            // The closing check yields 1 when the walk ended away from 1, for example after the
            // 300-iteration limit stopped it early.
            if (currentWorkingPosition > 1)
            {
                break;
            }
            else
            {
                yield return currentWorkingPosition;
            }

            i++;
        } while (currentWorkingPosition < 1 && i < iterationLimit);

        if (!Mathf.Approximately(currentWorkingPosition, 1f))
        {
            yield return 1;
        }
    }

    /// <summary>
    /// Registry removal mirrors Initialize and runs only for non-preview segments that finished
    /// initializing; the delete event fires in every case.
    /// </summary>
    protected override void onKill()
    {
        base.onKill();

        if (!isPreview && hasBeenInitialized)
        {
            // unregister tile listener
            foreach (CrossedTileInfo crossedTile in getCrossedTiles().crossedTilesInfo)
            {
                gameController.park.trackSegmentRegistry.removeObject(this, crossedTile.getWorldX(), crossedTile.getWorldZ());
                gameController.park.tileSolidCoverChangeRegistry.removeObject(this, crossedTile.getWorldX(), crossedTile.getWorldZ());

                if (track.TrackedRide.canOnlyPlaceOnWater)
                {
                    gameController.park.tileTerraformingChangeRegistry.removeObject(track.TrackedRide, crossedTile.getWorldX(), crossedTile.getWorldZ());
                }
            }

            foreach (var decoScoreTrackerPosition in decoScoreTrackerPositions)
            {
                gameController.park.visibilityGrid.removeScoreChangedListener(new VisibilityGridCell(decoScoreTrackerPosition), this, onDecoScoreChanged);
            }
        }

        OnDeleteSegment?.Invoke();
    }

    /// <summary>
    /// Destroys every mesh in generatedMeshes, including those added through addGeneratedMesh.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        foreach (Mesh generatedMesh in generatedMeshes)
        {
            Destroy(generatedMesh);
        }
    }

    /// <summary>
    /// Orients a new segment from its predecessor: the start binormal continues the predecessor's
    /// end frame (end normal × end direction, in local space), the heading continues, the bank
    /// accumulates into totalRotation, the start width continues and the splashdown state
    /// propagates. Without a predecessor the binormal is start tangent × up; for a level start
    /// heading (0, 0, 1) that is (-1, 0, 0), which makes the table normal (0, -1, 0). Both paths
    /// add the logic transform's yaw at the end.
    /// </summary>
    public void initiateFromPreviousSegment(TrackSegment4 previousSegment)
    {
        if (previousSegment != null)
        {
            startBinormal = logicTransform.InverseTransformDirection(
                Vector3.Cross(previousSegment.getEndNormal(), previousSegment.getDirection())
            );

            // For a predecessor ending within the 0.98 dot threshold of vertical, its stored
            // heading is used, because its flattened direction would be close to zero.
            if (Mathf.Abs(Vector3.Dot(Vector3.down, previousSegment.getDirection())) > 0.98f)
            {
                directionAngle += previousSegment.getWorldDirectionAngle();
            }
            else
            {
                Vector3 direction = previousSegment.getDirection();
                direction.y = 0f;
                direction.Normalize();

                // Signed angle from forward to the flattened direction about the down axis; the
                // quarter-degree rounding that follows turns 37.6 into RoundToInt(150.4) / 4 =
                // 37.5.
                directionAngle += Vector3.forward.AngleSigned(direction, Vector3.down);
            }

            // round to quarter degrees
            directionAngle = Mathf.RoundToInt(directionAngle * 4) / 4f;

            initiate(previousSegment);

            totalRotation = previousSegment.totalRotation + deltaRotation + getAdditionalTotalRotation();
            specialValueSegmentStartWidth = previousSegment.specialValueSegmentEndWidth;

            // A Splashdown always marks itself; other segments inherit the predecessor's state,
            // except that a splashdown ChangeHeight4 predecessor that is not itself a Splashdown
            // ends the run.
            if (this is Splashdown)
            {
                isSplashdown = true;
            }
            else
            {
                isSplashdown = previousSegment.isSplashdown;
            }

            if (previousSegment.isSplashdown && previousSegment is ChangeHeight4 && !(previousSegment is Splashdown))
            {
                isSplashdown = false;
            }
        }
        else
        {
            startBinormal = logicTransform.InverseTransformDirection(Vector3.Cross(getTangentPoint(0), Vector3.up));

            Vector3 tangent = getTangentPoint(1);
            tangent.y = 0;
            tangent.Normalize();
            directionAngle = tangent.AngleSigned(Vector3.forward, Vector3.down);
        }

        // Added in both branches, so directionAngle carries the segment's own yaw, which
        // getWorldDirectionAngle removes.
        directionAngle += logicTransform.eulerAngles.y;

        isInitiated = true;
    }

    /// <summary>
    /// directionAngle without the logic transform's yaw; used for headings at near-vertical ends.
    /// </summary>
    private float getWorldDirectionAngle()
    {
        return directionAngle - logicTransform.eulerAngles.y;
    }

    public virtual float getAdditionalStartRotationForUI()
    {
        return 0f;
    }

    public virtual float getAdditionalTotalRotation()
    {
        return 0f;
    }

    /// <summary>
    /// Reverses the totalRotation sum, giving the predecessor's totalRotation: with a previous
    /// total of 30, deltaRotation 45 and no additional rotation, totalRotation is 75 and this
    /// returns 30.
    /// </summary>
    public float getSegmentStartRotation()
    {
        return totalRotation - deltaRotation - getAdditionalTotalRotation();
    }

    public virtual bool canBeBanked()
    {
        return true;
    }

    public virtual bool canControlBanking()
    {
        return canBeBanked();
    }

    /// <summary>
    /// specials is written before applySpecialSegmentSettings, which copies values only for flags
    /// that are set. A non-negative specialSegmentIndex then applies that asset definition on top.
    /// </summary>
    public virtual void initiateFromSettings(TrackedRideBuildSegmentCommand.TrackSettings settings, bool isPreview)
    {
        specials = (int) settings.special;
        deltaRotation = settings.deltaRotation;
        specialValueSegmentEndWidth = settings.segmentWidth;
        size = settings.size;

        this.isPreview = isPreview;

        applySpecialSegmentSettings(settings.trackSpecialSegmentSettings);
        if (settings.trackSpecialSegmentSettings.specialSegmentIndex >= 0)
        {
            SpecialSegmentSettings specialSegmentDefinition = ScriptableSingleton<AssetManager>.Instance.specialSegments[settings.trackSpecialSegmentSettings.specialSegmentIndex];
            specialSegmentDefinition.applyTo(this);
        }
    }

    /// <summary>
    /// Closes small gaps by moving the last curve's end onto the next segment's start. This happens
    /// only when this segment is not a splashdown, the two are not already connected, the vertical
    /// gap is under 0.3, the tangent dot product is above 0.875 and the horizontal gap is under
    /// 0.1. Tables are calculated first because isConnectedTo compares normals.
    /// </summary>
    public void autoSnap(TrackSegment4 nextSegment)
    {
        if (this.isSplashdown || nextSegment == null)
        {
            return;
        }

        calculateLengthAndNormals();

        if (!isConnectedTo(nextSegment))
        {
            Vector3 diffPoint = nextSegment.getStartpoint() - getEndpoint();
            if (Mathf.Abs(diffPoint.y) < 0.3f)
            {
                // tangent differs by less then 29 degrees
                if (Vector3.Dot(nextSegment.getTangentPoint(0), getTangentPoint(1)) > 0.875)
                {
                    diffPoint.y = 0;
                    if (diffPoint.magnitude < 0.1f)
                    {
                        // set the end position exactly, if the magnitude is really low (0.1m)
                        {
                            // p2 is rebuilt at the old p2-to-p3 handle length, or for Straight4
                            // and ChangeHeight4 at a third of the p0-to-p3 chord, and placed
                            // behind the new p3 along the next segment's start tangent so the
                            // joint stays smooth.
                            Vector3 tmp = curves[curves.Count - 1].p3 - curves[curves.Count - 1].p2;
                            float magnitude = tmp.magnitude;
                            curves[curves.Count - 1].p3 = logicTransform.InverseTransformPoint(nextSegment.getStartpoint());
                            if (this is Straight4 || this is ChangeHeight4)
                            {
                                magnitude = (curves[curves.Count - 1].p3 - curves[curves.Count - 1].p0).magnitude / 3;
                                curves[curves.Count - 1].p1 = (curves[curves.Count - 1].p1 - curves[curves.Count - 1].p0).normalized * magnitude;
                            }

                            curves[curves.Count - 1].p2 = curves[curves.Count - 1].p3 - logicTransform.InverseTransformDirection(nextSegment.getTangentPoint(0)) * magnitude;

                            // cached values
                            clearLength();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Check if the next segment is valid to be build by current ride type.
    /// </summary>
    public virtual TrackOptionAvailability checkValidBuildOption(TrackSegment4 previousSegment)
    {
        // The default availability; subclasses restrict what may follow them.
        return new TrackOptionAvailability();
    }

    /// <summary>
    /// Drops both caches; the next calculateLengthAndNormals rebuilds arcLengths, normals and
    /// gravitationValues.
    /// </summary>
    protected virtual void clearLength()
    {
        arcLengths = null;
        gravitationValues = null;
    }

    /// <summary>
    /// Builds every lane's arc-length row and the normals table in one pass over t = i /
    /// lengthCount, in local space. Rows are running sums of chords, so for a 10-unit straight with
    /// 100 intervals arcLengths[0, 50] is about 5. Returns at once while arcLengths is still
    /// cached.
    /// </summary>
    private void calculateLength()
    {
        #region Check For Update

        if (arcLengths != null)
        {
            return;
        }

        #endregion

        // Without a track or ride only row 0 exists, so lane queries above 0 need the segment
        // attached first.
        int laneCount = 0;
        if (track != null && track.TrackedRide != null)
        {
            laneCount = track.TrackedRide.laneOffsets.Length;
        }

        arcLengths = new float[laneCount + 1, lengthCount + 1];

        // calculated in local space
        arcLengths[0, 0] = 0;

        Vector3 dPoint = getPoint(0, 0);

        // The binormal is carried from sample to sample: it is turned about the vertical axis by
        // the top-down change of tangent, then made orthogonal to the new tangent, and the normal
        // is tangent × binormal.
        Vector3 tangent = logicTransform.InverseTransformDirection(getTangentPoint(0));
        Vector3 binormal = startBinormal;

        normals[0] = normalFromBinormal(binormal, tangent);

        // if the normal is within 4 degrees of pointing down, we just set it to pointing down as the border for blocking supports
        if (Vector3.Angle(normals[0], Vector3.down) < 4f)
        {
            normals[0] = Vector3.down;
        }
        // if the normal is within 4 degrees of pointing up, we just set it to pointing up as the border for blocking supports
        else if (Vector3.Angle(normals[0], Vector3.up) < 4f)
        {
            normals[0] = Vector3.up;
        }

        float lastLength = 0;
        for (int i = 1; i <= lengthCount; i++)
        {
            float t = i / (float) lengthCount;

            Vector3 newPoint = getPoint(t, 0);
            lastLength += (newPoint - dPoint).magnitude;
            arcLengths[0, i] = lastLength;
            dPoint = newPoint;

            Vector3 tan = logicTransform.InverseTransformDirection(getTangentPoint(t));

            Vector3 bno;
            // An unchanged tangent keeps the binormal, which also avoids rotating about the zero
            // axis that the cross product of equal vectors would give.
            if (tan == tangent)
            {
                bno = binormal;
            }
            else
            {
                // calculate tangent difference in 2D top-down perspective
                Vector3 tangentFrom = new Vector3(tangent.x, 0, tangent.z);
                Vector3 tangentTo = new Vector3(tan.x, 0, tan.z);
                float angle = Vector3.Angle(tangentFrom, tangentTo);
                Vector3 axis = Vector3.Cross(tangentFrom, tangentTo).normalized;

                // IgnoreFlippedTangent is used by some segment code to avoid a final roll of 180 degrees to have the corkscrew align to the world
                // it prevents some stuttering & additional rotation in the simulation of the train, since there are suddenly lots of segments to sample
                // instead, the tunnels are aligned to match the alignment of the track, even if they look like buggers.
                if (!ignoreFlippedTangent || Vector3.Dot(tangentFrom, tangentTo) >= -0.9f)
                {
                    bno = (Quaternion) quaternion.AxisAngle(axis, angle * Mathf.Deg2Rad) * binormal;
                    Vector3.OrthoNormalize(ref tan, ref bno);
                }
                else
                {
                    bno = -binormal;
                }
            }

            normals[i] = normalFromBinormal(bno, tan);

            binormal = bno;
            tangent = tan;
        }

        // Lane rows only store lengths; every lane shares the centre line's normals.
        for (int i = 1; i <= laneCount; i++)
        {
            dPoint = getPoint(0, i);
            lastLength = 0;
            for (int j = 1; j <= lengthCount; j++)
            {
                float t = j / (float) lengthCount;

                Vector3 newPoint = getPoint(t, i);
                lastLength += (newPoint - dPoint).magnitude;
                arcLengths[i, j] = lastLength;

                dPoint = newPoint;
            }
        }

        // special case for custom, vertically banked normals on changeheight and straight
        if (Mathf.Abs(totalRotation) % 180f <= 0f)
        {
            // Runs only when |totalRotation| is an exact multiple of 180. If the banked end normal
            // lands within 4 degrees of straight down or up, the stored end normal is replaced by
            // that exact vertical with the bank removed again, so getNormal(1) comes out exactly
            // vertical.
            Vector3 direction = logicTransform.InverseTransformDirection(getTangentPoint(1f));
            Vector3 checkNormal = ((Quaternion) quaternion.AxisAngle(direction, deltaRotation * Mathf.Deg2Rad) * normals[normals.Length - 1]).normalized;
            if (Vector3.Angle(checkNormal, Vector3.down) < 4f)
            {
                normals[normals.Length - 1] = ((Quaternion) quaternion.AxisAngle(direction, -deltaRotation * Mathf.Deg2Rad) * Vector3.down).normalized;
            }
            else if (Vector3.Angle(checkNormal, Vector3.up) < 4f)
            {
                normals[normals.Length - 1] = ((Quaternion) quaternion.AxisAngle(direction, -deltaRotation * Mathf.Deg2Rad) * Vector3.up).normalized;
            }
        }
    }

    /// <summary>
    /// Inverse of the binormal convention normal × tangent used in getPointWithSideOffset: for unit
    /// vectors at right angles, tangent × (normal × tangent) gives the normal back.
    /// </summary>
    private Vector3 normalFromBinormal(Vector3 binormal, Vector3 tangent)
    {
        return Vector3.Cross(tangent, binormal).normalized;
    }

    /// <summary>
    /// Binary search for the interval holding distance, then linear interpolation inside it. With
    /// row 0 = 0, 0.1, 0.2, ... (length 10), distance 2.55 ends at mid 26 (2.6), steps back to 25
    /// and gives t = (25 + 0.05 / 0.1) / 100 = 0.255; an exact table hit returns mid / lengthCount
    /// directly.
    /// </summary>
    public float getTForDistance(float distance, int lane = 0)
    {
        float t;
        int left = 0, right = lengthCount;
        int mid = 0;
        while (left < right)
        {
            mid = left + (right - left) / 2;
            if (arcLengths[lane, mid] < distance)
            {
                left = mid + 1;
            }
            else
            {
                right = mid;
            }
        }

        if (arcLengths[lane, mid] > distance)
        {
            mid--;
        }

        if (mid < 0 || mid >= lengthCount + 1)
        {
            Debug.Log("index " + mid + " / dist " + distance);
        }

        float t1 = arcLengths[lane, mid];
        if (t1 == distance)
        {
            return (float) mid / lengthCount;
        }

        t = (mid + (distance - t1) / (arcLengths[lane, mid + 1] - t1)) / lengthCount;

        return t;
    }

    /// <summary>
    /// Inverse of getTForDistance by linear interpolation: t = 0.255 gives index 25.5 and 2.5 + 0.1
    /// × 0.5 = 2.55 on the table above. t = 1 reads the last entry directly.
    /// </summary>
    public float getDistanceForT(float t, int lane = 0)
    {
        float index = t * lengthCount;
        int intPart = (int) index;
        if (intPart == lengthCount)
        {
            return arcLengths[lane, lengthCount];
        }

        float d = arcLengths[lane, intPart] + (arcLengths[lane, intPart + 1] - arcLengths[lane, intPart]) * (index - intPart);
        return d;
    }

    /// <summary>
    /// Total length of the lane, the last entry of its row; needs calculateLength first.
    /// </summary>
    public float getLength(int lane = 0)
    {
        return arcLengths[lane, lengthCount];
    }

    /// <summary>
    /// Every 0.2 units along the centre line, casts a 1.4-unit ray against build volumes that
    /// starts 0.25 along -normal and runs further along -normal, skipping this transform; for level
    /// track the normal points down, so the ray points up. The first hit marks the segment. The
    /// loop stops with an error after 500 steps, about 100 units.
    /// </summary>
    public void findHeadChoppers()
    {
        isHeadChopper = false;
        int loopCounter = 0;
        for (float dist = 0; dist < getLength(); dist += 0.2f)
        {
            float t = getTForDistance(dist);

            Vector3 normal = getNormal(t);
            Ray ray = new Ray(getPoint(t) - normal * 0.25f, -normal);
            GameObject gameObject = Collisions.Instance.check(ray, BoundingVolume.Layers.Buildvolume, transform, 1.4f);

            if (gameObject != null)
            {
                isHeadChopper = true;
                return;
            }

            loopCounter++;
            if (loopCounter > 500)
            {
                Debug.LogError("Too many iterations!");
                return;
            }
        }
    }

    /// <summary>
    /// Lift hills and block brakes return the ride's liftSpeed value while the train is below that
    /// speed; launches return the launch acceleration while the train moves forward (velocity &gt;=
    /// 0) below the launch speed; anything else returns 0.
    /// </summary>
    public virtual float getAcceleration(Train train)
    {
        if ((isLifthill || isBlockBrake) && train.isVelocityBelow(track.TrackedRide.liftSpeed))
        {
            return track.TrackedRide.liftSpeed;
        }

        if (isLaunch && train.velocity >= 0 && train.isVelocityBelow(specialValueLaunchSpeed))
        {
            return specialValueLaunchAcceleration;
        }

        return 0;
    }

    /// <summary>
    /// Must run before Initialize and before any point query, since meshGenerator comes from the
    /// ride and getPoint reads it.
    /// </summary>
    public void setTrack(Track4 track)
    {
        this.track = track;
        meshGenerator = track.TrackedRide.meshGenerator;
    }

    public virtual void onAddedToTrack()
    {
        regenerateTunnels();
    }

    public virtual void onRemovedFromTrack()
    {
    }

    /// <summary>
    /// Both caches return early while still present, so repeated calls are cheap; clearLength
    /// forces a full rebuild. Gravity values also need the ride for its gravity.
    /// </summary>
    public void calculateLengthAndNormals()
    {
        // bad, but needed to ensure that length calculation is finished before getPoints are queried later
        calculateLength();
        calculateGravitationValues();
    }

    /// <summary>
    /// Only Straight4 and ChangeHeight4 qualify. The end direction or the start handle is compared
    /// against the horizontal heading; Vector3.Angle is unsigned, so the test measures steepness
    /// whether the track rises or falls.
    /// </summary>
    public bool usesChainLift()
    {
        if (!(this is Straight4 || this is ChangeHeight4))
        {
            return false;
        }

        CubicBezier bezier = curves[0];
        return Vector3.Angle(getDirection(), getHorizontalDirection()) > track.TrackedRide.minimumUpAngleForChainlift ||
               Vector3.Angle(transformDirection(bezier.p1 - bezier.p0), getHorizontalDirection()) > track.TrackedRide.minimumUpAngleForChainlift;
    }

    /// <summary>
    /// Connection needs three things: compatible splashdown state, matching widths within 0.05 when
    /// the ride allows width changes, and points within 0.1 with end and start normals within 0.5
    /// degrees. The first rule rejects a non-flat, non-Splashdown segment in splashdown state
    /// followed by another splashdown segment, and a flat segment whose splashdown state differs
    /// from the next one's.
    /// </summary>
    public bool isConnectedTo(TrackSegment4 nextSegment)
    {
        if (!(this is Splashdown) && !isFlat() && isSplashdown && nextSegment.isSplashdown || isSplashdown != nextSegment.isSplashdown && isFlat())
        {
            return false;
        }

        if (track.TrackedRide.canChangeSegmentWidth && Mathf.Abs(nextSegment.specialValueSegmentStartWidth - specialValueSegmentEndWidth) > 0.05f)
        {
            return false;
        }

        if ((nextSegment.getStartpoint() - getEndpoint()).magnitude <= 0.1f && Vector3.Angle(getEndNormal(), nextSegment.getStartNormal()) <= 0.5f)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Virtual so subclasses can report a different frame at their ends; isConnectedTo and
    /// initiateFromPreviousSegment use these.
    /// </summary>
    public virtual Vector3 getStartNormal()
    {
        return getNormal(0);
    }

    public virtual Vector3 getEndNormal()
    {
        return getNormal(1);
    }

    /// <summary>
    /// Distance-only version of the connection test; a null segment returns false.
    /// </summary>
    public bool isWithinSnapDistanceTo(TrackSegment4 nextSegment)
    {
        if (nextSegment != null && (nextSegment.getStartpoint() - getEndpoint()).magnitude <= 0.1f)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// End and start are the outer control points of the last and first curves, in world space.
    /// </summary>
    public virtual Vector3 getEndpoint()
    {
        return transformPoint(curves[curves.Count - 1].p3);
    }

    public virtual Vector3 getStartpoint()
    {
        return transformPoint(curves[0].p0);
    }

    /// <summary>
    /// Calculates the pure model length that this piece is worth in terms of its length measurements along its axis (in its original orientation; this often will by +Z).
    /// For example, with lenthMultiplicator>1, a 45 down-angle track segment is longer than its plan horizontal length.
    /// The inverse of this is useful, because the pieces are shortened down to fit in to a distance that their axis length is nominally worth.
    /// A 45 degree down track piece could measure 40m when fitted to be 20m horizontal (along its axis).
    /// For lenthMultiplicator, 1 is added for horizontal lengths.
    ///  2 is added for vertical/down.
    ///  Somewhere between those values for intermediate angles.
    /// </summary>
    /// <returns></returns>
    public float getLengthMultiplicator()
    {
        // angle between tangent and axis vector
        float offsetDirectionAngle = Vector3.Angle(getDirection(), getAxisDirection());

        // angle between new tile and old tile on y plane
        float count = (90 - offsetDirectionAngle);
        // Ends within 1 degree of perpendicular to their axis return 1, where 1 / sin would grow
        // without bound.
        if (count < 1)
        {
            // 0-1 degree -> constant
            return 1;
        }

        // The result is 1 / sin(90 - angle), that is 1 / cos(angle), since sin 90 is 1: 45 degrees
        // gives about 1.414 and 60 degrees gives 2.
        return 1 / Mathf.Sin(count * Mathf.Deg2Rad) * Mathf.Sin(90f * Mathf.Deg2Rad);
    }

    /// <summary>
    /// Calculates the lengthMultiplicatorHorizontal that this piece is worth in terms of its length measurements along only its horizontal axis.  Up/Down is excluded.  Useful to cause horizontal measurements to always awkwardly ensure the depicted end supports rest on the ground.
    /// </summary>
    /// <returns></returns>
    public float getLengthMultiplicatorHorizontal()
    {
        // angle between tangent and axis vector
        float offsetDirectionAngle = Vector3.Angle(getHorizontalDirection(), getAxisDirection());

        // angle between new tile and old tile on y plane
        float count = (90 - offsetDirectionAngle);
        if (count < 1)
        {
            // 0-1 degree -> constant
            return 1;
        }

        // Same formula on the flattened heading: a heading 30 degrees off its axis gives 1 / sin
        // 60, about 1.155.
        return 1 / Mathf.Sin(count * Mathf.Deg2Rad) * Mathf.Sin(90f * Mathf.Deg2Rad);
    }

    /// <summary>
    /// Returns the slope angle of a track piece, given its horiztonal length and Y change.
    /// </summary>
    /// <param name="length"></param>
    /// <param name="deltaHeight"></param>
    /// <returns></returns>
    protected float getSlopeAngle(float length, float deltaHeight)
    {
        // Height changes above 8 are treated as vertical; otherwise asin(dh / hypotenuse), so
        // length 4 and height 3 give asin(0.6), about 36.87 degrees.
        if (Mathf.Abs(deltaHeight) > 8)
        {
            return 90 * Mathf.Sign(deltaHeight);
        }
        else
        {
            float values = Mathf.Sqrt(length * length + deltaHeight * deltaHeight);
            return (Mathf.Asin(deltaHeight / values) * Mathf.Rad2Deg);
        }
    }

    /// <summary>
    /// Calculates the change in Y height of a piece (assuming it is aligned strictly on its X or Z axis).
    /// The value returned here can be added to the getLength/z component of a Thumbnail object's offset to have it fit in a distance tuned to get the proper horizontal distance.
    /// It assumes the Z reported offset is really the full length of the object along its axis, as visualized ON its side (rather than face it).
    /// To facilitate this, the object should be rotated to look correct, but the offset should equal that distance between supports, if they were attached.
    /// </summary>
    /// <returns></returns>
    public float getDeltaHeight()
    {
        Vector3 tangent = getDirection();

        // angle to axis plane
        float angle = Vector3.Angle(tangent, getHorizontalDirection());

        // angle between new tile and old tile on y plane
        float count = (90 - angle);
        // Ends within 1 degree of vertical report 10 in the direction of the end tangent's y.
        if (count < 1)
        {
            return 10 * Mathf.Sign(tangent.y);
        }

        // multiplier / sin(90 - a) × sin(a) equals multiplier × tan(a), signed by the end
        // tangent's y: an on-axis end rising at 45 degrees gives 1 × tan 45 = 1.
        return (getLengthMultiplicatorHorizontal() / Mathf.Sin(count * Mathf.Deg2Rad) * Mathf.Sin(angle * Mathf.Deg2Rad) * Mathf.Sign(tangent.y)).roundToNearest(0.125f); // round to 1/8 because tiles are 1/8 in grids
    }

    /// <summary>
    /// Is this segment straight, meaning it don't have any curvature?
    /// </summary>
    public bool isStraight()
    {
        // Only the start tangent is compared with the start-to-end chord; the end direction is not
        // checked.
        return Vector3.Dot(getTangentPoint(0), (getEndpoint() - getStartpoint()).normalized) > 0.95f;
    }

    public bool isFlat()
    {
        // Checks the local curve tangents at the two ends only; the middle of the segment may
        // still rise or fall.
        return Mathf.Abs(curves[0].getTangentPoint(0).y) < 0.1f && Mathf.Abs(curves[curves.Count - 1].getTangentPoint(1).y) < 0.1f;
    }

    public void applyCustomColors(Color[] colors)
    {
        customColors.setColors(colors, false);
    }

    public virtual bool canHaveSupports()
    {
        return true;
    }

    public override bool onOpenInfoWindow()
    {
        return track.TrackedRide != null && track.TrackedRide.onOpenInfoWindow();
    }

    /// <summary>
    /// The tile set is cached relative to a floored origin and rebuilt only when the yaw has moved
    /// by a degree or more since it was computed; the integer x and z offsets and the exact height
    /// are refreshed from the current position on every call.
    /// </summary>
    public override CrossedTiles getCrossedTiles()
    {
        #region Check for update

        if (_crossedTiles != null && Mathf.Abs(logicTransform.eulerAngles.y - _crossedTiles.rotationY) >= 1)
        {
            _crossedTiles = null;
        }

        #endregion

        if (_crossedTiles == null)
        {
            updateCrossedTiles();
        }

        _crossedTiles.offsetX = Mathf.FloorToInt(logicTransform.position.x);
        _crossedTiles.offsetY = logicTransform.position.y; // not floored
        _crossedTiles.offsetZ = Mathf.FloorToInt(logicTransform.position.z);

        return _crossedTiles;
    }

    /// <summary>
    /// Temporarily moves the logic transform so only the fractional x and z remain, and y becomes
    /// 0: (12.5, 3, 7.25) becomes (0.5, 0, 0.25). Sampled tiles are therefore relative to the
    /// origin that getCrossedTiles adds back. Five samplers trace both rail edges and the track
    /// centre and sides; two hidden tiles just past the ends are added; then the position is
    /// restored.
    /// </summary>
    protected virtual void updateCrossedTiles()
    {
        _crossedTiles = new CrossedTiles();

        // store
        _crossedTiles.rotationY = logicTransform.eulerAngles.y;

        Vector3 position = logicTransform.position;

        // adjust
        Vector3 localPosition = new Vector3(Mathf.FloorToInt(logicTransform.position.x), logicTransform.position.y, Mathf.FloorToInt(logicTransform.position.z));
        logicTransform.update(logicTransform.position - localPosition, logicTransform.rotation);

        CrossedTileSampler[] crossedTileSamplers =
        {
            new CrossedTileSampler(crossedTileSampleRailEdge,1),
            new CrossedTileSampler(crossedTileSampleRailEdge, -1),
            new CrossedTileSampler(crossedTileSampleTrack,1),
            new CrossedTileSampler(crossedTileSampleTrack,0),
            new CrossedTileSampler(crossedTileSampleTrack,-1)
        };

        crossedTilesSampleLocal(_crossedTiles, crossedTileSamplers);

        // seems better than hooking into the track segment endpoints; should cover any bugs later, if they occur
        var startpointPos = getStartpoint() - getTangentPoint(0) * 0.1f;
        CrossedTileInfo crossedTile = new CrossedTileInfo(Mathf.FloorToInt(startpointPos.x), Mathf.FloorToInt(startpointPos.z));
        crossedTile.hidden = true;
        _crossedTiles.addCrossedTile(crossedTile);

        var endpoint = getEndpoint() + getTangentPoint(1) * 0.1f;
        crossedTile = new CrossedTileInfo(Mathf.FloorToInt(endpoint.x), Mathf.FloorToInt(endpoint.z));
        // set tile hidden, so this doesn't get used for regular tile updates, but only for map rendering
        crossedTile.hidden = true;
        _crossedTiles.addCrossedTile(crossedTile);

        // reset
        logicTransform.update(position, logicTransform.rotation);
    }

    /// <summary>
    /// Walks the centre line in steps of 0.25, starting at distance 0.25, moving every sampler to
    /// the same t and tracing the tiles between each sampler's previous and current point; the
    /// centre-line points supply the plain height samples. A step that reaches t = 1 is pulled back
    /// to 0.25 before the end, and the walk stops with an error after 500 steps.
    /// </summary>
    private void crossedTilesSampleLocal(CrossedTiles crossedTiles, CrossedTileSampler[] crossedTileSamplers)
    {
        float distanceTmp = 0.25f;

        float t = getTForDistance(distanceTmp);

        foreach (CrossedTileSampler crossedTileSampler in crossedTileSamplers)
        {
            crossedTileSampler.advance(t);
        }

        Vector3 pointTmp = getPoint(t);

        int loopCounter = 0;
        while (distanceTmp < getLength())
        {
            distanceTmp += 0.25f;
            t = getTForDistance(distanceTmp);

            if (t >= 1)
            {
                t = getTForDistance(getLength() - 0.25f);
            }

            Vector3 newPoint = getPoint(t);

            foreach (CrossedTileSampler crossedTileSampler in crossedTileSamplers)
            {
                crossedTileSampler.advance(t);
                crossedTileTraceLine(crossedTileSampler.previousPoint, crossedTileSampler.currentPoint, pointTmp, newPoint, crossedTiles);
            }

            pointTmp = newPoint;

            loopCounter++;
            if (loopCounter > 500)
            {
                Debug.LogError("Too many iterations!");
                return;
            }
        }
    }

    /// <summary>
    /// dir 0 returns the mesh generator's pivot; 1 and -1 move half the track width to either side
    /// along normal × tangent.
    /// </summary>
    private Vector3 crossedTileSampleTrack(float t, int dir)
    {
        Vector3 normal = getNormal(t);
        Vector3 midPoint = meshGenerator.getTrackPivot(getPoint(t), normal);
        if (dir == 0)
        {
            return midPoint;
        }

        Vector3 tangent = getTangentPoint(t);
        Vector3 binormal = Vector3.Cross(normal, tangent).normalized;
        Vector3 railEdge = midPoint + binormal * dir * meshGenerator.trackWidth / 2f;
        return railEdge;
    }

    private Vector3 crossedTileSampleRailEdge(float t, int dir)
    {
        return meshGenerator.getRailEdge(this, t, dir);
    }

    /// <summary>
    /// Bresenham-style walk over integer cells from the floored start to the floored end in x and
    /// z. Each step moves in x or in z, never both, so from (0, 0) to (2, 1) the cells are (0, 0),
    /// (1, 0), (2, 0), (2, 1).
    /// </summary>
    private void crossedTileTraceLine(Vector3 fromOnRailsPoint, Vector3 toOnRailsPoint, Vector3 fromPoint, Vector3 toPoint, CrossedTiles crossedTiles)
    {
        int x1 = Mathf.FloorToInt(fromOnRailsPoint.x);
        int z1 = Mathf.FloorToInt(fromOnRailsPoint.z);

        int x2 = Mathf.FloorToInt(toOnRailsPoint.x);
        int z2 = Mathf.FloorToInt(toOnRailsPoint.z);

        int dx = Mathf.Abs(x2 - x1);
        int dz = Mathf.Abs(z2 - z1);

        int sx = x1 < x2 ? 1 : -1;
        int sz = z1 < z2 ? 1 : -1;
        int err = dx - dz;

        while (true)
        {
            addCrossedTile(x1, z1, fromOnRailsPoint, toOnRailsPoint, fromPoint, toPoint, crossedTiles);

            if (x1 == x2 && z1 == z2)
            {
                break;
            }

            int e2 = err << 1;

            if (e2 > -dz)
            {
                err -= dz;
                x1 += sx;
            }
            else if (e2 < dx)
            {
                err += dx;
                z1 += sz;
            }
        }
    }

    /// <summary>
    /// Reuses a tile already present, hidden ones included, so each cell exists once; the rail
    /// heights go to the on-rails samples and the centre-line heights to the plain ones.
    /// </summary>
    private void addCrossedTile(int cellX, int cellZ, Vector3 fromOnRailsPoint, Vector3 toOnRailsPoint, Vector3 fromPoint, Vector3 toPoint, CrossedTiles crossedTiles)
    {
        CrossedTileInfo crossedTileInfo;
        if (!crossedTiles.isCrossedLocalIncludingHidden(cellX, cellZ))
        {
            crossedTileInfo = new CrossedTileInfo(cellX, cellZ);
            crossedTiles.addCrossedTile(crossedTileInfo);
        }
        else
        {
            crossedTileInfo = crossedTiles.getCrossedTile(cellX, cellZ);
        }

        crossedTileInfo.sampleYOnRails(fromOnRailsPoint.y);
        crossedTileInfo.sampleYOnRails(toOnRailsPoint.y);
        crossedTileInfo.sampleY(fromPoint.y);
        crossedTileInfo.sampleY(toPoint.y);
    }

    /// <summary>
    /// Command payload for special-segment values. clear sets the defaults that the matching
    /// segment fields start with and skip when serializing: -1 for unset speeds and durations, 0
    /// rotation, width 1.
    /// </summary>
    [Serializable, CommandData]
    public struct TrackSpecialSegmentSettings
    {
        public sbyte specialSegmentIndex; // -1 = none
        public int carRotationAngle;
        public float trainTargetVelocity;
        public float launchSpeed;
        public float launchAcceleration;
        public int holdingBrakeDuration;
        public float remainingHoldingBrakeDuration;
        public float segmentStartWidth;
        public float segmentEndWidth;
        public bool hasSpeedLimit;
        public float maxSpeed;
        public float elevatorHeight;
        public bool elevatorReversing;
        public float duration;
        public float deltaHeight;
        public int offset;
        public bool reversing;

        public void clear()
        {
            specialSegmentIndex = -1;
            carRotationAngle = 0;
            trainTargetVelocity = -1;
            launchSpeed = -1;
            launchAcceleration = -1;
            holdingBrakeDuration = -1;
            remainingHoldingBrakeDuration = 0;
            segmentStartWidth = 1;
            segmentEndWidth = 1f;
            hasSpeedLimit = false;
            maxSpeed = 2.777778f; // this corresponds to 10kph
            elevatorHeight = 4f;
            duration = -1;
            deltaHeight = 0;
            offset = 0;
            elevatorReversing = false;
            reversing = true;
        }
    }

    /// <summary>
    /// Copies only values that belong to flags already set in specials; segment widths are not
    /// taken from these settings. For a segment that is both block and trim brake, maxSpeed comes
    /// from the same source in both branches.
    /// </summary>
    public virtual void applySpecialSegmentSettings(TrackSpecialSegmentSettings trackSpecialSegmentSettings)
    {
        if (isChangeCarRotation)
        {
            specialValueCarRotationAngle = trackSpecialSegmentSettings.carRotationAngle;
            // crappy
            GetComponentInChildren<TrackSegmentRotationIndicator>()?.setTrackSegment(this);
        }

        if (isChangeTrainTargetVelocity)
        {
            specialValueTrainTargetVelocity = trackSpecialSegmentSettings.trainTargetVelocity;
        }

        if (isLaunch)
        {
            specialValueLaunchSpeed = trackSpecialSegmentSettings.launchSpeed;
            specialValueLaunchAcceleration = trackSpecialSegmentSettings.launchAcceleration;
        }

        if (isHoldingBrake)
        {
            specialValueHoldingBrakeDuration = trackSpecialSegmentSettings.holdingBrakeDuration;
        }

        if (isBlockBrake)
        {
            maxSpeed = trackSpecialSegmentSettings.maxSpeed;
            hasSpeedLimit = trackSpecialSegmentSettings.hasSpeedLimit;
        }

        if (isTrimBrake)
        {
            maxSpeed = trackSpecialSegmentSettings.maxSpeed;
        }
    }

    /// <summary>
    /// Car-rotation and target-velocity panels can both appear; launch, holding brake, block brake
    /// and trim brake are exclusive in that order, so a block brake that is also a trim brake gets
    /// only the block brake panel.
    /// </summary>
    public virtual IEnumerable<SegmentSettingsUI> instantiateSettingsUI()
    {
        if (isChangeCarRotation)
        {
            yield return Instantiate(ScriptableSingleton<UIAssetManager>.Instance.changeCarRotationSettingsUIGO);
        }

        if (isChangeTrainTargetVelocity)
        {
            yield return Instantiate(ScriptableSingleton<UIAssetManager>.Instance.changeTrainTargetVelocitySettingsUIGO);
        }

        if (isLaunch)
        {
            yield return Instantiate(ScriptableSingleton<UIAssetManager>.Instance.lsmLaunchSpeedSettingsUIGO);
        }
        else if (isHoldingBrake)
        {
            yield return Instantiate(ScriptableSingleton<UIAssetManager>.Instance.holdingBrakeSettingsUIGO);
        }
        else if (isBlockBrake)
        {
            yield return Instantiate(ScriptableSingleton<UIAssetManager>.Instance.blockBrakeSettingsUIGO);
        }
        else if (isTrimBrake)
        {
            yield return Instantiate(ScriptableSingleton<UIAssetManager>.Instance.trimBrakeSettingsUIGO);
        }
    }

    /// <summary>
    /// Subscribers hear about every car; the brake handling runs only for the front car in driving
    /// direction, which also restarts the holding-brake countdown.
    /// </summary>
    public virtual void onCarEnters(Train train, int carNumber)
    {
        OnCarEnters?.Invoke(train, carNumber);

        if (train.isFrontCarInDrivingDirection(carNumber) && isBrake())
        {
            track.TrackedRide.onEnterBrake(this);

            if (isHoldingBrake)
            {
                specialValueRemainingHoldingBrakeDuration = specialValueHoldingBrakeDuration;
            }
        }
    }

    /// <summary>
    /// The release sound plays once, for car 0, and never for preview trains.
    /// </summary>
    public virtual void onCarLeaves(Train train, int carNumber)
    {
        OnCarLeaves?.Invoke(train, carNumber);

        if (isBrake() && carNumber == 0 && !train.isPreview)
        {
            track.TrackedRide.brakeReleaseSound.playFlat(transform, false);
        }
    }

    public int getSpecials()
    {
        return specials;
    }

    /// <summary>
    /// Testing &gt; 0 works because every flag is a positive single bit.
    /// </summary>
    private bool hasSpecial(SpecialFlags specialFlag)
    {
        return (specials & (int) specialFlag) > 0;
    }

    private void setSpecial(SpecialFlags specialFlag, bool value)
    {
        if (value)
        {
            specials |= (int) specialFlag;
        }
        else
        {
            specials &= ~(int) specialFlag;
        }
    }

    public virtual bool isBrake()
    {
        return isHoldingBrake || isTrimBrake || isBlockBrake;
    }

    /// <summary>
    /// A blocked block segment, unless it is the ride's broken brake, is held to the lower of its
    /// own limit and the block limit (0 by default). Otherwise an unexpired holding brake gives 0:
    /// with a duration of 5 the train is released once more than 5 seconds of standstill have
    /// passed, since exactly 0 still holds.
    /// </summary>
    public virtual float getMaxSpeed(Train train, int trackSegmentIndex)
    {
        if (isBlockSegment() && track.TrackedRide.isBlocked(train, trackSegmentIndex) && track.TrackedRide.brokenBrake != this)
        {
            return Mathf.Min(getSpeedLimit(), getBlockSpeedLimit());
        }
        else if (isHoldingBrake && specialValueRemainingHoldingBrakeDuration >= 0)
        {
            return 0;
        }

        return getSpeedLimit();
    }

    /// <summary>
    /// A trim brake applies maxSpeed unless it is a block brake without hasSpeedLimit or it is the
    /// ride's broken brake; every other case is unlimited.
    /// </summary>
    protected virtual float getSpeedLimit()
    {
        if (isTrimBrake && (!this.isBlockBrake || this.hasSpeedLimit) && track.TrackedRide.brokenBrake != this)
        {
            return maxSpeed;
        }

        return float.PositiveInfinity;
    }

    /// <summary>
    /// Holding brakes ease in with the cube of progress, so halfway through only 1/8 of the speed
    /// change has happened; other brakes change linearly.
    /// </summary>
    public virtual float getBrakeSpeed(float brakeEnterSpeed, float brakeExitSpeed, float brakeProgress)
    {
        if (isHoldingBrake)
        {
            return Mathf.Lerp(brakeEnterSpeed, brakeExitSpeed, brakeProgress * brakeProgress * brakeProgress);
        }

        return Mathf.Lerp(brakeEnterSpeed, brakeExitSpeed, brakeProgress);
    }

    /// <summary>
    /// The countdown only advances while the train stands exactly still.
    /// </summary>
    public void onTrainTick(Train train, float deltaTime)
    {
        if (isHoldingBrake && train.velocity == 0f)
        {
            specialValueRemainingHoldingBrakeDuration -= deltaTime;
        }
    }

    protected virtual float getBlockSpeedLimit()
    {
        return 0.0f;
    }

    public virtual bool overrideSpeed(Train train, int trackSegmentIndex)
    {
        return false;
    }

    public virtual float getOverrideSpeed(Train train, int trackSegmentIndex)
    {
        return 0;
    }

    /// <summary>
    /// Stops just short of the end so the braked position stays inside this segment.
    /// </summary>
    public virtual float getBrakedPositionT(Train train)
    {
        return getTForDistance(getLength() - 0.01f);
    }

    protected override Vector3 getMoneyLabelPosition()
    {
        return getEndpoint();
    }

    /// <summary>
    /// An opened ride asks for confirmation before editing; otherwise editing starts at once.
    /// </summary>
    public override void onContextClick(bool isInBuildingTool)
    {
        if (track.TrackedRide.isOpened())
        {
            ConfirmationWindow.launch(I18N.GetString("Do you want to close this ride and start editing it?"), track.TrackedRide.getCustomizedName(), startEditingRide);
        }
        else
        {
            startEditingRide();
        }
    }

    public override bool canBeSelected()
    {
        return track.TrackedRide.canBeSelected();
    }

    /// <summary>
    /// Opens the track builder at this segment's index when the ride's lock test returns true.
    /// </summary>
    public void startEditingRide()
    {
        var startSegmentIndex = track.trackSegments.IndexOf(this);

        if (track.TrackedRide.testIsLockedRideOrShowWarning())
        {
            TrackBuilder trackBuilder = UIWindowsController.Instance.spawnWindowFromPrefab(ScriptableSingleton<UIAssetManager>.Instance.trackBuilderWindowGO).GetComponent<TrackBuilder>();
            trackBuilder.onStartEditingAt(track.TrackedRide, startSegmentIndex);
        }
    }

    /// <summary>
    /// Checks run in a fixed order, global height, then support height, then water, and the first
    /// failure is returned before the base checks.
    /// </summary>
    public override BuildableObject.CanBuild canBuild()
    {
        bool aboveMaxSupportHeight = false;
        bool aboveGlobalBuildingHeight = false;
        checkHeightLimits(out aboveMaxSupportHeight, out aboveGlobalBuildingHeight);
        if (aboveGlobalBuildingHeight)
        {
            return new BuildableObject.CanBuild()
            {
                result = false,
                message = I18N.GetString("It is not allowed to build this high.")
            };
        }

        if (aboveMaxSupportHeight)
        {
            return new BuildableObject.CanBuild()
            {
                result = false,
                message = I18N.GetString("Too high for supports.")
            };
        }

        if (track.TrackedRide.canOnlyPlaceOnWater && !isPlacedOnWater())
        {
            return new BuildableObject.CanBuild()
            {
                result = false,
                message = I18N.GetString(GlobalStrings.OBJECT_MUST_PLACE_ON_WATER)
            };
        }

        return base.canBuild();
    }

    /// <summary>
    /// Stops at the first tile without terrain or the first limit exceeded, so later tiles are not
    /// checked. On a single tile the global limit wins because it is tested first.
    /// </summary>
    private void checkHeightLimits(out bool isAboveMaxSupportHeight, out bool isAboveGlobalBuildHeight)
    {
        isAboveMaxSupportHeight = false;
        isAboveGlobalBuildHeight = false;

        foreach (CrossedTileInfo crossedTile in getCrossedTiles().crossedTilesInfo)
        {
            LandPatch terrain = GameController.Instance.park.getTerrain(crossedTile.getWorldX(), crossedTile.getWorldZ());

            if (terrain == null)
            {
                return;
            }

            // round to ensure we don't end up beeing 0.00001f above the limit on very flat building
            float heightOverTerrain = (crossedTile.getMaxY() - terrain.getHighestHeight()).roundToNearest(0.125f);
            if (heightOverTerrain > gameController.park.settings.globalHeightRestriction)
            {
                isAboveGlobalBuildHeight = true;
                return;
            }

            if (heightOverTerrain > track.TrackedRide.maxSupportHeight)
            {
                isAboveMaxSupportHeight = true;
                return;
            }
        }
    }

    public void onTileSolidCoverChanged()
    {
        updateRainProtection();
    }

    /// <summary>
    /// Segments more than 95% underground count as fully protected. Otherwise the result is the
    /// larger of the underground share and the share of crossed tiles with solid cover above their
    /// highest point: 3 of 4 tiles covered and 10 of 40 units underground give max(0.75, 0.25) =
    /// 0.75. No tiles and zero length give 0.
    /// </summary>
    private void updateRainProtection()
    {
        float undergroundRainProtection = 0f;
        float trackLength = getLength();
        if (trackLength > 0f)
        {
            undergroundRainProtection = undergroundLength / trackLength;
            if (undergroundRainProtection > 0.95f)
            {
                rainProtection = 1f;
                return;
            }
        }

        // check for cover
        var counter = 0;
        var counter2 = 0;

        foreach (CrossedTileInfo crossedTile in getCrossedTiles().crossedTilesInfo)
        {
            if (gameController.park.hasSolidCover(new Vector3(crossedTile.getWorldX(), crossedTile.getMaxY(),
                crossedTile.getWorldZ()), 15, 0.5f))
            {
                counter++;
            }

            counter2++;
        }

        var tmp = 0f;
        if (counter2 > 0)
        {
            tmp = counter * 1.0f / counter2;
        }

        rainProtection = Mathf.Max(tmp, undergroundRainProtection);
    }

    public float getRainProtection()
    {
        return rainProtection;
    }

    /// <summary>
    /// True when the end bank, after normalizeAngle180, exceeds maxAngle, or when the start bank
    /// (that value minus deltaRotation and the additional rotation) does; the sign of maxAngle is
    /// ignored.
    /// </summary>
    public virtual bool isInverting(float maxAngle = 90f)
    {
        maxAngle = Mathf.Abs(maxAngle);
        if (Mathf.Abs(totalRotation.normalizeAngle180()) > maxAngle)
        {
            return true;
        }

        float startRotation = deltaRotation + getAdditionalTotalRotation();

        return Mathf.Abs((totalRotation.normalizeAngle180() - startRotation)) > maxAngle;
    }

    /// <summary>
    /// 90 minus the angle from up is the elevation: a tangent 30 degrees above horizontal is 60
    /// degrees from up, giving 30. Rising and falling ends count alike.
    /// </summary>
    public bool entranceOrExitIsSteeperThan(float maxAngle)
    {
        float startAngle = Mathf.Abs(90 - Vector3.Angle(Vector3.up, getTangentPoint(0)));
        float endAngle = Mathf.Abs(90 - Vector3.Angle(Vector3.up, getTangentPoint(1)));

        return startAngle > maxAngle || endAngle > maxAngle;
    }

    /// <summary>
    /// Brakes always form block segments; a lift hill does only in block-sectioned mode or while
    /// the ride can currently not operate.
    /// </summary>
    public virtual bool isBlockSegment()
    {
        if (isHoldingBrake || isBlockBrake)
        {
            return true;
        }

        return isLifthill && (track.TrackedRide.operationMode == TrackedRide.OperationMode.BLOCK_SECTIONED_MODE || track.TrackedRide.canCurrentlyNotOperate());
    }

    public virtual bool canAcceptTrain(Train train)
    {
        return true;
    }

    /// <summary>
    /// A block ends at a gap to the next segment or at any splashdown segment.
    /// </summary>
    public virtual bool terminatesBlockSegment()
    {
        return !isConnectedToNextSegment || isSplashdown;
    }

    public virtual bool enforcesBlockSectionedMode()
    {
        if (isHoldingBrake || isBlockBrake)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Lift hills count as spawn points only in block-sectioned mode, unlike isBlockSegment, which
    /// also accepts them when the ride cannot operate.
    /// </summary>
    public virtual bool isSpawnSegment()
    {
        if (isHoldingBrake || isBlockBrake)
        {
            return true;
        }

        return isLifthill && track.TrackedRide.operationMode == TrackedRide.OperationMode.BLOCK_SECTIONED_MODE;
    }

    /// <summary>
    /// Price is length × price per unit × multiplier, where the multiplier is getPriceMultiplier
    /// times the terrain's extra cost at the end point, ×1.1 for rapids and ×1.5 for any
    /// decoration; 10 units at 20 per unit on a decorated lift hill with terrain factor 1 give 10 ×
    /// 20 × 3 = 600.
    /// </summary>
    public override float getRealPrice()
    {
        float multiplier = getPriceMultiplier();

        Vector3 endPoint = getEndpoint();
        LandPatch terrain = gameController.park.getTerrain(endPoint);
        if (terrain != null)
        {
            multiplier *= terrain.calculateExtraBuildingCostsMultiplier(endPoint);
        }

        if (isRapids)
        {
            multiplier *= 1.1f;
        }
        if (isDecoratedLeft || isDecoratedRight)
        {
            multiplier *= 1.5f;
        }

        return (int) Math.Round((getLength() * track.TrackedRide.trackPricePerUnit * multiplier));
    }

    /// <summary>
    /// Extending classes can modify this to have elements like Loop (that are longer than Straight pieces, and also cost more)
    ///  to have their price adjusted by more than what they are charged per length.
    /// </summary>
    public virtual float getPriceMultiplier()
    {
        if (isSplashdown)
        {
            return 1.5f;
        }
        else if (isLaunch)
        {
            return 3;
        }
        else if (isLifthill)
        {
            return 2;
        }
        else
        {
            return 1;
        }
    }

    /// <summary>
    /// Factors stack multiplicatively and attachments add 0.5 each afterwards: 10 units at 1 per
    /// unit on a lift hill that is also a brake gives 10 × 1.5 × 2 = 30, and two attachments make
    /// 31.
    /// </summary>
    public virtual float calculateMaintenanceCost()
    {
        float maintenanceCost = getLength() * track.TrackedRide.maintenanceCostPerUnit;
        if (isLifthill)
        {
            maintenanceCost *= 1.5f;
        }

        if (isLaunch)
        {
            maintenanceCost *= 4;
        }

        if (isSplashdown)
        {
            maintenanceCost *= 2;
        }

        if (isBrake())
        {
            maintenanceCost *= 2;
        }

        if (isDecoratedLeft || isDecoratedRight)
        {
            maintenanceCost *= 2;
        }

        if (trackAttachments != null)
        {
            maintenanceCost += trackAttachments.Count * 0.5f;
        }

        return maintenanceCost;
    }

    /// <summary>
    /// size is clamped to 1..getMaximumSize and shifted by getMinimumSize - 1: with minimum 2, size
    /// 0 becomes 2 - 1 + 1 = 2.
    /// </summary>
    public virtual int getRealSize()
    {
        return getMinimumSize() - 1 + Mathf.Clamp(size, 1, getMaximumSize());
    }

    protected virtual int getMinimumSize()
    {
        return 1;
    }

    public virtual int getMaximumSize()
    {
        return 100;
    }

    public virtual bool allowMultipleSupports()
    {
        return true;
    }

    /// <summary>
    /// Checks the centre line at every whole unit of distance from 0; each point needs terrain and
    /// must sit within 0.1 of its water height. The exact end is checked only when the length is a
    /// whole number.
    /// </summary>
    public override bool isPlacedOnWater()
    {
        for (float dist = 0; dist <= getLength(); dist += 1)
        {
            float t = getTForDistance(dist);

            Vector3 point = getPoint(t);
            LandPatch terrain = gameController.park.getTerrain(point);
            if (terrain == null)
            {
                return false;
            }

            if (Mathf.Abs(terrain.WaterHeight - point.y) > 0.1f)
            {
                return false;
            }
        }

        return true;
    }

    protected override bool canBuildAboveTerrainHeightLimit()
    {
        return true;
    }

    /// <summary>
    /// The list is created on first use, so trackAttachments stays null until then and readers
    /// check for null.
    /// </summary>
    public void addTrackAttachment(TrackAttachment trackAttachment)
    {
        if (trackAttachments == null)
        {
            trackAttachments = new List<TrackAttachment>();
        }

        trackAttachments.Add(trackAttachment);
    }

    public void removeTrackAttachment(TrackAttachment trackAttachment)
    {
        if (trackAttachments != null)
        {
            trackAttachments.Remove(trackAttachment);
        }
    }

    /// <summary>
    /// Attachments are returned with the segment so they are handled together with it.
    /// </summary>
    public override void retrieveObjectsBelongingToThis(List<SerializedMonoBehaviour> objectsBelongingToThis)
    {
        base.retrieveObjectsBelongingToThis(objectsBelongingToThis);

        if (trackAttachments != null)
        {
            foreach (TrackAttachment trackAttachment in trackAttachments)
            {
                objectsBelongingToThis.Add(trackAttachment);
            }
        }
    }

    public virtual bool isReversing()
    {
        return false;
    }

    public virtual bool isReversingAtSpawn()
    {
        return isReversing();
    }

    /// <summary>
    /// Either a preview underground sample or any tracked underground length counts.
    /// </summary>
    public override bool isUnderground()
    {
        return hasUndergroundSection || undergroundLength != 0;
    }

    public override bool needsUndergroundViewEnabled()
    {
        return !isBlueprint && base.needsUndergroundViewEnabled();
    }

    /// <summary>
    /// Snaps the position before the stored values are applied.
    /// </summary>
    public virtual void beforeDeserialize(SerializationContext context, Dictionary<string, object> values)
    {
        updatePositionAndLogicTransform();
    }

    /// <summary>
    /// Snaps the transform position with RoundToValidTracksegmentEndpointPosition, then refreshes
    /// logicTransform, which every point and direction query uses.
    /// </summary>
    public void updatePositionAndLogicTransform()
    {
        transform.position = transform.position.RoundToValidTracksegmentEndpointPosition();
        updateLogicTransform();
    }

    /// <summary>
    /// Savegame version 0 rebuilds deltaRotation from two stored rotations, reads the old lift flag
    /// and derives the heading from the end tangent; versions up to 8 re-apply the ride's track
    /// colours once deserialization has finished.
    /// </summary>
    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        if (context.header.savegameVersion == 0)
        {
            if (values.ContainsKey("p2Rotation") && values.ContainsKey("p0Rotation"))
            {
                deltaRotation = (float) (((double) values["p2Rotation"]) - ((double) values["p0Rotation"]));
            }

            if (values.ContainsKey("isLifthill"))
            {
                isLifthill = (bool) values["isLifthill"];
            }

            Vector3 tangent = getTangentPoint(1);
            tangent.y = 0;
            tangent.Normalize();
            directionAngle = tangent.AngleSigned(Vector3.forward, Vector3.down);
        }

        // custom colors savegame upgrade for < 0.8.3
        // we have to restore them after the track colors have been set
        if (context.header.savegameVersion <= 8)
        {
            Deserializer.Instance.addAfterDeserializationHandler(() =>
            {
                customColors.setColors(track.TrackedRide.trackColors, false);
            });
        }
    }

    /// <summary>
    /// Rebuilds startBinormal like initiateFromPreviousSegment, from the predecessor's normal ×
    /// tangent at its end. Without one, down × start tangent equals start tangent × up, the same
    /// binormal a first segment gets. clearLength makes the following call rebuild every table.
    /// </summary>
    public void upgradeSavegameRecalculateBinormal(TrackSegment4 previousSegment)
    {
        if (previousSegment != null)
        {
            startBinormal = logicTransform.InverseTransformDirection(Vector3.Cross(previousSegment.getNormal(1), previousSegment.getTangentPoint(1)));
        }
        else
        {
            startBinormal = logicTransform.InverseTransformDirection(Vector3.Cross(Vector3.down, getTangentPoint(0)));
        }

        clearLength();
        calculateLengthAndNormals();
    }

    /// <summary>
    /// Lists start and end frames both without and with the bank, plus rotations and connection
    /// state, with values formatted by "R".
    /// </summary>
    public virtual string getDebugInfo()
    {
        string debugText = "Index: " + track.trackSegments.IndexOf(this);
        debugText += "\nStart point: " + getStartpoint().ToString("R");
        debugText += "\nTangent: " + getTangentPoint(0).ToString("R");
        debugText += "\nNormal: " + getNormalPoint(0).ToString("R");
        debugText += "\nNormal (rotated): " + getNormal(0).ToString("R");

        debugText += "\n\n" + "End point: " + getEndpoint().ToString("R");
        debugText += "\nTangent: " + getTangentPoint(1).ToString("R");
        debugText += "\nNormal: " + getNormalPoint(1).ToString("R");
        debugText += "\nNormal (rotated): " + getNormal(1).ToString("R");

        debugText += "\n\n" + "Delta rotation: " + deltaRotation.ToString("R");
        debugText += "\nDelta height: " + getDeltaHeight().ToString("R");
        debugText += "\nTotal rotation: " + totalRotation.ToString("R");
        debugText += "\nDirection angle: " + directionAngle.ToString("R");
        debugText += "\nConnections: " +
                     (isConnectedToPreviousSegment && isConnectedToNextSegment
                         ? "both"
                         : (!isConnectedToPreviousSegment && !isConnectedToNextSegment)
                             ? "none"
                             : isConnectedToPreviousSegment
                                 ? "previous"
                                 : "next");

        debugText += "\n\nCurves:";
        foreach (var curve in curves)
        {
            debugText += "\n" + curve.ToString();
        }

        return debugText;
    }

    /// <summary>
    /// Same linear table lookup as getDistanceForT; t = 1 reads the last entry directly.
    /// </summary>
    public virtual float getGravitationAt(float t)
    {
        float index = t * lengthCount;
        int intPart = (int)index;
        if (intPart == lengthCount)
        {
            return gravitationValues[intPart];
        }
        float g = gravitationValues[intPart] + (gravitationValues[intPart + 1] - gravitationValues[intPart]) * (index - intPart);

        return g;
    }

    /// <summary>
    /// Stores gravity × cos(angle between tangent and straight down), the share of gravity along
    /// the track: level gives 0, straight down gives gravity, straight up gives -gravity, and 30
    /// degrees downhill gives gravity × cos 60 = 0.5 × gravity. force recomputes even when cached.
    /// </summary>
    public virtual void calculateGravitationValues(bool force = false)
    {
        if(!force && gravitationValues != null)
        {
            return;
        }

        gravitationValues = new float[lengthCount + 1];
        gravitationValuesChecksum = 0;

        float gravity = track.TrackedRide.gravity;

        for (int i = 0; i <= lengthCount; i++)
        {
            float t = i / (float)lengthCount;
            gravitationValues[i] = gravity * Mathf.Cos(Vector3.Angle(Vector3.down, getTangentPoint(t).normalized) * Mathf.Deg2Rad);
            gravitationValuesChecksum += gravitationValues[i];
        }
    }

    /// <summary>
    /// Returns the live list itself, so callers see later additions.
    /// </summary>
    public IList<Vector3> getTrackerPositions()
    {
        return decoScoreTrackerPositions;
    }
}
