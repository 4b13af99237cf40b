/*
 * Adds the path-specific steps to connected block building. Each new block gets the style, colors
 * and tunnel flag from pathData. Queues that are created, or drawn during delete, get dontConnect
 * set. deleteBlock clears it before removal, and onAfterBuild clears it on every built queue and
 * then recalculates that queue's connections.
 */
using System.Collections.Generic;
using UnityEngine;

public class PathBuilderImplementation : ConnectedBlockBuilderImplementation
{
    public PathBuildCommandData pathData;

    protected override ConnectedBlock drawDelete(Vector3 position, Vector3 slopeDirection, float slopeHeight, int i, int length, out BuildableObject.CanBuild canBuild)
    {
        ConnectedBlock block = base.drawDelete(position, slopeDirection, slopeHeight, i, length, out canBuild);
        
        if (block is Queue)
        {
            (block as Queue).dontConnect = true;
        }
        
        return block;
    }

    protected override ConnectedBlock instantiateNewBlock(Vector3 position, float slopeHeight, Vector3 slopeDirection)
    {
        // The "as Path" cast requires the base to create Path blocks.
        Path path = base.instantiateNewBlock(position, slopeHeight, slopeDirection) as Path;

        // Only true is copied, so a false flag leaves the block's own alwaysUseTunnel unchanged.
        if (pathData.alwaysUseTunnels) path.alwaysUseTunnel = pathData.alwaysUseTunnels;

        path.changePathStyle(pathData.pathStyleID);
        path.setColors(pathData.colors);
        
        if (path is Queue)
        {
            (path as Queue).dontConnect = true;
        }

        return path;
    }

    protected override void deleteBlock(ConnectedBlock block)
    {
        if (block is Queue)
        {
            (block as Queue).dontConnect = false;
        }
        
        base.deleteBlock(block);
    }

    protected override void onAfterBuild(List<BuildableObject> builtObjectInstances)
    {
        base.onAfterBuild(builtObjectInstances);

        // Each queue's connections are recalculated only after the whole batch has been built.
        foreach (BuildableObject buildableObject in builtObjectInstances)
        {
            if (buildableObject is Queue)
            {
                (buildableObject as Queue).dontConnect = false;
                (buildableObject as Queue).recalculateConnections();
            }
        }
    }
}
