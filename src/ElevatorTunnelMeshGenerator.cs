/*
 * Builds the underground shaft around an elevator segment where terrain or water rises above its
 * bottom. Walls, floor and, when the shaft is buried, a roof go into one mesh, and stepped
 * surfaces that follow the ground go into a second. prepare must run first: it measures the
 * vertical extent, snaps the inner height, configures the extruders, creates the two GameObjects
 * and any end frames, and stores connection state in fields. generateBySegment then feeds the
 * extruders from those fields, and afterMeshGeneration closes the strips, combines them into
 * meshes, registers them with the park and clears the extruders. If prepare finds nothing
 * underground, the other two return at once.
 */
using UnityEngine;

public class ElevatorTunnelMeshGenerator : ScriptableObject
{
    public Material terrainClipsMaterial;
    public GameObject tunnelFrameGO;

    /// <summary>
    /// Thickness of every wall, floor and roof slab, and the depth of the terrain clip end walls.
    /// </summary>
    private const float boxWidth = 0.055f;
    private const float tunnelPaddingTop = 0.055f;
    private const float tunnelSnapDeltaHeight = 0.07f; //upwards to the game, it's 0.07 - when snapping to 0.055 instead, texture glitches appear

    private const float terrainClipsPrecision = 0.25f;

    private const float sidesMinHeight = 1f / 100f;

    private BoxExtruder entranceBox = new BoxExtruder();
    private BoxExtruder exitBox = new BoxExtruder();
    private BoxExtruder leftBox = new BoxExtruder();
    private BoxExtruder rightBox = new BoxExtruder();
    private BoxExtruder floorBox = new BoxExtruder();
    private BoxExtruder roofBox = new BoxExtruder();
    private PlaneExtruder terrainClips = new PlaneExtruder();
    private BoxExtruder terrainClipsEntrance = new BoxExtruder();
    private BoxExtruder terrainClipsExit = new BoxExtruder();

    /// <summary>
    /// Set by prepare; when false, the other two methods return without building anything.
    /// </summary>
    private bool hasUnderground;
    /// <summary>
    /// Top and bottom of the shaft interior; after prepare, undergroundUpper minus undergroundLower
    /// equals tunnelInnerHeight.
    /// </summary>
    private float undergroundUpper;
    private float undergroundLower;
    private float tunnelInnerHeight;
    private float tunnelOuterHeight;
    private float tunnelInnerWidth;
    private float tunnelOuterWidth;
    /// <summary>
    /// Connection state of the neighbouring segments, read again in afterMeshGeneration to decide
    /// whether the entrance and exit strips are ended.
    /// </summary>
    private bool previousIsConnected;
    private bool nextIsConnected;
    private bool previousIsElevator;
    private bool nextIsElevator;
    private bool isFullyUnderground;

    //instantiate
    private GameObject tunnelGO;
    private GameObject terrainClipsGO;


    public virtual void prepare(TrackSegment4 trackSegment)
    {
        if (!(trackSegment is ElevatorStraight) || trackSegment.isBlueprint)
        {
            hasUnderground = false;
            return;
        }

        ElevatorStraight elevatorSegment = trackSegment as ElevatorStraight;
        elevatorSegment.initBaseValues();
        MeshGenerator gen = trackSegment.track.TrackedRide.meshGenerator;
        tunnelInnerWidth = gen.getTunnelWidth(trackSegment, 0);
        // The outer width adds one wall thickness on each side.
        tunnelOuterWidth = tunnelInnerWidth + 2 * boxWidth;

        Vector3 bottomStart = gen.getTunnelBottom(elevatorSegment.baseStartpoint, elevatorSegment.baseStartNormal);
        Vector3 bottomEnd = gen.getTunnelBottom(elevatorSegment.baseEndpoint, elevatorSegment.baseEndNormal);
        // The end bottom is moved by the elevator travel, so the two bottoms are the shaft's two
        // track levels.
        bottomEnd.y += (trackSegment as ElevatorStraight).elevatorHeight * (trackSegment as ElevatorStraight).sideDirection;

        undergroundLower = Mathf.Min(bottomStart.y, bottomEnd.y);

        //get heighest terrain height
        float upperMax = 0;
        foreach (CrossedTileInfo info in trackSegment.getCrossedTiles().crossedTilesInfo)
        {
            LandPatch land = GameController.Instance.park.getTerrain(info.getWorldX(), info.getWorldZ());
            if(land != null)
            {
                upperMax = Mathf.Max(upperMax, Mathf.Max(land.getHighestHeight(), land.WaterHeight));
            }
        }

        undergroundUpper = Mathf.Max(undergroundLower, upperMax);

        // Terrain above the higher track level plus the tunnel height buries the shaft completely;
        // its top is then capped at that level and a roof is built.
        float fullyUndergroundThreshold = Mathf.Max(bottomStart.y, bottomEnd.y) + gen.getTunnelHeight();
        isFullyUnderground = undergroundUpper > fullyUndergroundThreshold;

        if (isFullyUnderground)
        {
            undergroundUpper = fullyUndergroundThreshold;
        }

        // A shaft is built only if the surface rises more than 0.01 above the lower bottom; e.g.
        // lower 2.0 with ground 2.005 gives -0.005 and no shaft.
        hasUnderground = undergroundLower - upperMax < -0.01f;
        if (hasUnderground)
        {
            // The floor sits 0.1 below the lower track bottom.
            undergroundLower -= 0.1f;

            float targetTunnelInnerHeight = gen.getTunnelHeight() + tunnelPaddingTop;
            tunnelInnerHeight = undergroundUpper - undergroundLower;
            // Heights close to the target snap to it; e.g. tunnel height 1.0 gives target 1.055,
            // and a measured 1.1 (upper 3.0, lower 1.9) differs by 0.045, so upper drops to 2.955.
            // A measured 1.5 instead just gains the padding, becoming 1.555.
            if (Mathf.Abs(targetTunnelInnerHeight - tunnelInnerHeight) <= tunnelSnapDeltaHeight)
            {
                undergroundUpper += targetTunnelInnerHeight - tunnelInnerHeight;
                tunnelInnerHeight = targetTunnelInnerHeight;
            }
            else
            {
                undergroundUpper += tunnelPaddingTop;
                tunnelInnerHeight += tunnelPaddingTop;
            }

            // The outer height adds one slab thickness, for the roof.
            tunnelOuterHeight = tunnelInnerHeight + boxWidth;

            // The extruders are reused across segments, so leftover geometry is cleared before
            // reconfiguring.
            clearExtruders();

            // End walls are thin boxes whose height setting spans the outer tunnel width, because
            // generateBySegment extrudes them upward with right as the normal.
            entranceBox.setWidth(boxWidth);
            entranceBox.setHeight(tunnelOuterWidth);
            entranceBox.setUV(0, 7);
            entranceBox.closeEnds = true;

            exitBox.setWidth(boxWidth);
            exitBox.setHeight(tunnelOuterWidth);
            exitBox.setUV(0, 7);
            exitBox.closeEnds = true;

            // Side walls span the segment length less 0.0002 and are one slab thick across.
            float horizontalSidesWidth = elevatorSegment.getLength() - 0.0002f;
            leftBox.setWidth(horizontalSidesWidth);
            leftBox.setHeight(boxWidth);
            leftBox.setUV(0, 7);
            leftBox.closeEnds = true;

            rightBox.setWidth(horizontalSidesWidth);
            rightBox.setHeight(boxWidth);
            rightBox.setUV(0, 7);
            rightBox.closeEnds = true;

            // Floor and roof are swept along the segment direction, outer width across and one
            // slab thick.
            floorBox.setWidth(tunnelOuterWidth);
            floorBox.setHeight(boxWidth);
            floorBox.setUV(0, 7);
            floorBox.closeEnds = true;

            roofBox.setWidth(tunnelOuterWidth);
            roofBox.setHeight(boxWidth);
            roofBox.setUV(0, 7);
            roofBox.closeEnds = true;


            terrainClips.setWidth(tunnelInnerWidth);

            // The terrain clip end walls span only the inner width, unlike the tunnel end walls.
            terrainClipsEntrance.closeLeft = false;
            terrainClipsEntrance.setWidth(boxWidth);
            terrainClipsEntrance.setHeight(tunnelInnerWidth);
            terrainClipsExit.closeRight = false;
            terrainClipsExit.setWidth(boxWidth);
            terrainClipsExit.setHeight(tunnelInnerWidth);


            //create GO's

            tunnelGO = new GameObject("ElevatorTunnel");
            tunnelGO.tag = "Tunnel"; //even tho tag is tunnel, we can't mark as tunnel (it's placed above ground)
            tunnelGO.AddComponent<ElevatorTunnel>();
            tunnelGO.transform.parent = trackSegment.transform;
            tunnelGO.transform.localPosition = Vector3.zero;
            tunnelGO.transform.localRotation = Quaternion.identity;
            tunnelGO.layer = 13;


            terrainClipsGO = new GameObject("ElevatorTunnelTerrainClips");
            terrainClipsGO.tag = "Tunnel";
            terrainClipsGO.AddComponent<ElevatorTunnel>();
            terrainClipsGO.transform.parent = trackSegment.transform;
            terrainClipsGO.transform.localPosition = Vector3.zero;
            terrainClipsGO.transform.localRotation = Quaternion.identity;
            terrainClipsGO.layer = 25;


            //next segment
            int nextIndex = ((trackSegment.index + 1) % trackSegment.track.trackSegments.Count);
            var trackSegmentNext = trackSegment.track.trackSegments[nextIndex];
            nextIsConnected = trackSegment.isConnectedToNextSegment || trackSegment.isConnectedTo(trackSegmentNext);
            // On a single-segment track the neighbour wraps to the segment itself, which the
            // inequality keeps from counting as a neighbouring elevator.
            nextIsElevator = nextIsConnected && trackSegmentNext != trackSegment && trackSegmentNext is ElevatorStraight;

            //prev segment
            int prevIndex = (trackSegment.index - 1);
            if (prevIndex < 0)
            {
                prevIndex = trackSegment.track.trackSegments.Count - 1;
            }
            var trackSegmentPrev = trackSegment.track.trackSegments[prevIndex];
            previousIsConnected = trackSegment.isConnectedToPreviousSegment || trackSegmentPrev.isConnectedTo(trackSegment);
            previousIsElevator = previousIsConnected && trackSegmentPrev != trackSegment && trackSegmentPrev is ElevatorStraight;


            //frames at beginning and end (so that you can see the end of the tunnel)
            var bottomSample = gen.getTunnelSampleBottom(trackSegment, elevatorSegment.baseStartpoint, elevatorSegment.baseStartNormal);
            bool isOutside = gen.tunnelMeshGenerator.isAboveGround(trackSegment, 0, bottomSample);
            // A start frame is added only where a non-elevator neighbour connects and the start is
            // not above ground. It is scaled to the inner opening, pulled back one slab and faces
            // back along the segment, or forward when fully buried, with up taken from the negated
            // start normal times getInverted.
            if (previousIsConnected && !isOutside && !previousIsElevator)
            {
                var frame = UnityEngine.Object.Instantiate(tunnelFrameGO);
                frame.transform.parent = tunnelGO.transform;
                frame.transform.localScale = new Vector3(tunnelInnerWidth, trackSegment.track.TrackedRide.meshGenerator.getTunnelHeight(), 1);
                frame.transform.position = bottomStart;
                frame.transform.position -= elevatorSegment.baseStartDirection * boxWidth;

                int reverse = -1;
                if (isFullyUnderground)
                {
                    reverse = 1;
                }
                frame.transform.rotation = Quaternion.LookRotation(elevatorSegment.baseStartDirection * reverse, -elevatorSegment.baseStartNormal * trackSegment.track.TrackedRide.meshGenerator.getInverted());
            }

            //last segment
            var toPos = elevatorSegment.getEndpoint();
            var toNormal = elevatorSegment.getEndNormal();
            // The end sample is shifted by the elevator travel, as bottomEnd is, so the check uses
            // the exit's track level.
            var bottomPos = gen.getTunnelSampleBottom(trackSegment, toPos, toNormal) + Vector3.up * elevatorSegment.elevatorHeight * elevatorSegment.sideDirection;
            isOutside = gen.tunnelMeshGenerator.isAboveGround(trackSegment, 1, bottomPos);
            if (nextIsConnected && !isOutside && !nextIsElevator)
            {
                var frame = UnityEngine.Object.Instantiate(tunnelFrameGO);
                frame.transform.parent = tunnelGO.transform;
                frame.transform.localScale = new Vector3(tunnelInnerWidth, trackSegment.track.TrackedRide.meshGenerator.getTunnelHeight(), 1);

                // A reversing segment takes the frame position from its end point and pulls it
                // back along the end direction; otherwise the frame sits at bottomEnd pushed
                // forward one slab.
                if (elevatorSegment.isReversing())
                {
                    frame.transform.position = gen.getTunnelBottom(elevatorSegment.getEndpoint(), elevatorSegment.getEndNormal());
                    frame.transform.position -= elevatorSegment.baseEndDirection * boxWidth;
                }
                else
                {
                   frame.transform.position = bottomEnd;
                    frame.transform.position += elevatorSegment.baseEndDirection * boxWidth;
                }

                // Facing is the opposite of the start frame's for the same burial state.
                int reverse = 1;
                if (isFullyUnderground)
                {
                    reverse = -1;
                }
                frame.transform.rotation = Quaternion.LookRotation(elevatorSegment.getDirection() * reverse, -elevatorSegment.getEndNormal() * trackSegment.track.TrackedRide.meshGenerator.getInverted());
            }
        }
    }


    /// <summary>
    /// Must follow prepare on the same segment, since it reads the heights, widths and flags stored
    /// there.
    /// </summary>
    public virtual void generateBySegment(TrackSegment4 trackSegment)
    {
        if (!hasUnderground || !(trackSegment is ElevatorStraight))
        {
            return;
        }

        ElevatorStraight elevatorSegment = trackSegment as ElevatorStraight;
        float tunnelHeight = trackSegment.track.TrackedRide.meshGenerator.getTunnelHeight();

        // Horizontal axis across the segment; end walls use it as their extrusion normal.
        Vector3 right = Vector3.Cross(elevatorSegment.baseStartDirection, elevatorSegment.baseStartNormal);
        Vector3 middle = (elevatorSegment.baseStartpoint + elevatorSegment.baseEndpoint) / 2;
        Vector3 pos = Vector3.zero;

        float halfHeight = tunnelInnerHeight / 2;
        // Vertical centre of the shaft, since halfHeight is half the upper-to-lower span.
        float middleForSide = undergroundUpper - halfHeight;

        //entrance
        if (!elevatorSegment.isReversing())
        {
            // Each end wall is left open between the track level and that level plus the tunnel
            // height; the pieces above and below are two-point strips ended at once. E.g. start y
            // 2, tunnel height 1, upper 4.5 and lower 1.9 give a top piece from 3 to 4.5 and a
            // bottom piece from 1.9 to 2. Pieces of 0.01 or less are skipped.
            float upperForSides = elevatorSegment.baseStartpoint.y + tunnelHeight;
            if (undergroundUpper > upperForSides + sidesMinHeight)
            {
                float upperDiff = undergroundUpper - upperForSides;
                pos = elevatorSegment.baseStartpoint;
                pos.y = (undergroundUpper + upperForSides) / 2f;

                entranceBox.extrude(pos - Vector3.up * upperDiff / 2f, Vector3.up, right);
                entranceBox.extrude(pos + Vector3.up * upperDiff / 2f, Vector3.up, right);
                entranceBox.end();
            }

            float lowerDiffTop = Mathf.Min(elevatorSegment.baseStartpoint.y, undergroundUpper);
            if (lowerDiffTop > undergroundLower + sidesMinHeight)
            {
                float lowerDiff = lowerDiffTop - undergroundLower;
                pos = elevatorSegment.baseStartpoint;
                pos.y = (lowerDiffTop + undergroundLower) / 2f;

                entranceBox.extrude(pos - Vector3.up * lowerDiff / 2f, Vector3.up, right);
                entranceBox.extrude(pos + Vector3.up * lowerDiff / 2f, Vector3.up, right);
                entranceBox.end();
            }
        }
        else
        {
            // A reversing segment gets one entrance piece, from the lower track level plus the
            // tunnel height up to the higher track level, capped at undergroundUpper.
            float upperMax = Mathf.Max(elevatorSegment.baseStartpoint.y, elevatorSegment.getEndpoint().y);
            float upperMin = Mathf.Min(elevatorSegment.baseStartpoint.y + tunnelHeight, elevatorSegment.getEndpoint().y + tunnelHeight);

            if (undergroundUpper > upperMin + sidesMinHeight)
            {
                pos = elevatorSegment.baseStartpoint;
                pos.y = upperMin;
                entranceBox.extrude(pos, Vector3.up, right);

                pos.y = Mathf.Min(upperMax, undergroundUpper);
                entranceBox.extrude(pos, Vector3.up, right);
                entranceBox.end();
            }
        }


        //end
        float usedElevatorHeight = elevatorSegment.baseEndpoint.y + elevatorSegment.elevatorHeight * elevatorSegment.sideDirection;
        if (!elevatorSegment.isReversing())
        {
            float upperForSides = usedElevatorHeight + tunnelHeight;
            if (undergroundUpper > upperForSides + sidesMinHeight)
            {
                float upperDiff = undergroundUpper - upperForSides;
                pos = elevatorSegment.baseEndpoint;
                pos.y = (undergroundUpper + upperForSides) / 2f;

                exitBox.extrude(pos - Vector3.up * upperDiff / 2f, Vector3.up, right);
                exitBox.extrude(pos + Vector3.up * upperDiff / 2f, Vector3.up, right);
                exitBox.end();
            }

            float lowerDiffTop = Mathf.Min(usedElevatorHeight, undergroundUpper);
            if (lowerDiffTop > undergroundLower + sidesMinHeight)
            {
                float lowerDiff = lowerDiffTop - undergroundLower;
                pos = elevatorSegment.baseEndpoint;
                pos.y = (lowerDiffTop + undergroundLower) / 2f;

                exitBox.extrude(pos - Vector3.up * lowerDiff / 2f, Vector3.up, right);
                exitBox.extrude(pos + Vector3.up * lowerDiff / 2f, Vector3.up, right);
                exitBox.end();
            }
        }
        else if (undergroundUpper > undergroundLower)
        {
            // A reversing segment closes the whole exit height with one wall.
            float diff = undergroundUpper - undergroundLower;
            pos = elevatorSegment.baseEndpoint;
            pos.y = undergroundLower;
            exitBox.extrude(pos, Vector3.up, right);
            exitBox.extrude(pos + Vector3.up * diff, Vector3.up, right);
            exitBox.end();
        }

        //sides
        pos = middle + right * (tunnelInnerWidth / 2 + boxWidth/2);
        // Side walls sit half a slab outside the inner width on each side and span the full
        // interior height; they stay open until afterMeshGeneration ends them.
        pos.y = middleForSide;
        leftBox.extrude(pos - Vector3.up * halfHeight, Vector3.up, right);
        leftBox.extrude(pos + Vector3.up * halfHeight, Vector3.up, right);
        pos = middle - right * (tunnelInnerWidth / 2 + boxWidth/2);
        pos.y = middleForSide;
        rightBox.extrude(pos - Vector3.up * halfHeight, Vector3.up, right);
        rightBox.extrude(pos + Vector3.up * halfHeight, Vector3.up, right);

        // The roof runs from start to end just under undergroundUpper, and only when the burial
        // cap applies.
        if (isFullyUnderground)
        {
            //roof in case of full underground
            pos = elevatorSegment.baseStartpoint;
            pos.y = undergroundUpper - boxWidth/2 + 0.001f;
            pos += elevatorSegment.baseStartDirection * 0.0001f; //try to avoid two overlapping quads
            roofBox.extrude(pos, elevatorSegment.baseStartDirection, elevatorSegment.baseStartNormal);

            //another part of roof between entrance and exit
            pos = elevatorSegment.baseEndpoint;
            pos.y = undergroundUpper - boxWidth / 2 + 0.001f;
            pos -= elevatorSegment.baseStartDirection * 0.0001f; //try to avoid two overlapping quads
            roofBox.extrude(pos, elevatorSegment.baseStartDirection, elevatorSegment.baseStartNormal);
        }

        //floor
        pos = elevatorSegment.baseStartpoint;
        // The floor slab is centred half a slab below undergroundLower.
        pos.y = undergroundLower - boxWidth/2;
        pos += elevatorSegment.baseStartDirection * 0.0001f; //try to avoid two overlapping quads
        pos += elevatorSegment.baseStartDirection * boxWidth / 2; //for texture
        floorBox.extrude(pos, elevatorSegment.baseStartDirection, elevatorSegment.baseStartNormal);

        //floor between entrance and exit
        pos = elevatorSegment.baseEndpoint;
        pos.y = undergroundLower - boxWidth / 2;
        pos -= elevatorSegment.baseStartDirection * 0.0001f; //try to avoid two overlapping quads
        pos += elevatorSegment.baseStartDirection * boxWidth / 2; //for texture
        floorBox.extrude(pos, elevatorSegment.baseStartDirection, elevatorSegment.baseStartNormal);

        //terrain clips
        pos = elevatorSegment.baseStartpoint;
        // The entrance clip wall spans the same interior height as the side walls, raised by
        // 0.001.
        pos.y = middleForSide + 0.001f;
        terrainClipsEntrance.extrude(pos - Vector3.up * halfHeight, Vector3.up, right);
        terrainClipsEntrance.extrude(pos + Vector3.up * halfHeight, Vector3.up, right);
        if (!isFullyUnderground)
        {
            float totalLength = elevatorSegment.getLength();
            float lastClipHeight = -1;
            // Samples every 0.25 along the segment; the 0.001 slack lets the last step land on the
            // end when the length is a multiple of 0.25.
            for (float d = 0; d <= totalLength + 0.001f; d += terrainClipsPrecision)
            {
                pos = elevatorSegment.baseStartpoint;
                pos += elevatorSegment.baseStartDirection * d;
                Vector3 sampleGroundPos = pos;

                // The first and last points are moved half a slab beyond the segment ends, and the
                // ground is sampled half a slab inside the current step.
                bool isFirstD = d == 0;
                bool isLastD = Mathf.Approximately(d, totalLength);
                if (isFirstD)
                {
                    pos -= elevatorSegment.baseStartDirection * boxWidth / 2;
                }
                if (isLastD)
                {
                    pos += elevatorSegment.baseStartDirection * boxWidth / 2;
                    sampleGroundPos -= elevatorSegment.baseStartDirection * boxWidth / 2;
                }
                else
                {
                    sampleGroundPos += elevatorSegment.baseStartDirection * boxWidth / 2; //sample from area below start of this tiny tunnel segment to avoid ground deformations/hills in this area
                }

                var land = GameController.Instance.park.getTerrain(sampleGroundPos);
                var groundHeight = Mathf.Max(land.getHighestHeight(), land.WaterHeight);
                pos.y = Mathf.Max(groundHeight, undergroundLower) + tunnelPaddingTop / 3f; //div 3 instead of 2 to add a bit more space because we don't want to dig into the ground on the entrance/exit of an elevator what's kinda cringe

                // Points are added only where the height changes, plus at both ends, giving a
                // stepped profile. At a change, a point at the old height is emitted at the same
                // spot before the new one, forming a vertical riser shifted a third of a slab
                // toward the lower side. E.g. heights 3.0, 3.0, 3.5 at d = 0, 0.25, 0.5 give a
                // point at 3.0 for d = 0, then two points, at 3.0 and 3.5, a third of a slab
                // before d = 0.5.
                if (lastClipHeight != pos.y || isFirstD || isLastD)
                {
                    // -1 marks that no point has been added yet, so the first sample adds only
                    // one.
                    if (lastClipHeight != -1)
                    {
                        if (!isFirstD && !isLastD)
                        {
                            //only add some additional space between the two clip-faces when they are at different height
                            if (pos.y < lastClipHeight)
                            {
                                pos += elevatorSegment.baseStartDirection * boxWidth / 3;
                            }
                            else if (pos.y > lastClipHeight)
                            {
                                pos -= elevatorSegment.baseStartDirection * boxWidth / 3;
                            }
                        }

                        Vector3 previousPos = pos;
                        previousPos.y = lastClipHeight;
                        terrainClips.extrude(previousPos, elevatorSegment.baseStartDirection, elevatorSegment.baseStartNormal);
                    }

                    lastClipHeight = pos.y;
                    terrainClips.extrude(pos, elevatorSegment.baseStartDirection, elevatorSegment.baseStartNormal);
                }
            }
        }

        pos = elevatorSegment.baseEndpoint;
        // Matching clip wall at the exit.
        pos.y = middleForSide + 0.001f;
        terrainClipsExit.extrude(pos - Vector3.up * halfHeight, Vector3.up, right);
        terrainClipsExit.extrude(pos + Vector3.up * halfHeight, Vector3.up, right);
    }

    public virtual void afterMeshGeneration(TrackSegment4 trackSegment)
    {
        if (!hasUnderground)
        {
            return;
        }

        // Entrance and exit strips are left open when the neighbour is an elevator; end returns at
        // once on strips generateBySegment has already ended.
        if (!previousIsElevator)
        {
            entranceBox.end();
        }
        if (!nextIsElevator)
        {
            exitBox.end();
        }
        leftBox.end();
        rightBox.end();
        floorBox.end();
        // roofBox holds geometry only when the shaft is fully underground.
        if (isFullyUnderground)
        {
            roofBox.end();
        }

        //way for muliple bounding boxes would be to use one tunnel GO per tunnel/segment instead of coupling them to the tunnels GO beneath the rail
        MeshRenderer tunnelRenderer = tunnelGO.AddComponent<MeshRenderer>();
        tunnelRenderer.sharedMaterial = AssetManager.Instance.diffuseMaterial;
        MeshFilter tunnelMeshFilter = tunnelGO.AddComponent<MeshFilter>();
        // The six box extruders become one mesh, with positions converted into tunnelGO's local
        // space by its world-to-local matrix.
        tunnelMeshFilter.sharedMesh = MeshCombiner.start().add(new Extruder[]{ entranceBox, exitBox, leftBox, rightBox, floorBox, roofBox }).end(tunnelGO.transform.worldToLocalMatrix);

        terrainClips.end();
        terrainClipsEntrance.end();
        terrainClipsExit.end();
        MeshRenderer terrainClipsRenderer = terrainClipsGO.AddComponent<MeshRenderer>();
        terrainClipsRenderer.sharedMaterial = terrainClipsMaterial;
        MeshFilter terrainClipsMeshFilter = terrainClipsGO.AddComponent<MeshFilter>();
        // The clip surfaces get their own object and terrainClipsMaterial.
        terrainClipsMeshFilter.sharedMesh = MeshCombiner.start().add(new Extruder[] { terrainClips, terrainClipsEntrance, terrainClipsExit }).end(terrainClipsGO.transform.worldToLocalMatrix);

        // Preview segments are not registered with the park.
        if (!trackSegment.isPreview)
        {
            GameController.Instance.park.onAddedTunnelObject(tunnelGO);
            GameController.Instance.park.onAddedTunnelObject(terrainClipsGO);
        }

        // Clearing here leaves the shared extruders empty for the next segment.
        clearExtruders();
    }

    private void clearExtruders()
    {
        entranceBox.clear();
        exitBox.clear();

        leftBox.clear();
        rightBox.clear();
        floorBox.clear();
        roofBox.clear();

        terrainClips.clear();
        terrainClipsEntrance.clear();
        terrainClipsExit.clear();
    }
}
