/*
 * Builds a miniature railway track mesh. sampleAt extrudes two side rails and a wide, thin board
 * under them at each sample. afterExtrusion then walks the segment at about half-unit spacing and
 * adds support frames where the track is high enough above the ground. The frame geometry matches
 * the mine train generator's, except that both pole feet always stand out on the bottom beam.
 * Every part, supports included, goes into one mesh with a single material, and no collision mesh
 * is produced.
 */
using UnityEngine;

public class MiniatureRailwayMeshGenerator : MeshGenerator
{
    public Material beamMaterial;
    
    private BoxExtruder leftBeamExtruder;
    private BoxExtruder rightBeamExtruder;
    private BoxExtruder supportConnectorExtruder;
    /// <summary>
    /// Board twice as wide as the rail spacing, 2 × 0.26108 = 0.52216, and 0.01 thick.
    /// </summary>
    private BoxExtruder boardMeshExtruder;

    private const float sideBeamWidth = 0.03159f;
    private const float sideBeamHeight = 0.03662f;
    
    private const float supportConnectorTopBeamWidth = 0.0943f;
    private const float supportConnectorTopBeamHeight = 0.09284f;
    private const float supportConnectorTopBeamLength = 0.8f;
    private const float supportConnectorTopBeamOffsetY = 0.08744f;
    
    private const float supportConnectorBottomBeamWidth = 0.0850f;
    private const float supportConnectorBottomBeamHeight = 0.08294f;
    private const float supportConnectorBottomBeamLength = 1.05f;
    
    private const float supportConnectorPoleWidth = 0.05645f;
    private const float supportConnectorPoleOffset = 0.30893f;

    private const float buildVolumeHeight = 0.85f;

    protected override void Initialize()
    {
        base.Initialize();
        trackWidth = 0.26108f;
    }

    public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.prepare(trackSegment, putMeshOnGO);

        // Set after base.prepare, each time a segment is prepared, rather than in Initialize.
        crossBeamSpacing = 0.25f;
        
        putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;
        
        leftBeamExtruder = new BoxExtruder(sideBeamWidth, sideBeamHeight);
        leftBeamExtruder.setUV(0, 9);
        rightBeamExtruder = new BoxExtruder(sideBeamWidth, sideBeamHeight);
        rightBeamExtruder.setUV(0, 9);
        
        buildVolumeMeshExtruder = new BoxExtruder(trackWidth, buildVolumeHeight);
        buildVolumeMeshExtruder.closeEnds = true;
        
        // Only extruded in afterExtrusion and not passed to setModelExtruders, but getMesh still
        // includes it.
        supportConnectorExtruder = new BoxExtruder(supportConnectorTopBeamWidth, supportConnectorTopBeamHeight);
        supportConnectorExtruder.setUV(15, 15);
        supportConnectorExtruder.closeEnds = true;
        
        boardMeshExtruder = new BoxExtruder(trackWidth * 2, 0.010f);
        boardMeshExtruder.setUV(3, 0);

        setModelExtruders(leftBeamExtruder, rightBeamExtruder, boardMeshExtruder);
    }

    public override void sampleAt(TrackSegment4 trackSegment, float t)
    {
        base.sampleAt(trackSegment, t);
        
        Vector3 normal = trackSegment.getNormal(t);
        Vector3 startTrackPivot = getTrackPivot(trackSegment.getPoint(t), normal);
        Vector3 tangent = trackSegment.getTangentPoint(t);

        var left = Vector3.Cross(normal, tangent).normalized;

        Vector3 centerPoint = startTrackPivot + normal * getCenterPointOffsetY();
        // Rails sit ±0.13054 along left, with one cross section per call.
        leftBeamExtruder.extrude(startTrackPivot + left * trackWidth / 2, tangent, normal);
        rightBeamExtruder.extrude(startTrackPivot - left * trackWidth / 2, tangent, normal);

        // The board is raised along the normal by the side beam height, 0.03662.
        boardMeshExtruder.extrude(startTrackPivot + normal * sideBeamHeight, tangent, normal);
        
        foreach (Extruder liftExtrude in liftExtruders)
        {
            // Lift geometry sits on the center point with no extra shift.
            liftExtrude.extrude(centerPoint, tangent, normal);
        }
    }

    public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.afterExtrusion(trackSegment, putMeshOnGO);
        
        CrossedTiles crossedTiles = trackSegment.getCrossedTiles();
        
        // The whole segment is one range, with distances measured from its start. Samples fall at
        // whole multiples of the spacing strictly inside the segment. Length 2.0 gives 4
        // subdivisions of 0.5 and samples at 0.5, 1.0 and 1.5, skipping both ends. A segment
        // shorter than 0.25 rounds to zero subdivisions, which makes low infinite (NaN at length
        // 0), so the loop never runs and no supports are made.
        int subDivides = Mathf.RoundToInt(trackSegment.getLength() / 0.5f);
        float low = trackSegment.getLength() / subDivides;
        float dist = low;
        while (dist < trackSegment.getLength())
        {
            float newT = trackSegment.getTForDistance(dist);
            dist += low;

            Vector3 normal = trackSegment.getNormal(newT);
            Vector3 startTrackPivot = getTrackPivot(trackSegment.getPoint(newT), normal);
            Vector3 tangent = trackSegment.getTangentPoint(newT);

            Vector3 left = Vector3.Cross(normal, tangent).normalized;

            // Probes use getRailWidth from the base class. maxY is replaced by the left probe's
            // crossed tile height, then raised to the right probe's if that is higher.
            float maxY = startTrackPivot.y;
            Vector3 leftRailPoint = startTrackPivot + left * (getRailWidth(trackSegment) / 2);
            Vector3 rightRailPoint = startTrackPivot - left * (getRailWidth(trackSegment) / 2);

            float minCombinedY = Mathf.Min(leftRailPoint.y, rightRailPoint.y);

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
            // and that height is not below the park terrain at the pivot.
            if (minCombinedY - flooredTerrainY > 0.2f &&
                flooredTerrainY >= GameController.Instance.park.getHeightAt(startTrackPivot))
            {
                supportConnectorExtruder.closeEnds = true;
                supportConnectorExtruder.setWidth(supportConnectorTopBeamWidth);
                supportConnectorExtruder.setHeight(supportConnectorTopBeamHeight);
                // Top beam: a closed box from -0.4 to +0.4 along left, 0.08744 along the normal,
                // which banks with the track.
                supportConnectorExtruder.extrude(
                    startTrackPivot + normal * supportConnectorTopBeamOffsetY - left * 0.4f, left,
                    normal);
                supportConnectorExtruder.extrude(
                    startTrackPivot + normal * supportConnectorTopBeamOffsetY + left * 0.4f, left,
                    normal);
                supportConnectorExtruder.end();

                supportConnectorExtruder.setWidth(supportConnectorBottomBeamWidth);
                supportConnectorExtruder.setHeight(supportConnectorBottomBeamHeight);

                Vector3 topPolePos = startTrackPivot + normal * supportConnectorTopBeamOffsetY;
                topPolePos.y = flooredTerrainY + 0.04147f;

                // Horizontal copy of left keeps the bottom beam level; the beam runs ±0.525 at
                // 0.04147 above the floor.
                Vector3 topPoleLeft = left;
                topPoleLeft.y = 0;
                topPoleLeft.Normalize();

                supportConnectorExtruder.extrude(topPolePos - topPoleLeft * 0.525f, topPoleLeft, Vector3.down);
                supportConnectorExtruder.extrude(topPolePos + topPoleLeft * 0.525f, topPoleLeft, Vector3.down);
                supportConnectorExtruder.end();

                // Poles are open-ended and square, with the flattened track direction as their up
                // vector.
                supportConnectorExtruder.closeEnds = false;
                Vector3 leftTangent = tangent;
                leftTangent.y = 0;
                supportConnectorExtruder.setWidth(supportConnectorPoleWidth);
                supportConnectorExtruder.setHeight(supportConnectorPoleWidth);

                Vector3 pole1 = startTrackPivot + normal * supportConnectorTopBeamOffsetY - left * supportConnectorPoleOffset;
                Vector3 floor1 = pole1;
                // The foot is always moved onto the bottom beam at 0.4725 from the center,
                // whatever the banking. Each pole therefore runs from 0.30893 out at its top to
                // 0.4725 out at the floor.
                floor1 = topPolePos - topPoleLeft * 0.47249997f;
                floor1.y = flooredTerrainY;
                supportConnectorExtruder.extrude(pole1, Vector3.down, leftTangent);
                supportConnectorExtruder.extrude(floor1, Vector3.down, leftTangent);
                supportConnectorExtruder.end();
            
                Vector3 pole2 = startTrackPivot + normal * supportConnectorTopBeamOffsetY + left * supportConnectorPoleOffset;
                Vector3 floor2 = pole2;
                // Same rule on the other side, mirrored along topPoleLeft.
                floor2 = topPolePos + topPoleLeft * 0.47249997f;
                floor2.y = flooredTerrainY;
                supportConnectorExtruder.extrude(pole2, Vector3.down, leftTangent);
                supportConnectorExtruder.extrude(floor2, Vector3.down, leftTangent);
                supportConnectorExtruder.end();
            }
            
            // Runs for each sample, whether or not a support was added there.
            addExtruderUV2(supportConnectorExtruder, newT);
        }
    }

    public override Mesh getMesh(GameObject putMeshOnGO)
    {
        // Support parts, rails and board are combined into one mesh in putMeshOnGO's local space.
        return MeshCombiner.start()
            .add(supportConnectorExtruder, leftBeamExtruder, rightBeamExtruder, boardMeshExtruder)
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

    public override float getCenterPointOffsetY()
    {
        return 0.01831f;
    }

    public override float trackOffsetY()
    {
        return 0.06692f;
    }

    public override float getTunnelOffsetY()
    {
        // 0.06692 - 0.01831 - 0.005 = 0.04361.
        return trackOffsetY() - railHalfHeight() - 0.005f;
    }
    
    public override float getTunnelWidth(TrackSegment4 trackSegment, float t)
    {
        return 0.6f;
    }
    
    public override float getTunnelHeight()
    {
        return 0.92f;
    }
    
    protected override float railHalfHeight()
    {
        return 0.01831f;
    }
}
