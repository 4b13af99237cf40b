/*
 * Models one grid tile of walkable structure in the park. It registers itself in its block data,
 * finds and caches its adjacent and connected neighbours, and from the connected sides builds its
 * platform, support pillars, tunnel mesh and tunnel frames to fit the terrain and water under it.
 * The call order matters: Awake sets blockData and cachedTransform. Initialize then snaps the
 * transform, derives tile coordinates, registers the block, clears the neighbour caches, tells the
 * neighbours and queues spawnDecorators. Any connectivity change clears the connected, adjacent
 * and bitmask caches together so they are rebuilt on the next lookup. Movement and connection
 * rules combine the walkable flag, the walls on the tile and a check from both sides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Parkitect.UI;
using UnityEngine;

[SerializedPosition, SerializedRotation]
public abstract class Block : BuildableObject, ITerraformListener, IWaterChangedListener, IExtractDebugInfo, ISurface
{
	/// <summary>
	/// Read by canMoveFromThisTo. NOT_WALKABLE never allows a move, WALKABLE allows any side
	/// neighbour, DIRECTIONAL allows either way along the forward axis, and FORWARD allows only the
	/// neighbour ahead.
	/// </summary>
	public enum WalkableFlagType
	{
		NOT_WALKABLE,
		WALKABLE,
		DIRECTIONAL,
		FORWARD
	}

	/// <summary>
	/// Raised by the PeopleOnBlock setter on every assignment, even when the value does not change.
	/// </summary>
	public MainThreadEvent<Block> OnPeopleOnBlockChanged = new MainThreadEvent<Block>();

	/// <summary>
	/// Same value as the literal distance spawnSupportAt passes when placing pillars.
	/// </summary>
	public const float pillarDistance = 0.425f;

	/// <summary>
	/// Checked last in canMoveFromThisTo, after the null, diagonal and wall tests.
	/// </summary>
	public WalkableFlagType walkableFlag = WalkableFlagType.WALKABLE;

	/// <summary>
	/// When hasPlatform, hasSupports, hasTunnels and hasTunnelFrames are all false,
	/// spawnPlatformAndSupports returns before touching anything.
	/// </summary>
	public bool hasPlatform = true;

	public bool hasSupports = true;

	public bool hasTunnelFrames = true;

	/// <summary>
	/// When set, Initialize skips render(), so the transform is not snapped to the tile center or
	/// parented to the park.
	/// </summary>
	[NonSerialized]
	public bool dontRenderOnStart;

	/// <summary>
	/// Makes registerBlock do nothing and makes informNeighboursAboutChange return at once, so
	/// neighbours never hear about this block.
	/// </summary>
	[NonSerialized]
	public bool dontRegisterBlock;

	[NonSerialized]
	public ushort connectivityIDGuests;

	[NonSerialized]
	public ushort connectivityIDStaff;

	/// <summary>
	/// Controls whether spawnTunnel builds the tunnel mesh. Frames are controlled separately by
	/// hasTunnelFrames.
	/// </summary>
	public bool hasTunnels;

	/// <summary>
	/// Makes spawnTunnel act as if the block were underwater: a glass tunnel, glass frames and an
	/// end cap are used even above ground.
	/// </summary>
	[NonSerialized]
	[Serialized]
	[DontSerializeIfValue(false)]
	public bool alwaysUseTunnel;

	/// <summary>
	/// Set in Awake to the park's block data. Initialize swaps it to the ghost data for previews.
	/// Neighbour lookups and registration use it.
	/// </summary>
	[NonSerialized]
	public BlockData blockData;

	/// <summary>
	/// Created lazily by spawnSupportAt. When hasSupports is set, spawnPlatformAndSupports destroys
	/// its entries and clears it before respawning.
	/// </summary>
	[NonSerialized]
	public List<Support> supports;

	/// <summary>
	/// The single tunnel mesh under this block, replaced on each spawnTunnel. Its colliders are
	/// kept out of MouseCollisions.
	/// </summary>
	protected GameObject tunnel;

	/// <summary>
	/// Created lazily by instantiateTunnelFrame and emptied at the start of spawnTunnel.
	/// </summary>
	private List<GameObject> tunnelFrames;

	/// <summary>
	/// Set only when a tunnel mesh is instantiated and cleared when it is destroyed.
	/// isDirectlyCovered reports it.
	/// </summary>
	private bool isInsideTunnel;

	private int peopleOnBlock;

	/// <summary>
	/// Cache for getConnected; null means it is stale and will be rebuilt.
	/// </summary>
	private BlockNeighbour[] connected;

	/// <summary>
	/// Cached OR of connected side bits. It is valid only while connectedSidesBitmaskCached is
	/// true.
	/// </summary>
	private int connectedSidesBitmask;

	private bool connectedSidesBitmaskCached;

	/// <summary>
	/// Cache for getAdjacent; null means it is stale.
	/// </summary>
	private BlockNeighbour[] adjacent;

	public CachedTransform cachedTransform;

	protected bool isRegistered;

	/// <summary>
	/// Extra side bits ORed in by a preview block standing next to this one, so the platform and
	/// tunnel are drawn as if already joined. While it is nonzero, this block does not add its
	/// mouse colliders.
	/// </summary>
	protected int previewConnectedTileMappingBitmask;

	/// <summary>
	/// Neighbours that this preview last marked. removePreviewConnections uses it to clear their
	/// bits.
	/// </summary>
	private BlockNeighbour[] previewConnected;

	/// <summary>
	/// Indexed by side. Each entry is the negation of attachmentDirections[side], so an attachment
	/// placed on a side edge faces toward the block's center.
	/// </summary>
	protected static Vector3[] attachmentForwards = new Vector3[4]
	{
		Vector3.forward,
		Vector3.left,
		Vector3.back,
		Vector3.right
	};

	/// <summary>
	/// Unit offsets from the center to side 0..3: back (-z), right (+x), forward (+z), left (-x).
	/// In the side bitmasks, side n is bit 1 &lt;&lt; n, so 1 = back, 2 = right, 4 = forward and 8
	/// = left.
	/// </summary>
	public static Vector3[] attachmentDirections = new Vector3[4]
	{
		Vector3.back,
		Vector3.right,
		Vector3.forward,
		Vector3.left
	};

	public float slopeDistanceMultiplier
	{
		get;
		protected set;
	} = 1f;

	/// <summary>
	/// Kept in step with the doors list by registerDoor and unregisterDoor.
	/// </summary>
	public bool hasDoors { get; private set; }

	public GameObject platform { get; protected set; }

	protected List<Door> doors { get; private set; }

	/// <summary>
	/// Tile center at floor height. For example, a transform at (3.7, 2, -1.2) gives tile (3, y,
	/// -2) and center (3.5, y, -1.5).
	/// </summary>
	public Vector3 centerPosition { get; private set; }

	public TileVector3 tilePosition { get; private set; }

	/// <summary>
	/// Negative assignments are clamped to 0, so decrementing an empty block stays at 0.
	/// </summary>
	public int PeopleOnBlock
	{
		get
		{
			return peopleOnBlock;
		}
		set
		{
			peopleOnBlock = value;
			if (peopleOnBlock < 0)
			{
				peopleOnBlock = 0;
			}
			OnPeopleOnBlockChanged.raise(this);
		}
	}

	/// <summary>
	/// blockData is set here, before Initialize, which may replace it with the ghost data.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		blockData = gameController.park.blockData;
		cachedTransform = new CachedTransform(base.transform);
	}

	/// <summary>
	/// render runs first so that updatePositionData reads the snapped position. The ghost-data swap
	/// happens before registerBlock so a preview registers into ghost data. The caches are cleared
	/// before informNeighboursAboutChange so neighbours are found fresh. Decorators are queued, not
	/// built immediately.
	/// </summary>
	public override void Initialize()
	{
		if (!dontRenderOnStart)
		{
			render();
		}
		updatePositionData();
		// The swap happens only while blockData is still the park's default, so a different value
		// set beforehand is kept.
		if (isPreview && blockData == gameController.park.blockData)
		{
			blockData = gameController.park.ghostBlockData;
		}
		registerBlock();
		connectedSidesBitmaskCached = false;
		connected = null;
		adjacent = null;
		informNeighboursAboutChange(removed: false);
		ExecuteOnceWhileLoading.add(base.gameObject, spawnDecorators);
		base.Initialize();
	}

	/// <summary>
	/// For placed blocks, the tunnel's colliders are removed from mouse collisions once the object
	/// starts.
	/// </summary>
	public override void eventStart()
	{
		base.eventStart();
		if (!isPreview && tunnel != null)
		{
			MouseCollisions.Instance.removeColliders(this, tunnel);
		}
	}

	/// <summary>
	/// Clears the preview bits this block set on its neighbours and queues their decorators again,
	/// so they redraw without the preview's connection.
	/// </summary>
	private void removePreviewConnections()
	{
		if (previewConnected != null)
		{
			BlockNeighbour[] previewNeighbours = previewConnected;
			foreach (BlockNeighbour blockNeighbour in previewNeighbours)
			{
				// The Unity == comparison also skips neighbours whose object has been destroyed.
				if (!(blockNeighbour.block == null))
				{
					blockNeighbour.block.previewConnectedTileMappingBitmask = 0;
					ExecuteOnceWhileLoading.add(blockNeighbour.block.gameObject, blockNeighbour.block.spawnDecorators);
				}
			}
		}
	}

	/// <summary>
	/// Runs each time a preview is moved. It first undoes the old marks, then computes connections
	/// against the real park data without caching, because the preview's own blockData is the ghost
	/// data. It then marks each real neighbour so it draws an arm toward the preview.
	/// </summary>
	public override void onPositionedForPreview()
	{
		base.onPositionedForPreview();
		updatePositionData();
		if (isPreview && !isBlueprint)
		{
			removePreviewConnections();
			previewConnected = getConnected(gameController.park.blockData, cached: false);
			previewConnectedTileMappingBitmask = getTileMappingBitmask(gameController.park.blockData, cached: false);
			BlockNeighbour[] previewNeighbours = previewConnected;
			foreach (BlockNeighbour blockNeighbour in previewNeighbours)
			{
				Block block = blockNeighbour.block;
				// Sets, on the neighbour, the bit for the neighbour's side that faces this
				// preview's tile.
				blockNeighbour.block.previewConnectedTileMappingBitmask |= 1 << BlockHelper.calculateSideOtherTileIsOn(block.tilePosition.x, block.tilePosition.z, tilePosition.x, tilePosition.z);
				ExecuteOnceWhileLoading.add(blockNeighbour.block.gameObject, blockNeighbour.block.spawnDecorators);
			}
			ExecuteOnceWhileLoading.add(base.gameObject, spawnDecorators);
		}
	}

	/// <summary>
	/// A block covers exactly one tile at offset (0, 0); setCrossedTilesOffset moves it to
	/// tilePosition.
	/// </summary>
	protected override CrossedTiles getCrossedTilesInstance()
	{
		if (_crossedTiles == null)
		{
			_crossedTiles = new CrossedTiles();
			_crossedTiles.addCrossedTile(new CrossedTileInfo(0, 0));
		}
		return _crossedTiles;
	}

	protected override void setCrossedTilesOffset(CrossedTiles crossedTiles)
	{
		crossedTiles.offsetX = tilePosition.x;
		crossedTiles.offsetY = tilePosition.y;
		crossedTiles.offsetZ = tilePosition.z;
	}

	/// <summary>
	/// Checks the tile's integer corner coordinates, not centerPosition.
	/// </summary>
	protected override bool isValidBuildPosition()
	{
		return GameController.Instance.park.isValidBuildPosition(new Vector3(tilePosition.x, tilePosition.y, tilePosition.z));
	}

	/// <summary>
	/// syncRead runs first so the cached transform matches the current one for later
	/// InverseTransformPoint calls. X and z are floored and y goes through roundToTileY.
	/// </summary>
	private void updatePositionData()
	{
		cachedTransform.syncRead();
		tilePosition = new TileVector3(Mathf.FloorToInt(base.transform.position.x), MathUtility.roundToTileY(base.transform.position.y), Mathf.FloorToInt(base.transform.position.z));
		centerPosition = new Vector3((float)tilePosition.x + 0.5f, tilePosition.y, (float)tilePosition.z + 0.5f);
	}

	public override Builder instantiateBuilder()
	{
		Builder builder = UnityEngine.Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.blockBuilderGO);
		builder.setBuiltObject(this);
		return builder;
	}

	/// <summary>
	/// Queued through ExecuteOnceWhileLoading. Mouse colliders are added only for placed blocks
	/// that no preview is currently marking, and then the tunnel's colliders are removed again.
	/// </summary>
	protected virtual void spawnDecorators()
	{
		spawnPlatformAndSupports();
		if (!isPreview && previewConnectedTileMappingBitmask == 0)
		{
			MouseCollisions.Instance.addColliders(this);
			if (tunnel != null)
			{
				MouseCollisions.Instance.removeColliders(this, tunnel);
			}
		}
	}

	/// <summary>
	/// Previews are added only to their block data, which is ghost data after Initialize, and never
	/// to the park's block registry.
	/// </summary>
	protected virtual void registerBlock()
	{
		if (!dontRegisterBlock)
		{
			isRegistered = true;
			blockData.addBlock(this);
			if (!isPreview)
			{
				gameController.park.blockRegistry.addObject(this, tilePosition.x, tilePosition.z);
			}
		}
	}

	/// <summary>
	/// isRegistered guards this, so a second call does nothing.
	/// </summary>
	protected virtual void unregisterBlock()
	{
		if (isRegistered)
		{
			isRegistered = false;
			if (blockData != null)
			{
				blockData.removeBlock(this);
			}
			if (!isPreview)
			{
				gameController.park.blockRegistry.removeObject(this, tilePosition.x, tilePosition.z);
			}
		}
	}

	/// <summary>
	/// Terrain changes can change the pillar heights, whether the block is buried and whether it is
	/// underground, so every decorator is rebuilt.
	/// </summary>
	public virtual void onTerraformed()
	{
		spawnPlatformAndSupports();
	}

	/// <summary>
	/// Only the tunnel depends on water level, so only it is rebuilt.
	/// </summary>
	public void onWaterChanged()
	{
		spawnTunnel();
	}

	/// <summary>
	/// Tears down the old platform and supports, then rebuilds them from the terrain patch under
	/// the center, then rebuilds the tunnel.
	/// </summary>
	protected virtual void spawnPlatformAndSupports()
	{
		if (!hasPlatform && !hasSupports && !hasTunnels && !hasTunnelFrames)
		{
			return;
		}
		// The old platform is destroyed only when hasPlatform is set, because only then is a new
		// one made below.
		if ((bool)platform && hasPlatform)
		{
			DestroyPart(platform);
			platform = null;
		}
		if (hasSupports && supports != null)
		{
			foreach (Support support in supports)
			{
				DestroyPart(support.gameObject);
			}
			supports.Clear();
		}
		LandPatch terrain = gameController.park.getTerrain(centerPosition);
		// Without terrain, the old parts stay removed, and no tunnel is built and no colliders are
		// added.
		if (terrain == null)
		{
			return;
		}
		// World height of the block's underside at its center. If this is at or below the tile's
		// highest ground point, ground decorators are cleared for placed blocks.
		float bottomY = centerPosition.y + getLocalBottomSideY(Vector3.zero);
		if (!isPreview && bottomY <= terrain.getHighestHeight())
		{
			terrain.removeGroundDecorators();
		}
		float lowestHeight = terrain.getLowestHeight();
		// The platform and pillars are built only if the underside is above the lowest ground
		// point, unless a subclass forces it. For example, an underside at 2 over ground ranging
		// 1.5 to 2.5 still gets a platform.
		if (bottomY > lowestHeight || alwaysSpawnPlatform())
		{
			// Includes the diagonal corner bits and any preview bits, so the tile mapper can pick
			// the joined shape.
			int bitmask = getTileMappingBitmask();
			bitmask |= previewConnectedTileMappingBitmask;
			if (hasPlatform)
			{
				instantiatePlatform(bitmask);
			}
			// Blueprints get a platform but never pillars.
			if (hasSupports && !isBlueprint)
			{
				instantiateSupports(terrain, bitmask);
			}
		}
		// Blueprints and multiplayer previews get no tunnel or frames.
		if ((hasTunnels || hasTunnelFrames) && !isBlueprint && !isMultiplayerPreview)
		{
			spawnTunnel();
		}
		if (!isPreview && previewConnectedTileMappingBitmask == 0)
		{
			MouseCollisions.Instance.addColliders(this);
			if (tunnel != null)
			{
				MouseCollisions.Instance.removeColliders(this, tunnel);
			}
		}
	}

	/// <summary>
	/// Always destroys the old frames and tunnel first, according to the flags. It then builds new
	/// ones only for a block that is underground, underwater or forced to use a tunnel.
	/// </summary>
	protected virtual void spawnTunnel()
	{
		if (hasTunnelFrames && tunnelFrames != null)
		{
			foreach (GameObject tunnelFrame in tunnelFrames)
			{
				DestroyPart(tunnelFrame.gameObject);
			}
			tunnelFrames.Clear();
		}
		if (hasTunnels && tunnel != null)
		{
			DestroyPart(tunnel);
			tunnel = null;
			isInsideTunnel = false;
		}
		if (isBlueprint || isMultiplayerPreview)
		{
			return;
		}
		bool underground = isUnderground();
		bool underwater = isUnderwater();
		if (underground || underwater || alwaysUseTunnel)
		{
			// A frame goes on each connected side where the tunnel does not continue, meaning a
			// neighbour that is dry, above ground and not forced, or one with a null block. A
			// frame also goes where a glass tunnel meets an underground neighbour, and there the
			// transition frame is used.
			BlockNeighbour[] connectedNeighbours = getConnected();
			foreach (BlockNeighbour blockNeighbour in connectedNeighbours)
			{
				bool neighbourUnderground = false;
				bool neighbourUnderwater = false;
				bool neighbourForcesTunnel = false;
				if (blockNeighbour.block != null)
				{
					neighbourUnderground = blockNeighbour.block.isUnderground();
					neighbourUnderwater = blockNeighbour.block.isUnderwater();
					neighbourForcesTunnel = blockNeighbour.block.alwaysUseTunnel;
				}
				// True only for a glass-style block (underwater or forced, and not underground)
				// whose neighbour is underground.
				bool needsTransitionFrame = (underwater || alwaysUseTunnel) && !underground && neighbourUnderground;
				if ((!neighbourUnderground && !neighbourUnderwater && !neighbourForcesTunnel) || needsTransitionFrame)
				{
					GameObject tunnelFrameGO = ScriptableSingleton<AssetManager>.Instance.pathTunnelFrameGO;
					if (underwater || alwaysUseTunnel)
					{
						tunnelFrameGO = ScriptableSingleton<AssetManager>.Instance.glassPathTunnelFrameGO;
					}
					if (needsTransitionFrame)
					{
						tunnelFrameGO = ScriptableSingleton<AssetManager>.Instance.glassPathTunnelTransitionFrameGO;
					}
					instantiateTunnelFrame(tunnelFrameGO, blockNeighbour.side);
				}
			}
			// A glass tunnel with exactly one connection gets an end cap on the opposite side. For
			// example, if it is connected on side 1, the cap goes on side 3 ((1 + 2) % 4). With no
			// connections, no cap is added.
			if ((underwater || alwaysUseTunnel) && !underground && getConnected().Length == 1)
			{
				instantiateTunnelFrame(ScriptableSingleton<AssetManager>.Instance.glassPathTunnelEndCapGO, (getConnected()[0].side + 2) % 4);
			}
			if (hasTunnels)
			{
				// The tunnel shape uses only the four side bits plus the preview bits, with no
				// diagonal corner bits.
				int bitmask = getConnectedSidesBitmask();
				bitmask |= previewConnectedTileMappingBitmask;
				PathTileMapper pathTileMapper = ScriptableSingleton<AssetManager>.Instance.tunnelTileMapper;
				if ((underwater || alwaysUseTunnel) && !underground)
				{
					pathTileMapper = ScriptableSingleton<AssetManager>.Instance.glassTunnelTileMapper;
				}
				instantiateTunnel(bitmask, pathTileMapper);
				tunnel.layer = LayerMasks.ID_PATHS;
				isInsideTunnel = true;
				// Only placed tunnels are tagged, reported to the park and kept out of mouse
				// collisions.
				if (!isPreview)
				{
					tunnel.tag = "Tunnel";
					gameController.park.onAddedTunnelObject(tunnel);
					MouseCollisions.Instance.removeColliders(this, tunnel);
				}
			}
		}
	}

	/// <summary>
	/// Places a pillar on each side whose bit is clear. For example, connectedSides 5 (back and
	/// forward) gives pillars on sides 1 and 3. Corner bits above 8 are ignored.
	/// </summary>
	protected virtual void instantiateSupports(LandPatch landPatch, int connectedSides)
	{
		if ((connectedSides & 1) == 0)
		{
			spawnSupportAt(landPatch, 0);
		}
		if ((connectedSides & 2) == 0)
		{
			spawnSupportAt(landPatch, 1);
		}
		if ((connectedSides & 4) == 0)
		{
			spawnSupportAt(landPatch, 2);
		}
		if ((connectedSides & 8) == 0)
		{
			spawnSupportAt(landPatch, 3);
		}
	}

	/// <summary>
	/// The tunnel is parented to the block and then moved to the block's world position.
	/// </summary>
	protected virtual void instantiateTunnel(int connectedSides, PathTileMapper tileMapper)
	{
		tunnel = tileMapper.instantiateTileFor(connectedSides);
		tunnel.transform.parent = base.transform;
		tunnel.transform.position = base.transform.position;
	}

	/// <summary>
	/// The frame faces inward and sits on the top surface 0.5 from the center, which is the tile
	/// edge of that side.
	/// </summary>
	private GameObject instantiateTunnelFrame(GameObject frameGO, int side)
	{
		GameObject frame = UnityEngine.Object.Instantiate(frameGO, base.transform);
		frame.transform.forward = -attachmentDirections[side];
		frame.transform.localPosition = getTopSideLocalPosition(base.transform, 0.5f, side);
		if (tunnelFrames == null)
		{
			tunnelFrames = new List<GameObject>();
		}
		tunnelFrames.Add(frame);
		return frame;
	}

	protected virtual bool alwaysSpawnPlatform()
	{
		return false;
	}

	protected virtual PathTileMapper getPlatformTileMapper()
	{
		return ScriptableSingleton<AssetManager>.Instance.platformTileMapper;
	}

	/// <summary>
	/// The platform is parented, lifted 0.001 above the block's origin and given the block's layer,
	/// so preview platforms share the preview layer.
	/// </summary>
	protected virtual void instantiatePlatform(int connectedSides)
	{
		platform = getPlatformTileMapper().instantiateTileFor(connectedSides);
		platform.transform.position = base.transform.position;
		platform.transform.parent = base.transform;
		platform.transform.localPosition = new Vector3(0f, 0.001f, 0f);
		platform.SetLayerRecursively(base.gameObject.layer);
	}

	protected virtual GameObject getSupportPrefab()
	{
		return getPlatformTileMapper().supportPillarGO;
	}

	/// <summary>
	/// Measures from the underside point 0.425 toward the side down to the terrain point below it.
	/// A pillar is made only when the gap exceeds 0.25: an underside at 3.0 over ground at 2.9 gets
	/// none, while ground at 2.0 gets one. The pillar is dropped 0.04 in its own space and its
	/// bottom is set to the ground point.
	/// </summary>
	protected virtual void spawnSupportAt(LandPatch landPatch, int side)
	{
		if (!(landPatch == null))
		{
			Vector3 bottomSideWorldPosition = getBottomSideWorldPosition(0.425f, side);
			Vector3 point = landPatch.getPoint(bottomSideWorldPosition);
			if (bottomSideWorldPosition.y - point.y > 0.25f)
			{
				if (supports == null)
				{
					supports = new List<Support>();
				}
				SupportPillar pillar = UnityEngine.Object.Instantiate(getSupportPrefab()).GetComponent<SupportPillar>();
				pillar.serializedMonoBehaviour = this;
				setBottomSidePosition(pillar.gameObject, 0.425f, side);
				pillar.transform.Translate(0f, -0.04f, 0f);
				pillar.setBottom(point);
				pillar.Initialize();
				// Preview pillars only take the preview layer. Placed pillars register their
				// bounding volumes with this block as their owner.
				if (isPreview)
				{
					pillar.gameObject.SetLayerRecursively(base.gameObject.layer);
				}
				else
				{
					BoundingVolume[] boundingVolumes = pillar.GetComponentsInChildren<BoundingVolume>();
					foreach (BoundingVolume boundingVolume in boundingVolumes)
					{
						boundingVolume.setSerializedMonoBehaviour(this);
						boundingVolume.registerBoundingVolume();
					}
				}
				supports.Add(pillar);
			}
		}
	}

	/// <summary>
	/// Underground means the top surface at the center is below the patch's highest ground point.
	/// No terrain means false. For example, a top at 1.0 with ground peaking at 1.5 is underground.
	/// </summary>
	public override bool isUnderground()
	{
		bool result = false;
		LandPatch terrain = gameController.park.getTerrain(centerPosition);
		if (terrain == null)
		{
			return result;
		}
		float topY = base.transform.position.y + getLocalTopSideY(Vector3.zero);
		float highestHeight = terrain.getHighestHeight();
		result = topY < highestHeight;
		return result;
	}

	/// <summary>
	/// False when there is no terrain or the patch has no water. Otherwise it compares the top
	/// surface at the center with the water height.
	/// </summary>
	public virtual bool isUnderwater()
	{
		bool result = false;
		LandPatch terrain = gameController.park.getTerrain(centerPosition);
		if (terrain == null || !terrain.hasWater())
		{
			return result;
		}
		result = base.transform.position.y + getLocalTopSideY(Vector3.zero) < terrain.WaterHeight;
		return result;
	}

	public virtual bool isDirectlyCovered()
	{
		return isInsideTunnel;
	}

	internal bool getIsInsideTunnel()
	{
		return isInsideTunnel;
	}

	protected Vector3 getTopSideLocalPosition(float distance, int side)
	{
		return getTopSideLocalPosition(base.transform, distance, side);
	}

	/// <summary>
	/// Converts the world side direction into local space, scales it by distance and replaces y
	/// with the local top surface height there. For example, an unrotated block with side 1 and
	/// distance 0.5 gives (0.5, top, 0).
	/// </summary>
	protected Vector3 getTopSideLocalPosition(Transform transform, float distance, int side)
	{
		Vector3 result = transform.InverseTransformDirection(attachmentDirections[side]) * distance;
		result.y = getLocalTopSideY(result);
		return result;
	}

	protected Vector3 getTopSideWorldPosition(float distance, int side)
	{
		return base.transform.TransformPoint(getTopSideLocalPosition(distance, side));
	}

	protected Vector3 getBottomSideLocalPosition(float distance, int side)
	{
		return getBottomSideLocalPosition(base.transform, distance, side);
	}

	/// <summary>
	/// Same as the top-side version, but y comes from getLocalBottomSideY.
	/// </summary>
	protected Vector3 getBottomSideLocalPosition(Transform transform, float distance, int side)
	{
		Vector3 result = transform.InverseTransformDirection(attachmentDirections[side]) * distance;
		result.y = getLocalBottomSideY(result);
		return result;
	}

	public Vector3 getBottomSideWorldPosition(float distance, int side)
	{
		return base.transform.TransformPoint(getBottomSideLocalPosition(distance, side));
	}

	public virtual Vector3 getAttachmentForward(int side)
	{
		return attachmentForwards[side];
	}

	/// <summary>
	/// Parents the attachment, puts it on the top edge and turns it to face
	/// getAttachmentForward(side).
	/// </summary>
	protected void setTopSidePosition(GameObject attachmentInstance, float distance, int side)
	{
		attachmentInstance.transform.parent = base.transform;
		attachmentInstance.transform.localPosition = getTopSideLocalPosition(distance, side);
		attachmentInstance.transform.forward = getAttachmentForward(side);
	}

	protected void setBottomSidePosition(GameObject attachmentInstance, float distance, int side)
	{
		attachmentInstance.transform.parent = base.transform;
		attachmentInstance.transform.localPosition = getBottomSideLocalPosition(distance, side);
		attachmentInstance.transform.forward = getAttachmentForward(side);
	}

	public virtual bool isSideSloped(int side)
	{
		return false;
	}

	public virtual bool isFlat()
	{
		return true;
	}

	public Vector3 getSideCenterPosition(int side)
	{
		return getTopSideWorldPosition(0.5f, side);
	}

	/// <summary>
	/// The side argument is not used; the position is projected onto the top surface.
	/// </summary>
	public Vector3 getSideSlopePosition(int side, Vector3 worldPosition)
	{
		return getPoint(worldPosition);
	}

	public virtual Vector3 getNormal()
	{
		return Vector3.zero;
	}

	/// <summary>
	/// Moves the point vertically onto the top surface in the block's local space and returns it in
	/// world space.
	/// </summary>
	public Vector3 getPoint(Vector3 worldPosition)
	{
		Vector3 localPoint = base.transform.InverseTransformPoint(worldPosition);
		localPoint.y = getLocalTopSideY(localPoint);
		return base.transform.TransformPoint(localPoint);
	}

	/// <summary>
	/// Corners run (-x,-z), (+x,-z), (+x,+z), (-x,+z) for indices 0 to 3, as world offsets. Any
	/// other index returns the surface point at the block's own position.
	/// </summary>
	public Vector3 getCornerPoint(int cornerIndex)
	{
		Vector3 position = base.transform.position;
		if (cornerIndex == 0)
		{
			position += new Vector3(-0.5f, 0f, -0.5f);
		}
		else if (cornerIndex == 1)
		{
			position += new Vector3(0.5f, 0f, -0.5f);
		}
		else if (cornerIndex == 2)
		{
			position += new Vector3(0.5f, 0f, 0.5f);
		}
		else if (cornerIndex == 3)
		{
			position += new Vector3(-0.5f, 0f, 0.5f);
		}
		return getPoint(position);
	}

	/// <summary>
	/// Unregistering first removes the block from blockData, so neighbours that rebuild their
	/// caches during informNeighboursAboutChange no longer find it. The preview marks are cleared
	/// before the base kill.
	/// </summary>
	protected override void onKill()
	{
		unregisterBlock();
		informNeighboursAboutChange(removed: true);
		removePreviewConnections();
		base.onKill();
	}

	/// <summary>
	/// Parents an unparented block to the park, then snaps x and z to the tile center and y to tile
	/// height. For example, x 3.7 becomes 3.5.
	/// </summary>
	public virtual void render()
	{
		if (base.transform.parent == null)
		{
			base.transform.parent = gameController.park.gameObject.transform;
		}
		base.transform.position = new Vector3((float)Mathf.FloorToInt(base.transform.position.x) + 0.5f, MathUtility.roundToTileY(base.transform.position.y), (float)Mathf.FloorToInt(base.transform.position.z) + 0.5f);
	}

	/// <summary>
	/// Keeps x and z and only lifts y onto the top surface; walkFrom is not used here.
	/// </summary>
	public virtual Vector3 makeValidWalkToPosition(Vector3 walkFrom, Vector3 walkTo)
	{
		walkTo.y = getTopSideY(walkTo);
		return walkTo;
	}

	public virtual Vector3 makeValidItemTossPosition(Vector3 position)
	{
		// Items are placed 0.025 above the surface.
		position.y = getTopSideY(position) + 0.025f;
		return position;
	}

	/// <summary>
	/// A point outside on both axes is clamped to the nearest corner of the square. If either
	/// coordinate is inside, the point is pushed to the strictly nearest edge. For example, with
	/// center (3.5, -1.5) and border 0.499, the point (3.6, -1.1) is nearest maxZ (distance 0.099),
	/// so z becomes -1.001. With ties, such as the exact center, no edge is chosen and that axis is
	/// left unchanged.
	/// </summary>
	public Vector3 getClosestBorderPoint(Vector3 toPoint, float borderDistance = 0.499f)
	{
		float minX = centerPosition.x - borderDistance;
		float maxX = centerPosition.x + borderDistance;
		float minZ = centerPosition.z - borderDistance;
		float maxZ = centerPosition.z + borderDistance;
		Vector3 result = toPoint;
		bool coordinateInside = false;
		if (toPoint.x < minX)
		{
			result.x = minX;
		}
		else if (toPoint.x > maxX)
		{
			result.x = maxX;
		}
		else
		{
			coordinateInside = true;
		}
		if (toPoint.z < minZ)
		{
			result.z = minZ;
		}
		else if (toPoint.z > maxZ)
		{
			result.z = maxZ;
		}
		else
		{
			coordinateInside = true;
		}
		if (coordinateInside)
		{
			float distanceToMinX = toPoint.x - minX;
			float distanceToMaxX = maxX - toPoint.x;
			float distanceToMinZ = toPoint.z - minZ;
			float distanceToMaxZ = maxZ - toPoint.z;
			if (distanceToMinX < distanceToMinZ && distanceToMinX < distanceToMaxZ && distanceToMinX < distanceToMaxX)
			{
				result.x = minX;
			}
			else if (distanceToMaxX < distanceToMinZ && distanceToMaxX < distanceToMaxZ && distanceToMaxX < distanceToMinX)
			{
				result.x = maxX;
			}
			else if (distanceToMinZ < distanceToMinX && distanceToMinZ < distanceToMaxZ && distanceToMinZ < distanceToMaxX)
			{
				result.z = minZ;
			}
			else if (distanceToMaxZ < distanceToMinZ && distanceToMaxZ < distanceToMinX && distanceToMaxZ < distanceToMaxX)
			{
				result.z = maxZ;
			}
		}
		return result;
	}

	/// <summary>
	/// Flat by default. Subclasses override this to describe slopes; every top-surface helper goes
	/// through it.
	/// </summary>
	public virtual float getLocalTopSideY(Vector3 atLocalPosition)
	{
		return 0f;
	}

	/// <summary>
	/// Adds the tile's integer y to the local surface height. It relies on cachedTransform having
	/// been synced by updatePositionData.
	/// </summary>
	public virtual float getTopSideY(Vector3 atGlobalPosition)
	{
		return (float)tilePosition.y + getLocalTopSideY(cachedTransform.InverseTransformPoint(atGlobalPosition));
	}

	public virtual float getLocalBottomSideY(Vector3 atLocalPosition)
	{
		return 0f;
	}

	public virtual float getBottomSideY(Vector3 atGlobalPosition)
	{
		return (float)tilePosition.y + getLocalBottomSideY(cachedTransform.InverseTransformPoint(atGlobalPosition));
	}

	public bool canMoveFromThisTo(Block otherBlock)
	{
		return canMoveFromThisTo(otherBlock, cachedTransform.forward);
	}

	/// <summary>
	/// Fails for a null block or for one that differs in both x and z, which is a diagonal step. It
	/// then checks walls, then the walkable flag.
	/// </summary>
	protected virtual bool canMoveFromThisTo(Block otherBlock, Vector3 forward)
	{
		if (otherBlock == null || (!Mathf.Approximately(otherBlock.cachedTransform.position.x, cachedTransform.position.x) && !Mathf.Approximately(otherBlock.cachedTransform.position.z, cachedTransform.position.z)))
		{
			return false;
		}
		// Only when both blocks accept walls. The side comes from the cached adjacent list. A wall
		// on this tile blocks the move if it covers that side at the side-center height.
		if (canBeSplitByWalls() && otherBlock.canBeSplitByWalls())
		{
			int adjacentSide = getAdjacentSide(otherBlock);
			if (adjacentSide >= 0 && adjacentSide < 4)
			{
				List<Wall> walls = gameController.park.walls.getWalls(tilePosition.x, tilePosition.z);
				if (walls.Count > 0)
				{
					float y = getSideCenterPosition(adjacentSide).y;
					for (int i = 0; i < walls.Count; i++)
					{
						Wall wall = walls[i];
						if (wall.mightBlockAtHeight(y) && wall.isSideBlocked(adjacentSide))
						{
							return false;
						}
					}
				}
			}
		}
		if (walkableFlag == WalkableFlagType.DIRECTIONAL)
		{
			// DIRECTIONAL: with forward +z, a neighbour at -z gives a dot of -1 and an absolute
			// value of 1, so it is allowed. A neighbour at +x gives 0 and is refused.
			Vector3 direction = (otherBlock.cachedTransform.position - cachedTransform.position).normalized;
			return Mathf.Abs(Vector3.Dot(forward, direction)) > 0.5f;
		}
		if (walkableFlag == WalkableFlagType.FORWARD)
		{
			Vector3 direction = (otherBlock.cachedTransform.position - cachedTransform.position).normalized;
			// FORWARD: unlike DIRECTIONAL, the sign matters, so only the neighbour ahead passes.
			return Vector3.Dot(forward, direction) > 0.5f;
		}
		return walkableFlag == WalkableFlagType.WALKABLE;
	}

	public bool canMoveBetweenThisAnd(Block toBlock)
	{
		return canMoveBetweenThisAnd(toBlock, cachedTransform.forward);
	}

	/// <summary>
	/// The reverse check uses toBlock's own forward, not the forward passed in.
	/// </summary>
	public bool canMoveBetweenThisAnd(Block toBlock, Vector3 forward)
	{
		return canMoveFromThisTo(toBlock, forward) && toBlock.canMoveFromThisTo(this);
	}

	protected bool canConnectWith(Block toBlock)
	{
		return canConnectWith(toBlock, cachedTransform.forward);
	}

	/// <summary>
	/// By default, a connection is allowed exactly when movement in that direction is allowed.
	/// </summary>
	protected virtual bool canConnectWith(Block toBlock, Vector3 forward)
	{
		return canMoveFromThisTo(toBlock, forward);
	}

	protected bool canCreateConnectionBetweenThisAnd(Block toBlock)
	{
		return canCreateConnectionBetweenThisAnd(toBlock, cachedTransform.forward);
	}

	protected bool canCreateConnectionBetweenThisAnd(Block toBlock, Vector3 forward)
	{
		return canConnectWith(toBlock, forward) && toBlock.canConnectWith(this);
	}

	protected bool hasOpenSlotForConnectingWith(Block toBlock)
	{
		return hasOpenSlotForConnectingWith(toBlock, cachedTransform.forward);
	}

	/// <summary>
	/// Defaults to true for every block. findConnected does not consult it.
	/// </summary>
	protected virtual bool hasOpenSlotForConnectingWith(Block toBlock, Vector3 forward)
	{
		return true;
	}

	public bool openConnectionSlotsExistBetweenThisAnd(Block toBlock)
	{
		return openConnectionSlotsExistBetweenThisAnd(toBlock, cachedTransform.forward);
	}

	public bool openConnectionSlotsExistBetweenThisAnd(Block toBlock, Vector3 forward)
	{
		return hasOpenSlotForConnectingWith(toBlock, forward) && toBlock.hasOpenSlotForConnectingWith(this);
	}

	public virtual bool canBeSteppedOn(Block fromBlock, IPathfindingAgent byPerson)
	{
		return true;
	}

	public virtual bool canBeWanderedOn(Block fromBlock, Person byPerson)
	{
		return canBeSteppedOn(fromBlock, byPerson);
	}

	protected virtual bool canBeSplitByWalls()
	{
		return true;
	}

	/// <summary>
	/// Keeps adjacent entries with a non-negative side where both blocks accept the connection.
	/// </summary>
	protected virtual List<BlockNeighbour> findConnected(BlockData blockData, bool cached)
	{
		List<BlockNeighbour> connectedNeighbours = new List<BlockNeighbour>();
		foreach (BlockNeighbour neighbour in getAdjacent(blockData, cached))
		{
			if (neighbour.side >= 0 && canCreateConnectionBetweenThisAnd(neighbour.block))
			{
				connectedNeighbours.Add(neighbour);
			}
		}
		return connectedNeighbours;
	}

	public BlockNeighbour[] getConnected()
	{
		return getConnected(blockData, cached: true);
	}

	/// <summary>
	/// An uncached call returns fresh results without touching the cache. Once the cache is filled,
	/// cached calls ignore the blockData argument.
	/// </summary>
	public BlockNeighbour[] getConnected(BlockData blockData, bool cached)
	{
		if (!cached || connected == null)
		{
			BlockNeighbour[] found = findConnected(blockData, cached).ToArray();
			if (!cached)
			{
				return found;
			}
			connected = found;
		}
		return connected;
	}

	public bool isConnectedTo(Block block)
	{
		BlockNeighbour[] connectedNeighbours = getConnected();
		foreach (BlockNeighbour blockNeighbour in connectedNeighbours)
		{
			if (blockNeighbour.block == block)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// For example, side 2 tests bit 4.
	/// </summary>
	public bool isConnectedOnSide(int side)
	{
		int sideBit = 1 << side;
		return (getConnectedSidesBitmask() & sideBit) > 0;
	}

	public List<BlockNeighbour> findAdjacent(BlockData blockData, Vector3 relativeToPosition, bool includeDiagonal = true)
	{
		return findAdjacent(relativeToPosition, blockData, includeDiagonal);
	}

	/// <summary>
	/// Null block data yields an empty list, so the block has no neighbours.
	/// </summary>
	public virtual List<BlockNeighbour> findAdjacent(Vector3 relativeToPosition, BlockData blockData, bool includeDiagonal = true)
	{
		if (blockData == null)
		{
			return new List<BlockNeighbour>();
		}
		return blockData.findAdjacent(relativeToPosition, includeDiagonal);
	}

	public BlockNeighbour[] getAdjacent()
	{
		return getAdjacent(blockData, cached: true);
	}

	/// <summary>
	/// Looks up with includeDiagonal left at true; findConnected later drops entries whose side is
	/// negative. Caching works as in getConnected.
	/// </summary>
	public BlockNeighbour[] getAdjacent(BlockData blockData, bool cached)
	{
		if (!cached || adjacent == null)
		{
			BlockNeighbour[] found = findAdjacent(blockData, centerPosition).ToArray();
			if (!cached)
			{
				return found;
			}
			adjacent = found;
		}
		return adjacent;
	}

	protected int getConnectedSidesBitmask()
	{
		return getConnectedSidesBitmask(blockData, cached: true);
	}

	/// <summary>
	/// The OR of sideBit over the connected neighbours. The result is stored only for cached calls.
	/// </summary>
	protected int getConnectedSidesBitmask(BlockData blockData, bool cached)
	{
		if (cached && connectedSidesBitmaskCached)
		{
			return connectedSidesBitmask;
		}
		int bitmask = 0;
		BlockNeighbour[] connectedNeighbours = getConnected(blockData, cached);
		foreach (BlockNeighbour blockNeighbour in connectedNeighbours)
		{
			bitmask |= blockNeighbour.sideBit;
		}
		if (cached)
		{
			connectedSidesBitmask = bitmask;
			connectedSidesBitmaskCached = true;
		}
		return bitmask;
	}

	/// <summary>
	/// Returns -1 when the block is not connected.
	/// </summary>
	protected int getConnectedSide(Block block)
	{
		BlockNeighbour[] connectedNeighbours = getConnected(blockData, cached: true);
		foreach (BlockNeighbour blockNeighbour in connectedNeighbours)
		{
			if (blockNeighbour.block == block)
			{
				return blockNeighbour.side;
			}
		}
		return -1;
	}

	/// <summary>
	/// Returns -1 when the block is not adjacent. canMoveFromThisTo relies on this to skip the wall
	/// check.
	/// </summary>
	protected int getAdjacentSide(Block block)
	{
		BlockNeighbour[] adjacentNeighbours = getAdjacent(blockData, cached: true);
		foreach (BlockNeighbour blockNeighbour in adjacentNeighbours)
		{
			if (blockNeighbour.block == block)
			{
				return blockNeighbour.side;
			}
		}
		return -1;
	}

	/// <summary>
	/// Returns 0 when the block is not adjacent.
	/// </summary>
	protected int getAdjacentSideBit(Block block)
	{
		BlockNeighbour[] adjacentNeighbours = getAdjacent(blockData, cached: true);
		foreach (BlockNeighbour blockNeighbour in adjacentNeighbours)
		{
			if (blockNeighbour.block == block)
			{
				return blockNeighbour.sideBit;
			}
		}
		return 0;
	}

	protected int getTileMappingBitmask()
	{
		return getTileMappingBitmask(blockData, cached: true);
	}

	/// <summary>
	/// Adds a corner bit when both sides meeting at a corner are connected and the diagonal block
	/// is connected on both sides facing back. The corner bits are back-left 0x10, back-right 0x20,
	/// forward-right 0x40 and forward-left 0x80. For example, bits 1 and 8 with the block at
	/// offsets (-1, 0, -1) connected on 2 and 4 add 0x10.
	/// </summary>
	protected int getTileMappingBitmask(BlockData blockData, bool cached)
	{
		int bitmask = getConnectedSidesBitmask(blockData, cached);
		// Without block data, only the side bits are returned.
		if (blockData == null)
		{
			return bitmask;
		}
		if ((bitmask & 8) != 0 && (bitmask & 1) != 0)
		{
			Block bottomLeftBlock = blockData.getBlock(centerPosition, -1, 0f, -1);
			if (bottomLeftBlock != null && (bottomLeftBlock.getConnectedSidesBitmask(blockData, cached) & 2) != 0 && (bottomLeftBlock.getConnectedSidesBitmask(blockData, cached) & 4) != 0)
			{
				bitmask |= 0x10;
			}
		}
		if ((bitmask & 2) != 0 && (bitmask & 1) != 0)
		{
			Block bottomRightBlock = blockData.getBlock(centerPosition, 1, 0f, -1);
			if (bottomRightBlock != null && (bottomRightBlock.getConnectedSidesBitmask(blockData, cached) & 8) != 0 && (bottomRightBlock.getConnectedSidesBitmask(blockData, cached) & 4) != 0)
			{
				bitmask |= 0x20;
			}
		}
		if ((bitmask & 8) != 0 && (bitmask & 4) != 0)
		{
			Block upLeftBlock = blockData.getBlock(centerPosition, -1, 0f, 1);
			if (upLeftBlock != null && (upLeftBlock.getConnectedSidesBitmask(blockData, cached) & 2) != 0 && (upLeftBlock.getConnectedSidesBitmask(blockData, cached) & 1) != 0)
			{
				bitmask |= 0x80;
			}
		}
		if ((bitmask & 2) != 0 && (bitmask & 4) != 0)
		{
			Block upRightBlock = blockData.getBlock(centerPosition, 1, 0f, 1);
			if (upRightBlock != null && (upRightBlock.getConnectedSidesBitmask(blockData, cached) & 8) != 0 && (upRightBlock.getConnectedSidesBitmask(blockData, cached) & 1) != 0)
			{
				bitmask |= 0x40;
			}
		}
		return bitmask;
	}

	public virtual bool canPathThrough()
	{
		return true;
	}

	public virtual float getMinWalkRange()
	{
		return 0.2f;
	}

	public virtual float getMaxWalkRange()
	{
		return 0.8f;
	}

	/// <summary>
	/// Clears this block's caches, refreshes the neighbours, asks ConnectivityMapper to remap and
	/// rebuilds decorators.
	/// </summary>
	public virtual void recalculateConnections()
	{
		onConnectivityChanged();
		informNeighboursAboutChange(removed: false);
		ConnectivityMapper.Instance.triggerRemapping();
		ExecuteOnceWhileLoading.add(base.gameObject, spawnDecorators);
	}

	/// <summary>
	/// Two passes: every neighbour first drops its caches, and only then is each one told of the
	/// change. A handler that reads another neighbour therefore sees fresh data.
	/// </summary>
	protected virtual void informNeighboursAboutChange(bool removed)
	{
		if (dontRegisterBlock)
		{
			return;
		}
		BlockNeighbour[] adjacentNeighbours = getAdjacent();
		foreach (BlockNeighbour blockNeighbour in adjacentNeighbours)
		{
			blockNeighbour.block.onConnectivityChanged();
		}
		adjacentNeighbours = getAdjacent();
		foreach (BlockNeighbour adjacentNeighbour in adjacentNeighbours)
		{
			adjacentNeighbour.block.onNeighbouringBlockChanged(this, removed);
		}
		// Doors are refreshed through onConnectivityChanged in both cases; on removal this extra
		// refresh is skipped.
		if (!removed)
		{
			updateDoors();
		}
	}

	/// <summary>
	/// Clears all three neighbour caches together so none outlives the others.
	/// </summary>
	protected virtual void onConnectivityChanged()
	{
		connectedSidesBitmaskCached = false;
		connected = null;
		adjacent = null;
		updateDoors();
	}

	/// <summary>
	/// A neighbour change only needs the visuals rebuilt, because the caches were already cleared
	/// by onConnectivityChanged.
	/// </summary>
	public virtual void onNeighbouringBlockChanged(Block changedBlock, bool removed)
	{
		ExecuteOnceWhileLoading.add(base.gameObject, spawnDecorators);
	}

	public virtual void onNeighbouringBlockStyleChanged()
	{
	}

	public virtual bool enforceGuestYPosition()
	{
		return true;
	}

	/// <summary>
	/// The base price is multiplied by the terrain's extra-cost factor at the block's position;
	/// without terrain the factor is 1.
	/// </summary>
	public override float getRealPrice()
	{
		float multiplier = 1f;
		LandPatch terrain = GameController.Instance.park.getTerrain(base.transform.position);
		if (terrain != null)
		{
			multiplier = terrain.calculateExtraBuildingCostsMultiplier(base.transform.position);
		}
		return base.getRealPrice() * multiplier;
	}

	public override BuildableObject.CanBuild canBuild()
	{
		LandPatch terrain = GameController.Instance.park.getTerrain(tilePosition.x, tilePosition.z);
		// Refuses when the tile height above the highest ground point exceeds the park limit. For
		// example, y 12 over ground at 2 with a limit of 8 gives 10, which is refused.
		if (terrain != null && (float)tilePosition.y - terrain.getHighestHeight() > gameController.park.settings.globalHeightRestriction)
		{
			return new BuildableObject.CanBuild
			{
				result = false,
				message = I18N.GetString("It is not allowed to build this high.")
			};
		}
		return base.canBuild();
	}

	/// <summary>
	/// Each Door standing on this tile searches for its blocks again. Previews skip this.
	/// </summary>
	private void updateDoors()
	{
		if (!isPreview)
		{
			List<Wall> walls = gameController.park.walls.getWalls(tilePosition.x, tilePosition.z);
			for (int i = 0; i < walls.Count; i++)
			{
				if (walls[i] is Door)
				{
					(walls[i] as Door).findBlocks();
				}
			}
		}
	}

	/// <summary>
	/// Opens every registered door for the person crossing from fromBlock to this block.
	/// </summary>
	public void notifyDoors(Block fromBlock, Person person)
	{
		foreach (Door door in doors)
		{
			door.triggerOpen(fromBlock, this, person);
		}
	}

	public virtual void registerDoor(Door door)
	{
		if (doors == null)
		{
			doors = new List<Door>();
		}
		doors.Add(door);
		hasDoors = true;
	}

	public void unregisterDoor(Door door)
	{
		// hasDoors is recomputed only when the door was actually in the list.
		if (doors.Remove(door))
		{
			hasDoors = doors.Count > 0;
		}
	}

	/// <summary>
	/// Tile and center coordinates are derived again from the transform restored by base
	/// deserialization.
	/// </summary>
	public override void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.deserialize(context, values);
		updatePositionData();
	}

	public override string ToString()
	{
		return getReferenceName() + "(ObjectID " + objectID + ") at " + tilePosition;
	}

	/// <summary>
	/// Lists adjacent and connected neighbours with their sides, both connectivity IDs, and every
	/// wall on the tile that might block at the tile's floor height.
	/// </summary>
	public virtual string getDebugInfo()
	{
		string debugInfo = "Adjacent:";
		foreach (BlockNeighbour blockNeighbour in getAdjacent())
		{
			debugInfo = debugInfo + "\n - " + blockNeighbour.block?.ToString() + " (" + blockNeighbour.side + ")";
		}
		debugInfo += "\nConnected:";
		foreach (BlockNeighbour connectedNeighbour in getConnected())
		{
			debugInfo = debugInfo + "\n - " + connectedNeighbour.block?.ToString() + " (" + connectedNeighbour.side + ")";
		}
		debugInfo = debugInfo + "\nConnectivity ID (Guests): " + connectivityIDGuests;
		debugInfo = debugInfo + "\nConnectivity ID (Staff): " + connectivityIDStaff;
		List<Wall> walls = gameController.park.walls.getWalls(tilePosition.x, tilePosition.z);
		for (int j = 0; j < walls.Count; j++)
		{
			Wall wall = walls[j];
			if (wall.mightBlockAtHeight(tilePosition.y))
			{
				debugInfo = debugInfo + "\nWall: " + wall.transform.position + ", Side: " + wall.getBuiltOnSide();
			}
		}
		return debugInfo;
	}
}
