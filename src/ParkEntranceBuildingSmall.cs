/*
 * Single-tile-wide park entrance with one path tile inside and one outside, no platform tiles, and
 * a transparent voxel footprint.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParkEntranceBuildingSmall : ParkEntranceBuilding
{
	protected override IEnumerable<Vector3> getInsideParkPathOffets()
	{
		yield return this.towardsPark * 0.5f;
	}
	
	protected override IEnumerable<Vector3> getOutsideParkPathOffets()
	{
		yield return -this.towardsPark * 0.5f;
	}

	protected override void spawnPlatformTiles()
	{	
	}
	
	public override VoxelizeInstruction getVoxelizeInstruction()
	{
		var result = base.getVoxelizeInstruction();
		// Overrides only the flags of the base instruction, keeping the rest of it.
		result.flags = VisibilityGridObjectTypeFlag.TRANSPARENT;
		return result;
	}
}
