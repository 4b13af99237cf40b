/*
 * Removes the last tile of the shared path list in place and publishes the block at that tile
 * under outBlock, so repeated runs walk the path from its end. It fails on a null or empty path,
 * which FollowBlockPathAction treats as the path being done.
 */
using System.Collections.Generic;
using UnityEngine;

public class PopBlockFromBlockPathAction : BehaviourTree.Node
{
	private List<TileVector3> path;
	private string inPath;
	private string outBlock;

	public PopBlockFromBlockPathAction(string inPath, string outBlock)
	{
		this.inPath = inPath;
		this.outBlock = outBlock;
	}

	public override void initialize(BehaviourTree.DataContext dataContext, bool isDeserialized, SerializationContext serializationContext)
	{
		base.initialize(dataContext, isDeserialized, serializationContext);
		// The list reference is fetched once, so pops change the same instance stored in the
		// context.
		path = dataContext.get<List<TileVector3>>(inPath);
	}

	protected override Result run(float deltaTime, BehaviourTree.DataContext dataContext)
	{
		if (path != null && path.Count > 0)
		{
			TileVector3 curTileVec = path[path.Count - 1];
			path.RemoveAt(path.Count - 1);

			dataContext.set(outBlock, dataContext.gameController.park.blockData.getBlock(curTileVec.x, curTileVec.y, curTileVec.z));

			return Result.SUCCESS;
		}
		else
		{
			return Result.FAILED;
		}
	}
}
