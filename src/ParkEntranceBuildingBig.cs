/*
 * Wide park entrance with three directional path tiles on each side of the border, one centered
 * and one unit to either side along `right`. Platform tiles are placed only in the two outermost
 * columns at each end, in rows 0 and 1.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParkEntranceBuildingBig : ParkEntranceBuilding
{
	/// <summary>
	/// Marks every owned tile, whether new or restored, as directionally walkable.
	/// </summary>
	protected override void onBeforeInitializePathTile(Path path)
	{
		base.onBeforeInitializePathTile(path);
		path.walkableFlag = Block.WalkableFlagType.DIRECTIONAL;
	}

	protected override IEnumerable<Vector3> getInsideParkPathOffets()
	{
		yield return this.towardsPark * 0.5f;
		yield return this.towardsPark * 0.5f + transform.right;
		yield return this.towardsPark * 0.5f - transform.right;
	}
	
	protected override IEnumerable<Vector3> getOutsideParkPathOffets()
	{
		yield return -this.towardsPark * 0.5f;
		yield return -this.towardsPark * 0.5f + transform.right;
		yield return -this.towardsPark * 0.5f - transform.right;
	}
	
	protected override void spawnPlatformTiles()
	{
		// Kills and clears existing platform tiles first so respawning does not stack duplicates.
		foreach (var platformTile in platformTiles)
			platformTile.Kill();

		platformTiles.Clear();
		
		spawnPlatformTile(0, 0, null);
		spawnPlatformTile(0, 1, null);
		
		spawnPlatformTile(1, 0, null);
		spawnPlatformTile(1, 1, null);
		
		spawnPlatformTile(xSize - 1, 0, null);
		spawnPlatformTile(xSize - 1, 1, null);
		
		spawnPlatformTile(xSize - 2, 0, null);
		spawnPlatformTile(xSize - 2, 1, null);
	}
}
