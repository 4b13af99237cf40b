/*
 * Builds a tilt coaster track whose shape depends on whether the segment is a Seesaw. Ordinary
 * segments get a centre tube, while Seesaw segments replace it with two mirrored tilter profiles;
 * both kinds keep two side tubes and a flat collision strip. prepare picks the set, nulls the
 * unused extruders and registers the used ones. sampleAt repeats the Seesaw test to feed the
 * matching set at parameter t, and getMesh picks its set by which fields are non-null. The segment
 * given to sampleAt must therefore be of the same kind as the one given to the last prepare.
 */
using UnityEngine;

public class TiltCoasterMeshGenerator : MeshGenerator {
    public GameObject[] seesawCrossBeamGOs;

    private TubeExtruder centerTubeExtruder;
    private TubeExtruder leftTubeExtruder;
    private TubeExtruder rightTubeExtruder;

    private PlaneExtruder collisionMeshExtruder;

    /// <summary>
    /// Left tilter cross-section: the top edge lies at y 0.101615 from x -0.238386 to -0.105329.
    /// The bottom slopes from -0.099319 at the inner edge up to -0.036094 at the outer one.
    /// </summary>
    private static readonly Vector3[] seesawTilterLeftShape = {
        new Vector3(- 0.238386f, 0.101615f),
        new Vector3(- 0.105329f, 0.101615f),
        new Vector3(- 0.105329f, - 0.099319f),
        new Vector3(- 0.238386f, - 0.036094f)
    };

    /// <summary>
    /// Mirror of the left shape about x = 0.
    /// </summary>
    private static readonly Vector3[] seesawTilterRightShape = {
        new Vector3(0.105329f, 0.101615f),
        new Vector3(0.238386f, 0.101615f),
        new Vector3(0.238386f, - 0.036094f),
        new Vector3(0.105329f, - 0.099319f),
    };

    private const float sideTubesRadius = 0.021584f;
    private const int sideTubesVertCount = 6;

    private const float centerTubeRadius = 0.058688f;
    private const int centerTubeVertCount = 8;

    private const float buildVolumeHeight = 0.8f;
    private ShapeExtruder seesawTilterLeft;
    private ShapeExtruder seesawTilterRight;

    protected override void Initialize() {
        base.Initialize();
        this.trackWidth = 0.4072f;
    }

    public override float getSeesawSupportOffsetY()
    {
        return 0.3f;
    }

    public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
        base.prepare(trackSegment, putMeshOnGO);
        Seesaw seesaw = trackSegment as Seesaw;
        putMeshOnGO.GetComponent<Renderer>().sharedMaterial = this.material;

        // Each branch nulls the other branch's extruders. getMesh relies on the tilters being null
        // for ordinary segments, since it chooses its set by that test.
        if (seesaw != null) {
            this.seesawTilterLeft = new ShapeExtruder();
            this.seesawTilterLeft.closeEnds = true;
            this.seesawTilterLeft.setShape(seesawTilterLeftShape);
            this.seesawTilterLeft.setUV(14, 14);
            
            this.seesawTilterRight = new ShapeExtruder();
            this.seesawTilterRight.closeEnds = true;
            this.seesawTilterRight.setShape(seesawTilterRightShape);
            this.seesawTilterRight.setUV(14, 14);
            
            this.centerTubeExtruder = null;
        } else {
            this.centerTubeExtruder = new TubeExtruder(centerTubeRadius, centerTubeVertCount);
            this.centerTubeExtruder.setUV(15, 14);
            this.centerTubeExtruder.closeEnds = true;
            
            this.seesawTilterLeft = null;
            this.seesawTilterRight = null;
        }

        this.leftTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
        this.leftTubeExtruder.setUV(15, 14);
        this.leftTubeExtruder.closeEnds = true;

        this.rightTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
        this.rightTubeExtruder.setUV(15, 14);
        this.rightTubeExtruder.closeEnds = true;

        this.collisionMeshExtruder = new PlaneExtruder(this.trackWidth);

        this.buildVolumeMeshExtruder =
            new BoxExtruder(trackWidth, buildVolumeHeight); //extruder that generates the build prism
        this.buildVolumeMeshExtruder.closeEnds = true;

        if (seesaw != null) {
            this.setModelExtruders(new Extruder[] {
                seesawTilterLeft,
                seesawTilterRight,
                leftTubeExtruder,
                rightTubeExtruder
            });
        }
        else {
            this.setModelExtruders(new Extruder[] {
                centerTubeExtruder,
                leftTubeExtruder,
                rightTubeExtruder
            });
        }
    }

    public override void sampleAt(TrackSegment4 trackSegment, float t) {
        base.sampleAt(trackSegment, t);
        // Same Seesaw test as in prepare; if it disagrees with the segment last prepared, the
        // extruders this branch uses are null.
        Seesaw seesaw = trackSegment as Seesaw;
        Vector3 up = trackSegment.getNormal(t);
        Vector3 pos = getTrackPivot(trackSegment.getPoint(t, 0), up);
        Vector3 tangentPoint = trackSegment.getTangentPoint(t);
        Vector3 toRight = Vector3.Cross(up, tangentPoint).normalized;

        Vector3 posRight = pos + toRight * this.trackWidth / 2;
        Vector3 posLeft = pos - toRight * this.trackWidth / 2;

        // The centre tube, or both tilters, run 0.213719 along up from the pivot.
        Vector3 adjustedPosition = pos + up * this.getCenterPointOffsetY();

        if (seesaw != null) {
            this.seesawTilterLeft.extrude(adjustedPosition, tangentPoint, up);
            this.seesawTilterRight.extrude(adjustedPosition, tangentPoint, up);
        }
        else {
            centerTubeExtruder.extrude(adjustedPosition, tangentPoint, up);
        }

        leftTubeExtruder.extrude(posRight, tangentPoint, up);
        rightTubeExtruder.extrude(posLeft, tangentPoint, up);
        collisionMeshExtruder.extrude(pos, tangentPoint, up);

        foreach (Extruder extruder in this.liftExtruders) {
            // Lift extruders sit centerTubeRadius plus half of chainLiftHeight plus 0.05 below the
            // centre line; with chainLiftHeight 0.1 that is 0.058688 + 0.05 + 0.05 = 0.158688. The
            // centre tube radius is used even on Seesaw segments.
            extruder.extrude(adjustedPosition - up * (centerTubeRadius + this.chainLiftHeight / 2 + 0.05f), tangentPoint,
                up);
        }
    }

    public override Mesh getMesh(GameObject putMeshOnGO) {
        MeshCombiner meshCombiner = MeshCombiner.start();
        if (this.seesawTilterLeft != null && this.seesawTilterRight != null) {
            meshCombiner.add(seesawTilterLeft, seesawTilterRight, leftTubeExtruder, rightTubeExtruder);
        } else {
            meshCombiner.add(centerTubeExtruder, leftTubeExtruder, rightTubeExtruder);
        }
        
        return meshCombiner.end(putMeshOnGO.transform.worldToLocalMatrix);
    }

    protected override GameObject getCrossbeamVariation(TrackSegment4 trackSegment, int beamNumber) {
        // Ordinary segments, or an empty array, fall back to the base choice; the empty check also
        // keeps the modulo below from dividing by zero.
        if ((trackSegment as Seesaw) == null || seesawCrossBeamGOs.Length == 0)
            return base.getCrossbeamVariation(trackSegment, beamNumber);

        // Cycles through the array: with three objects, beam 4 gets index 1.
        return seesawCrossBeamGOs[beamNumber % seesawCrossBeamGOs.Length];
    }

    public override Mesh getCollisionMesh(GameObject putMeshOnGO) {
        // The collision plane follows the unshifted pivot and is fed for both segment kinds.
        return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Extruder getBuildVolumeMeshExtruder() {
        return this.buildVolumeMeshExtruder;
    }

    public override float getCenterPointOffsetY() {
        return 0.213719f;
    }

    public override float trackOffsetY() {
        // Raised by heartlineOffset; with heartlineOffset 0.1 the result is 0.372407.
        return 0.272407f + this.heartlineOffset;
    }

    public override float getTunnelOffsetY() {
        return 0.2f;
    }

    public override float getTunnelWidth(TrackSegment4 trackSegment, float t) {
        return 0.7f;
    }

    public override float getTunnelHeight() {
        return 1f;
    }

    public override float getFrictionWheelOffsetY() {
        return 0.05f;
    }

    protected override float railHalfHeight() {
        return sideTubesRadius;
    }
}
