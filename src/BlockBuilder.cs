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
		// Adds layer bit 16 to whatever mask the base class set up.
		hitLayerMask |= 16;
	}

	protected override void onNewGhostInstantiated(BuildableObject buildableObjectInstance)
	{
		base.onNewGhostInstantiated(buildableObjectInstance);
		(buildableObjectInstance as Block).dontRegisterBlock = true;
	}

	protected override BuilderMousePositionInfo getHitInfo(Vector3 mousePosition, int layerMask)
	{
		BuilderMousePositionInfo hitInfo = base.getHitInfo(mousePosition, layerMask);
		// When the ray hits a block, the hit is held inside that block's tile at its center
		// height. The 0.0001 margin keeps the floored x and z from rolling into the next tile.
		if (hitInfo.hitLayerMask == 512)
		{
			Block component = hitInfo.hitObject.GetComponent<Block>();
			if (component != null)
			{
				hitInfo.hitPosition.y = component.centerPosition.y;
				hitInfo.hitPosition.x = Mathf.Clamp(hitInfo.hitPosition.x, component.tilePosition.x, (float)(component.tilePosition.x + 1) - 0.0001f);
				hitInfo.hitPosition.z = Mathf.Clamp(hitInfo.hitPosition.z, component.tilePosition.z, (float)(component.tilePosition.z + 1) - 0.0001f);
			}
		}
		return hitInfo;
	}

	protected override Vector3 makeValidBuildPosition(Vector3 position)
	{
		// If the cell is taken, the nearest free neighbour cell (left, right, back or forward) is
		// used instead. If all four are taken, the position stays unchanged.
		Block block = gameController.park.blockData.getBlock(position);
		if (block != null)
		{
			List<Vector3> list = new List<Vector3>();
			Vector3 centerPosition = block.centerPosition;
			centerPosition += Vector3.left;
			Vector3 centerPosition2 = block.centerPosition;
			centerPosition2 += Vector3.right;
			Vector3 centerPosition3 = block.centerPosition;
			centerPosition3 += Vector3.back;
			Vector3 centerPosition4 = block.centerPosition;
			centerPosition4 += Vector3.forward;
			centerPosition.y = position.y;
			centerPosition2.y = position.y;
			centerPosition3.y = position.y;
			centerPosition4.y = position.y;
			list.Add(centerPosition);
			list.Add(centerPosition2);
			list.Add(centerPosition3);
			list.Add(centerPosition4);
			list.Sort(delegate(Vector3 x, Vector3 y)
			{
				float num = Vector3.Distance(x, position);
				return num.CompareTo(Vector3.Distance(y, position));
			});
			foreach (Vector3 item in list)
			{
				if (gameController.park.blockData.getBlock(item) == null)
				{
					position = item;
					break;
				}
			}
		}
		position = gameController.park.clampToValidPosition(position, 0f);
		// Snaps to the tile center. For example, x = 3.99995 plus 0.0001 floors to 4, giving 4.5.
		// The epsilon absorbs float error just below a whole number.
		position = new Vector3((float)Mathf.FloorToInt(position.x + 0.0001f) + 0.5f, getRoundedHeight(position.y), (float)Mathf.FloorToInt(position.z + 0.0001f) + 0.5f);
		// Only a terrain hit with no manual or fixed height lifts the block to the terrain's
		// highest point, so it is never buried.
		if (pushOutOfTerrain && !changeHeight && !useFixedGhostHeight && currentMousePositionInfo.hitLayerMask == 4096)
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
		// The block turns toward a path even while the red no-build indicator is shown.
		return true;
	}

	protected override Vector3 getAutoRotation()
	{
		Block componentInChildren = ghost.GetComponentInChildren<Block>();
		Vector3 result = Vector3.zero;
		Block block = null;
		// The ghost is moved to the snapped position for the adjacency test and moved back
		// afterwards. Its visual position stays as it was.
		Vector3 position = ghost.transform.position;
		ghost.transform.position = ghostPos;
		componentInChildren.onPositionedForPreview();
		foreach (BlockNeighbour item in componentInChildren.findAdjacent(ghostPos, gameController.park.blockData))
		{
			if (item.block is Path)
			{
				Vector3 vector = item.block.centerPosition - ghostPos;
				// Of the path neighbours that can be walked to and have free connection slots, the
				// one closest to the mouse hit wins. Zero is returned when none qualifies.
				if (componentInChildren.canMoveBetweenThisAnd(item.block, vector) && componentInChildren.openConnectionSlotsExistBetweenThisAnd(item.block, vector) && (!(block != null) || (item.block.centerPosition - currentMousePositionInfo.hitPosition).sqrMagnitude < (block.centerPosition - currentMousePositionInfo.hitPosition).sqrMagnitude))
				{
					result = vector;
					block = item.block;
				}
			}
		}
		ghost.transform.position = position;
		// Flattening makes the facing horizontal. A zero vector stays zero after Normalize.
		result.y = 0f;
		result.Normalize();
		return result;
	}

	protected override IEnumerable<AbstractBaseBuildCommand> generateBuildCommands()
	{
		// The position is snapped again here because the command uses the snapped cell, not the
		// ghost's smoothed position.
		yield return new BlockBuildCommand(builtObjectGO.getReferenceName(), makeValidBuildPosition(ghostPos), forward);
	}
}
