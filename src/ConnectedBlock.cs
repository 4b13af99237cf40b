/*
 * Path-like block that can be flat or sloped along its local forward axis by slopeHeight. The
 * slope changes its bounding box, walkability, extra occupied grid cells, surface height, normal,
 * neighbour search and movement checks. Each override branches on slopeHeight > 0 and falls back
 * to the base Block behavior when flat. Non-preview serializable instances join the park's
 * visibility grid on Initialize and leave it on onKill. registerBlock records the height it
 * registered with so unregisterBlock removes exactly those cells.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class ConnectedBlock : Block, IVisibilityGridEntry {

    /// <summary>
    /// Maximum height of the slope (where y = 0)
    /// </summary>
    [Serialized, DontSerializeIfValue(0f)]
    public float slopeHeight { get; private set; }

    /// <summary>
    /// Not serialized, so it does not survive save and load.
    /// </summary>
    [NonSerialized]
    public bool markedForDestruction = false;
    
    public GameObject tile { get; protected set; }
    public VisibilityGridEntryData visibilityGridData { get; set; }
    /// <summary>
    /// The height used by the last registerBlock, kept so unregisterBlock removes the same cells
    /// even if slopeHeight has changed since.
    /// </summary>
    private float registeredSlopeHeight;
    
    public override void Initialize()
    {
        base.Initialize();

        if (slopeHeight > 0.0f)
        {
            walkableFlag = WalkableFlagType.DIRECTIONAL;
            setSlopeCollider();
        }

        if (!isPreview && canBeSerialized())
        {
            gameController.park.visibilityGrid.add(this);
        }
    }

    protected override void onKill()
    {
        base.onKill();

        // hasBeenInitialized mirrors Initialize, so a block killed before Initialize is not
        // removed from a grid it never joined.
        if (!isPreview && hasBeenInitialized && canBeSerialized())
        {
            gameController.park.visibilityGrid.remove(this);
        }
    }

    public void setSlopeHeight(float slopeHeight)
    {
        // Negative input is folded to positive, so setSlopeHeight(-1) and setSlopeHeight(1) give
        // the same slope.
        slopeHeight = Math.Abs(slopeHeight);
        if (this.slopeHeight == slopeHeight) return;

        this.slopeHeight = slopeHeight;

        if (slopeHeight > 0 )
        {
            setSlopeCollider();
        }
        else
        {
            // The flat case restores a unit cube resting on y = 0 (center 0.5, size 1).
            GetComponent<BoundingBox>().setBounds(new Bounds(new Vector3(0f, 0.5f, 0f), new Vector3(1f, 1f, 1f)));
        }
    }

    protected virtual void setSlopeCollider()
    {
        // Ratio of horizontal run to slope length for a rise of slopeHeight over one unit; e.g.
        // height 1 gives 1/sqrt(2) ≈ 0.707.
        slopeDistanceMultiplier = 1 / Mathf.Sqrt( 1f + slopeHeight * slopeHeight );

        var bb = GetComponent<BoundingBox>();
        // The box grows by the slope rise and stays on y = 0; height 1 gives a box 2 high centered
        // at y = 1.
        float scaleY = 1 + slopeHeight;

        bb.setBounds(new Bounds(Vector3.up * scaleY / 2, new Vector3(1, scaleY, 1)));
    }

    public override bool isUnderground()
    {
        if (slopeHeight > 0.0f)
        {
            LandPatch terrain = gameController.park.getTerrain(centerPosition);

            if (terrain == null) return false;

            // if either end of the block is under terrain surface 
            Vector3 dirOffset = base.transform.forward * .45f;
            Vector3 pos1 = centerPosition + dirOffset;
            Vector3 pos2 = centerPosition - dirOffset;
            // Underground when the terrain is more than 0.1 above the block top at either sample
            // point.
            return (terrain.getPoint(pos1).y - getTopSideY(pos1)) > 0.1f || (terrain.getPoint(pos2).y - getTopSideY(pos2)) > .1f;
        }
        else
        {
            return base.isUnderground();
        }
    }

    public override bool isUnderwater()
    {
        if (slopeHeight > 0.0f)
        {
            LandPatch terrain = gameController.park.getTerrain(centerPosition);

            if (terrain == null || !terrain.hasWater()) return false;

            // if either end of the block is under water
            Vector3 dirOffset = base.transform.forward * .45f;
            Vector3 pos1 = centerPosition + dirOffset;
            Vector3 pos2 = centerPosition - dirOffset;
            return (terrain.WaterHeight - getTopSideY(pos1)) > .1f || (terrain.WaterHeight - getTopSideY(pos2)) > .1f;
        }
        else
        {
            return base.isUnderwater();
        }
    }

    protected override void registerBlock()
    {
        base.registerBlock();

        if (!dontRegisterBlock)
        {
            registeredSlopeHeight = slopeHeight;
            if (slopeHeight > 0.0f)
            {
                // One extra cell per half unit up to slopeHeight: height 1 adds cells at +0.5 and
                // +1.0, while height 0.75 adds only +0.5.
                for (float height = 0.5f; height <= slopeHeight; height += 0.5f)
                {
                    blockData.addBlock(this, tilePosition.x, tilePosition.y + height, tilePosition.z);
                }
            }
        }
    }

    protected override void unregisterBlock()
    {
        if (isRegistered && blockData != null)
        {
            if (registeredSlopeHeight > 0.0f)
            {
                // Same stepping as registerBlock, driven by the recorded height so the removal
                // matches the earlier adds.
                for (float height = 0.5f; height <= registeredSlopeHeight; height += 0.5f)
                {
                    blockData.removeBlock(this, tilePosition.x, tilePosition.y + height, tilePosition.z);
                }
            }
        }
        base.unregisterBlock();
    }

    protected override bool isValidBuildPosition()
    {
        if (!base.isValidBuildPosition()) return false;

        // A sloped block must also be buildable at the tile level reached at its top.
        return slopeHeight <= 0.0f ||
            gameController.park.isValidBuildPosition(new Vector3(tilePosition.x, tilePosition.y + slopeHeight, tilePosition.z));
    }

    public override float getLocalBottomSideY(Vector3 atLocalPosition)
    {
        return getSurfaceY(atLocalPosition);
    }

    public override float getLocalTopSideY(Vector3 atLocalPosition)
    {
        return getSurfaceY(atLocalPosition);
    }

    private float getSurfaceY(Vector3 atLocalPosition)
    {
        if (slopeHeight > 0.0f)
        {
            // Surface falls linearly from the back edge (local z = -0.5) to the front (z = 0.5)
            // and is clamped to 0..1; with slopeHeight 1 it gives 1 at z = -0.5, 0.5 at z = 0 and
            // 0 at z = 0.5. A slope of 2 reaches 1 already at z = 0.
            return Mathf.Clamp01((-atLocalPosition.z + 0.5f) * slopeHeight);
        }
        else
        {
            return base.getLocalTopSideY(atLocalPosition);
        }
    }

    public override bool isFlat()
    {
        return slopeHeight == 0.0f;
    }

    public override bool isSideSloped(int side)
    {
		// A side counts as sloped when its direction is mostly across the forward axis (|dot| <
		// 0.5), i.e. the edges running along the slope.
		return !isFlat() && Math.Abs(Vector3.Dot(Block.attachmentDirections[side], transform.forward)) < 0.5f;
    }

    public override Vector3 getNormal()
    {
        // get surface normal
        Vector3 pos1 = new Vector3(0f, 0f, 0.5f);
        pos1.y = getLocalTopSideY(pos1);

        Vector3 pos2 = new Vector3(0f, 0f, -0.5f);
        pos2.y = getLocalTopSideY(pos2);

        // The surface vector from front to back, crossed with the block's right vector, gives the
        // up-facing normal in world space.
        return Vector3.Cross(transform.TransformVector(pos2 - pos1), transform.right).normalized;
    }

    protected override bool canMoveFromThisTo(Block otherBlock, Vector3 forward)
    {
        if (otherBlock == null) return false;

        if (slopeHeight > 0.0f)
        {
            // Horizontal unit direction toward the other block, used both to require travel along
            // the slope and to sample the meeting edges.
            Vector3 dir = (otherBlock.transform.position - this.transform.position);
            dir.y = 0;
            dir.Normalize();

            float dirDot = Vector3.Dot(forward, dir);
            // Heights are taken at the other block's edge facing this one and at this block's edge
            // facing the other; the step between them must be under 0.25.
            float otherY = otherBlock.getTopSideY(otherBlock.centerPosition - dir/2f);
            float thisY = getTopSideY(centerPosition + dir / 2f);
            float yDiff = otherY - thisY;

            return Mathf.Abs(dirDot) > 0.5f && Mathf.Abs(yDiff) < 0.25f && base.canMoveFromThisTo(otherBlock, forward);
        }
        else
        {
            return base.canMoveFromThisTo(otherBlock, forward);
        }
    }

    public override List<BlockNeighbour> findAdjacent(Vector3 relativeToPosition, BlockData blockData, bool includeDiagonal = true)
    {
        List<BlockNeighbour> neighbours =  base.findAdjacent(relativeToPosition, blockData, includeDiagonal);

        if (slopeHeight > 0)
        {
            // Neighbours at the slope's top are searched too and appended, so the upper end can
            // connect to blocks one slope height higher.
            List<BlockNeighbour> aboveSlopeHeight = base.findAdjacent(relativeToPosition + Vector3.up * slopeHeight, blockData, includeDiagonal);

            for (int i = 0; i < aboveSlopeHeight.Count; i++)
            {
                neighbours.Add(aboveSlopeHeight[i]);
            }

            return neighbours;
        }
        else
        {
            return neighbours;
        }
    }

    public virtual void animateSpawn(int i, int length)
    { }

    public void updateTile()
    {
        // Decorator spawning is queued through ExecuteOnceWhileLoading keyed to this game object.
        ExecuteOnceWhileLoading.add(this.gameObject, spawnDecorators);
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        // Save data before version 27 stored only a boolean "slope", which is mapped to a slope
        // height of 1.
        if (context.header.savegameVersion < 27)
        {
            if(values.ContainsKey("slope") && (bool)values["slope"])
            {
                slopeHeight = 1.0f;
            }
        }

    }

    public uint getVisibilityGridOctreeID()
    {
        return objectID;
    }

    public BuildableObject getBuildableObject()
    {
        return this;
    }

    public abstract VoxelizeInstruction getVoxelizeInstruction();
    public abstract VisualScoreInfo getVisualScore();
}
