/*
 * Builds the mine train track mesh for one track segment. prepare creates the extruders and seeds
 * the cross beam picker. sampleAt is then called per sample position to extrude the two side
 * beams, the collision strip and any lift geometry. afterExtrusion walks the segment again at
 * about half-unit spacing and adds support frames wherever the track sits high enough above the
 * ground. getMesh and getCollisionMesh read back what those shared extruder fields accumulated, so
 * they depend on prepare and the sampling passes having run first.
 */
using System;
using UnityEngine;

public class MineTrainCoasterMeshGenerator : MeshGenerator
{
    /// <summary>
    /// Second material slot on the renderer; prepare puts it after the base material.
    /// </summary>
    public Material beamMaterial;

    /// <summary>
    /// Pool of cross beam objects; getCrossbeamVariation picks one per beam using randomGenerator.
    /// </summary>
    public GameObject[] crossBeamGOs;
    
    private BoxExtruder leftBeamExtruder;
    private BoxExtruder rightBeamExtruder;
    /// <summary>
    /// Draws every support part in afterExtrusionPart; its width, height and closeEnds change
    /// between parts, so each part sets them before extruding.
    /// </summary>
    private BoxExtruder supportConnectorExtruder;
    /// <summary>
    /// Flat strip of trackWidth extruded at the track pivot; its mesh is what getCollisionMesh
    /// returns.
    /// </summary>
    private PlaneExtruder collisionMeshExtruder;

    private const float sideBeamWidth = 0.04782f;
    private const float sideBeamHeight = 0.03054f;
    
    /// <summary>
    /// Section of the top beam, which spans ±0.4 along left under the track.
    /// </summary>
    private const float supportConnectorTopBeamWidth = 0.0943f;
    private const float supportConnectorTopBeamHeight = 0.09284f;
    private const float supportConnectorTopBeamLength = 0.8f;
    private const float supportConnectorTopBeamOffsetY = 0.08744f;
    
    /// <summary>
    /// Section of the lower beam, laid level 0.04147 above the support floor height.
    /// </summary>
    private const float supportConnectorBottomBeamWidth = 0.0850f;
    private const float supportConnectorBottomBeamHeight = 0.08294f;
    private const float supportConnectorBottomBeamLength = 1.05f;
    
    /// <summary>
    /// Poles use a square section of this size and start this far either side of the pivot along
    /// left.
    /// </summary>
    private const float supportConnectorPoleWidth = 0.05645f;
    private const float supportConnectorPoleOffset = 0.30893f;

    /// <summary>
    /// Height of the build volume box; its width is getRailWidth, 0.55.
    /// </summary>
    private const float buildVolumeHeight = 0.85f;
    /// <summary>
    /// Seeded in prepare, so getCrossbeamVariation depends on prepare having run.
    /// </summary>
    private System.Random randomGenerator;

    protected override void Initialize()
    {
        base.Initialize();
        trackWidth = 0.34406f;
        crossBeamSpacing = 0.16666667f;
    }

    public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.prepare(trackSegment, putMeshOnGO);

        // The seed is the product of the segment's world coordinates, rounded to an int. A segment
        // at the same position gets the same cross beam sequence on every rebuild. For example,
        // (2, 1, 3) gives seed 6, and any zero coordinate gives seed 0.
        this.randomGenerator =
            new System.Random(Mathf.RoundToInt(trackSegment.transform.position.x * trackSegment.transform.position.y *
                                               trackSegment.transform.position.z));

        // Replaces the renderer's material array with exactly two slots.
        putMeshOnGO.GetComponent<Renderer>().sharedMaterials =
            new Material[] {this.material, this.beamMaterial};

        leftBeamExtruder = new BoxExtruder(sideBeamWidth, sideBeamHeight);
        leftBeamExtruder.setUV(0, 9);
        rightBeamExtruder = new BoxExtruder(sideBeamWidth, sideBeamHeight);
        rightBeamExtruder.setUV(0, 9);
        
        // Created with the top beam section; afterExtrusionPart resizes it for the bottom beam and
        // the poles.
        supportConnectorExtruder = new BoxExtruder(supportConnectorTopBeamWidth, supportConnectorTopBeamHeight);
        supportConnectorExtruder.setUV(15, 15);
        supportConnectorExtruder.closeEnds = true;
        
        collisionMeshExtruder = new PlaneExtruder(trackWidth);

        // The build volume uses getRailWidth (0.55), not trackWidth (0.34406).
        buildVolumeMeshExtruder = new BoxExtruder(getRailWidth(trackSegment), buildVolumeHeight);
        buildVolumeMeshExtruder.closeEnds = true;

        // Registers the three model extruders with the base class; the supports are only extruded
        // later, in afterExtrusionPart.
        setModelExtruders(leftBeamExtruder, rightBeamExtruder, supportConnectorExtruder);
    }

    protected override Extruder instantiateLiftExtruder(TrackSegment4 trackSegment)
    {
        Extruder extruder = base.instantiateLiftExtruder(trackSegment);
        extruder.setUV(0,9);
        return extruder;
    }

    /// <summary>
    /// Each extruder gets one cross section per call, oriented along the tangent with the normal as
    /// up.
    /// </summary>
    public override void sampleAt(TrackSegment4 trackSegment, float t)
    {
        base.sampleAt(trackSegment, t);

        Vector3 normal = trackSegment.getNormal(t);
        Vector3 startTrackPivot = getTrackPivot(trackSegment.getPoint(t), normal);
        Vector3 tangent = trackSegment.getTangentPoint(t);

        // Left is perpendicular to both the normal and the tangent, so it tilts with banking; the
        // rails sit ±0.17203 along it.
        Vector3 left = Vector3.Cross(normal, tangent).normalized;
        
        Vector3 leftRailPoint = startTrackPivot + left * trackWidth * 0.5f;
        Vector3 rightRailPoint = startTrackPivot - left * trackWidth * 0.5f;
        
        leftBeamExtruder.extrude(leftRailPoint, tangent, normal);
        rightBeamExtruder.extrude(rightRailPoint, tangent, normal);
        collisionMeshExtruder.extrude(startTrackPivot, tangent, normal);

        foreach (Extruder liftExtrude in liftExtruders)
        {
            // Lift geometry sits at the center point, 0.01527 along the normal, lowered by a
            // further 0.006.
            Vector3 centerPoint = startTrackPivot + normal * getCenterPointOffsetY();
            liftExtrude.extrude(centerPoint - normal * 0.006f, tangent, normal);
        }
    }

    public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.afterExtrusion(trackSegment, putMeshOnGO);
        
        CrossedTiles crossedTiles = trackSegment.getCrossedTiles();

        // Multi-part segments get supports only within each part's t range; other segments get one
        // pass over 0 to 1.
        var multiPartSegment = trackSegment as IMultiPartTrackSegment;
        if (multiPartSegment != null)
        {
            foreach (TrackSegment4.MeshExtrusionPart meshExtrusionPart in multiPartSegment.getTrackMeshParts())
            {
                this.afterExtrusionPart(trackSegment, putMeshOnGO, crossedTiles, meshExtrusionPart.startT,
                    meshExtrusionPart.endT);
            }
        }
        else
        {
            this.afterExtrusionPart(trackSegment, putMeshOnGO, crossedTiles, 0, 1);
        }
    }

    private void afterExtrusionPart(TrackSegment4 trackSegment, GameObject putMeshOnGO, CrossedTiles crossedTiles, float startT, float endT)
    {
        // Works in distance along the segment so samples are evenly spaced. A part 1.3 long gives
        // round(2.6) = 3 subdivisions of about 0.433, sampled at 0, 0.433 and 0.867 past its
        // start; the end itself is not sampled. Max(1, …) keeps a very short part at one sample at
        // its start.
        float startDistance = trackSegment.getDistanceForT(startT);
        float trackDistance = trackSegment.getDistanceForT(endT) - startDistance;
        int subDivides = Mathf.Max(1, Mathf.RoundToInt(trackDistance / 0.5f));
        float low = trackDistance / subDivides;
        float dist = 0;
        while (dist < trackDistance)
        {
            float newT = trackSegment.getTForDistance(dist + startDistance);
            dist += low;

            Vector3 normal = trackSegment.getNormal(newT);
            Vector3 startTrackPivot = getTrackPivot(trackSegment.getPoint(newT), normal);
            Vector3 tangent = trackSegment.getTangentPoint(newT);

            Vector3 left = Vector3.Cross(normal, tangent).normalized;

            // maxY starts at the pivot height. It is replaced by the crossed tile's lowest rail
            // height under the left probe, then raised to the right probe's value if that is
            // higher. If only the right probe is crossed, the pivot height still counts. Probes
            // sit 0.275 either side, half of getRailWidth.
            float maxY = startTrackPivot.y;
            Vector3 leftRailPoint = startTrackPivot + left * (getRailWidth(trackSegment) / 2);
            Vector3 rightRailPoint = startTrackPivot - left * (getRailWidth(trackSegment) / 2);

            float minCombinedY = Mathf.Min(leftRailPoint.y, rightRailPoint.y);

            // Tiles are unit cells indexed by the floor of world x and z.
            int tileX = Mathf.FloorToInt(leftRailPoint.x);
            int tileZ = Mathf.FloorToInt(leftRailPoint.z);
            if (crossedTiles.isCrossed(tileX, tileZ))
            {
                maxY = crossedTiles.getCrossedTile(tileX, tileZ).getMinYOnRails();
            }

            tileX = Mathf.FloorToInt(rightRailPoint.x);
            tileZ = Mathf.FloorToInt(rightRailPoint.z);
            if (crossedTiles.isCrossed(tileX, tileZ))
            {
                maxY = Mathf.Max(maxY, crossedTiles.getCrossedTile(tileX, tileZ).getMinYOnRails());
            }

            // The frame is built down to this height: maxY passed through
            // MathUtility.floorToNearest with step 0.5.
            float flooredTerrainY = MathUtility.floorToNearest(maxY, 0.5f);

            // A support is added only when the lower probe is more than 0.2 above the floor height
            // and that height is not below the park terrain at the pivot. For example, rails at
            // 2.4 over a floor of 2.0 qualify, while rails at 2.15 do not.
            if (minCombinedY - flooredTerrainY > 0.2f &&
                flooredTerrainY >= GameController.Instance.park.getHeightAt(startTrackPivot))
            {
                supportConnectorExtruder.closeEnds = true;
                supportConnectorExtruder.setWidth(supportConnectorTopBeamWidth);
                supportConnectorExtruder.setHeight(supportConnectorTopBeamHeight);
                // Top beam: a closed box from -0.4 to +0.4 along left and 0.08744 along the
                // normal, so it is 0.8 long and banks with the track.
                supportConnectorExtruder.extrude(
                    startTrackPivot + normal * supportConnectorTopBeamOffsetY - left * 0.4f, left,
                    normal);
                supportConnectorExtruder.extrude(
                    startTrackPivot + normal * supportConnectorTopBeamOffsetY + left * 0.4f, left,
                    normal);
                supportConnectorExtruder.end();

                supportConnectorExtruder.setWidth(supportConnectorBottomBeamWidth);
                supportConnectorExtruder.setHeight(supportConnectorBottomBeamHeight);

                // The bottom beam keeps the top beam's x and z but is moved to 0.04147 above the
                // floor height.
                Vector3 topPolePos = startTrackPivot + normal * supportConnectorTopBeamOffsetY;
                topPolePos.y = flooredTerrainY + 0.04147f;

                // Horizontal copy of left so the bottom beam stays level under banking; the beam
                // runs ±0.525, 1.05 long.
                Vector3 topPoleLeft = left;
                topPoleLeft.y = 0;
                topPoleLeft.Normalize();

                supportConnectorExtruder.extrude(topPolePos - topPoleLeft * 0.525f, topPoleLeft, Vector3.down);
                supportConnectorExtruder.extrude(topPolePos + topPoleLeft * 0.525f, topPoleLeft, Vector3.down);
                supportConnectorExtruder.end();

                // Poles are open-ended and square. leftTangent, the track direction with y
                // removed, is used as the poles' up vector.
                supportConnectorExtruder.closeEnds = false;
                Vector3 leftTangent = tangent;
                leftTangent.y = 0;
                supportConnectorExtruder.setWidth(supportConnectorPoleWidth);
                supportConnectorExtruder.setHeight(supportConnectorPoleWidth);

                Vector3 pole1 = startTrackPivot + normal * supportConnectorTopBeamOffsetY - left * supportConnectorPoleOffset;
                Vector3 floor1 = pole1;
                // When banking drops the left side (left.y below -0.1), this pole's foot moves out
                // onto the level bottom beam, 0.4725 from the center, instead of straight below
                // the pole top. In both cases the foot's y is then forced to the floor height.
                if (left.y < -0.1f)
                {
                    floor1 = topPolePos - topPoleLeft * 0.47249997f;
                }
                floor1.y = flooredTerrainY;
                supportConnectorExtruder.extrude(pole1, Vector3.down, leftTangent);
                supportConnectorExtruder.extrude(floor1, Vector3.down, leftTangent);
                supportConnectorExtruder.end();
            
                Vector3 pole2 = startTrackPivot + normal * supportConnectorTopBeamOffsetY + left * supportConnectorPoleOffset;
                Vector3 floor2 = pole2;
                // Mirror case for the other pole, taken when left.y exceeds 0.1.
                if (left.y > 0.1f)
                {
                    floor2 = topPolePos + topPoleLeft * 0.47249997f;
                }
                floor2.y = flooredTerrainY;
                supportConnectorExtruder.extrude(pole2, Vector3.down, leftTangent);
                supportConnectorExtruder.extrude(floor2, Vector3.down, leftTangent);
                supportConnectorExtruder.end();
            }
            
            // Runs for each sample, whether or not a support was added there.
            addExtruderUV2(supportConnectorExtruder, newT);
        }
    }

    protected override GameObject getCrossbeamVariation(TrackSegment4 trackSegment, int beamNumber)
    {
        // Picks uniformly from the pool with the per-segment seeded generator, so the picks repeat
        // for the same position and call order.
        return crossBeamGOs[randomGenerator.Next(0, crossBeamGOs.Length)];
    }

    public override Mesh getMesh(GameObject putMeshOnGO)
    {
        // Support parts and side beams are combined and moved into putMeshOnGO's local space.
        return MeshCombiner.start()
            .add(supportConnectorExtruder)
            .add(leftBeamExtruder, rightBeamExtruder)
            .end(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Mesh getCollisionMesh(GameObject putMeshOnGO)
    {
        // Only the flat strip from sampleAt, in putMeshOnGO's local space.
        return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Extruder getBuildVolumeMeshExtruder()
    {
        return buildVolumeMeshExtruder;
    }

    public override float getCenterPointOffsetY()
    {
        return 0.01527f;
    }

    public override float trackOffsetY()
    {
        return 0.065f;
    }

    public override float getTunnelOffsetY()
    {
        return 0.045f;
    }

    public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
    {
        return 0.9f;
    }

    public override float getTunnelHeight()
    {
        return 0.9f;
    }

    /// <summary>
    /// The same for every segment and t; it sets the support probe spacing and the build volume
    /// width.
    /// </summary>
    public override float getRailWidth(TrackSegment4 trackSegment, float t = 0)
    {
        return 0.55f;
    }
    
    protected override float railHalfHeight()
    {
        return 0.01527f;
    }
}
