/*
 * Places an entrance or exit for one given boat ride at a fixed height, with no manual rotation.
 * Placement is allowed only beside a station platform of that ride. The piece is turned to face
 * away from that platform, and confirming yields a command carrying the ride.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BoatRideEntranceExitBuilder : BlockBuilder
{
	[NonSerialized]
	public BoatRide boatRide;

	protected override bool canChangeHeight()
	{
		return false;
	}

	protected override bool forceUseHeightMarker()
	{
		return true;
	}

	protected override bool canManuallyRotate()
	{
		return false;
	}

	protected override BuildableObject.CanBuild canBuildAt(MultiObjectBuildType multiObjectBuildType, bool updateMaterials = false)
	{
		var adjacentBlocks = ghost.GetComponentInChildren<Block>().findAdjacent(ghostPos, gameController.park.blockData);
		foreach (var adjacentBlock in adjacentBlocks)
		{
			// Neighbours that are offset along their own forward axis are skipped. For a neighbour
			// facing (0,0,1), an offset of (1,0,0) gives a dot of 0 and is kept, while (0,0,1)
			// gives 1 and is skipped.
			if (Mathf.Abs(Vector3.Dot(adjacentBlock.block.centerPosition - ghostPos, adjacentBlock.block.transform.forward)) > 0.1f) continue;

			if (adjacentBlock.block is BoatRidePlatform platform && platform.attraction == boatRide)
			{
				// The platform check only gates placement. The base class still applies its own
				// placement rules.
				return base.canBuildAt(multiObjectBuildType, updateMaterials);
			}
		}

		// Reached when no qualifying platform of this ride is adjacent, including when there are
		// no neighbours at all.
		return new BuildableObject.CanBuild
		{
			result = false,
			message = I18N.GetString("This has to be placed next to a station platform of {0}.", boatRide.getCustomizedName())
		};
	}

	protected override Vector3 getAutoRotation()
	{
		var ghostBlock = ghost.GetComponentInChildren<Block>();
		Block selectedBlock = null;
		// Unlike canBuildAt, this search applies no forward-axis filter and takes the first
		// matching platform found.
		foreach (var adjacentBlock in ghostBlock.findAdjacent(ghostPos, gameController.park.blockData))
		{
			if (adjacentBlock.block is BoatRidePlatform platform && platform.attraction == boatRide)
			{
				selectedBlock = platform;
				break;
			}
		}

		// The direction from the platform center to the ghost makes the piece face away from the
		// platform. Without a platform, the current forward is kept.
		return selectedBlock != null
			? ghostPos - selectedBlock.centerPosition
			: forward;
	}

	protected override IEnumerable<AbstractBaseBuildCommand> generateBuildCommands()
	{
		yield return new BoatRideEntranceExitBuildCommand(boatRide, builtObjectGO.getReferenceName(), makeValidBuildPosition(ghostPos), forward);
	}
}
