/*
 * Models one unit grid cell of terrain at integer coordinates (x, z), whose four corner heights,
 * ownership and terrain type live in the shared TerrainData and are reached through the h indexer
 * and property wrappers. Geometry derived from the heights (corner points, two triangles, centre,
 * lowest and highest height, neighbour list) is cached lazily and dropped when HeightDirty is set,
 * which also queues the patch and its chunk in the park's dirty collections. Water state flows
 * from the WaterBody setter into renderWater, which moves the patch between water chunks, hides
 * side decorators and flags fences. changeHeight edits one patch's corners under a collision
 * check, and smoothChangeHeight spreads such edits over neighbouring patches. Corners are numbered
 * 0 = (x, z), 1 = (x+1, z), 2 = (x+1, z+1), 3 = (x, z+1), and side i runs from corner i to corner
 * (i+1) % 4.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LandPatch : ISurface
{
	/// <summary>
	/// Set in Initialize from the park's chunk lookup; the HeightDirty setter, renderWater and the
	/// decorator methods all use it, so Initialize must run before them.
	/// </summary>
	public LandChunk landChunk { get; private set; }

	/// <summary>
	/// Read by flowWater on this patch and on its four neighbours; starts at -1.
	/// </summary>
	private float previousWaterHeight = -1f;
	/// <summary>
	/// Upper bound for corner heights; changeHeight clamps every new corner height into 0..16.
	/// </summary>
	public const int maxTerrainHeight = 16;
	private TerrainData terrainData;
	/// <summary>
	/// Indexer over this patch's four corner heights in TerrainData; writing through it does not
	/// set HeightDirty, so callers must do that themselves, as changeHeight does.
	/// </summary>
	public LandPatch.HeightWrapper h;
	/// <summary>
	/// Grid coordinates; they key every TerrainData lookup and the cached base geometry, so they
	/// must be set before Initialize or before any geometry property is read.
	/// </summary>
	public int x;
	public int z;
	/// <summary>
	/// Accumulated by flowWater from the neighbours' mean level and damped on each call.
	/// </summary>
	private float waterVelocity;
	/// <summary>
	/// Set once spawnGroundDecorators passes its checks, so removeGroundDecorators only calls the
	/// chunk's manager when something may have been added.
	/// </summary>
	private bool hasGroundDecorators;
	private WaterBody __waterBody;
	/// <summary>
	/// Held weakly so renderWater can take the patch out of the old body's water chunk when it
	/// dries, without keeping a replaced body alive.
	/// </summary>
	private WeakReference<WaterBody> __previousWaterBody;
	/// <summary>
	/// Wet state at the last renderWater pass; renderWater compares against it to skip work when
	/// nothing changed.
	/// </summary>
	private bool __previousHasWater;
	/// <summary>
	/// Both centre caches use Vector3.zero to mean "not computed"; a real centre never equals zero
	/// because its x is x + 0.5 for an integer x.
	/// </summary>
	private Vector3 __baseCenterPosition;
	private Vector3 __centerPosition;
	private bool __heightDirty;
	private bool __fencesDirty;
	private Vector3[] __baseCornerPoints;
	/// <summary>
	/// -1 means "not computed"; heights written by changeHeight are at least 0, so the sentinel
	/// cannot match a clamped height.
	/// </summary>
	private float __lowestHeight;
	private float __highestHeight;
	/// <summary>
	/// Null until the first addZone and again after removeZones.
	/// </summary>
	private List<Zone> __zones;
	/// <summary>
	/// Filled by getAdjacent on first call and not rebuilt afterwards.
	/// </summary>
	private LandPatchNeighbour[] __adjacent;

	public const float OBJECT_STEP_HEIGHT = 0.5f;

	public float WaterHeight
	{
		get
		{
			if (this.__waterBody == null)
			{
				// -1 lies below any height written by changeHeight, so hasWater reports false when
				// there is no body.
				return -1f;
			}
			return this.__waterBody.height;
		}
	}

	public WaterBody WaterBody
	{
		get
		{
			return this.__waterBody;
		}
		set
		{
			// Forces a redraw when a previous body existed and is either being replaced or has
			// pendingChanges; a first assignment onto a patch with no body relies on renderWater's
			// own wet-state comparison instead.
			bool force = this.__waterBody != null && (this.__waterBody != value || this.__waterBody.pendingChanges);
			if (this.__waterBody != null)
			{
				this.__previousWaterBody = new WeakReference<WaterBody>(this.__waterBody);
			}
			this.__waterBody = value;
			this.renderWater(force);
		}
	}

	public Color? WaterColor
	{
		get
		{
			if (this.WaterBody != null)
			{
				return new Color?(this.WaterBody.color);
			}
			return null;
		}
	}

	public bool HeightDirty
	{
		get
		{
			return this.__heightDirty;
		}
		set
		{
			// Ground decorators are removed only on the clean-to-dirty transition, since they sit
			// at heights that are about to change.
			if (!this.__heightDirty && value)
			{
				this.removeGroundDecorators();
			}
			this.__heightDirty = value;
			if (this.__heightDirty)
			{
				// Resets every height-derived cache: a zero centre and negative extremes are the
				// recompute sentinels read by CenterPosition, getLowestHeight and
				// getHighestHeight.
				this.__centerPosition = Vector3.zero;
				this.__cornerPointsDirty = true;
				this.__trianglesDirty = true;
				this.__lowestHeight = -1f;
				this.__highestHeight = -1f;
				// Only owned and for-sale patches carry fences, and fence placement reads the
				// corner heights.
				if (this.Ownership == OwnershipState.OWNED || this.Ownership == OwnershipState.FOR_SALE)
				{
					this.FencesDirty = true;
				}
				this.gameController.park.dirtyChunks.Add(this.landChunk);
				this.gameController.park.dirtyHeightsPatches.Add(this);
				this.gameController.park.addDirtyTerraformingHeightPatch(this);
			}
		}
	}

	public bool FencesDirty
	{
		get
		{
			return this.__fencesDirty;
		}
		set
		{
			this.__fencesDirty = value;
			if (this.__fencesDirty)
			{
				// Queues the patch for the park's fence pass; setting false does not take it out
				// of that collection here.
				this.gameController.park.dirtyFences.Add(this);
			}
		}
	}

	public Vector3[] BaseCornerPoints
	{
		get
		{
			// Base corners lie on y = 0 in corner order 0..3 and depend only on x and z, so they
			// are built once and never invalidated.
			if (this.__baseCornerPoints == null)
			{
				this.__baseCornerPoints = new Vector3[]
				{
					new Vector3((float)this.x, 0f, (float)this.z),
					new Vector3((float)(this.x + 1), 0f, (float)this.z),
					new Vector3((float)(this.x + 1), 0f, (float)(this.z + 1)),
					new Vector3((float)this.x, 0f, (float)(this.z + 1))
				};
			}
			return this.__baseCornerPoints;
		}
	}

	public Vector3[] CornerPoints
	{
		get
		{
			// Adds each current corner height to its base corner; refreshed only after HeightDirty
			// sets __cornerPointsDirty.
			if (this.__cornerPointsDirty)
			{
				this.__cornerPoints[0] = this.BaseCornerPoints[0] + Vector3.up * this.h[0];
				this.__cornerPoints[1] = this.BaseCornerPoints[1] + Vector3.up * this.h[1];
				this.__cornerPoints[2] = this.BaseCornerPoints[2] + Vector3.up * this.h[2];
				this.__cornerPoints[3] = this.BaseCornerPoints[3] + Vector3.up * this.h[3];
				this.__cornerPointsDirty = false;
			}
			return this.__cornerPoints;
		}
	}

	public LandPatch.Triangle[] Triangles
	{
		get
		{
			if (this.__trianglesDirty)
			{
				// Picks the diagonal that splits the cell: the first branch folds along corners
				// 0–2, the else branch along 1–3. Example: only corner 1 raised (h = 0, 1, 0, 0)
				// gives h1 > h0 and h1 > h2, so the fold runs 0–2 and corner 1 sits alone in
				// triangle 0; only corner 0 raised (1, 0, 0, 0) fails every test and folds along
				// 1–3, isolating corner 0.
				if ((this.h[0] == this.h[2] && this.h[3] != this.h[1]) || (this.h[3] > this.h[0] && this.h[3] > this.h[2]) || (this.h[1] > this.h[0] && this.h[1] > this.h[2]) || Mathf.Abs(this.h[3] - this.h[1]) >= 1f)
				{
					this.__triangles[0].vertex0 = this.CornerPoints[0];
					this.__triangles[0].vertex1 = this.CornerPoints[2];
					this.__triangles[0].vertex2 = this.CornerPoints[1];
					this.__triangles[1].vertex0 = this.CornerPoints[0];
					this.__triangles[1].vertex1 = this.CornerPoints[3];
					this.__triangles[1].vertex2 = this.CornerPoints[2];
					// UVs follow the corner layout: corner 0 at (0,0), 1 at (1,0), 2 at (1,1), 3
					// at (0,1).
					this.__triangles[0].uv0 = new Vector2(0f, 0f);
					this.__triangles[0].uv1 = new Vector2(1f, 1f);
					this.__triangles[0].uv2 = new Vector2(1f, 0f);
					this.__triangles[1].uv0 = new Vector2(0f, 0f);
					this.__triangles[1].uv1 = new Vector2(0f, 1f);
					this.__triangles[1].uv2 = new Vector2(1f, 1f);
				}
				else
				{
					this.__triangles[0].vertex0 = this.CornerPoints[0];
					this.__triangles[0].vertex1 = this.CornerPoints[3];
					this.__triangles[0].vertex2 = this.CornerPoints[1];
					this.__triangles[1].vertex0 = this.CornerPoints[1];
					this.__triangles[1].vertex1 = this.CornerPoints[3];
					this.__triangles[1].vertex2 = this.CornerPoints[2];
					this.__triangles[0].uv0 = new Vector2(0f, 0f);
					this.__triangles[0].uv1 = new Vector2(0f, 1f);
					this.__triangles[0].uv2 = new Vector2(1f, 0f);
					this.__triangles[1].uv0 = new Vector2(1f, 0f);
					this.__triangles[1].uv1 = new Vector2(0f, 1f);
					this.__triangles[1].uv2 = new Vector2(1f, 1f);
				}
				// Refreshes the normal and the cached determinant, inverse denominator and signed
				// area that getY, distance2DToPointSqr and containsPoint rely on.
				this.__triangles[0].recalculateNormal();
				this.__triangles[1].recalculateNormal();
				this.__trianglesDirty = false;
			}
			return this.__triangles;
		}
	}

	public OwnershipState Ownership
	{
		get
		{
			return this.terrainData.landPatchOwnerships.getOwnership(this.x, this.z);
		}
		set
		{
			// Fences are dirtied here and on every neighbour because a fence on a shared edge
			// depends on both patches' ownership; the owned-tile count is flagged for recount.
			this.terrainData.landPatchOwnerships.setOwnership(this.x, this.z, value);
			this.FencesDirty = true;
			this.gameController.park.ownedLandTilesCountDirty = true;
			foreach (LandPatchNeighbour landPatchNeighbour in this.getAdjacent())
			{
				landPatchNeighbour.landPatch.FencesDirty = true;
			}
		}
	}

	public bool BelongsToPark
	{
		get
		{
			return this.Ownership == OwnershipState.OWNED;
		}
	}

	public bool HasBuildRights
	{
		get
		{
			return this.Ownership == OwnershipState.SUPPORT_RIGHTS;
		}
	}

	public Vector3 CenterPosition
	{
		get
		{
			if (this.__centerPosition == Vector3.zero)
			{
				// Sits at the cell centre at the lowest corner height; recomputed after
				// HeightDirty zeroes the cache.
				this.__centerPosition = new Vector3((float)this.x + 0.5f, this.getLowestHeight(), (float)this.z + 0.5f);
			}
			return this.__centerPosition;
		}
	}

	public Vector3 BaseCenterPosition
	{
		get
		{
			if (this.__baseCenterPosition == Vector3.zero)
			{
				this.__baseCenterPosition = new Vector3((float)this.x + 0.5f, 0f, (float)this.z + 0.5f);
			}
			return this.__baseCenterPosition;
		}
	}

	protected GameController gameController
	{
		get
		{
			return GameController.Instance;
		}
	}

	public byte TerrainType
	{
		get
		{
			return this.terrainData.landPatchTerrainTypes.getType(this.x, this.z);
		}
		set
		{
			// Ground decorators are chosen from the terrain type's prefab lists, so existing ones
			// are removed when the type changes, and the chunk is queued as dirty.
			this.terrainData.landPatchTerrainTypes.setType(this.x, this.z, value);
			this.removeGroundDecorators();
			this.gameController.park.dirtyChunks.Add(this.landChunk);
		}
	}

	public LandPatch(TerrainData terrainData)
	{
		this.terrainData = terrainData;
		this.h = new LandPatch.HeightWrapper(this);
	}

	/// <summary>
	/// Links both ways; the zone's own contains check keeps the same pair from being added twice.
	/// </summary>
	public void addZone(Zone zone)
	{
		if (this.__zones == null)
		{
			this.__zones = new List<Zone>();
		}
		if (!zone.contains(this))
		{
			this.__zones.Add(zone);
			zone.addLandPatch(this);
		}
	}

	/// <summary>
	/// Does nothing before any zone was added; otherwise unlinks both sides.
	/// </summary>
	public void removeZone(Zone zone)
	{
		if (this.__zones != null)
		{
			this.__zones.Remove(zone);
			zone.removeLandPatch(this);
		}
	}

	/// <summary>
	/// Unlinks from every zone and resets the list to null, which hasZone reads as having none.
	/// </summary>
	public void removeZones()
	{
		if (this.__zones != null)
		{
			foreach (Zone zone in this.__zones)
			{
				zone.removeLandPatch(this);
			}
			this.__zones = null;
		}
	}

	public bool hasZone()
	{
		return this.__zones != null && this.__zones.Count > 0;
	}

	public bool hasZone(Zone zone)
	{
		return this.__zones != null && this.__zones.Contains(zone);
	}

	/// <summary>
	/// Returns null when no zone was ever added or after removeZones, so check hasZone first.
	/// </summary>
	public IReadOnlyList<Zone> getZones()
	{
		return this.__zones;
	}

	/// <summary>
	/// Order matters: landChunk must exist before HeightDirty, which queues the chunk, and before
	/// renderWater; spawnGroundDecorators runs last so its wet check sees the water state.
	/// </summary>
	public void Initialize()
	{
		this.landChunk = this.gameController.park.getLandChunkAt(this.x, this.z);
		this.HeightDirty = true;
		this.FencesDirty = true;
		// With __previousHasWater still false, this only does work when the patch already starts
		// wet.
		this.renderWater(false);
		this.spawnGroundDecorators();
	}

	public void onEnableUndergroundMode()
	{
		this.onUndergroundModeChanged();
	}

	public void onDisableUndergroundMode()
	{
		this.onUndergroundModeChanged();
	}

	private void onUndergroundModeChanged()
	{
		this.updateDecoratorsVisibility();
	}

	/// <summary>
	/// Returns the horizontal downhill direction for a plain ramp, where one side's two corners are
	/// level with each other and the opposite pair is level but higher; for example h = 0, 0, 1, 1
	/// (high at z+1) returns back (-z). Flat cells and corner or diagonal slopes return zero.
	/// </summary>
	public Vector3 getSlopeDirection()
	{
		if (this.h[0] == this.h[1] && this.h[2] == this.h[3] && this.h[1] < this.h[2])
		{
			return Vector3.back;
		}
		if (this.h[1] == this.h[2] && this.h[0] == this.h[3] && this.h[2] < this.h[3])
		{
			return Vector3.right;
		}
		if (this.h[2] == this.h[3] && this.h[1] == this.h[0] && this.h[3] < this.h[0])
		{
			return Vector3.forward;
		}
		if (this.h[3] == this.h[0] && this.h[1] == this.h[2] && this.h[0] < this.h[1])
		{
			return Vector3.left;
		}
		return Vector3.zero;
	}

	/// <summary>
	/// Same four ramp cases as getSlopeDirection, returning the rise between the low and high pair
	/// rounded by roundToTileY; 0 in every other case.
	/// </summary>
	public float getSlopeHeight()
	{
		if (this.h[0] == this.h[1] && this.h[2] == this.h[3] && this.h[1] < this.h[2])
		{
			return MathUtility.roundToTileY(this.h[2] - this.h[1]);
		}
		if (this.h[1] == this.h[2] && this.h[0] == this.h[3] && this.h[2] < this.h[3])
		{
			return MathUtility.roundToTileY(this.h[3] - this.h[2]);
		}
		if (this.h[2] == this.h[3] && this.h[1] == this.h[0] && this.h[3] < this.h[0])
		{
			return MathUtility.roundToTileY(this.h[0] - this.h[3]);
		}
		if (this.h[3] == this.h[0] && this.h[1] == this.h[2] && this.h[0] < this.h[1])
		{
			return MathUtility.roundToTileY(this.h[1] - this.h[0]);
		}
		return 0f;
	}

	/// <summary>
	/// Scans the four corners once and caches the minimum until HeightDirty resets it to -1.
	/// </summary>
	public float getLowestHeight()
	{
		if (this.__lowestHeight < 0f)
		{
			for (int i = 0; i < 4; i++)
			{
				float height = this.h[i];
				if (this.__lowestHeight < 0f || height < this.__lowestHeight)
				{
					this.__lowestHeight = height;
				}
			}
		}
		return this.__lowestHeight;
	}

	/// <summary>
	/// Starts from the -1 sentinel, so any corner height of 0 or more replaces it on the first
	/// pass.
	/// </summary>
	public float getHighestHeight()
	{
		if (this.__highestHeight < 0f)
		{
			for (int i = 0; i < 4; i++)
			{
				float height = this.h[i];
				if (height > this.__highestHeight)
				{
					this.__highestHeight = height;
				}
			}
		}
		return this.__highestHeight;
	}

	/// <summary>
	/// Border patches are skipped so the four neighbour lookups stay on the map. The velocity is
	/// pushed toward the neighbours' mean level and damped by 1%: neighbours at 2, 2, 2, 2 and this
	/// patch at 1 add 2 - 1 = 1, which becomes 0.99 if the velocity was 0 before.
	/// </summary>
	public void flowWater()
	{
		if (this.x <= 0 || this.x >= this.gameController.park.xSize - 1 || this.z <= 0 || this.z >= this.gameController.park.zSize - 1)
		{
			return;
		}
		this.waterVelocity += (this.gameController.park.getTerrain(this.x - 1, this.z).previousWaterHeight + this.gameController.park.getTerrain(this.x + 1, this.z).previousWaterHeight + this.gameController.park.getTerrain(this.x, this.z - 1).previousWaterHeight + this.gameController.park.getTerrain(this.x, this.z + 1).previousWaterHeight) / 4f - this.previousWaterHeight;
		this.waterVelocity *= 0.99f;
	}

	/// <summary>
	/// Bottom side decorators are hidden when this patch is wet, and also on any side facing a wet
	/// neighbour; sideDecoratorsDirty is raised only when an active flag actually flips. In
	/// underground mode the top overhang objects get the underground material manager, otherwise
	/// that manager is removed from them.
	/// </summary>
	private void updateDecoratorsVisibility()
	{
		bool isWet = this.hasWater();
		for (int i = 0; i < this.tileSideDecoratorsBottom.Count; i++)
		{
			bool bottomVisible = !isWet;
			this.landChunk.sideDecoratorsDirty |= (this.tileSideDecoratorsBottom[i].active != bottomVisible);
			this.tileSideDecoratorsBottom[i].active = bottomVisible;
		}
		LandPatchNeighbour[] neighbours = this.getAdjacent();
		for (int j = 0; j < neighbours.Length; j++)
		{
			if (neighbours[j].landPatch.hasWater())
			{
				for (int k = 0; k < this.tileSideDecoratorsBottom.Count; k++)
				{
					if (this.tileSideDecoratorsBottom[k].side == neighbours[j].side)
					{
						bool active = false;
						this.landChunk.sideDecoratorsDirty |= (this.tileSideDecoratorsBottom[k].active != active);
						this.tileSideDecoratorsBottom[k].active = active;
					}
				}
			}
		}
		if (this.gameController.park.isInUndergroundMode())
		{
			for (int l = 0; l < this.tileSideDecoratorsTop.Count; l++)
			{
				Utility.attachMaterialManager(this.tileSideDecoratorsTop[l].decoratorObject.transform, "UndergroundTerrainMaterial", AssetManager.Instance.undergroundViewTerrainMaterial, null, true);
			}
			return;
		}
		for (int m = 0; m < this.tileSideDecoratorsTop.Count; m++)
		{
			Utility.destroyMaterialManager(this.tileSideDecoratorsTop[m].decoratorObject.transform, "UndergroundTerrainMaterial", false);
		}
	}

	/// <summary>
	/// Wet means the body's surface lies above the lowest corner; with no body WaterHeight is -1,
	/// so the result is false.
	/// </summary>
	public bool hasWater()
	{
		return this.WaterHeight > this.getLowestHeight();
	}

	/// <summary>
	/// Does nothing unless the wet state changed since the last call or forceRender is set.
	/// Neighbours are refreshed as well because their bottom side decorators facing this patch
	/// depend on its water state.
	/// </summary>
	public void renderWater(bool forceRender = false)
	{
		bool isWet = this.hasWater();
		if (isWet != this.__previousHasWater || forceRender)
		{
			this.__previousHasWater = isWet;
			this.updateDecoratorsVisibility();
			foreach (LandPatchNeighbour landPatchNeighbour in this.getAdjacent())
			{
				landPatchNeighbour.landPatch.updateDecoratorsVisibility();
			}
			if (isWet)
			{
				// A wet patch joins the water chunk for its current body in its own land chunk and
				// loses its ground decorators.
				this.landChunk.getWaterChunk(this.WaterBody).addLandPatch(this);
				this.removeGroundDecorators();
			}
			else
			{
				WaterBody waterBody;
				// A dry patch leaves the previous body's water chunk only if that body is still
				// alive and this chunk holds a water chunk for it; the reference is then dropped.
				if (this.__previousWaterBody != null && this.__previousWaterBody.TryGetTarget(out waterBody))
				{
					if (this.landChunk.hasWaterChunk(waterBody))
					{
						this.landChunk.getWaterChunk(waterBody).removeLandPatch(this);
					}
					this.__previousWaterBody = null;
				}
			}
			this.gameController.park.changedWaterPatches.Add(this);
			// Owned and for-sale fences switch between land and buoy prefabs with the water state,
			// so they are rebuilt.
			if (this.Ownership == OwnershipState.OWNED || this.Ownership == OwnershipState.FOR_SALE)
			{
				this.FencesDirty = true;
			}
		}
	}

	/// <summary>
	/// Side numbers match the corner-based side numbering: 0 is the patch at z-1, 1 at x+1, 2 at
	/// z+1, 3 at x-1. Neighbours off the map are left out, so border patches return fewer than four
	/// entries.
	/// </summary>
	public virtual LandPatchNeighbour[] getAdjacent()
	{
		if (this.__adjacent == null)
		{
			List<LandPatchNeighbour> neighbours = new List<LandPatchNeighbour>(4);
			LandPatch terrain = this.gameController.park.getTerrain(this.x, this.z - 1);
			if (terrain != null)
			{
				LandPatchNeighbour neighbour = new LandPatchNeighbour
				{
					landPatch = terrain,
					side = 0
				};
				neighbours.Add(neighbour);
			}
			terrain = this.gameController.park.getTerrain(this.x + 1, this.z);
			if (terrain != null)
			{
				LandPatchNeighbour neighbour = new LandPatchNeighbour
				{
					landPatch = terrain,
					side = 1
				};
				neighbours.Add(neighbour);
			}
			terrain = this.gameController.park.getTerrain(this.x, this.z + 1);
			if (terrain != null)
			{
				LandPatchNeighbour neighbour = new LandPatchNeighbour
				{
					landPatch = terrain,
					side = 2
				};
				neighbours.Add(neighbour);
			}
			terrain = this.gameController.park.getTerrain(this.x - 1, this.z);
			if (terrain != null)
			{
				LandPatchNeighbour neighbour = new LandPatchNeighbour
				{
					landPatch = terrain,
					side = 3
				};
				neighbours.Add(neighbour);
			}
			this.__adjacent = neighbours.ToArray();
		}
		return this.__adjacent;
	}

	/// <summary>
	/// Returns a horizontal unit vector along the side pointing from its higher corner toward its
	/// lower one, or up when both ends are level. Example: side 0 with h0 = 1 and h1 = 0 gives the
	/// direction from corner 0 to corner 1, (1, 0, 0).
	/// </summary>
	public Vector3 getSideSlopeDirection(int side)
	{
		int startCorner = side % 4;
		int endCorner = (startCorner + 1) % 4;
		Vector3 result = Vector3.up;
		if (this.h[startCorner] > this.h[endCorner])
		{
			result = (this.BaseCornerPoints[endCorner] - this.BaseCornerPoints[startCorner]).normalized;
		}
		else if (this.h[startCorner] < this.h[endCorner])
		{
			result = (this.BaseCornerPoints[startCorner] - this.BaseCornerPoints[endCorner]).normalized;
		}
		return result;
	}

	public bool isSideSloped(int side)
	{
		int startCorner = side % 4;
		int endCorner = (startCorner + 1) % 4;
		return this.h[startCorner] != this.h[endCorner];
	}

	/// <summary>
	/// Lower of the side's two corner heights; like the other side helpers, side is reduced modulo
	/// 4.
	/// </summary>
	public float getSideLowestHeight(int side)
	{
		int startCorner = side % 4;
		int endCorner = (startCorner + 1) % 4;
		if (this.h[startCorner] <= this.h[endCorner])
		{
			return this.h[startCorner];
		}
		return this.h[endCorner];
	}

	public float getSideHighestHeight(int side)
	{
		int startCorner = side % 4;
		int endCorner = (startCorner + 1) % 4;
		if (this.h[startCorner] >= this.h[endCorner])
		{
			return this.h[startCorner];
		}
		return this.h[endCorner];
	}

	public bool isFlat()
	{
		return this.h[0] == this.h[1] && this.h[0] == this.h[2] && this.h[0] == this.h[3];
	}

	/// <summary>
	/// Midpoint of the side's two raised corners, so its y is the average of their heights.
	/// </summary>
	public Vector3 getSideCenterPosition(int side)
	{
		int startCorner = side % 4;
		int endCorner = (startCorner + 1) % 4;
		return this.CornerPoints[startCorner] + (this.CornerPoints[endCorner] - this.CornerPoints[startCorner]) / 2f;
	}

	/// <summary>
	/// Projects worldPosition onto the side: sides 0 and 2 run along x, sides 1 and 3 along z, and
	/// sides 2 and 3 run in the negative direction, hence the sign flip. Adding 0.5 turns the
	/// offset from the centre into a fraction along the side. Example: side 0 with worldPosition.x
	/// = x + 0.75 gives offset 0.25 and fraction 0.75, a point three quarters of the way from
	/// corner 0 to corner 1 at the interpolated height. Here side is not reduced modulo 4.
	/// </summary>
	public Vector3 getSideSlopePosition(int side, Vector3 worldPosition)
	{
		int startCorner = side;
		int endCorner = (startCorner + 1) % 4;
		Vector3 offset = worldPosition - this.CenterPosition;
		float alongSide = offset.x;
		if (side == 1 || side == 3)
		{
			alongSide = offset.z;
		}
		if (side == 2 || side == 3)
		{
			alongSide = -alongSide;
		}
		alongSide += 0.5f;
		return this.CornerPoints[startCorner] + (this.CornerPoints[endCorner] - this.CornerPoints[startCorner]) * alongSide;
	}

	/// <summary>
	/// Top decorators are GameObjects created by this patch and are destroyed; bottom entries are
	/// only dropped from the local list, with no call to the chunk's sideDecoratorsManager here.
	/// </summary>
	public void removeTileSideDecorators()
	{
		foreach (LandPatch.SideDecorator sideDecorator in this.tileSideDecoratorsTop)
		{
			UnityEngine.Object.Destroy(sideDecorator.decoratorObject);
		}
		this.tileSideDecoratorsTop.Clear();
		this.tileSideDecoratorsBottom.Clear();
	}

	/// <summary>
	/// Builds the visuals for one exposed side. The height change p1.y - p2.y picks the overhang
	/// prefab: above 0.6 a full left slope, above 0.1 a half left slope, below -0.6 or -0.1 the
	/// matching right ones, otherwise a random flat variant; for example 0.5 selects the half left
	/// slope.
	/// </summary>
	public void addTileSideDecorator(int side, Vector3 p1, Vector3 p2, Vector3 p1b, Vector3 p2b, LandChunk landChunk, bool cornerOverhang, bool p2CornerOverhang)
	{
		Vector3 edge = p1 - p2;
		TerrainType terrainType = AssetManager.Instance.terrainTypes[(int)this.TerrainType];
		GameObject overhang;
		if (edge.y > 0.6f)
		{
			overhang = UnityEngine.Object.Instantiate<GameObject>(AssetManager.Instance.overhangSlopeLeftGO);
		}
		else if (edge.y > 0.1f)
		{
			overhang = UnityEngine.Object.Instantiate<GameObject>(AssetManager.Instance.overhangSlopeLeftHalfGO);
		}
		else if (edge.y < -0.6f)
		{
			overhang = UnityEngine.Object.Instantiate<GameObject>(AssetManager.Instance.overhangSlopeRightGO);
		}
		else if (edge.y < -0.1f)
		{
			overhang = UnityEngine.Object.Instantiate<GameObject>(AssetManager.Instance.overhangSlopeRightHalfGO);
		}
		else
		{
			overhang = UnityEngine.Object.Instantiate<GameObject>(AssetManager.Instance.overhangFlatGOs[UnityEngine.Random.Range(0, AssetManager.Instance.overhangFlatGOs.Length)]);
		}
		MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
		// The terrain type byte is passed as the texture index so the shared material shows this
		// patch's terrain; the same block is reused for the corner pieces.
		materialPropertyBlock.SetFloat("_TextureIndex", (float)this.TerrainType);
		overhang.GetComponent<MeshRenderer>().SetPropertyBlock(materialPropertyBlock);
		overhang.transform.parent = landChunk.transform;
		overhang.transform.position = p2 + edge / 2f;
		// The height is zeroed only after placing the overhang at the 3D midpoint, so this and the
		// corner pieces face horizontally.
		edge.y = 0f;
		overhang.transform.forward = edge;
		this.tileSideDecoratorsTop.Add(new LandPatch.SideDecorator(overhang, side));
		if (terrainType.sideDecoratorGOs.Length != 0)
		{
			Vector3 bottomEdge = p1b - p2b;
			// Five bottom decorators per unit of bottom edge length, truncated: length 1 yields
			// entries at fractions 0.1, 0.3, 0.5, 0.7 and 0.9 from p2b toward p1b. Each is tagged
			// with its side so updateDecoratorsVisibility can hide those facing water.
			int decoratorCount = (int)(bottomEdge.magnitude * 5f);
			for (int i = 0; i < decoratorCount; i++)
			{
				GameObject original = terrainType.sideDecoratorGOs[UnityEngine.Random.Range(0, terrainType.sideDecoratorGOs.Length)];
				Matrix4x4 localToWorldMatrix = Matrix4x4.TRS(p2b + bottomEdge * ((float)i + 0.5f) / (float)decoratorCount, Quaternion.LookRotation(bottomEdge, Vector3.up), Vector3.one);
				LandChunk.SideDecoratorsManager.SideDecoratorEntry sideDecoratorEntry = landChunk.sideDecoratorsManager.add(original.GetComponent<MeshFilter>().sharedMesh, original.GetComponent<MeshRenderer>().sharedMaterial, localToWorldMatrix);
				sideDecoratorEntry.side = side;
				this.tileSideDecoratorsBottom.Add(sideDecoratorEntry);
			}
		}
		if (cornerOverhang)
		{
			GameObject p1CornerObject = UnityEngine.Object.Instantiate<GameObject>(AssetManager.Instance.overhangCornerGO);
			p1CornerObject.GetComponent<MeshRenderer>().SetPropertyBlock(materialPropertyBlock);
			p1CornerObject.transform.parent = landChunk.transform;
			p1CornerObject.transform.position = p1;
			p1CornerObject.transform.right = -edge;
			this.tileSideDecoratorsTop.Add(new LandPatch.SideDecorator(p1CornerObject, side));
		}
		if (p2CornerOverhang)
		{
			GameObject p2CornerObject = UnityEngine.Object.Instantiate<GameObject>(AssetManager.Instance.overhangCornerGO);
			p2CornerObject.GetComponent<MeshRenderer>().SetPropertyBlock(materialPropertyBlock);
			p2CornerObject.transform.parent = landChunk.transform;
			p2CornerObject.transform.position = p2;
			p2CornerObject.transform.forward = edge;
			this.tileSideDecoratorsTop.Add(new LandPatch.SideDecorator(p2CornerObject, side));
		}
	}

	/// <summary>
	/// Wet patches get none, and dry ones only with a 1 in 6 chance, since Random.Range over ints
	/// excludes the maximum and only 0 continues. The flag is set before placement, even if every
	/// candidate is later rejected.
	/// </summary>
	public void spawnGroundDecorators()
	{
		if (this.hasWater() || UnityEngine.Random.Range(0, 6) != 0)
		{
			return;
		}
		this.hasGroundDecorators = true;
		TerrainType terrainType = AssetManager.Instance.terrainTypes[(int)this.TerrainType];
		if (terrainType.groundDecoratorSprinkledGOs.Length != 0)
		{
			// Range(1, 5) gives 1 to 4 sprinkled attempts, while Range(1, 2) in the next block
			// always gives exactly one.
			int sprinkledCount = UnityEngine.Random.Range(1, 5);
			for (int i = 0; i < sprinkledCount; i++)
			{
				Vector3 position = new Vector3((float)this.x + UnityEngine.Random.value, 0f, (float)this.z + UnityEngine.Random.value);
				// Triangle normals of a level cell point down (for triangle 0, 2, 1 of a flat cell
				// the cross product is (0, -1, 0)), so negating and comparing with up keeps only
				// points on a level triangle. getPoint then lifts the y = 0 sample onto the
				// surface.
				if (!(-this.getNormal(position) != Vector3.up))
				{
					GameObject prefab = terrainType.groundDecoratorSprinkledGOs[UnityEngine.Random.Range(0, terrainType.groundDecoratorSprinkledGOs.Length)];
					MeshRenderer meshRenderer = prefab.GetComponent<MeshRenderer>();
					MeshFilter meshFilter = prefab.GetComponent<MeshFilter>();
					this.landChunk.groundDecoratorsManager.addMesh(this, meshFilter.sharedMesh, meshRenderer.sharedMaterial, Matrix4x4.TRS(this.getPoint(position), Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f), Vector3.one));
				}
			}
		}
		if (terrainType.groundDecoratorGOs.Length != 0)
		{
			int decoratorCount = UnityEngine.Random.Range(1, 2);
			for (int j = 0; j < decoratorCount; j++)
			{
				Vector3 position = new Vector3((float)this.x + UnityEngine.Random.value, 0f, (float)this.z + UnityEngine.Random.value);
				if (!(-this.getNormal(position) != Vector3.up))
				{
					GameObject prefab = terrainType.groundDecoratorGOs[UnityEngine.Random.Range(0, terrainType.groundDecoratorGOs.Length)];
					MeshRenderer meshRenderer = prefab.GetComponent<MeshRenderer>();
					MeshFilter meshFilter = prefab.GetComponent<MeshFilter>();
					this.landChunk.groundDecoratorsManager.addMesh(this, meshFilter.sharedMesh, meshRenderer.sharedMaterial, Matrix4x4.TRS(this.getPoint(position), Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f), Vector3.one));
				}
			}
		}
	}

	public void removeGroundDecorators()
	{
		if (this.hasGroundDecorators)
		{
			this.hasGroundDecorators = false;
			this.landChunk.groundDecoratorsManager.removeGroundDecorators(this);
		}
	}

	public void onBatchLandchunk(LandChunk landchunk)
	{
		this.updateDecoratorsVisibility();
	}

	/// <summary>
	/// Scales build cost by height relative to the lowest corner: 10% per unit above, 20% per unit
	/// below. Example: a rounded height 2 above the lowest corner gives 1.2, and 1 below also gives
	/// 1.2.
	/// </summary>
	public float calculateExtraBuildingCostsMultiplier(Vector3 buildPosition)
	{
		float heightAboveLowest = MathUtility.roundToTileY(buildPosition.y) - this.getLowestHeight();
		float result = 1f;
		if (heightAboveLowest > 0f)
		{
			result = 1f + heightAboveLowest * 10f / 100f;
		}
		else if (heightAboveLowest < 0f)
		{
			result = 1f + Mathf.Abs(heightAboveLowest) * 20f / 100f;
		}
		return result;
	}

	/// <summary>
	/// Existing fences are always cleared first; new ones are placed only for owned or for-sale
	/// patches, and none where a GuestEntrance block occupies the centre at the highest corner
	/// height.
	/// </summary>
	public void rebuildFences()
	{
		this.destroyFences();
		Vector3 basePosition = this.BaseCenterPosition;
		basePosition.y = this.getHighestHeight();
		if (this.Ownership == OwnershipState.OWNED || this.Ownership == OwnershipState.FOR_SALE)
		{
			if (!(this.gameController.park.blockData.getBlock(basePosition) is GuestEntrance))
			{
				foreach (LandPatchNeighbour landPatchNeighbour in this.getAdjacent())
				{
					// A for-sale patch skips edges it shares with an owned patch, because the
					// owned patch fences that edge itself, so each such edge gets one fence.
					if (this.Ownership != OwnershipState.FOR_SALE || landPatchNeighbour.landPatch.Ownership != OwnershipState.OWNED)
					{
						if (landPatchNeighbour.landPatch.Ownership != this.Ownership)
						{
							Vector3 sideCenterPosition = this.getSideCenterPosition(landPatchNeighbour.side);
							Deco fencePrefab = AssetManager.Instance.parkFenceGO;
							bool fenceInWater = this.hasWater() && sideCenterPosition.y < this.WaterHeight;
							if (fenceInWater)
							{
								// The neighbour's side (side + 2) % 4 is the same shared edge seen
								// from the other patch; the higher of the two midpoints decides
								// whether the fence stands in water.
								Vector3 neighbourSideCenter = landPatchNeighbour.landPatch.getSideCenterPosition((landPatchNeighbour.side + 2) % 4);
								if (neighbourSideCenter.y > sideCenterPosition.y)
								{
									sideCenterPosition.y = neighbourSideCenter.y;
									fenceInWater = (sideCenterPosition.y < this.WaterHeight);
								}
							}
							if (this.Ownership == OwnershipState.OWNED)
							{
								if (fenceInWater)
								{
									fencePrefab = AssetManager.Instance.parkFenceBuoyGO;
									sideCenterPosition.y = this.WaterHeight;
								}
							}
							else if (this.Ownership == OwnershipState.FOR_SALE)
							{
								if (fenceInWater)
								{
									// For-sale fences alternate between two prefabs in a
									// checkerboard by the parity of x + z.
									fencePrefab = AssetManager.Instance.parkFenceBuoyBuyLandGOs[0];
									if ((this.x + this.z) % 2 == 0)
									{
										fencePrefab = AssetManager.Instance.parkFenceBuoyBuyLandGOs[1];
									}
									sideCenterPosition.y = this.WaterHeight;
								}
								else
								{
									fencePrefab = AssetManager.Instance.parkFenceBuyLandGOs[0];
									if ((this.x + this.z) % 2 == 0)
									{
										fencePrefab = AssetManager.Instance.parkFenceBuyLandGOs[1];
									}
								}
							}
							Deco deco = UnityEngine.Object.Instantiate<Deco>(fencePrefab);
							deco.transform.parent = this.gameController.park.fencesParent.transform;
							deco.transform.position = sideCenterPosition;
							deco.transform.forward = LandPatch.attachmentForwards[landPatchNeighbour.side];
							// Fences are marked not destroyable, refundable, serialized or
							// blueprintable and are tracked in fences, so they live only until the
							// next rebuildFences or destroyFences.
							deco.setCanBeDestroyed(false);
							deco.canBeRefunded = false;
							deco.dontSerialize = true;
							deco.canBeBlueprinted = false;
							deco.registerTileListeners = false;
							deco.Initialize();
							this.fences.Add(deco);
							CustomColors customColors = deco.GetComponent<CustomColors>();
							if (customColors != null)
							{
								customColors.canDrawColor = false;
							}
							RuntimeBatcher.Instance.addToBatchQueue(deco.gameObject);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Kills every tracked fence and empties the list.
	/// </summary>
	public void destroyFences()
	{
		foreach (BuildableObject buildableObject in this.fences)
		{
			buildableObject.Kill();
		}
		this.fences.Clear();
	}

	/// <summary>
	/// Wraps a corner index into 0..3 for any input from -4 upward; for example -1 becomes 3 and 5
	/// becomes 1.
	/// </summary>
	private static int makeValidIndex(int index)
	{
		if (index < 0)
		{
			index += 4;
		}
		index %= 4;
		return index;
	}

	public int getID()
	{
		return LandPatch.getLandPatchID(this.x, this.z);
	}

	/// <summary>
	/// Row-major id: with xSize 100, patch (3, 2) gets 203; unique while 0 &lt;= x &lt; xSize.
	/// </summary>
	public static int getLandPatchID(int x, int z)
	{
		return GameController.Instance.park.xSize * z + x;
	}
    
	/// <summary>
	/// Flat cells take corner 0's height directly. Otherwise the triangle nearer in the XZ plane
	/// (distance 0 when inside) supplies y by barycentric interpolation; x and z are returned
	/// unchanged.
	/// </summary>
	public Vector3 getPoint(Vector3 worldPosition)
	{
		Vector3 result = worldPosition;
		if (this.isFlat())
		{
			result.y = this.h[0];
		}
		else if (this.Triangles[0].distance2DToPointSqr(worldPosition) < this.Triangles[1].distance2DToPointSqr(worldPosition))
		{
			result.y = this.Triangles[0].getY(worldPosition);
		}
		else
		{
			result.y = this.Triangles[1].getY(worldPosition);
		}
		return result;
	}

	public Vector3 getCornerPoint(int cornerIndex)
	{
		return this.CornerPoints[cornerIndex];
	}

	/// <summary>
	/// containsPoint uses strict inequalities, so points on the diagonal or outside triangle 0 get
	/// triangle 1's normal.
	/// </summary>
	public Vector3 getNormal(Vector3 position)
	{
		if (this.Triangles[0].containsPoint(position))
		{
			return this.Triangles[0].normal;
		}
		return this.Triangles[1].normal;
	}

	/// <summary>
	/// Returns how many corners changed height, or 0 when delta is 0, when the patch is not owned
	/// outside the scenario editor, or when the collision check blocks the edit. Works in the
	/// static newHeights array, so calls must not overlap.
	/// </summary>
	public int changeHeight(int cornerIndex, float delta, bool checkCollisions = true)
	{
		if (delta == 0f || (!this.BelongsToPark && !this.gameController.isInScenarioEditor))
		{
			return 0;
		}
		LandPatch.newHeights[0] = this.h[0];
		LandPatch.newHeights[1] = this.h[1];
		LandPatch.newHeights[2] = this.h[2];
		LandPatch.newHeights[3] = this.h[3];
		// Moves the target corner, then pulls others along so no side gap exceeds |delta|. Example
		// on a flat cell at 0 raising corner 0 by 1: the gaps to corners 1 and 3 are 1, not above
		// 1, so only corner 0 rises. Repeating gives corner 0 = 2 with gaps of 2, so corners 1 and
		// 3 rise to 1; their gap to corner 2 is 1, so it stays, giving 2, 1, 0, 1.
		LandPatch.newHeights[cornerIndex] = Mathf.Clamp(LandPatch.newHeights[cornerIndex] + delta, 0f, maxTerrainHeight);
		int nextCorner = LandPatch.makeValidIndex(cornerIndex + 1);
		int previousCorner = LandPatch.makeValidIndex(cornerIndex - 1);
		int oppositeCorner = LandPatch.makeValidIndex(cornerIndex + 2);
		float maxSideGap = Mathf.Abs(delta);
		if (Mathf.Abs(LandPatch.newHeights[cornerIndex] - LandPatch.newHeights[nextCorner]) > maxSideGap)
		{
			LandPatch.newHeights[nextCorner] = Mathf.Clamp(LandPatch.newHeights[nextCorner] + delta, 0f, maxTerrainHeight);
		}
		if (Mathf.Abs(LandPatch.newHeights[cornerIndex] - LandPatch.newHeights[previousCorner]) > maxSideGap)
		{
			LandPatch.newHeights[previousCorner] = Mathf.Clamp(LandPatch.newHeights[previousCorner] + delta, 0f, maxTerrainHeight);
		}
		// The opposite corner moves only when a gap to an adjacent corner is too large and moving
		// it by delta would bring both gaps within |delta|.
		if (Mathf.Abs(LandPatch.newHeights[previousCorner] - LandPatch.newHeights[oppositeCorner]) > maxSideGap || Mathf.Abs(LandPatch.newHeights[nextCorner] - LandPatch.newHeights[oppositeCorner]) > maxSideGap)
		{
			if (Mathf.Abs(LandPatch.newHeights[previousCorner] - LandPatch.newHeights[oppositeCorner] - delta) <= maxSideGap && Mathf.Abs(LandPatch.newHeights[nextCorner] - LandPatch.newHeights[oppositeCorner] - delta) <= maxSideGap)
			{
				LandPatch.newHeights[oppositeCorner] = Mathf.Clamp(LandPatch.newHeights[oppositeCorner] + delta, 0f, maxTerrainHeight);
			}
		}
		if (checkCollisions)
		{
			bool blocked = false;
			// Six test points: the four corners at their new heights plus two points a quarter of
			// the way in from the edited corner and from the opposite corner, with heights
			// interpolated the same way.
			LandPatch.collisionTestPoints[0] = this.BaseCornerPoints[cornerIndex];
			LandPatch.collisionTestPoints[0].y = LandPatch.newHeights[cornerIndex];
			LandPatch.collisionTestPoints[1] = this.BaseCornerPoints[nextCorner];
			LandPatch.collisionTestPoints[1].y = LandPatch.newHeights[nextCorner];
			LandPatch.collisionTestPoints[2] = this.BaseCornerPoints[previousCorner];
			LandPatch.collisionTestPoints[2].y = LandPatch.newHeights[previousCorner];
			LandPatch.collisionTestPoints[3] = this.BaseCornerPoints[oppositeCorner];
			LandPatch.collisionTestPoints[3].y = LandPatch.newHeights[oppositeCorner];
			LandPatch.collisionTestPoints[4] = this.BaseCornerPoints[cornerIndex] + (this.BaseCornerPoints[nextCorner] - this.BaseCornerPoints[cornerIndex]) / 4f + (this.BaseCornerPoints[previousCorner] - this.BaseCornerPoints[cornerIndex]) / 4f;
			LandPatch.collisionTestPoints[4].y = LandPatch.newHeights[cornerIndex] + (LandPatch.newHeights[nextCorner] - LandPatch.newHeights[cornerIndex]) / 4f + (LandPatch.newHeights[previousCorner] - LandPatch.newHeights[cornerIndex]) / 4f;
			LandPatch.collisionTestPoints[5] = this.BaseCornerPoints[oppositeCorner] + (this.BaseCornerPoints[nextCorner] - this.BaseCornerPoints[oppositeCorner]) / 4f + (this.BaseCornerPoints[previousCorner] - this.BaseCornerPoints[oppositeCorner]) / 4f;
			LandPatch.collisionTestPoints[5].y = LandPatch.newHeights[oppositeCorner] + (LandPatch.newHeights[nextCorner] - LandPatch.newHeights[oppositeCorner]) / 4f + (LandPatch.newHeights[previousCorner] - LandPatch.newHeights[oppositeCorner]) / 4f;
			Collisions.Instance.getColliding(LandPatch.collisionList, LandPatch.collisionTestPoints, BoundingVolume.Layers.Buildvolume);
			foreach (GameObject collidingObject in LandPatch.collisionList)
			{
				BuildableObject buildableObject = collidingObject.gameObject.GetComponent<BuildableObject>();
				// Only colliding buildable objects whose collidesWith includes the Terrain layer
				// block the edit.
				if (buildableObject != null && (buildableObject.collidesWith & BoundingVolume.Layers.Terrain) > 0)
				{
					blocked = true;
					break;
				}
			}
			if (blocked)
			{
				return 0;
			}
		}
		int changedCorners = 0;
		if (this.h[0] != LandPatch.newHeights[0])
		{
			changedCorners++;
		}
		if (this.h[1] != LandPatch.newHeights[1])
		{
			changedCorners++;
		}
		if (this.h[2] != LandPatch.newHeights[2])
		{
			changedCorners++;
		}
		if (this.h[3] != LandPatch.newHeights[3])
		{
			changedCorners++;
		}
		// All four corners are written back, and the neighbours are marked dirty too since the
		// edge they share with this patch may have changed.
		this.h[0] = LandPatch.newHeights[0];
		this.h[1] = LandPatch.newHeights[1];
		this.h[2] = LandPatch.newHeights[2];
		this.h[3] = LandPatch.newHeights[3];
		this.HeightDirty = true;
		foreach (LandPatchNeighbour landPatchNeighbour in this.getAdjacent())
		{
			landPatchNeighbour.landPatch.HeightDirty = true;
		}
		return changedCorners;
	}

	/// <summary>
	/// Spreads a corner edit across patches with a depth-first work list. Each entry stores the
	/// corner height when queued and is skipped if that corner has since moved, so no corner is
	/// edited twice from a stale entry. After each successful changeHeight, every moved corner
	/// checks the two side-adjacent patches sharing that point, and a neighbour corner is queued
	/// when it trails in the direction of delta by more than |delta| / 2 but no more than
	/// TERRAIN_STEP_HEIGHT. Returns the total of corners changed.
	/// </summary>
	public static int smoothChangeHeight(Park landscape, LandPatch landPatch, int cornerIndex, float delta, bool checkCollisions = true)
	{
		float[] oldHeights = new float[4];
		float halfStep = Mathf.Abs(delta) / 2f;
		Vector3[] cornerOffsets = new Vector3[]
		{
			new Vector3(0f, 0f, 0f),
			new Vector3(1f, 0f, 0f),
			new Vector3(1f, 0f, 1f),
			new Vector3(0f, 0f, 1f)
		};
		int totalChanged = 0;
		List<LandPatch.HeightChangeData> pending = new List<LandPatch.HeightChangeData>();
		pending.Add(new LandPatch.HeightChangeData(landPatch, cornerIndex, landPatch.h[cornerIndex]));
		while (pending.Count > 0)
		{
			LandPatch.HeightChangeData heightChangeData = pending[0];
			pending.RemoveAt(0);
			if (heightChangeData.landPatch.h[heightChangeData.cornerIndex] == heightChangeData.cornerHeight)
			{
				oldHeights[0] = heightChangeData.landPatch.h[0];
				oldHeights[1] = heightChangeData.landPatch.h[1];
				oldHeights[2] = heightChangeData.landPatch.h[2];
				oldHeights[3] = heightChangeData.landPatch.h[3];
				int changed = heightChangeData.landPatch.changeHeight(heightChangeData.cornerIndex, delta, checkCollisions);
				if (delta == 0f || changed != 0)
				{
					totalChanged += changed;
					int currentCorner = cornerIndex;
					for (int i = 0; i < 4; i++)
					{
						if (heightChangeData.landPatch.h[currentCorner] != oldHeights[currentCorner])
						{
							Vector3 cornerOffset = cornerOffsets[currentCorner];
							int index = LandPatch.makeValidIndex(currentCorner + 1);
							Vector3 nextCornerOffset = cornerOffsets[index];
							Vector3 edge = cornerOffset - nextCornerOffset;
							// For the edge from corner currentCorner to currentCorner+1, this cross product points
							// outward across that edge. Example: for corner 0, edge is (-1,0,0), the
							// result is (0,0,-1), and the patch at z-1 is chosen. That patch's
							// corner currentCorner+3 (its corner 3) lies at the same point as this corner
							// 0.
							Vector3 outward = Vector3.Cross(edge, Vector3.up).normalized;
							LandPatch terrain = landscape.getTerrain(heightChangeData.landPatch.x + Mathf.RoundToInt(outward.x), heightChangeData.landPatch.z + Mathf.RoundToInt(outward.z));
							if (terrain != null)
							{
								int neighbourCorner = LandPatch.makeValidIndex(currentCorner + 3);
								// Positive when the neighbour corner trails this one in the
								// direction of motion. Example with delta 0.5: a neighbour that
								// matched before now trails by 0.5, inside (0.25, 0.5], so it is
								// queued; one that already trailed by 0.5 now trails by 1.0 and is
								// left, keeping the step.
								float gap = (heightChangeData.landPatch.h[currentCorner] - terrain.h[neighbourCorner]) * Mathf.Sign(delta);
								if (gap > halfStep && Mathf.Abs(gap) <= LandPatch.TERRAIN_STEP_HEIGHT)
								{
									// Inserted at the front, so edits spread depth first.
									pending.Insert(0, new LandPatch.HeightChangeData(terrain, neighbourCorner, terrain.h[neighbourCorner]));
								}
							}
							// The edge vector points to the other patch sharing this corner: for
							// corner 0 it is (-1, 0, 0), the patch at x-1, whose corner 1 is this
							// corner 0.
							LandPatch edgeTerrain = landscape.getTerrain(heightChangeData.landPatch.x + Mathf.RoundToInt(edge.x), heightChangeData.landPatch.z + Mathf.RoundToInt(edge.z));
							if (edgeTerrain != null)
							{
								int edgeNeighbourCorner = LandPatch.makeValidIndex(currentCorner + 1);
								float edgeGap = (heightChangeData.landPatch.h[currentCorner] - edgeTerrain.h[edgeNeighbourCorner]) * Mathf.Sign(delta);
								if (edgeGap > halfStep && Mathf.Abs(edgeGap) <= LandPatch.TERRAIN_STEP_HEIGHT)
								{
									pending.Insert(0, new LandPatch.HeightChangeData(edgeTerrain, edgeNeighbourCorner, edgeTerrain.h[edgeNeighbourCorner]));
								}
							}
						}
						currentCorner = LandPatch.makeValidIndex(currentCorner + 1);
					}
				}
			}
		}
		return totalChanged;
	}

	/// <summary>
	/// Largest gap between matching corners of adjacent patches that smoothChangeHeight still
	/// closes; larger gaps stay as steps.
	/// </summary>
	public static float TERRAIN_STEP_HEIGHT = 0.5f;
	private List<BuildableObject> fences = new List<BuildableObject>();
	private bool groundDecoratorsVisible = true;
	/// <summary>
	/// Static scratch buffers shared by every patch and overwritten on each changeHeight call.
	/// </summary>
	private static List<GameObject> collisionList = new List<GameObject>();
	private static Vector3[] collisionTestPoints = new Vector3[6];
	private static float[] newHeights = new float[4];
	private static float[] patchHeights = new float[4];
	/// <summary>
	/// Overhang GameObjects instantiated by this patch.
	/// </summary>
	private List<LandPatch.SideDecorator> tileSideDecoratorsTop = new List<LandPatch.SideDecorator>();
	/// <summary>
	/// Entries registered with the chunk's sideDecoratorsManager, kept here with their side so
	/// visibility can be toggled per side.
	/// </summary>
	private List<LandChunk.SideDecoratorsManager.SideDecoratorEntry> tileSideDecoratorsBottom = new List<LandChunk.SideDecoratorsManager.SideDecoratorEntry>();
	/// <summary>
	/// Fence facing per side, the reverse of attachmentDirections; side 0 gives forward (+z).
	/// </summary>
	public static Vector3[] attachmentForwards = new Vector3[]
	{
		Vector3.forward,
		Vector3.left,
		Vector3.back,
		Vector3.right
	};

	/// <summary>
	/// Per side, the direction from this patch toward the neighbour on that side, matching
	/// getAdjacent: side 0 is back (-z, the patch at z-1), 1 right, 2 forward, 3 left.
	/// </summary>
	public static Vector3[] attachmentDirections = new Vector3[]
	{
		Vector3.back,
		Vector3.right,
		Vector3.forward,
		Vector3.left
	};

	private Vector3[] __cornerPoints = new Vector3[4];

	private bool __cornerPointsDirty = true;

	private LandPatch.Triangle[] __triangles = new LandPatch.Triangle[2];

	private bool __trianglesDirty = true;

	/// <summary>
	/// One triangle of the cell with UVs and values cached by recalculateNormal; containsPoint,
	/// getY and distance2DToPointSqr work in the XZ plane and need recalculateNormal to have run
	/// after the vertices were set.
	/// </summary>
	public struct Triangle
	{
		public Vector3 vertex0;
		public Vector3 vertex1;
		public Vector3 vertex2;
		public Vector2 uv0;
		public Vector2 uv1;
		public Vector2 uv2;
		public Vector3 normal;
		private float det;
		private float denInverse;
		private float A;

		public bool containsPoint(Vector3 p)
		{
			// A is the signed XZ area; multiplying by its sign lets one barycentric test serve
			// either winding, and the strict comparisons exclude the edges.
			int windingSign = (this.A < 0f) ? -1 : 1;
			float barycentricS = (this.vertex0.z * this.vertex2.x - this.vertex0.x * this.vertex2.z + (this.vertex2.z - this.vertex0.z) * p.x + (this.vertex0.x - this.vertex2.x) * p.z) * (float)windingSign;
			float barycentricT = (this.vertex0.x * this.vertex1.z - this.vertex0.z * this.vertex1.x + (this.vertex0.z - this.vertex1.z) * p.x + (this.vertex1.x - this.vertex0.x) * p.z) * (float)windingSign;
			return barycentricS > 0f && barycentricT > 0f && barycentricS + barycentricT < 2f * this.A * (float)windingSign;
		}

		public float getY(Vector3 p)
		{
			// Barycentric weights in XZ divided by det; the height is their blend of the vertex
			// heights, and points outside the triangle get an extrapolated height on the same
			// plane.
			float weight0 = ((this.vertex1.z - this.vertex2.z) * (p.x - this.vertex2.x) + (this.vertex2.x - this.vertex1.x) * (p.z - this.vertex2.z)) / this.det;
			float weight1 = ((this.vertex2.z - this.vertex0.z) * (p.x - this.vertex2.x) + (this.vertex0.x - this.vertex2.x) * (p.z - this.vertex2.z)) / this.det;
			float weight2 = 1f - weight1 - weight0;
			return weight0 * this.vertex0.y + weight1 * this.vertex1.y + weight2 * this.vertex2.y;
		}

		public void recalculateNormal()
		{
			// Cross product of (v0 - v1) and (v2 - v1); for the vertex orders used in Triangles a
			// level cell gives (0, -1, 0).
			this.normal = Vector3.Cross(this.vertex0 - this.vertex1, this.vertex2 - this.vertex1).normalized;
			this.det = (this.vertex1.z - this.vertex2.z) * (this.vertex0.x - this.vertex2.x) + (this.vertex2.x - this.vertex1.x) * (this.vertex0.z - this.vertex2.z);
			Vector2 point0 = new Vector2(this.vertex0.x, this.vertex0.z);
			Vector2 point1 = new Vector2(this.vertex1.x, this.vertex1.z);
			Vector2 point2 = new Vector2(this.vertex2.x, this.vertex2.z);
			Vector2 edge01 = point1 - point0;
			Vector2 edge02 = point2 - point0;
			// For unit-cell triangles the XZ area is 0.5, so det and this denominator have
			// magnitude 1 and are never zero.
			this.denInverse = 1f / (edge01.x * edge02.y - edge02.x * edge01.y);
			this.A = 0.5f * (-this.vertex1.z * this.vertex2.x + this.vertex0.z * (-this.vertex1.x + this.vertex2.x) + this.vertex0.x * (this.vertex1.z - this.vertex2.z) + this.vertex1.x * this.vertex2.z);
		}

		public float distance2DToPointSqr(Vector3 point)
		{
			Vector2 point0 = new Vector2(this.vertex0.x, this.vertex0.z);
			Vector2 point1 = new Vector2(this.vertex1.x, this.vertex1.z);
			Vector2 point2 = new Vector2(this.vertex2.x, this.vertex2.z);
			Vector2 point2D = new Vector2(point.x, point.z);
			Vector2 edge01 = point1 - point0;
			Vector2 edge02 = point2 - point0;
			Vector2 toPoint = point2D - point0;
			// Barycentric coordinates relative to vertex0, each clamped to 0..1; inside the
			// triangle no clamping applies and the squared distance is 0.
			float weight1 = Mathf.Clamp01((toPoint.x * edge02.y - edge02.x * toPoint.y) * this.denInverse);
			float weight2 = Mathf.Clamp01((edge01.x * toPoint.y - toPoint.x * edge01.y) * this.denInverse);
			float weight0 = Mathf.Clamp01(1f - weight1 - weight2);
			return (weight0 * point0 + weight1 * point1 + weight2 * point2 - point2D).sqrMagnitude;
		}
	}

	public class HeightWrapper
	{
		private LandPatch landPatch;

		/// <summary>
		/// Reads and writes one corner height in TerrainData keyed by the patch's x, z and corner
		/// index 0..3; no copy is kept here.
		/// </summary>
		public float this[int cornerIndex]
		{
			get
			{
				return this.landPatch.terrainData.landPatchHeights.getHeight(this.landPatch.x, this.landPatch.z, cornerIndex);
			}
			set
			{
				this.landPatch.terrainData.landPatchHeights.setHeight(this.landPatch.x, this.landPatch.z, cornerIndex, value);
			}
		}

		public HeightWrapper(LandPatch landPatch)
		{
			this.landPatch = landPatch;
		}
	}

	/// <summary>
	/// Work item for smoothChangeHeight; cornerHeight is the corner's height when queued and serves
	/// as the staleness check.
	/// </summary>
	private struct HeightChangeData
	{
		public HeightChangeData(LandPatch landPatch, int cornerIndex, float cornerHeight)
		{
			this.landPatch = landPatch;
			this.cornerIndex = cornerIndex;
			this.cornerHeight = cornerHeight;
		}

		public LandPatch landPatch;
		public int cornerIndex;
		public float cornerHeight;
	}

	/// <summary>
	/// An instantiated top side decorator paired with the side it belongs to.
	/// </summary>
	private class SideDecorator
	{
		public SideDecorator(GameObject decoratorObject, int side)
		{
			this.decoratorObject = decoratorObject;
			this.side = side;
		}

		public GameObject decoratorObject;
		public int side;
	}
}
