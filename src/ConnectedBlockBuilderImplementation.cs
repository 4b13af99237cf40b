/*
 * Carries out a connected block build command. build first records the prefab's concrete type. It
 * then either places one block from the stored position, forward and slope, or hands drawBuild or
 * drawDelete to a BlockDrawer that walks from the start to the end position. drawBuild keeps a
 * matching block already in place and creates the others through instantiateNewBlock, while
 * drawDelete removes matching blocks through deleteBlock. Only newly created blocks are returned;
 * build starts a fresh builtBlocks list on each call.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs a connected block build: along the dragged line it places a block of the given kind on
/// every tile (following the terrain like the builder's preview), or removes the blocks of that
/// kind; with buildIndividual it places one block as given.
/// </summary>
public class ConnectedBlockBuilderImplementation : BuilderImplementation<ConnectedBlockBuildCommandData>
{
    /// <summary>
    /// When true, only the start position is used, and the end position, delete and buildStraight
    /// are ignored.
    /// </summary>
    public bool buildIndividual;

    private List<BuildableObject> builtBlocks;
    /// <summary>
    /// Blocks of any other ConnectedBlock type at a tile are neither kept nor deleted.
    /// </summary>
    private System.Type blockType;

    protected override IEnumerable<BuildableObject> build()
    {
        builtBlocks = new List<BuildableObject>();
        blockType = ScriptableSingleton<AssetManager>.Instance.getPrefab<ConnectedBlock>(data.referenceName).GetType();

        if (buildIndividual)
        {
            BuildableObject.CanBuild canBuild;
            // A zero forward falls back to Vector3.forward. A flat block is passed a zero slope
            // direction, which drawBuild turns into a flat block facing forward.
            Vector3 forward = data.forward == Vector3.zero ? Vector3.forward : data.forward;
            drawBuild(data.startPosition, data.slopeDeltaHeight == 0 ? Vector3.zero : forward, data.slopeDeltaHeight, 0, 1, out canBuild);
        }
        else
        {
            ConnectedBlockBuilder.BlockDrawer drawer = new ConnectedBlockBuilder.BlockDrawer();
            drawer.setStartPosition(data.startPosition);
            drawer.setEndPosition(data.endPosition);
            drawer.setBuildStraight(data.buildStraight);
            if (data.delete)
            {
                drawer.draw(drawDelete);
            }
            else
            {
                drawer.draw(drawBuild);
            }
        }
        return builtBlocks;
    }

    private ConnectedBlock drawBuild(Vector3 position, Vector3 slopeDirection, float slopeHeight, int i, int length, out BuildableObject.CanBuild canBuild)
    {
        canBuild = new BuildableObject.CanBuild();
        if (slopeDirection == Vector3.zero)
        {
            slopeHeight = 0;
        }
        // A downward slope is stored on its lower tile.
        if (slopeHeight < 0)
        {
            // For example, a slope of -0.5 drawn at y 2 is looked up and placed at y 1.5, keeping
            // its negative height.
            position.y += slopeHeight;
        }
        if (slopeHeight == 0)
        {
            slopeDirection = Vector3.forward;
        }

        // The same kind of block already lying there the same way is kept.
        ConnectedBlock existing = GameController.Instance.park.blockData.getBlock(position) as ConnectedBlock;
        // A flat block matches whatever its facing, but a sloped one must also face the same way.
        // A kept block is not added to builtBlocks.
        if (existing != null && existing.GetType() == blockType && existing.slopeHeight == slopeHeight && (slopeHeight == 0 || existing.transform.forward == slopeDirection))
        {
            return existing;
        }

        ConnectedBlock block = instantiateNewBlock(position, slopeHeight, slopeDirection);
        builtBlocks.Add(block);
        return block;
    }

    protected virtual ConnectedBlock drawDelete(Vector3 position, Vector3 slopeDirection, float slopeHeight, int i, int length, out BuildableObject.CanBuild canBuild)
    {
        canBuild = new BuildableObject.CanBuild();
        ConnectedBlock block = GameController.Instance.park.blockData.getBlock(position) as ConnectedBlock;
        // Blocks already marked for destruction are left alone, and null is returned for that
        // tile.
        if (block == null || block.GetType() != blockType || block.markedForDestruction)
        {
            return null;
        }
        deleteBlock(block);
        return block;
    }

    protected virtual ConnectedBlock instantiateNewBlock(Vector3 position, float slopeHeight, Vector3 slopeDirection)
    {
        ConnectedBlock block = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<ConnectedBlock>(data.referenceName, position, Quaternion.identity);
        block.setSlopeHeight(slopeHeight);
        block.transform.forward = slopeDirection;
        block.Initialize();
        return block;
    }

    protected virtual void deleteBlock(ConnectedBlock block)
    {
        block.destruct();
    }
}
