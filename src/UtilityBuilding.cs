/*
 * Manages a placed utility building as a grid of walkable platform tiles, one of which can be an
 * entrance that links the building to the path network. Initialize wires the tiles to this
 * building: tiles loaded with the building are reattached, and if there are none a fresh xSize by
 * zSize grid is spawned. Connectivity events from the entrance drive updatePipState, which shows a
 * warning pip while no path touches the entrance. Tile positions come from getTilePos, which
 * centres the grid on the building's transform, and sizing, pricing, hit tests and gizmos all
 * build on it. onKill undoes the registrations that Initialize makes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using BitStrap;
using UnityEngine;
using Parkitect.UI;
using ProtoBuf;
using SimpleJSON;

[SerializedPosition, SerializedRotation]
public class UtilityBuilding : BuildableObject, IBuildingMaintenance, IVisibilityGridEntry, IVisibilityGridEntryPrepareUse
{
	public bool spawnBuildingPlatforms = true;
	public bool hasEntrance = true;
	[MultilineAttribute]
	public string description;
	public int xSize;
	public int zSize;
	[OnlyVisibleIfAttribute("hasEntrance", true)]
	public int entranceX;
	[OnlyVisibleIfAttribute("hasEntrance", true), SerializeField]
	private Vector3 entranceForward = Vector3.forward;
	[OnlyVisibleIfAttribute("hasEntrance", true)]
	public int entranceZ;
	[DontSerializeEmpty, SerializedReference, DontInstantiateNewWhenDeserializing]
	protected List<UtilityBuildingPlatform> platformTiles = new List<UtilityBuildingPlatform>();
	[Serialized]
	private string customizedName;
	public UtilityBuildingEntrance entrance { get; private set; }
	[SerializeField]
	private float maintenanceCost;
	[Serialized]
	private BuildingMaintenancePaymentProcessor maintenancePaymentProcessor;
	protected InfoPip
	activeInfoPip;
	protected InfoPip noPathConnectionInfoPip;

	protected override void Reset()
	{
		base.Reset();
		// Only the build volume and terrain layers count as collisions for placement.
		this.collidesWith = (BoundingVolume.Layers.Buildvolume | BoundingVolume.Layers.Terrain);
	}

	public override void Initialize()
	{
		base.Initialize();
		// Previews get no maintenance processor and never register with the park.
		if (!this.isPreview)
		{
			if (this.maintenancePaymentProcessor == null)
			{
				this.maintenancePaymentProcessor = new BuildingMaintenancePaymentProcessor();
			}
			// The building is assigned before initialize() runs, so the processor can bill this
			// building from its first use.
			this.maintenancePaymentProcessor.building = this;
			this.maintenancePaymentProcessor.initialize();
		}
		if (!this.isPreview && this.spawnBuildingPlatforms)
		{
			// These are tiles loaded with the building. They need their back reference, their
			// parent and their entrance event hookup restored, because none of that is set up by
			// loading.
			foreach (UtilityBuildingPlatform utilityBuildingPlatform in this.platformTiles)
			{
				utilityBuildingPlatform.utilityBuilding = this;
				utilityBuildingPlatform.transform.parent = base.transform;
				UtilityBuildingEntrance utilityBuildingEntrance;
				if (utilityBuildingPlatform is UtilityBuildingEntrance)
				{
					utilityBuildingEntrance = (utilityBuildingPlatform as UtilityBuildingEntrance);
					this.entrance = utilityBuildingEntrance;
					utilityBuildingEntrance.OnConnectivityChange += this.OnConnectivityChange;
				}
			}
			// An empty list means nothing was loaded, so this is a newly placed building and its
			// tiles must be created.
			if (this.platformTiles.Count == 0)
			{
				this.spawnPlatformTiles();
			}
			this.updatePipState();
		}
		if (!this.isPreview)
		{
			this.gameController.park.addUtilityBuilding(this);
			this.gameController.park.visibilityGrid.add(this);
		}
	}

	private void OnConnectivityChange()
	{
		this.updatePipState();
	}

	public override Builder instantiateBuilder()
	{
		Builder builder = UnityEngine.Object.Instantiate<Builder>(ScriptableSingleton<AssetManager>.Instance.utilityBuildingBuilderGO);
		builder.setBuiltObject(this);
		return builder;
	}

	public override void retrieveObjectsBelongingToThis(List<SerializedMonoBehaviour> objectsBelongingToThis)
	{
		base.retrieveObjectsBelongingToThis(objectsBelongingToThis);
		foreach (UtilityBuildingPlatform utilityBuildingPlatform in this.platformTiles)
		{
			utilityBuildingPlatform.retrieveObjectsBelongingToThis(objectsBelongingToThis);
		}
	}

	/// <summary>
	/// Scans the entrance's connected neighbours for any Path. When a path is found, the no-path
	/// pip is removed. When none is found and no no-path pip exists yet, whatever pip is active is
	/// killed and a new no-path pip is shown on the entrance. Clicking it opens the building's info
	/// window. Buildings without an entrance never get a pip.
	/// </summary>
	protected virtual void updatePipState()
	{
		if (this.entrance != null)
		{
			BlockNeighbour[] connected = this.entrance.getConnected();
			bool hasPathConnection = false;
			int i = 0;
			while (i < connected.Length)
			{
				BlockNeighbour blockNeighbour = connected[i];
				if (blockNeighbour.block is Path)
				{
					hasPathConnection = true;
					break;
				}
				i++;
			}
			if (hasPathConnection && this.noPathConnectionInfoPip != null)
			{
				this.noPathConnectionInfoPip.Kill();
				this.noPathConnectionInfoPip = null;
			}
			if (!hasPathConnection && this.noPathConnectionInfoPip == null)
			{
				if (this.activeInfoPip != null)
				{
					this.activeInfoPip.Kill();
				}
				this.activeInfoPip = null;
				this.noPathConnectionInfoPip = UnityEngine.Object.Instantiate<InfoPip>(ScriptableSingleton<AssetManager>.Instance.infoPipNoPath);
				this.noPathConnectionInfoPip.target = this.entrance.transform;
				this.noPathConnectionInfoPip.OnClicked += this.onOpenInfoWindow;
				this.activeInfoPip = this.noPathConnectionInfoPip;
			}
		}
	}

	/// <summary>
	/// Kills any existing tiles and then spawns one per grid cell. Cells with no terrain beneath
	/// them are left empty.
	/// </summary>
	protected virtual void spawnPlatformTiles()
	{
		foreach (UtilityBuildingPlatform utilityBuildingPlatform in this.platformTiles)
		{
			utilityBuildingPlatform.Kill();
		}
		for (int i = 0; i < this.xSize; i++)
		{
			for (int j = 0; j < this.zSize; j++)
			{
				this.spawnPlatformTile(i, j, null);
			}
		}
	}

	/// <summary>
	/// Returns null and spawns nothing when no terrain exists at the tile's world position. The
	/// cell at (entranceX, entranceZ) gets the entrance prefab, turned to face getEntranceForward,
	/// and becomes this.entrance. The optional walkableFlag is applied before Initialize so the
	/// tile starts with it.
	/// </summary>
	protected UtilityBuildingPlatform spawnPlatformTile(int x, int z, Block.WalkableFlagType? walkableFlag = null)
	{
		Vector3 tilePos = this.getTilePos(x, z);
		UtilityBuildingPlatform result;
		if (this.gameController.park.getTerrain(tilePos) == null)
		{
			result = null;
		}
		else
		{
			Prefabs prefab = Prefabs.UtilityBuildingPlatform;
			bool isEntranceTile = this.hasEntrance && x == this.entranceX && z == this.entranceZ;
			if (isEntranceTile)
			{
				prefab = Prefabs.UtilityBuildingEntrance;
			}
			UtilityBuildingPlatform utilityBuildingPlatform = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<UtilityBuildingPlatform>(prefab);
			utilityBuildingPlatform.transform.parent = base.transform;
			utilityBuildingPlatform.transform.position = tilePos;
			utilityBuildingPlatform.utilityBuilding = this;
			if (isEntranceTile)
			{
				this.entrance = (utilityBuildingPlatform as UtilityBuildingEntrance);
				this.entrance.transform.forward = this.getEntranceForward();
				this.entrance.OnConnectivityChange += this.OnConnectivityChange;
			}
			// A null walkableFlag leaves the prefab's own flag unchanged.
			if (walkableFlag != null)
			{
				utilityBuildingPlatform.walkableFlag = walkableFlag.Value;
			}
			utilityBuildingPlatform.Initialize();
			this.platformTiles.Add(utilityBuildingPlatform);
			result = utilityBuildingPlatform;
		}
		return result;
	}

	protected override void onKill()
	{
		base.onKill();
		if (this.maintenancePaymentProcessor != null)
		{
			this.maintenancePaymentProcessor.kill();
		}
		foreach (UtilityBuildingPlatform utilityBuildingPlatform in this.platformTiles)
		{
			utilityBuildingPlatform.Kill();
		}
		if (!this.isPreview)
		{
			// Removal from the visibility grid is limited to non-previews, matching where
			// Initialize adds the building.
			GameController.Instance.park.visibilityGrid.remove(this);
		}
		this.gameController.park.removeUtilityBuilding(this);
		// Unsubscribing stops a killed building from receiving connectivity events from its
		// entrance.
		if (this.entrance != null)
		{
			this.entrance.OnConnectivityChange -= this.OnConnectivityChange;
		}
	}

	/// <summary>
	/// Splits the base price evenly across the tiles and scales each share by the terrain's
	/// extra-cost multiplier at that tile. Tiles without terrain use a multiplier of 1. For
	/// example, a base price of 400 on a 2x2 building gives 100 per tile, and one tile with
	/// multiplier 1.5 brings the total to 450. If either size is 0 the loops never run and the
	/// result is 0.
	/// </summary>
	public override float getRealPrice()
	{
		float pricePerTile = base.getRealPrice() / (float)(this.xSize * this.zSize);
		float totalPrice = 0f;
		int i = 0;
		while (i < this.xSize)
		{
			int j = 0;
			while (j < this.zSize)
			{
				Vector3 tilePos = this.getTilePos(i, j);
				LandPatch terrain = this.gameController.park.getTerrain(tilePos);
				float costMultiplier = 1f;
				if (terrain != null)
				{
					costMultiplier = terrain.calculateExtraBuildingCostsMultiplier(tilePos);
				}
				totalPrice += pricePerTile * costMultiplier;
				j++;
			}
			i++;
		}
		return totalPrice;
	}

	/// <summary>
	/// True as soon as any tile's terrain patch reaches higher than the building's base height,
	/// meaning part of the building sits below the ground.
	/// </summary>
	public override bool needsUndergroundViewEnabled()
	{
		int i = 0;
		while (i < this.xSize)
		{
			int j = 0;
			while (j < this.zSize)
			{
				Vector3 tilePos = this.getTilePos(i, j);
				LandPatch terrain = this.gameController.park.getTerrain(tilePos);
				if (terrain != null)
				{
					float highestHeight = terrain.getHighestHeight();
					if (base.transform.position.y < highestHeight)
					{
						return true;
					}
				}
				j++;
			}
			i++;
		}
		return false;
	}

	public int getXSizeReal()
	{
		return this.getXSizeReal(base.transform.forward);
	}

	/// <summary>
	/// A forward vector that is mostly sideways (absolute dot with world forward below 0.5) means
	/// the building is turned 90 degrees, so the footprint's x extent is zSize. For example,
	/// forward (1,0,0) gives a dot of 0, so the result is zSize.
	/// </summary>
	public int getXSizeReal(Vector3 forward)
	{
		int result;
		if (Mathf.Abs(Vector3.Dot(forward, Vector3.forward)) < 0.5f)
		{
			result = this.zSize;
		}
		else
		{
			result = this.xSize;
		}
		return result;
	}

	public int getZSizeReal()
	{
		return this.getZSizeReal(base.transform.forward);
	}

	/// <summary>
	/// Mirror of getXSizeReal: sizes swap when the building is turned 90 degrees.
	/// </summary>
	public int getZSizeReal(Vector3 forward)
	{
		int result;
		if (Mathf.Abs(Vector3.Dot(forward, Vector3.forward)) < 0.5f)
		{
			result = this.xSize;
		}
		else
		{
			result = this.zSize;
		}
		return result;
	}

	/// <summary>
	/// Maps grid cell (x, z) to the world centre of that tile, with the grid centred on the
	/// transform. For xSize 3, halfX is 1 and the offset is 0.5 - (1.5 - 1) = 0, so cells 0..2 sit
	/// at local x -1, 0 and 1. For xSize 2, halfX is 1 and the offset is 0.5, so cells 0..1 sit at
	/// -0.5 and 0.5.
	/// </summary>
	public Vector3 getTilePos(int x, int z)
	{
		int halfX = this.xSize / 2;
		int halfZ = this.zSize / 2;
		float centerOffsetX = 0.5f - ((float)this.xSize / 2f - (float)Mathf.FloorToInt((float)this.xSize / 2f));
		float centerOffsetZ = 0.5f - ((float)this.zSize / 2f - (float)Mathf.FloorToInt((float)this.zSize / 2f));
		return base.transform.TransformPoint(new Vector3((float)(x - halfX) + centerOffsetX, 0f, (float)(z - halfZ) + centerOffsetZ));
	}

	public bool isPositionInside(Vector3 position)
	{
		// Min and Max are applied after transforming because rotation can make the first cell the
		// larger corner.
		Vector3 min = this.getTilePos(0, 0);
		Vector3 max = this.getTilePos(this.xSize - 1, this.zSize - 1);
		Vector3 minCorner = Vector3.Min(min, max);
		Vector3 maxCorner = Vector3.Max(min, max);
		// Grows the outer tile centres by half a tile to reach the footprint's edges. Height is
		// ignored.
		return position.x >= minCorner.x - 0.5f && position.x <= maxCorner.x + 0.5f && position.z >= minCorner.z - 0.5f && position.z <= maxCorner.z + 0.5f;
	}

	public override CrossedTiles getCrossedTiles()
	{
		CrossedTiles crossedTiles = base.getCrossedTiles();
		// Adds every cell of the rotated footprint that the base result doesn't already contain.
		for (int i = 0; i < this.getXSizeReal(); i++)
		{
			for (int j = 0; j < this.getZSizeReal(); j++)
			{
				if (!crossedTiles.isCrossedLocal(i, j))
				{
					crossedTiles.addCrossedTile(new CrossedTileInfo(i, j));
				}
			}
		}
		Vector3 tilePos = this.getTilePos(0, 0, this.getXSizeReal(base.transform.forward), this.getZSizeReal(base.transform.forward), base.transform.position);
		// The offsets are floored from the world position of the footprint's first tile, as given
		// by the overload that takes the rotated sizes and the building's position.
		crossedTiles.offsetX = Mathf.FloorToInt(tilePos.x);
		crossedTiles.offsetY = Mathf.FloorToInt(tilePos.y);
		crossedTiles.offsetZ = Mathf.FloorToInt(tilePos.z);
		return crossedTiles;
	}

	public Vector3 getEntranceForward()
	{
		// entranceForward is stored in local space. It is converted here so it turns with the
		// building.
		return base.transform.TransformDirection(this.entranceForward);
	}

	public string getCustomizedName()
	{
		string result;
		// A null customized name falls back to getName(). An empty string counts as set and is
		// returned as it is.
		if (this.customizedName != null)
		{
			result = this.customizedName;
		}
		else
		{
			result = this.getName();
		}
		return result;
	}

	protected override void OnDestroy()
	{
		if (this.noPathConnectionInfoPip != null)
		{
			// The pip is its own scene object, so it has to be destroyed explicitly along with the
			// building.
			UnityEngine.Object.Destroy(this.noPathConnectionInfoPip.gameObject);
		}
		base.OnDestroy();
	}

	public virtual List<RectTransform> getStatsUIPanels()
	{
		return new List<RectTransform>
		{
			UnityEngine.Object.Instantiate<RectTransform>(ScriptableSingleton<UIAssetManager>.Instance.utilityBuildingStatsPanelGO),
			UnityEngine.Object.Instantiate<RectTransform>(ScriptableSingleton<UIAssetManager>.Instance.utilityBuildingFinancePanelGO)
		};
	}

	public virtual string getAdditionalStatsString()
	{
		return string.Empty;
	}

	private void OnDrawGizmosSelected()
	{
		if (this.hasEntrance)
		{
			Gizmos.color = new Color(0f, 1f, 0f, 0.4f);
			// The first cube marks the entrance tile. The second is drawn one unit out along the
			// entrance direction to show where visitors enter.
			Gizmos.DrawCube(this.getTilePos(this.entranceX, this.entranceZ) + base.transform.up * 0.5f, Vector3.one * 1.01f);
			Gizmos.DrawCube(this.getTilePos(this.entranceX, this.entranceZ) + base.transform.up * 0.05f + this.getEntranceForward(), new Vector3(1f, 0.1f, 1f));
		}
		Gizmos.color = new Color(1f, 1f, 1f, 0.4f);
		for (int i = 0; i < this.getXSizeReal(); i++)
		{
			for (int j = 0; j < this.getZSizeReal(); j++)
			{
				Gizmos.DrawCube(this.getTilePos(i, j) + Vector3.down * 0.1f, new Vector3(1f, 0.1f, 1f));
			}
		}
	}

	public override void onPositionedForPreview()
	{
		base.onPositionedForPreview();
		// GetComponentsInChildren also returns this object's own component, so it is skipped to
		// avoid calling this method on itself again.
		BuildableObject[] componentsInChildren = base.GetComponentsInChildren<BuildableObject>();
		foreach (BuildableObject buildableObject in componentsInChildren)
		{
			if (buildableObject != this)
			{
				buildableObject.onPositionedForPreview();
			}
		}
	}

	public float getMaintenanceCost()
	{
		return this.maintenanceCost;
	}

	public void onMaintenancePaid(float amount)
	{
	}

	public override bool belongsToPark()
	{
		return true;
	}

	public VisibilityGridEntryData visibilityGridData { get; set; }

	public void onBeforeUseInVisibilityGrid()
	{
		this.getReferenceName();
	}

	public virtual VoxelizeInstruction getVoxelizeInstruction()
	{
		return new VoxelizeInstruction
		{
			flags = VisibilityGridObjectTypeFlag.SOLID_OPAQUE,
			localToWorldMatrix = this.logicTransform.localToWorldMatrix,
			obj = this
		};
	}

	public virtual VisualScoreInfo getVisualScore()
	{
		// Every utility building has the same fixed visual score of -0.75.
		return new VisualScoreInfo(-0.75f);
	}

	public uint getVisibilityGridOctreeID()
	{
		return this.objectID;
	}

	public BuildableObject getBuildableObject()
	{
		return this;
	}

	/// <summary>
	/// Yields every string from the base class and then the description.
	/// </summary>
	public override IEnumerable<object> extractString()
	{
		foreach (object extractedString in base.extractString())
		{
			yield return extractedString;
		}
		yield return this.description;
	}
}
