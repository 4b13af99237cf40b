/*
 * Places single blocks interactively. Mouse hits on path blocks are pinned to that block's tile,
 * and an occupied target moves to a free neighbouring tile before snapping to a tile centre. The
 * ghost turns toward the nearest connectable path, and the placement becomes one BlockBuildCommand
 * whose position is validated again.
 */
using System.Collections.Generic;
using UnityEngine;

public class BlockBuilder : Builder
{
	public GameObject buildIndicatorGO;

	public GameObject buildIndicator4WayGO;

	public GameObject buildIndicatorNoBuildGO;

	protected bool pushOutOfTerrain = true;

	protected override void OnEnable()
	{
		base.OnEnable();
		// Runs after base.OnEnable, so the extra layer bit is added to the mask the base sets
		// instead of being overwritten by it.
		hitLayerMask |= 16;
	}

	protected override void onNewGhostInstantiated(BuildableObject buildableObjectInstance)
	{
		// Ghost blocks are flagged so they stay out of the park's block registration.
		base.onNewGhostInstantiated(buildableObjectInstance);
		(buildableObjectInstance as Block).dontRegisterBlock = true;
	}

	protected override BuilderMousePositionInfo getHitInfo(Vector3 mousePosition, int layerMask)
	{
		BuilderMousePositionInfo hitInfo = base.getHitInfo(mousePosition, layerMask);
		// A hit on a path block is pinned to that block's tile: y becomes its centre height and
		// x/z are clamped to just under the next tile edge, so later flooring stays in that tile.
		// Example: tile x 5 and hit x 6.0 clamp to 5.9999, which floors to 5.
		if (hitInfo.hitLayerMask == LayerMasks.PATHS)
		{
			Block hitBlock = hitInfo.hitObject.GetComponent<Block>();
			if (hitBlock != null)
			{
				hitInfo.hitPosition.y = hitBlock.centerPosition.y;
				hitInfo.hitPosition.x = Mathf.Clamp(hitInfo.hitPosition.x, hitBlock.tilePosition.x, (float)(hitBlock.tilePosition.x + 1) - 0.0001f);
				hitInfo.hitPosition.z = Mathf.Clamp(hitInfo.hitPosition.z, hitBlock.tilePosition.z, (float)(hitBlock.tilePosition.z + 1) - 0.0001f);
			}
		}
		return hitInfo;
	}

	protected override Vector3 makeValidBuildPosition(Vector3 position)
	{
		// If the tile is occupied, the block's four horizontal neighbours, kept at the requested
		// y, are sorted by distance to the requested point and the first free one is taken; if all
		// four are occupied the position stays as it was.
		Block block = gameController.park.blockData.getBlock(position);
		if (block != null)
		{
			List<Vector3> candidatePositions = new List<Vector3>();
			Vector3 leftPosition = block.centerPosition;
			leftPosition += Vector3.left;
			Vector3 rightPosition = block.centerPosition;
			rightPosition += Vector3.right;
			Vector3 backPosition = block.centerPosition;
			backPosition += Vector3.back;
			Vector3 forwardPosition = block.centerPosition;
			forwardPosition += Vector3.forward;
			leftPosition.y = position.y;
			rightPosition.y = position.y;
			backPosition.y = position.y;
			forwardPosition.y = position.y;
			candidatePositions.Add(leftPosition);
			candidatePositions.Add(rightPosition);
			candidatePositions.Add(backPosition);
			candidatePositions.Add(forwardPosition);
			candidatePositions.Sort(delegate(Vector3 x, Vector3 y)
			{
				float xDistance = Vector3.Distance(x, position);
				return xDistance.CompareTo(Vector3.Distance(y, position));
			});
			foreach (Vector3 candidate in candidatePositions)
			{
				if (gameController.park.blockData.getBlock(candidate) == null)
				{
					position = candidate;
					break;
				}
			}
		}
		position = gameController.park.clampToValidPosition(position, 0f);
		// Snaps to the tile centre; the 0.0001 pushes values a hair below an integer into the
		// upper tile, so x 3.99995 becomes 4.5 while 3.7 becomes 3.5.
		position = new Vector3((float)Mathf.FloorToInt(position.x + 0.0001f) + 0.5f, getRoundedHeight(position.y), (float)Mathf.FloorToInt(position.z + 0.0001f) + 0.5f);
		// Only when the mouse hit terrain and height is neither being changed nor fixed is the
		// block raised to the land patch's highest point, then clamped again so the raised
		// position also meets the park limits.
		if (pushOutOfTerrain && !changeHeight && !useFixedGhostHeight && currentMousePositionInfo.hitLayerMask == LayerMasks.TERRAIN)
		{
			LandPatch terrain = gameController.park.getTerrain(position);
			position.y = terrain.getHighestHeight();
			position = gameController.park.clampToValidPosition(position, 0f);
		}
		return position;
	}

	protected override void instantiateBuildIndicator()
	{
		GameObject original = buildIndicatorGO;
		// Walkable blocks get the four-way indicator when one is assigned; a grid cell projector
		// one unit up and a 1x1 build area indicator are parented under whichever indicator was
		// chosen.
		if ((builtObjectGO as Block).walkableFlag == Block.WalkableFlagType.WALKABLE && buildIndicator4WayGO != null)
		{
			original = buildIndicator4WayGO;
		}
		buildIndicator = Object.Instantiate(original);
		buildIndicator.transform.parent = base.transform;
		GameObject gameObject = Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.gridCellProjectorGO);
		gameObject.transform.parent = buildIndicator.transform;
		gameObject.transform.localPosition = new Vector3(0f, 1f, 0f);
		BuildAreaIndicator buildAreaIndicator = Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.buildAreaIndicatorGO);
		buildAreaIndicator.transform.parent = buildIndicator.transform;
		buildAreaIndicator.transform.localPosition = Vector3.zero;
		buildAreaIndicator.setSize(1f, 1f);
	}

	protected override void instantiateNoBuildIndicator()
	{
		buildIndicator = Object.Instantiate(buildIndicatorNoBuildGO);
		buildIndicator.transform.parent = base.transform;
	}

	protected override void onNewGhostTargetPosition(Vector3 landscapePosition)
	{
		base.onNewGhostTargetPosition(landscapePosition);
	}

	protected override bool autoRotateEvenIfBuildingIsImpossible()
	{
		return true;
	}

	protected override Vector3 getAutoRotation()
	{
		// The ghost sits at the snapped ghostPos during the adjacency test and is restored
		// afterwards. Among adjacent paths it can move to that still have open connection slots,
		// the one nearest the mouse hit wins; the flattened, normalised direction to it is
		// returned, or zero when none qualifies.
		Block ghostBlock = ghost.GetComponentInChildren<Block>();
		Vector3 result = Vector3.zero;
		Block closestPath = null;
		Vector3 ghostPosition = ghost.transform.position;
		ghost.transform.position = ghostPos;
		ghostBlock.onPositionedForPreview();
		foreach (BlockNeighbour neighbour in ghostBlock.findAdjacent(ghostPos, gameController.park.blockData))
		{
			if (neighbour.block is Path)
			{
				Vector3 toNeighbour = neighbour.block.centerPosition - ghostPos;
				if (ghostBlock.canMoveBetweenThisAnd(neighbour.block, toNeighbour) && ghostBlock.openConnectionSlotsExistBetweenThisAnd(neighbour.block, toNeighbour) && (!(closestPath != null) || (neighbour.block.centerPosition - currentMousePositionInfo.hitPosition).sqrMagnitude < (closestPath.centerPosition - currentMousePositionInfo.hitPosition).sqrMagnitude))
				{
					result = toNeighbour;
					closestPath = neighbour.block;
				}
			}
		}
		ghost.transform.position = ghostPosition;
		result.y = 0f;
		result.Normalize();
		return result;
	}

	protected override IEnumerable<AbstractBaseBuildCommand> generateBuildCommands()
	{
		yield return new BlockBuildCommand(builtObjectGO.getReferenceName(), makeValidBuildPosition(ghostPos), forward);
	}
}
