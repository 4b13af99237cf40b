using UnityEngine;
using SimpleJSON;

/// <summary>
/// Represents one walkable tile of a utility building, limited to employees. It can't be destroyed
/// or refunded by itself, forwards info and context clicks to its owning building, and asks the
/// connectivity mapper to remap whenever a built tile appears or is removed. Movement rules keep
/// ordinary tiles inside their own building, and the two events let the owner react to neighbour
/// and connectivity changes.
/// </summary>
public class UtilityBuildingPlatform : Block, IEmployeeOnlyBlock
{
	public UtilityBuilding utilityBuilding { get; set; }

	protected override void Awake()
	{
		base.Awake();
		this.setCanBeDestroyed(false);
		this.canBeRefunded = false;
	}

	public override void Initialize()
	{
		base.Initialize();
		bool isBuilt = !this.isPreview;
		if (isBuilt)
		{
			ConnectivityMapper.Instance.triggerRemapping();
		}
	}

	protected override void onKill()
	{
		base.onKill();
		bool isBuilt = !this.isPreview;
		if (isBuilt)
		{
			ConnectivityMapper.Instance.triggerRemapping();
		}
	}

	public override SerializedMonoBehaviour getRootObject(ObjectSelectionTool.SelectionType selectionType)
	{
		// A tile with no owning building has no root object.
		return (!(this.utilityBuilding == null)) ? this.utilityBuilding.getRootObject(selectionType) : null;
	}

	protected override void spawnDecorators()
	{
		base.spawnDecorators();
		this.spawnCorrectTile();
	}

	protected virtual void spawnCorrectTile()
	{
	}

	protected override bool canMoveFromThisTo(Block otherBlock, Vector3 forward)
	{
		bool result;
		if (!(this is UtilityBuildingEntrance))
		{
			// Tiles other than entrances can only lead to platforms of the same building. Any
			// other target is refused before the base rules run.
			bool leadsOutside = !(otherBlock is UtilityBuildingPlatform) || (otherBlock as UtilityBuildingPlatform).utilityBuilding != this.utilityBuilding;
			if (leadsOutside)
			{
				result = false;
				return result;
			}
		}
		result = base.canMoveFromThisTo(otherBlock, forward);
		return result;
	}

	public override bool canBeSteppedOn(Block fromBlock, IPathfindingAgent byPerson)
	{
		// A tile cannot be entered directly from its own building's entrance.
		bool isOwnEntrance = fromBlock is UtilityBuildingEntrance && (fromBlock as UtilityBuildingPlatform).utilityBuilding == this.utilityBuilding;
		bool result;
		if (isOwnEntrance)
		{
			result = false;
		}
		else
		{
			result = base.canBeSteppedOn(fromBlock, byPerson);
		}
		return result;
	}

	public override bool canPathThrough()
	{
		return false;
	}

	protected override bool canBeSplitByWalls()
	{
		return false;
	}

	public override bool canBeWanderedOn(Block fromBlock, Person byPerson)
	{
		// Wandering is only allowed when coming from another platform.
		return fromBlock is UtilityBuildingPlatform && base.canBeWanderedOn(fromBlock, byPerson);
	}

	public override bool onOpenInfoWindow()
	{
		this.utilityBuilding.onOpenInfoWindow();
		return true;
	}

	public override void onContextClick(bool isInBuildingTool)
	{
		this.utilityBuilding.onContextClick(isInBuildingTool);
	}

	public override void onNeighbouringBlockChanged(Block changedBlock, bool removed)
	{
		base.onNeighbouringBlockChanged(changedBlock, removed);
		OnNeighbouringBlockChangeHandler onNeighbouringBlockChange = this.OnNeighbouringBlockChange;
		if (onNeighbouringBlockChange != null)
		{
			onNeighbouringBlockChange(changedBlock, removed);
		}
	}

	protected override void onConnectivityChanged()
	{
		base.onConnectivityChanged();
		// The delegate is copied to a local before the null check, so the check and the call use
		// the same value.
		OnConnectivityChangeHandler onConnectivityChange = this.OnConnectivityChange;
		if (onConnectivityChange != null)
		{
			onConnectivityChange();
		}
	}

	public UtilityBuildingPlatform.OnNeighbouringBlockChangeHandler OnNeighbouringBlockChange;
	public UtilityBuildingPlatform.OnConnectivityChangeHandler OnConnectivityChange;
	protected GameObject tile;

	public delegate void OnConnectivityChangeHandler();

	public delegate void OnNeighbouringBlockChangeHandler(Block changedBlock, bool removed);
}
