/*
 * Builds a narrow two-tube track whose extra geometry depends on the segment kind captured in
 * prepare. Brake segments add eight box extruders forming fins on both sides plus a support box,
 * lift-hill segments add only the support box, and other segments get only the two tubes. prepare
 * records isBrakeSegment and isLifthillSegment and sets unused extruders to null. sampleAt and
 * getMesh branch on the same flags, so they must agree with what prepare built. The crossbeam
 * prefab and support offset also follow the segment kind, and lift segments get two chain
 * extruders, one on each side.
 */
using UnityEngine;

/// <summary>
/// Mesh generator for the steeplechase style of roller coaster track.
/// </summary>
public class SteeplechaseMeshGenerator : MeshGenerator
{
    [Header("Steeplechase Crossbeams")]
    [SerializeField]
    private GameObject crossBeamBrakesGO;
    [SerializeField]
    private GameObject crossBeamLifthillGO;

    private TubeExtruder topTubeExtruder;
    private TubeExtruder bottomTubeExtruder;
    private BoxExtruder brakeExtruderRightTop;
    private BoxExtruder brakeExtruderRightMiddle;
    private BoxExtruder brakeExtruderRightBottom;
    private BoxExtruder brakeExtruderRightSupport;
    private BoxExtruder brakeExtruderLeftTop;
    private BoxExtruder brakeExtruderLeftMiddle;
    private BoxExtruder brakeExtruderLeftBottom;
    private BoxExtruder brakeExtruderLeftSupport;
    private BoxExtruder crossbeamSupportExtruder;

    /// <summary>
    /// Set in prepare and read by sampleAt, getMesh and getSupportOffsetY; the extruders that
    /// prepare sets to null are only touched when these flags say they exist.
    /// </summary>
    private bool isBrakeSegment;
    private bool isLifthillSegment;

    private const float buildVolumeWidth = 0.40f;
    private const float buildVolumeHeight = 0.65f;

    private const float topTubeRadius = 0.028915f;
    private const float bottomTubeRadius = 0.01191f;
    private const float bottomTubeYOffset = 0.09315f;

    private const float chainliftSideOffset = 0.0805895f;
    private const float chainLiftNormalOffset = 0.025693f;

    private const float brakeSideOffsetTop = 0.101346f;
    private const float brakeYOffsetTop = 0.00728f;
    private const float brakeSideOffsetMiddle = 0.102404f;
    private const float brakeYOffsetMiddle = -0.0169f;
    private const float brakeSideOffsetBottom = 0.101432f;
    private const float brakeYOffsetBottom = -0.027158f;
    private const float brakeSideOffsetSupport = 0.101432f;
    private const float brakeYOffsetSupport = -0.031454f;
    private const float crossbeamSupportHeight = 0.04f;
    /// <summary>
    /// Offsets along the normal from the top tube centre to the support box, one for brake and one
    /// for lift-hill segments.
    /// </summary>
    private const float brakeSupportOffsetY = 0.174925f;
    private const float lifthillSupportOffsetY = 0.154609f;

    protected override void Initialize()
    {
        base.Initialize();
        trackWidth = 0.12352f;
        // Set here because instantiateLiftExtruder passes chainLiftWidth and chainLiftHeight to
        // both chain extruders.
        chainLiftWidth = 0.021125f;
        chainLiftHeight = 0.010996f;
    }

    protected override GameObject getCrossbeamVariation(TrackSegment4 trackSegment, int beamNumber)
    {
        // Lift hill is checked first, so a segment that is both lift hill and brake gets the
        // lift-hill beam; beamNumber is ignored, so every beam in a segment uses the same prefab.
        if (trackSegment.isLifthill)
            return crossBeamLifthillGO;
        if (trackSegment.isBrake())
            return crossBeamBrakesGO;
        return crossBeamGO;
    }

    protected override bool useBrakeGraphics(TrackSegment4 trackSegment)
    {
        // Returns false for every segment; the brake geometry comes from this class's own box
        // extruders.
        return false;
    }

    protected override Extruder instantiateLiftExtruder(TrackSegment4 trackSegment)
    {
        // Two chains, 0.0805895 to each side of the centre: this one is added to liftExtruders
        // here, and the mirrored one is returned to the caller.
        var leftLiftExtruder = new ChainLiftExtruder(chainLiftWidth, chainLiftHeight,trackSegment.getLength(0), chainliftSideOffset);
        leftLiftExtruder.setUV(0, 1);
        liftExtruders.Add(leftLiftExtruder);

        var liftExtruder = new ChainLiftExtruder(chainLiftWidth, chainLiftHeight, trackSegment.getLength(0), -chainliftSideOffset);
        liftExtruder.setUV(0, 1);
        return liftExtruder;
    }

    public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.prepare(trackSegment, putMeshOnGO);

        // Captured before any extruder is built so that the branches below, sampleAt and getMesh
        // all see the same segment kind.
        isLifthillSegment = trackSegment.isLifthill;
        isBrakeSegment = trackSegment.isBrake();

        putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;

        // The top tube has 12 sides and the bottom tube has 8.
        topTubeExtruder = new TubeExtruder(topTubeRadius, 12);
        topTubeExtruder.setUV(15, 14);
        bottomTubeExtruder = new TubeExtruder(bottomTubeRadius, 8);
        bottomTubeExtruder.setUV(15, 14);

        buildVolumeMeshExtruder = new BoxExtruder(buildVolumeWidth, buildVolumeHeight);
        buildVolumeMeshExtruder.closeEnds = true;

        if (isLifthillSegment || isBrakeSegment)
        {
            // Support box 0.07 wide and 0.04 high, open at the bottom; it is built only for
            // segments that also get a special crossbeam prefab.
            crossbeamSupportExtruder = new BoxExtruder(0.07f, crossbeamSupportHeight);
            crossbeamSupportExtruder.closeEnds = true;
            crossbeamSupportExtruder.closeBottom = false;
            crossbeamSupportExtruder.setUV(0, 2);
        }
        else
        {
            // Cleared so a support box from an earlier prepare call is not kept.
            crossbeamSupportExtruder = null;
        }

        if (isBrakeSegment)
        {
            // The right fin is four stacked boxes (width × height): top 0.015061 × 0.031214,
            // middle 0.007429 × 0.01715, bottom 0.025314 × 0.003369 and support 0.025314 ×
            // 0.005223.
            brakeExtruderRightTop = new BoxExtruder(0.015061f, 0.031214f);
            brakeExtruderRightMiddle = new BoxExtruder(0.007429f, 0.01715f);
            brakeExtruderRightBottom = new BoxExtruder(0.025314f, 0.003369f);
            brakeExtruderRightSupport = new BoxExtruder(0.025314f, 0.005223f);

            brakeExtruderRightTop.setUV(0, 10);
            brakeExtruderRightMiddle.setUV(0, 10);
            brakeExtruderRightBottom.setUV(0, 10);
            brakeExtruderRightSupport.setUV(0, 2);

            // All four boxes keep closed ends; the top and bottom boxes drop their bottom face,
            // while the middle and support boxes drop both top and bottom.
            brakeExtruderRightTop.closeEnds = true;
            brakeExtruderRightTop.closeBottom = false;
            brakeExtruderRightMiddle.closeTop = false;
            brakeExtruderRightMiddle.closeEnds = true;
            brakeExtruderRightMiddle.closeBottom = false;
            brakeExtruderRightBottom.closeEnds = true;
            brakeExtruderRightBottom.closeBottom = false;
            brakeExtruderRightSupport.closeEnds = true;
            brakeExtruderRightSupport.closeTop = false;
            brakeExtruderRightSupport.closeBottom = false;

            // The left fin repeats the right fin's sizes, UVs and open faces; only the side offset
            // applied in sampleAt differs.
            brakeExtruderLeftTop = new BoxExtruder(0.015061f, 0.031214f);
            brakeExtruderLeftMiddle = new BoxExtruder(0.007429f, 0.01715f);
            brakeExtruderLeftBottom = new BoxExtruder(0.025314f, 0.003369f);
            brakeExtruderLeftSupport = new BoxExtruder(0.025314f, 0.005223f);

            brakeExtruderLeftTop.setUV(0, 10);
            brakeExtruderLeftMiddle.setUV(0, 10);
            brakeExtruderLeftBottom.setUV(0, 10);
            brakeExtruderLeftSupport.setUV(0, 2);

            brakeExtruderLeftTop.closeEnds = true;
            brakeExtruderLeftTop.closeBottom = false;
            brakeExtruderLeftMiddle.closeTop = false;
            brakeExtruderLeftMiddle.closeEnds = true;
            brakeExtruderLeftMiddle.closeBottom = false;
            brakeExtruderLeftBottom.closeEnds = true;
            brakeExtruderLeftBottom.closeBottom = false;
            brakeExtruderLeftSupport.closeEnds = true;
            brakeExtruderLeftSupport.closeTop = false;
            brakeExtruderLeftSupport.closeBottom = false;

            // Brake segments use the tubes, all eight fin boxes and the support box, which is the
            // same list getMesh combines for brake segments.
            setModelExtruders(new Extruder[]
            {
                topTubeExtruder,
                bottomTubeExtruder,
                brakeExtruderRightTop,
                brakeExtruderRightMiddle,
                brakeExtruderRightBottom,
                brakeExtruderRightSupport,
                brakeExtruderLeftTop,
                brakeExtruderLeftMiddle,
                brakeExtruderLeftBottom,
                brakeExtruderLeftSupport,
                crossbeamSupportExtruder,
            });
        }
        else
        {
            // Brake extruders are cleared on every non-brake segment; sampleAt and getMesh only
            // reach them when isBrakeSegment is true.
            brakeExtruderRightTop = null;
            brakeExtruderRightMiddle = null;
            brakeExtruderRightBottom = null;
            brakeExtruderRightSupport = null;
            brakeExtruderLeftTop = null;
            brakeExtruderLeftMiddle = null;
            brakeExtruderLeftBottom = null;
            brakeExtruderLeftSupport = null;

            if (isLifthillSegment)
            {
                setModelExtruders(new Extruder[]
                {
                    topTubeExtruder,
                    bottomTubeExtruder,
                    crossbeamSupportExtruder,
                });
            }
            else
            {
                setModelExtruders(new[]
                {
                    topTubeExtruder,
                    bottomTubeExtruder,
                });
            }
        }
    }

    public override void sampleAt(TrackSegment4 trackSegment, float t)
    {
        base.sampleAt(trackSegment, t);

        var normal = trackSegment.getNormal(t);
        var pivot = getTrackPivot(trackSegment.getPoint(t), normal);
        var forward = trackSegment.getTangentPoint(t);

        // The top tube centre is topTubeRadius (0.028915) along the normal from the pivot.
        var point = pivot + normal * getCenterPointOffsetY();
        topTubeExtruder.extrude(point, forward, normal);

        // The bottom tube is a further 0.09315 along the normal from the top tube centre.
        var pointBottom = point + normal * bottomTubeYOffset;
        bottomTubeExtruder.extrude(pointBottom, forward, normal);

        if (isBrakeSegment)
        {
            // Each fin layer is moved along the normal by minus its Y offset: the top layer moves
            // 0.00728 toward -normal, and the negative middle, bottom and support offsets move
            // those layers 0.0169, 0.027158 and 0.031454 toward +normal. The "Right" boxes take
            // the negative side offset and the "Left" ones the positive.
            var right = Vector3.Cross(normal, forward);
            var brake_pivot_top = point - normal * (brakeYOffsetTop);
            var brake_pivot_middle = point - normal * (brakeYOffsetMiddle);
            var brake_pivot_bottom = point - normal * (brakeYOffsetBottom);
            var brake_pivot_support = point - normal * (brakeYOffsetSupport);
            brakeExtruderRightTop.extrude(brake_pivot_top + right * (-brakeSideOffsetTop), forward, normal);
            brakeExtruderRightMiddle.extrude(brake_pivot_middle + right * (-brakeSideOffsetMiddle), forward, normal);
            brakeExtruderRightBottom.extrude(brake_pivot_bottom + right * (-brakeSideOffsetBottom), forward, normal);
            brakeExtruderRightSupport.extrude(brake_pivot_support + right * (-brakeSideOffsetSupport), forward, normal);
            brakeExtruderLeftTop.extrude(brake_pivot_top + right * (brakeSideOffsetTop), forward, normal);
            brakeExtruderLeftMiddle.extrude(brake_pivot_middle + right * (brakeSideOffsetMiddle), forward, normal);
            brakeExtruderLeftBottom.extrude(brake_pivot_bottom + right * (brakeSideOffsetBottom), forward, normal);
            brakeExtruderLeftSupport.extrude(brake_pivot_support + right * (brakeSideOffsetSupport), forward, normal);
        }

        if (isBrakeSegment || isLifthillSegment)
        {
            // If both flags are set, the lift-hill offset wins, in the same order as
            // getSupportOffsetY.
            float supportOffset = brakeSupportOffsetY;
            if (isLifthillSegment) supportOffset = lifthillSupportOffsetY;
            crossbeamSupportExtruder.extrude(point + normal * supportOffset, forward, normal);
        }

        // Both chains are placed 0.025693 along the normal from the top tube centre; their
        // sideways offsets come from their constructors.
        var liftPoint = point + normal * chainLiftNormalOffset;
        foreach (var extruder in liftExtruders)
            extruder.extrude(liftPoint, forward, normal);
    }

    public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.afterExtrusion(trackSegment, putMeshOnGO);
    }

    public override Mesh getMesh(GameObject putMeshOnGO)
    {
        MeshCombiner combiner = MeshCombiner.start();

        // These lists mirror the ones given to setModelExtruders in prepare;
        // crossbeamSupportExtruder is non-null in both the brake and lift-hill branches because
        // prepare builds it when either flag is set.
        if (isBrakeSegment)
        {
            combiner.add(new Extruder[]
            {
                topTubeExtruder,
                bottomTubeExtruder,
                brakeExtruderRightTop,
                brakeExtruderRightMiddle,
                brakeExtruderRightBottom,
                brakeExtruderRightSupport,
                brakeExtruderLeftTop,
                brakeExtruderLeftMiddle,
                brakeExtruderLeftBottom,
                brakeExtruderLeftSupport,
                crossbeamSupportExtruder,
            });
        }
        else if (isLifthillSegment)
        {
            combiner.add(new Extruder[]
            {
                topTubeExtruder,
                bottomTubeExtruder,
                crossbeamSupportExtruder,
            });
        }
        else
        {
            combiner.add(new[]
            {
                topTubeExtruder,
                bottomTubeExtruder,
            });
        }
        return combiner.end(putMeshOnGO.transform.worldToLocalMatrix);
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

    public override float getCenterPointOffsetY()
    {
        return topTubeRadius;
    }

    public override float trackOffsetY()
    {
        return 0.145f;
    }

    public override float getSupportOffsetY()
    {
        // topTubeRadius is added because sampleAt measures the support offset from the top tube
        // centre, not the pivot: lift hill gives 0.154609 + 0.028915 = 0.183524 and brake gives
        // 0.174925 + 0.028915 = 0.20384. Lift hill is checked first, as in sampleAt.
        if (isLifthillSegment) return lifthillSupportOffsetY + topTubeRadius;
        if (isBrakeSegment) return brakeSupportOffsetY + topTubeRadius;
        return 0.113f;
    }

    protected override float getBuildVolumeOffsetY(TrackSegment4 trackSegment)
    {
        return -0.1f;
    }

    public override float getTunnelOffsetY()
    {
        return 0.13f;
    }

    public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
    {
        return 0.48f;
    }

    public override float getTunnelHeight()
    {
        return 1.05f;
    }

    protected override float railHalfHeight()
    {
        return 0.0f;
    }
}
