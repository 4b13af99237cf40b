using System;
using System.Runtime.CompilerServices;
using BitStrap;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// Entrance tile: drives the parent's door and restricts entry to its facing direction.
/// </summary>
public class UtilityBuildingEntrance : UtilityBuildingPlatform
{
	private RestraintController doorController;
	/// <summary>
	/// Door state is serialized only in multiplayer; elsewhere the door starts closed.
	/// </summary>
	[Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private RestraintControllerState doorControllerState;

	public override void Initialize()
	{
		base.Initialize();
		// Door logic hooks up only if a RestraintController exists on this object or a parent.
		this.doorController = base.GetComponentInParent<RestraintController>();
		bool flag = this.doorController != null;
		if (flag)
		{
			bool flag2 = this.doorControllerState == null;
			if (flag2)
			{
				this.doorControllerState = new RestraintControllerState();
				this.doorControllerState.currentState = RestraintControllerState.State.CLOSED;
			}
			this.doorController.Initialize(this.doorControllerState);
			this.OnPeopleOnBlockChanged.mainThreadEvent += this.onPeopleOnBlockChanged;
		}
	}

	private void onPeopleOnBlockChanged(Block block)
	{
		bool flag = this.PeopleOnBlock > 0;
		if (flag)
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
	/// Rebuilds the connector mesh; the first connector becomes the root, the rest are its children
	/// so destroying tile removes all.
	/// </summary>
	protected override void spawnCorrectTile()
	{
		bool flag = this.tile != null;
		if (flag)
		{
			base.DestroyPart(this.tile);
			this.tile = null;
		}
		BlockNeighbour[] connected = this.getConnected();
		int i = 0;
		while (i < connected.Length)
		{
			BlockNeighbour blockNeighbour = connected[i];
			bool flag2 = blockNeighbour.block is Path;
			if (flag2)
			{
				Path path = (Path)blockNeighbour.block;
				GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(ScriptableSingleton<AssetManager>.Instance.pathTileMapper.tileShopConnectorGO);
				MeshRenderer component = gameObject.GetComponent<MeshRenderer>();
				component.sharedMaterial = path.getPathStyleContainer().getPathStyle(path.pathStyleID).material;
				bool flag3 = this.tile == null;
				if (flag3)
				{
					this.tile = gameObject;
					this.tile.transform.parent = base.transform;
					// Small lift above the floor keeps the connector from z-fighting.
					this.tile.transform.localPosition = new Vector3(0f, 0.004f, 0f);
				}
				else
				{
					gameObject.transform.parent = this.tile.transform;
					gameObject.transform.localPosition = Vector3.zero;
				}
				gameObject.transform.forward = blockNeighbour.block.centerPosition - this.centerPosition;
				// Copies the path's property block where present, otherwise its custom colours, so
				// the connector matches the path.
				bool flag4 = component != null && path.tileMeshRenderer != null;
				if (flag4)
				{
					MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
					path.tileMeshRenderer.GetPropertyBlock(materialPropertyBlock);
					component.SetPropertyBlock(materialPropertyBlock);
				}
				else
				{
					CustomColors component2 = path.GetComponent<CustomColors>();
					bool flag5 = component2 != null;
					if (flag5)
					{
						gameObject.AddComponent<CustomColors>().setColors(component2.getColors(), false);
					}
				}
			}
			i++;
		}
	}

	/// <summary>
	/// Clamps the target to the 0.45 to 0.55 band along the door edge, so people pass through near
	/// the middle.
	/// </summary>
	public override Vector3 makeValidWalkToPosition(Vector3 walkFrom, Vector3 walkTo)
	{
		walkTo = this.getClosestBorderPoint(walkFrom, 0.499f);
		Vector3 a = walkTo - (Vector3)this.tilePosition;
		// A source beyond the tile in z means entry across a z edge, so x is clamped; otherwise z.
		bool flag = walkFrom.z < this.tilePosition.z || walkFrom.z > this.tilePosition.z + 1f;
		if (flag)
		{
			bool flag2 = a.x < this.getMinWalkRange();
			if (flag2)
			{
				walkTo.x += this.getMinWalkRange() - a.x;
			}
			else
			{
				bool flag3 = a.x > this.getMaxWalkRange();
				if (flag3)
				{
					walkTo.x += this.getMaxWalkRange() - a.x;
				}
			}
		}
		else
		{
			bool flag4 = a.z < this.getMinWalkRange();
			if (flag4)
			{
				walkTo.z += this.getMinWalkRange() - a.z;
			}
			else
			{
				bool flag5 = a.z > this.getMaxWalkRange();
				if (flag5)
				{
					walkTo.z += this.getMaxWalkRange() - a.z;
				}
			}
		}
		return base.makeValidWalkToPosition(walkFrom, walkTo);
	}

	public override Vector3 makeValidItemTossPosition(Vector3 position)
	{
		return this.centerPosition;
	}

	/// <summary>
	/// Inside the building, movement from the entrance is allowed only roughly along forward: more
	/// than 60 degrees off is refused.
	/// </summary>
	protected override bool canMoveFromThisTo(Block otherBlock, Vector3 forward)
	{
		bool flag = otherBlock is UtilityBuildingPlatform && !this.isInDirection(otherBlock, forward);
		return !flag && base.canMoveFromThisTo(otherBlock, forward);
	}

	private bool isInDirection(Block otherBlock, Vector3 forward)
	{
		Vector3 normalized = (otherBlock.cachedTransform.position - base.cachedTransform.position).normalized;
		return Mathf.Abs(Vector3.Dot(forward, normalized)) > 0.5f;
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
