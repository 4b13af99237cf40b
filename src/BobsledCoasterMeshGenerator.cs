/*
 * Builds the track mesh for one bobsled segment in one of two styles. Lift hills, stations and
 * brakes get an open rail frame of two beams and two wheel guides. Every other segment gets a
 * half-pipe tube with rim guards and two small round tubes set off along the normal. prepare picks
 * the style into trackType and builds the matching profile extruders; sampleAt extrudes them along
 * the frame taken from the segment's point, normal and tangent at t; getMesh combines the same
 * set. Because these are fields reset by prepare, prepare must run for a segment before its
 * sampleAt, getMesh and crossbeam calls, and it leaves the other style's extruders untouched.
 */
using UnityEngine;

public class BobsledCoasterMeshGenerator : MeshGenerator
{
    /// <summary>
    /// Chosen per segment in prepare; every later branch in this class reads it so that all steps
    /// stay on the same style.
    /// </summary>
    private enum TrackType
    {
        TUBE,
        RAILS
    }

    /// <summary>
    /// Used twice in the tube style's material array, for the inner and outer tube surfaces, while
    /// the inherited material covers the remaining parts.
    /// </summary>
    public Material tubeMaterial;
    /// <summary>
    /// Returned as the crossbeam for every beam of a tube segment, whatever the beam number.
    /// </summary>
    public GameObject tubeCrossBeamGO;

    /// <summary>
    /// Tube-style extruders, created only when prepare selects TUBE.
    /// </summary>
    private ShapeExtruder innerTubeExtruder;
    private ShapeExtruder outerTubeExtruder;
    private ShapeExtruder leftGuardExtruder;
    private ShapeExtruder rightGuardExtruder;
    private TubeExtruder leftBottomTubeExtruder;
    private TubeExtruder rightBottomTubeExtruder;
    /// <summary>
    /// Rail-style extruders, created only when prepare selects RAILS.
    /// </summary>
    private ShapeExtruder leftBottomBeamExtruder;
    private ShapeExtruder rightBottomBeamExtruder;
    private ShapeExtruder leftWheelGuideExtruder;
    private ShapeExtruder rightWheelGuideExtruder;
    /// <summary>
    /// Built in both styles with trackWidth, so it is 0.4 wide whichever profile is extruded.
    /// </summary>
    private PlaneExtruder collisionMeshExtruder;

    /// <summary>
    /// Distance along the normal from the pivot for the collision plane, lift extruders, crossbeams
    /// and friction wheels; it equals the depth of the inner tube arc's lowest point, (0, -0.475).
    /// </summary>
    public const float pivotOffset = 0.475f;
    public const float carPivotOffset = 0.455f;
    /// <summary>
    /// Each bottom tube is a round extrusion of radius 0.02 with 5 vertices around, centred 0.46
    /// along the normal and 0.18424 to one side of the pivot.
    /// </summary>
    private const float bottomTubesRadius = 0.02f;
    private const int bottomTubesVertCount = 5;
    private const float bottomTubesHorizontalDistance = 0.18424f;
    private const float bottomTubesVerticalDistance = 0.46f;
    /// <summary>
    /// Build volume widths for the tube and rail styles; both styles share the same height.
    /// </summary>
    private const float buildVolumeWidth = 0.95f;
    private const float buildVolumeWidthRails = 0.4f;
    private const float buildVolumeHeight = -0.65f;


    private TrackType trackType = TrackType.TUBE;

    protected override void Initialize()
    {
        base.Initialize();

        // trackWidth takes the rails build-volume width even for tube segments, which fixes the
        // collision plane at 0.4 wide in both styles.
        trackWidth = buildVolumeWidthRails;
        crossBeamSpacing = 0.33333334f;
    }

    public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.prepare(trackSegment, putMeshOnGO);

        // Lift hills, stations and brakes use the open rails; every other segment is a tube.
        if (trackSegment.isLifthill || trackSegment is Station || trackSegment.isBrake())
        {
            trackType = TrackType.RAILS;
        }
        else
        {
            trackType = TrackType.TUBE;
        }

        if (trackType == TrackType.TUBE)
        {
            // Three materials, in the same order as the three add calls in getMesh: inner tube,
            // outer tube, then guards and bottom tubes together on the inherited material.
            putMeshOnGO.GetComponent<Renderer>().sharedMaterials = new Material[] { tubeMaterial, tubeMaterial, material };

            innerTubeExtruder = new ShapeExtruder();
            // Open arc from one rim through the bottom at (0, -0.475) to the other rim. Its first
            // and last points equal the outer profile's last and first points, so the two surfaces
            // meet along both rims.
            innerTubeExtruder.setShape(new Vector3[]
                {
                        new Vector3(-0.4678f, -0.01569f, 0f),
                        new Vector3(-0.43823f, -0.18218f, 0f),
                        new Vector3(-0.33541f, -0.33607f, 0f),
                        new Vector3(-0.18152f, -0.43888f, 0f),
                        new Vector3(0f, -0.475f, 0f),
                        new Vector3(0.18152f, -0.43888f, 0f),
                        new Vector3(0.33541f, -0.33607f, 0f),
                        new Vector3(0.43823f, -0.18218f, 0f),
                        new Vector3(0.4678f, -0.01569f, 0f)
                },
                true
            );
            // Leaves the arc open so that no face spans the gap between the two rims.
            innerTubeExtruder.connectLastVertexToFirst = false;
            // One U value per profile vertex, in the same order, running from 0.014 through 0.5 at
            // the bottom to 0.986; adding a shape vertex needs a matching entry here to keep them
            // paired.
            innerTubeExtruder.setUVCoords(new Vector2[]
            {
                        new Vector2(0.014f, 0f),
                        new Vector2(0.128f, 0f),
                        new Vector2(0.252f, 0f),
                        new Vector2(0.376f, 0f),
                        new Vector2(0.5f, 0f),
                        new Vector2(0.624f, 0f),
                        new Vector2(0.748f, 0f),
                        new Vector2(0.872f, 0f),
                        new Vector2(0.986f, 0f)
            });

            outerTubeExtruder = new ShapeExtruder();
            // Runs the other way, from the positive-x rim around the outside to the negative-x
            // rim. It bottoms out at 0.48923 instead of 0.475, so it forms a skin just outside the
            // inner arc.
            outerTubeExtruder.setShape(new Vector3[]
                {
                        new Vector3(0.4678f, -0.01569f, 0f),
                        new Vector3(0.47852f, -0.022f, 0f),
                        new Vector3(0.44834f, -0.18966f, 0f),
                        new Vector3(0.34314f, -0.3471f, 0f),
                        new Vector3(0.18571f, -0.45229f, 0f),
                        new Vector3(0f, -0.48923f, 0f),
                        new Vector3(-0.18571f, -0.45229f, 0f),
                        new Vector3(-0.34314f, -0.3471f, 0f),
                        new Vector3(-0.44834f, -0.18966f, 0f),
                        new Vector3(-0.47852f, -0.022f, 0f),
                        new Vector3(-0.4678f, -0.01569f, 0f)

                    },
                true
            );
            outerTubeExtruder.connectLastVertexToFirst = false;
            // Eleven U values for the eleven outer vertices; 0.002 and 0.998 belong to the two end
            // points shared with the inner arc.
            outerTubeExtruder.setUVCoords(new Vector2[]
            {
                        new Vector2(0.002f, 0f),
                        new Vector2(0.014f, 0f),
                        new Vector2(0.126f, 0f),
                        new Vector2(0.251f, 0f),
                        new Vector2(0.375f, 0f),
                        new Vector2(0.5f, 0f),
                        new Vector2(0.625f, 0f),
                        new Vector2(0.749f, 0f),
                        new Vector2(0.874f, 0f),
                        new Vector2(0.986f, 0f),
                        new Vector2(0.998f, 0f)
            });

            leftGuardExtruder = new ShapeExtruder();
            // Small four-point profile on the negative-x rim.
            leftGuardExtruder.setShape(new Vector3[]
            {
                new Vector3(-0.45612f, -0.00641f, 0f),
                new Vector3(-0.45612f, 0.00897f, 0f),
                new Vector3(-0.41332f, 0.01967f, 0f),
                new Vector3(-0.41332f, 0.00429f, 0f)
            }, false);
            leftGuardExtruder.setUV(14, 14);

            rightGuardExtruder = new ShapeExtruder();
            // Mirrors the left guard in x, with the vertex order reversed after the first point so
            // the mirrored faces keep the same winding.
            rightGuardExtruder.setShape(new Vector3[]
            {
				new Vector3(0.45612f, -0.00641f, 0f),
				new Vector3(0.41332f, 0.00429f, 0f),
				new Vector3(0.41332f, 0.01967f, 0f),
                new Vector3(0.45612f, 0.00897f, 0f)
			}, false);
            rightGuardExtruder.setUV(14, 14);


            // Round extrusions instead of fixed profiles, so sampleAt gives each one its own
            // centre instead of the shared pivot.
            leftBottomTubeExtruder = new TubeExtruder(bottomTubesRadius, bottomTubesVertCount);
            leftBottomTubeExtruder.setUV(14, 14);
            rightBottomTubeExtruder = new TubeExtruder(bottomTubesRadius, bottomTubesVertCount);
            rightBottomTubeExtruder.setUV(14, 14);

            // The wider box is used for tube segments; closeEnds is set after the branch so it
            // applies to either box.
            buildVolumeMeshExtruder = new BoxExtruder(buildVolumeWidth, buildVolumeHeight);
            // Registers the six tube parts; the rail extruders are not in this list.
            setModelExtruders(
                new Extruder[]
                {
                    innerTubeExtruder,
                    outerTubeExtruder,
                    leftGuardExtruder, rightGuardExtruder,
                    leftBottomTubeExtruder, rightBottomTubeExtruder
                });
        }
        else
        {
            // Rail segments render with the single inherited material.
            putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;

            leftBottomBeamExtruder = new ShapeExtruder();
            leftBottomBeamExtruder.setShape(new Vector3[]
                {
                    new Vector3(-0.10474f, -0.49506f, 0),
                    new Vector3(-0.13276f, -0.49298f, 0),
                    new Vector3(-0.13238f, -0.48781f, 0),
                    new Vector3(-0.12523f, -0.48916f, 0),
                    new Vector3(-0.12319f, -0.46145f, 0),
                    new Vector3(-0.13033f, -0.46011f, 0),
                    new Vector3(-0.12995f, -0.44919f, 0),
                    new Vector3(-0.10193f, -0.45476f, 0),
                    new Vector3(-0.10231f, -0.46218f, 0),
                    new Vector3(-0.10945f, -0.46083f, 0),
                    new Vector3(-0.1115f, -0.48853f, 0),
                    new Vector3(-0.10436f, -0.48988f, 0),
                },
                false);
            leftBottomBeamExtruder.setUV(14, 15);

            rightBottomBeamExtruder = new ShapeExtruder();
            // Like the guards, the right beam mirrors the left in x, with its vertex order
            // reversed after the first point.
            rightBottomBeamExtruder.setShape(new Vector3[]
                {
                    new Vector3(0.10474f, -0.49506f, 0),
                    new Vector3(0.10436f, -0.48988f, 0),
                    new Vector3(0.1115f, -0.48853f, 0),
                    new Vector3(0.10945f, -0.46083f, 0),
                    new Vector3(0.10231f, -0.46218f, 0),
                    new Vector3(0.10193f, -0.45476f, 0),
                    new Vector3(0.12995f, -0.44919f, 0),
                    new Vector3(0.13033f, -0.46011f, 0),
                    new Vector3(0.12319f, -0.46145f, 0),
                    new Vector3(0.12523f, -0.48916f, 0),
                    new Vector3(0.13238f, -0.48781f, 0),
                    new Vector3(0.13276f, -0.49298f, 0)
                },
                false);
            rightBottomBeamExtruder.setUV(14, 15);

            leftWheelGuideExtruder = new ShapeExtruder();
            leftWheelGuideExtruder.setShape(new Vector3[]
                {
                    new Vector3(-0.17229f, -0.41749f, 0),
                    new Vector3(-0.19144f, -0.41711f, 0),
                    new Vector3(-0.19133f, -0.38822f, 0),
                    new Vector3(-0.17218f, -0.38859f, 0),
                    new Vector3(-0.17219f, -0.39252f, 0),
                    new Vector3(-0.17711f, -0.39181f, 0),
                    new Vector3(-0.17719f, -0.41284f, 0),
                    new Vector3(-0.17227f, -0.41356f, 0)
                },
                false);
            leftWheelGuideExtruder.setUV(14, 14);

            rightWheelGuideExtruder = new ShapeExtruder();
            // The wheel guides use the same mirroring with reversed order as the beams.
            rightWheelGuideExtruder.setShape(new Vector3[]
                {
                    new Vector3(0.17229f, -0.41749f, 0),
                    new Vector3(0.17227f, -0.41356f, 0),
                    new Vector3(0.17719f, -0.41284f, 0),
                    new Vector3(0.17711f, -0.39181f, 0),
                    new Vector3(0.17219f, -0.39252f, 0),
                    new Vector3(0.17218f, -0.38859f, 0),
                    new Vector3(0.19133f, -0.38822f, 0),
                    new Vector3(0.19144f, -0.41711f, 0)
                },
                false);
            rightWheelGuideExtruder.setUV(14, 14);
            
            // A narrow box matching the rail frame instead of the full tube width.
            buildVolumeMeshExtruder = new BoxExtruder(buildVolumeWidthRails, buildVolumeHeight);
            setModelExtruders(new Extruder[] { leftBottomBeamExtruder, rightBottomBeamExtruder, leftWheelGuideExtruder, rightWheelGuideExtruder });
        }

        // Created after the branch so that both styles get a collision plane; getCollisionMesh
        // reads only this extruder.
        collisionMeshExtruder = new PlaneExtruder(trackWidth);

        buildVolumeMeshExtruder.closeEnds = true;
    }

    public override void sampleAt(TrackSegment4 trackSegment, float t)
    {
        base.sampleAt(trackSegment, t);

        // The pivot comes from the inherited getTrackPivot, and every profile below is placed
        // relative to it rather than to the raw curve point.
        Vector3 normal = trackSegment.getNormal(t);
        Vector3 pivot = getTrackPivot(trackSegment.getPoint(t), normal);
        Vector3 tangent = trackSegment.getTangentPoint(t);
        // Sideways axis perpendicular to both normal and tangent; only the bottom tubes use it.
        Vector3 left = Vector3.Cross(normal, tangent).normalized;

        if (trackType == TrackType.TUBE)
        {
            // The fixed profiles all share the pivot, so their coordinates in prepare are offsets
            // from it.
            innerTubeExtruder.extrude(pivot, tangent, normal);
            outerTubeExtruder.extrude(pivot, tangent, normal);
            leftGuardExtruder.extrude(pivot, tangent, normal);
            rightGuardExtruder.extrude(pivot, tangent, normal);
            // Example: with unit normal n and side axis s, the left tube centre is pivot + 0.46n +
            // 0.18424s and the right one is pivot + 0.46n − 0.18424s.
            leftBottomTubeExtruder.extrude(pivot + (normal * bottomTubesVerticalDistance) + left * bottomTubesHorizontalDistance, tangent, normal);
            rightBottomTubeExtruder.extrude(pivot + (normal * bottomTubesVerticalDistance) - left * bottomTubesHorizontalDistance, tangent, normal);
        }
        else
        {
            leftBottomBeamExtruder.extrude(pivot, tangent, normal);
            rightBottomBeamExtruder.extrude(pivot, tangent, normal);
            leftWheelGuideExtruder.extrude(pivot, tangent, normal);
            rightWheelGuideExtruder.extrude(pivot, tangent, normal);
        }

        // In both styles the collision plane and lift extruders sit pivotOffset (0.475) along the
        // normal, apart from the profiles extruded above.
        collisionMeshExtruder.extrude(pivot + normal * pivotOffset, tangent, normal);

        foreach (Extruder extruder in liftExtruders)
        {
            extruder.extrude(pivot + normal * pivotOffset, tangent, normal);
        }
    }

    public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.afterExtrusion(trackSegment, putMeshOnGO);
    }

    public override Mesh getMesh(GameObject putMeshOnGO)
    {
        // The tube branch uses three add groups to line up with the three materials set in
        // prepare; the rail branch uses one group for its single material.
        if (trackType == TrackType.TUBE)
        {
            return
                MeshCombiner.start()
                .add(innerTubeExtruder).add(outerTubeExtruder).add(leftGuardExtruder, rightGuardExtruder, leftBottomTubeExtruder, rightBottomTubeExtruder)
                .end(putMeshOnGO.transform.worldToLocalMatrix);
        }
        else
        {
            return
                MeshCombiner.start()
                .add(leftBottomBeamExtruder, rightBottomBeamExtruder, leftWheelGuideExtruder, rightWheelGuideExtruder)
                .end(putMeshOnGO.transform.worldToLocalMatrix);
        }
    }

    protected override GameObject getCrossbeamVariation(TrackSegment4 trackSegment, int beamNumber)
    {
        // trackType holds the value from the latest prepare, so this call belongs after prepare
        // for the same segment.
        if (trackType == TrackType.TUBE)
        {
            return tubeCrossBeamGO;
        }

        return base.getCrossbeamVariation(trackSegment, beamNumber);
    }

    /// <summary>
    /// Uses the plane filled in sampleAt, brought into the object's local space like the visual
    /// mesh.
    /// </summary>
    public override Mesh getCollisionMesh(GameObject putMeshOnGO)
    {
        return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
    }

    protected override float getBuildVolumeOffsetY(TrackSegment4 trackSegment)
    {
        return 0.15f;
    }

    public override Extruder getBuildVolumeMeshExtruder()
    {
        return buildVolumeMeshExtruder;
    }

    public override float getSupportOffsetY()
    {
        return 0.495f;
    }

    /// <summary>
    /// Crossbeams and friction wheels use pivotOffset, the same distance as the collision plane and
    /// lift extruders in sampleAt.
    /// </summary>
    public override float getCrossBeamOffsetY()
    {
        return pivotOffset;
    }


    public override float getFrictionWheelOffsetY()
    {
        return pivotOffset;
    }

    public override float trackOffsetY()
    {
        return 0.555f;
    }

    public override float getTunnelOffsetY()
    {
        return 0.5f;
    }

    public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
    {
        return 0.98f;
    }

    public override float getTunnelHeight()
    {
        return 0.8f;
    }

    protected override float railHalfHeight()
    {
        return 0;
    }
}
