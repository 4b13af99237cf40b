/*
 * Implements the building's entrance tile: it drives an optional door from parent-level
 * RestraintController state, draws connector pieces toward neighbouring paths, and limits walk
 * targets and movement so visitors cross it along its axis. UtilityBuilding subscribes to its
 * connectivity event to decide when to show the no-path warning.
 */
using System;
using System.Runtime.CompilerServices;
using BitStrap;
using SimpleJSON;
using UnityEngine;

public class UtilityBuildingEntrance : UtilityBuildingPlatform
{
	private RestraintController doorController;
	/// <summary>
	/// This state is serialized only in the multiplayer context. In other contexts it is rebuilt as
	/// closed during Initialize.
	/// </summary>
	[Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private RestraintControllerState doorControllerState;

	public override void Initialize()
	{
		base.Initialize();
		// The door controller is looked up on this object or its parents. Without one, no door
		// state is created and no occupancy handler is attached.
		this.doorController = base.GetComponentInParent<RestraintController>();
		bool hasDoor = this.doorController != null;
		if (hasDoor)
		{
			bool needsNewState = this.doorControllerState == null;
			if (needsNewState)
			{
				this.doorControllerState = new RestraintControllerState();
				this.doorControllerState.currentState = RestraintControllerState.State.CLOSED;
			}
			this.doorController.Initialize(this.doorControllerState);
			this.OnPeopleOnBlockChanged.mainThreadEvent += this.onPeopleOnBlockChanged;
		}
	}

	/// <summary>
	/// Calls isOpen on the door controller while anyone stands on the tile and isClosed when it is
	/// empty.
	/// </summary>
	private void onPeopleOnBlockChanged(Block block)
	{
		bool isOccupied = this.PeopleOnBlock > 0;
		if (isOccupied)
		{
			this.doorController.isOpen();
		}
		else
		{
			this.doorController.isClosed();
		}
	}

	public override void onNeighbouringBlockStyleChanged()
	{
		base.onNeighbouringBlockStyleChanged();
		this.spawnCorrectTile();
	}

	/// <summary>
	/// Replaces the connector visuals. The first connector becomes this.tile, raised 0.004 above
	/// the block. Later connectors are parented to it, so destroying this.tile removes all of them.
	/// Each connector faces its path neighbour and takes the path style's material. It copies the
	/// path renderer's property block when both renderers exist, and otherwise copies the path's
	/// CustomColors if it has any.
	/// </summary>
	protected override void spawnCorrectTile()
	{
		bool hasTile = this.tile != null;
		if (hasTile)
		{
			base.DestroyPart(this.tile);
			this.tile = null;
		}
		BlockNeighbour[] connected = this.getConnected();
		int i = 0;
		while (i < connected.Length)
		{
			BlockNeighbour blockNeighbour = connected[i];
			bool isPathNeighbour = blockNeighbour.block is Path;
			if (isPathNeighbour)
			{
				Path path = (Path)blockNeighbour.block;
				GameObject connector = UnityEngine.Object.Instantiate<GameObject>(ScriptableSingleton<AssetManager>.Instance.pathTileMapper.tileShopConnectorGO);
				MeshRenderer connectorRenderer = connector.GetComponent<MeshRenderer>();
				connectorRenderer.sharedMaterial = path.getPathStyleContainer().getPathStyle(path.pathStyleID).material;
				bool isFirstConnector = this.tile == null;
				if (isFirstConnector)
				{
					this.tile = connector;
					this.tile.transform.parent = base.transform;
					this.tile.transform.localPosition = new Vector3(0f, 0.004f, 0f);
				}
				else
				{
					connector.transform.parent = this.tile.transform;
					connector.transform.localPosition = Vector3.zero;
				}
				connector.transform.forward = blockNeighbour.block.centerPosition - this.centerPosition;
				bool canCopyPropertyBlock = connectorRenderer != null && path.tileMeshRenderer != null;
				if (canCopyPropertyBlock)
				{
					MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
					path.tileMeshRenderer.GetPropertyBlock(materialPropertyBlock);
					connectorRenderer.SetPropertyBlock(materialPropertyBlock);
				}
				else
				{
					CustomColors pathColors = path.GetComponent<CustomColors>();
					bool hasPathColors = pathColors != null;
					if (hasPathColors)
					{
						connector.AddComponent<CustomColors>().setColors(pathColors.getColors(), false);
					}
				}
			}
			i++;
		}
	}

	public override Vector3 makeValidWalkToPosition(Vector3 walkFrom, Vector3 walkTo)
	{
		// First snaps the target to the tile border nearest the walker, 0.499 in from the edge.
		// The offset is then measured from tilePosition, the tile's minimum corner, whose cell
		// spans one unit.
		walkTo = this.getClosestBorderPoint(walkFrom, 0.499f);
		Vector3 offset = walkTo - (Vector3)this.tilePosition;
		// A walker outside the tile's z span crosses a z edge, so its x offset is clamped to the
		// walk range. Otherwise z is clamped. For example, an offset.x of 0.2 is raised by 0.25 to
		// 0.45.
		bool entersAcrossZEdge = walkFrom.z < this.tilePosition.z || walkFrom.z > this.tilePosition.z + 1f;
		if (entersAcrossZEdge)
		{
			bool xBelowMin = offset.x < this.getMinWalkRange();
			if (xBelowMin)
			{
				walkTo.x += this.getMinWalkRange() - offset.x;
			}
			else
			{
				bool xAboveMax = offset.x > this.getMaxWalkRange();
				if (xAboveMax)
				{
					walkTo.x += this.getMaxWalkRange() - offset.x;
				}
			}
		}
		else
		{
			bool zBelowMin = offset.z < this.getMinWalkRange();
			if (zBelowMin)
			{
				walkTo.z += this.getMinWalkRange() - offset.z;
			}
			else
			{
				bool zAboveMax = offset.z > this.getMaxWalkRange();
				if (zAboveMax)
				{
					walkTo.z += this.getMaxWalkRange() - offset.z;
				}
			}
		}
		return base.makeValidWalkToPosition(walkFrom, walkTo);
	}

	public override Vector3 makeValidItemTossPosition(Vector3 position)
	{
		// Tossed items always land at the tile centre.
		return this.centerPosition;
	}

	protected override bool canMoveFromThisTo(Block otherBlock, Vector3 forward)
	{
		// Moving onto another platform is allowed only along the given forward axis, in either
		// direction (absolute dot above 0.5). This keeps visitors from crossing into the building
		// sideways.
		bool isBlockedInside = otherBlock is UtilityBuildingPlatform && !this.isInDirection(otherBlock, forward);
		return !isBlockedInside && base.canMoveFromThisTo(otherBlock, forward);
	}

	private bool isInDirection(Block otherBlock, Vector3 forward)
	{
		Vector3 direction = (otherBlock.cachedTransform.position - base.cachedTransform.position).normalized;
		return Mathf.Abs(Vector3.Dot(forward, direction)) > 0.5f;
	}

	public override float getMinWalkRange()
	{
		return 0.45f;
	}

	public override float getMaxWalkRange()
	{
		return 0.55f;
	}

	protected override bool canBeSplitByWalls()
	{
		return true;
	}
}
