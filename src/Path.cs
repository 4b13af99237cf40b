/*
 * Models one park path tile. It resolves a path style and builds the tile mesh, platform, supports
 * and handrails from the connection bitmask, where side i maps to bit 1<<i. It holds up to four
 * side attachments whose kinds are cached in flags, so visitor and staff queries don't have to
 * scan by type. It tracks trash and vandalism as a dirt total, and it listens to four
 * visibility-grid cells above the tile to keep a decoration score that is reported only while the
 * path has no dirt. Initialize registers the path with the connectivity, solid-cover and
 * visibility systems, and onKill undoes those registrations and kills its trash and attachments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Path : ConnectedBlock, ITileSolidCoverChange, IVisibilityTrackingObject
{
	/// <summary>
	/// When false, spawnHandrails still destroys the existing rails but spawns none.
	/// </summary>
	[NonSerialized]
	public bool canHaveHandrails = true;

	/// <summary>
	/// Resolved to a PathStyle through getPathStyleContainer in Initialize, changePathStyle and
	/// deserialize.
	/// </summary>
	[NonSerialized]
	[Serialized]
	public string pathStyleID;

	/// <summary>
	/// Same value as the literal tile local Y in spawnCorrectTile, which lifts the tile slightly
	/// above the platform surface.
	/// </summary>
	public const float pathTileZFightOffsetY = 0.004f;

	protected MeshFilter tileMeshFilter;

	/// <summary>
	/// Counts the Vomit entries in dirt so steppedIntoVomit can return early when there are none;
	/// it is reset to 0 whenever dirt empties.
	/// </summary>
	private int vomitCount;

	/// <summary>
	/// Sum of disgustFactor over the trash in dirt. removeTrash forces it back to exactly 0 when
	/// dirt empties, so float add/subtract residue can't keep dirtCount non-zero.
	/// </summary>
	private float trashCount;

	/// <summary>
	/// Keyed by objectID, so iteration runs in ascending ID order. The list is created lazily by
	/// the first addTrash and is null until then.
	/// </summary>
	private SortedList<uint, Trash> dirt;

	/// <summary>
	/// Live Values view of dirt, returned by getTrash. It is null until the first trash arrives.
	/// </summary>
	private IList<Trash> dirtReadOnly;

	protected PathStyle pathStyle;

	protected List<GameObject> handrails;

	/// <summary>
	/// Indexed by side 0..3; a null entry means that side is empty.
	/// </summary>
	protected PathAttachment[] attachments = new PathAttachment[4];

	/// <summary>
	/// Distance from the tile centre used by addAttachment and the attachment position getters (as
	/// literal 0.34f).
	/// </summary>
	protected const float attachmentDistance = 0.34f;

	/// <summary>
	/// Distance from the tile centre used by spawnHandrailAt (as literal 0.485f).
	/// </summary>
	protected const float handrailDistance = 0.485f;

	/// <summary>
	/// Number of non-null attachments, recomputed by onAttachmentsChanged.
	/// </summary>
	protected int attachmentsCount;

	/// <summary>
	/// This flag and the three below are rebuilt from scratch in onAttachmentsChanged and gate the
	/// fast early-outs of the attachment queries.
	/// </summary>
	private bool __hasSeatings;

	private bool __hasTrashBins;

	private bool __hasSigns;

	private bool __hasPhotoSpots;

	/// <summary>
	/// Last score read from the visibility grid for cellPositions. It is excluded from blueprints.
	/// </summary>
	[Serialized]
	[NonSerialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private float decoResultScore;

	/// <summary>
	/// Cached result of updateSolidCover, refreshed at fixed start and on solid-cover change
	/// notifications.
	/// </summary>
	private bool hasSolidCover;

	/// <summary>
	/// Four sample points above the tile for the deco score. They stay null for previews and for
	/// paths where requiresDecoScore is false.
	/// </summary>
	private Vector3[] cellPositions;

	/// <summary>
	/// A side of a specific path where an attachment may be placed; side uses the same 0..3
	/// indexing as attachments.
	/// </summary>
	public struct PathAttachmentPoint
	{
		public Path path;

		public int side;
	}

	public MeshRenderer tileMeshRenderer { get; private set; }

	/// <summary>
	/// Recomputed by updatedVandalizedObjectsCount from the attachments array.
	/// </summary>
	public int vandalizedObjectsCount { get; private set; }

	/// <summary>
	/// Example: trash with disgust factors 1.0 and 0.5 plus two vandalized attachments gives 3.5.
	/// </summary>
	public float dirtCount => trashCount + (float)vandalizedObjectsCount;

	/// <summary>
	/// Any dirt at all, even one vandalized bench, makes this -1; otherwise it returns the last
	/// grid score.
	/// </summary>
	public float decoScore
	{
		get
		{
			if (dirtCount != 0f)
			{
				return -1f;
			}
			return decoResultScore;
		}
	}

	public CustomColors customColors { get; protected set; }

	/// <summary>
	/// Subclasses returning false skip listener registration, though cellPositions is still
	/// computed.
	/// </summary>
	protected virtual bool calculateDecoScore => true;

	GameObject ITileSolidCoverChange.gameObject => base.gameObject;

	/// <summary>
	/// Deserialized paths skip the style lookup here because deserialize already resolved pathStyle
	/// and colors. Everything after base.Initialize is skipped for previews, which are never
	/// registered and so need no undoing in onKill.
	/// </summary>
	public override void Initialize()
	{
		if (!base.isDeserialized)
		{
			pathStyle = getPathStyleContainer().getPathStyle(pathStyleID);
			setupCustomColors();
		}
		base.Initialize();
		if (!base.isPreview)
		{
			ConnectivityMapper.Instance.triggerRemapping();
			gameController.park.tileSolidCoverChangeRegistry.addObject(this, tilePosition.x, tilePosition.z);
			if (requiresDecoScore())
			{
				// One sample per quarter of the tile, at the four (0.25/0.75, 0.25/0.75) offsets.
				cellPositions = new Vector3[4]
				{
					(Vector3)tilePosition + new Vector3(0.25f, 0.75f, 0.25f),
					(Vector3)tilePosition + new Vector3(0.25f, 0.75f, 0.75f),
					(Vector3)tilePosition + new Vector3(0.75f, 0.75f, 0.25f),
					(Vector3)tilePosition + new Vector3(0.75f, 0.75f, 0.75f)
				};
				for (int i = 0; i < cellPositions.Length; i++)
				{
					// Each sample's Y is rebuilt from the path's top surface at that point, so on
					// ramps the four cells follow the slope instead of all sitting at the tile
					// base height.
					cellPositions[i].y = MathUtility.floorToNearest(getTopSideY(cellPositions[i]) + 0.75f, 0.5f) + 0.25f;
				}
				addDecoScoreListeners();
			}
		}
	}

	/// <summary>
	/// Solid cover is computed once here; after that it changes only through
	/// onTileSolidCoverChanged from the registry added in Initialize.
	/// </summary>
	public override void eventFixedStart()
	{
		base.eventFixedStart();
		if (!base.isPreview)
		{
			updateSolidCover();
		}
	}

	/// <summary>
	/// Only paths belonging to the park track a deco score.
	/// </summary>
	protected virtual bool requiresDecoScore()
	{
		return belongsToPark();
	}

	/// <summary>
	/// A change in any one of the four cells triggers a rescore over all four.
	/// </summary>
	private void addDecoScoreListeners()
	{
		if (!calculateDecoScore)
		{
			return;
		}
		for (int i = 0; i < cellPositions.Length; i++)
		{
			GameController.Instance.park.visibilityGrid.addScoreChangedListener(new VisibilityGridCell(cellPositions[i]), this, onDecoScoreChanged);
		}
	}

	private void removeDecoScoreListeners()
	{
		// cellPositions is null for paths that never registered listeners, and onKill calls this
		// for them too.
		if (!calculateDecoScore || cellPositions == null)
		{
			return;
		}
		for (int i = 0; i < cellPositions.Length; i++)
		{
			GameController.Instance.park.visibilityGrid.removeScoreChangedListener(new VisibilityGridCell(cellPositions[i]), this, onDecoScoreChanged);
		}
	}

	/// <summary>
	/// The changed cell is ignored; the score is always recomputed over all four positions.
	/// </summary>
	private void onDecoScoreChanged(VisibilityGridCell cell)
	{
		decoResultScore = GameController.Instance.park.visibilityGrid.getScore(cellPositions);
	}

	/// <summary>
	/// Adds whatever each attached object reports, so attachments travel with the path.
	/// </summary>
	public override void retrieveObjectsBelongingToThis(List<SerializedMonoBehaviour> objectsBelongingToThis)
	{
		base.retrieveObjectsBelongingToThis(objectsBelongingToThis);
		for (int i = 0; i < attachments.Length; i++)
		{
			if (attachments[i] != null)
			{
				attachments[i].retrieveObjectsBelongingToThis(objectsBelongingToThis);
			}
		}
	}

	public override LandPatch getRegisteredAtLandPatch()
	{
		return GameController.Instance.park.getTerrain(centerPosition);
	}

	/// <summary>
	/// Sloped paths get a convex MeshCollider shaped like the tile mesh, or like the platform mesh
	/// when there is no tile; flat paths keep their existing collider.
	/// </summary>
	protected override void spawnDecorators()
	{
		spawnPlatformAndSupports();
		spawnCorrectTile();
		if (!(slopeHeight > 0f))
		{
			return;
		}
		MeshCollider meshCollider = base.gameObject.GetComponent<MeshCollider>();
		// The old collider is replaced only once; later rebuilds reuse the MeshCollider and just
		// swap its mesh.
		if (meshCollider == null)
		{
			UnityEngine.Object.Destroy(base.gameObject.GetComponent<Collider>());
			meshCollider = base.gameObject.AddComponent<MeshCollider>();
			meshCollider.convex = true;
		}
		if (tile != null)
		{
			meshCollider.sharedMesh = tile.GetComponentInChildren<MeshFilter>().sharedMesh;
		}
		else if (platform != null)
		{
			meshCollider.sharedMesh = platform.GetComponentInChildren<MeshFilter>().sharedMesh;
		}
	}

	/// <summary>
	/// Handrails depend on the same connections as the platform, so they are rebuilt alongside it.
	/// </summary>
	protected override void spawnPlatformAndSupports()
	{
		base.spawnPlatformAndSupports();
		spawnHandrails();
		if (!base.isPreview)
		{
			RuntimeBatcher.Instance.addToBatchQueue(base.gameObject);
		}
	}

	/// <summary>
	/// Ramps use the style's ramp pillar instead of the base support.
	/// </summary>
	protected override GameObject getSupportPrefab()
	{
		if (slopeHeight <= 0f)
		{
			return base.getSupportPrefab();
		}
		return getPlatformTileMapper().supportPillarRampGO;
	}

	/// <summary>
	/// For styles that don't put tiles on platforms, spawnCorrectTile's choice depends on whether a
	/// platform exists, so the whole decorator set is queued for rebuilding instead of taking the
	/// base handling.
	/// </summary>
	public override void onTerraformed()
	{
		if (!pathStyle.spawnTilesOnPlatforms)
		{
			ExecuteOnceWhileLoading.add(base.gameObject, spawnDecorators);
		}
		else
		{
			base.onTerraformed();
		}
	}

	/// <summary>
	/// Returns true when the style defines custom colors. The component is added only once; if it
	/// already exists it keeps its current colors. On false it leaves any existing component alone,
	/// and the caller decides what to do with it.
	/// </summary>
	protected bool setupCustomColors()
	{
		if (pathStyle.customColors != null && pathStyle.customColors.Length != 0)
		{
			if (customColors == null)
			{
				customColors = base.gameObject.AddComponent<CustomColors>();
				customColors.setColors(pathStyle.customColors, false);
				customColors.OnColorsChanged += onCustomColorsChanged;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Connected blocks are told so they can refresh visuals that depend on this path's look.
	/// </summary>
	protected virtual void onCustomColorsChanged()
	{
		foreach (BlockNeighbour item in getConnected())
		{
			item.block.onNeighbouringBlockStyleChanged();
		}
	}

	/// <summary>
	/// The order matters: the style and colors must be set before spawnDecorators rebuilds the tile
	/// with the new material, and neighbours are notified last so they see the final style.
	/// </summary>
	public void changePathStyle(string pathStyleID)
	{
		this.pathStyleID = pathStyleID;
		pathStyle = getPathStyleContainer().getPathStyle(pathStyleID);
		if (!setupCustomColors() && customColors != null)
		{
			UnityEngine.Object.Destroy(customColors);
		}
		spawnDecorators();
		foreach (BlockNeighbour item in getConnected())
		{
			item.block.onNeighbouringBlockStyleChanged();
		}
	}

	/// <summary>
	/// No-op when the current style has no custom colors.
	/// </summary>
	public void setColors(Color[] colors)
	{
		if (customColors != null)
		{
			customColors.setColors(colors, false);
		}
	}

	protected override void onConnectivityChanged()
	{
		base.onConnectivityChanged();
		if (!base.isPreview)
		{
			// New connections may now cover sides holding attachments that can't sit across paths.
			destructInvalidAttachments();
		}
	}

	/// <summary>
	/// Flat paths need underground view only when all four top corners lie below the matching
	/// terrain corner heights. For example, a top at 1.0 against terrain h of 1.5 at every corner
	/// gives true, while one corner at 0.5 gives false. If there is no terrain, the result is
	/// false.
	/// </summary>
	public override bool needsUndergroundViewEnabled()
	{
		if (slopeHeight > 0f)
		{
			return base.needsUndergroundViewEnabled();
		}
		bool result = false;
		LandPatch terrain = gameController.park.getTerrain(centerPosition);
		if (terrain == null)
		{
			return result;
		}
		float corner0Y = base.transform.position.y + getLocalTopSideY(Vector3.zero);
		float corner1Y = base.transform.position.y + getLocalTopSideY(Vector3.right);
		float corner2Y = base.transform.position.y + getLocalTopSideY(Vector3.right + Vector3.forward);
		float corner3Y = base.transform.position.y + getLocalTopSideY(Vector3.forward);
		return corner0Y < terrain.h[0] && corner1Y < terrain.h[1] && corner2Y < terrain.h[2] && corner3Y < terrain.h[3];
	}

	public void onTileSolidCoverChanged()
	{
		updateSolidCover();
	}

	private void updateSolidCover()
	{
		// The probe starts at the tile raised by slopeHeight. getDebugInfo uses different probe
		// arguments, so its printed value can differ from this cached one.
		hasSolidCover = gameController.park.hasSolidCover((Vector3)(tilePosition + new TileVector3(0, slopeHeight, 0)), 5, 0.5f);
	}

	/// <summary>
	/// A path counts as covered if the base says so or if solid cover sits above it.
	/// </summary>
	public override bool isDirectlyCovered()
	{
		if (!base.isDirectlyCovered())
		{
			return hasSolidCover;
		}
		return true;
	}

	internal bool getHasSolidCover()
	{
		return hasSolidCover;
	}

	/// <summary>
	/// Returns the unreserved trash with the lowest objectID, or null if every item is reserved.
	/// </summary>
	public Trash getTrashForCleaning()
	{
		foreach (Trash value in dirt.Values)
		{
			if (!value.reservedForCleaning)
			{
				return value;
			}
		}
		return null;
	}

	/// <summary>
	/// 0.0225 is 0.15 squared, so this matches vomit within 0.15 units in 3D.
	/// </summary>
	public bool steppedIntoVomit(Vector3 position)
	{
		if (vomitCount <= 0 || dirt == null)
		{
			return false;
		}
		foreach (Trash value in dirt.Values)
		{
			if (value is Vomit && (value.cachedTransform.position - position).sqrMagnitude < 0.0225f)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A second add of the same objectID is ignored, so vomitCount and trashCount never count an
	/// item twice.
	/// </summary>
	public void addTrash(Trash trash)
	{
		if (dirt == null)
		{
			dirt = new SortedList<uint, Trash>();
			dirtReadOnly = dirt.Values;
		}
		else if (dirt.ContainsKey(trash.objectID))
		{
			return;
		}
		if (trash is Vomit)
		{
			vomitCount++;
		}
		if (Global.MULTIPLAYER_STORE_STACKTRACES && Global.MULTIPLAYER_STORE_STACKTRACES_PEOPLE_STATS)
		{
			_ = Global.MULTIPLAYER_STORE_STACKTRACES_PEOPLE_CLEANLINESS;
		}
		dirt.Add(trash.objectID, trash);
		trashCount += trash.disgustFactor;
	}

	/// <summary>
	/// Returns false for null, for unknown trash, or when no trash was ever added. The cleaned
	/// event fires only on an actual removal.
	/// </summary>
	public bool removeTrash(Trash trash)
	{
		if (trash != null && dirt != null && dirt.Remove(trash.objectID))
		{
			if (trash is Vomit)
			{
				vomitCount--;
			}
			EventManager.Instance.RaiseOnTrashCleaned(trash);
			trashCount -= trash.disgustFactor;
			if (!isDirty())
			{
				trashCount = 0f;
				vomitCount = 0;
			}
			if (Global.MULTIPLAYER_STORE_STACKTRACES && Global.MULTIPLAYER_STORE_STACKTRACES_PEOPLE_STATS)
			{
				_ = Global.MULTIPLAYER_STORE_STACKTRACES_PEOPLE_CLEANLINESS;
			}
			return true;
		}
		return false;
	}

	public bool isDirty()
	{
		if (dirt != null)
		{
			return dirt.Count > 0;
		}
		return false;
	}

	/// <summary>
	/// Returns null before any trash exists. Otherwise the view is live and reflects later
	/// additions and removals.
	/// </summary>
	public IList<Trash> getTrash()
	{
		return dirtReadOnly;
	}

	/// <summary>
	/// The despawn sound plays only for serialized paths with a resolved style. Registry removal is
	/// skipped when Initialize never ran, because the object was never added.
	/// </summary>
	protected override void onKill()
	{
		if (!base.dontSerialize && pathStyle != null)
		{
			pathStyle.despawnSoundEvent.play2D(-1f);
		}
		base.onKill();
		if (!base.isPreview)
		{
			ConnectivityMapper.Instance.triggerRemapping();
			removeDecoScoreListeners();
			if (base.hasBeenInitialized)
			{
				gameController.park.tileSolidCoverChangeRegistry.removeObject(this, tilePosition.x, tilePosition.z);
			}
		}
		if (dirt != null)
		{
			foreach (Trash value in dirt.Values)
			{
				value.Kill();
			}
		}
		// Attachments die with their path.
		foreach (PathAttachment pathAttachment in attachments)
		{
			if (pathAttachment != null)
			{
				pathAttachment.Kill();
			}
		}
	}

	/// <summary>
	/// Virtual so subclasses can supply a different style set; deserialize also uses it to map old
	/// style indices.
	/// </summary>
	public virtual PathStyleContainer getPathStyleContainer()
	{
		return ScriptableSingleton<AssetManager>.Instance.pathStyles;
	}

	public override void animateSpawn(int i, int length)
	{
		StartCoroutine(spawnAnimation(i, length));
	}

	/// <summary>
	/// Each tile starts after i * 0.04 s of real time (for example, i = 9 waits 0.36 s), so time
	/// scale does not affect it. Parts start at zero scale, the tile drops in from 0.2 above, and
	/// the platform rises from 1 below. Progress grows by 15 * unscaledDeltaTime, so the motion
	/// lasts about 1/15 s. Scale reaches 1 once progress hits 0.5, because Lerp clamps t = progress
	/// * 2.
	/// </summary>
	private IEnumerator spawnAnimation(int i, int length)
	{
		float delay = (float)i * 0.04f;
		Vector3 currentScale = Vector3.zero;
		if (tile != null)
		{
			tile.transform.localScale = currentScale;
		}
		if (platform != null)
		{
			platform.transform.localScale = currentScale;
		}
		if (handrails != null)
		{
			foreach (GameObject handrail in handrails)
			{
				handrail.transform.localScale = currentScale;
			}
		}
		if (supports != null)
		{
			foreach (Support support in supports)
			{
				support.animateSpawn(delay);
			}
		}
		yield return new WaitForSecondsRealtime(delay);
		Vector3 tilePos = Vector3.zero;
		if (tile != null)
		{
			tilePos = tile.transform.position;
		}
		Vector3 platformPos = Vector3.zero;
		float platformTargetY = 0f;
		if (platform != null)
		{
			platformPos = platform.transform.position;
			platformTargetY = platformPos.y;
			platformPos.y -= 1f;
			platform.transform.position = platformPos;
		}
		float tileTargetY = tilePos.y;
		tilePos.y += 0.2f;
		float progress = 0f;
		while (progress < 1f)
		{
			progress = Mathf.Clamp01(progress + Time.unscaledDeltaTime * 15f);
			currentScale = Vector3.Lerp(currentScale, Vector3.one, progress * 2f);
			if (tile != null)
			{
				tilePos.y = Mathf.Lerp(tilePos.y, tileTargetY, progress);
				tile.transform.position = tilePos;
				tile.transform.localScale = currentScale;
			}
			if (platform != null)
			{
				platform.transform.localScale = currentScale;
				platformPos.y = Mathf.Lerp(platformPos.y, platformTargetY, progress);
				platform.transform.position = platformPos;
			}
			if (handrails != null)
			{
				foreach (GameObject handrail in handrails)
				{
					handrail.transform.localScale = currentScale;
				}
			}
			yield return null;
		}
		ShockwaveController.Instance.addShockwave(base.transform.position, 0.15f, true);
		UnityEngine.Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.plopParticlesGO).transform.position = base.transform.position;
		// The last tile of a batch plays the closing sound. Other tiles play the tunnel sound or
		// the style's spawn sound.
		if (i == length - 1)
		{
			pathStyle.spawnLastSound.play2D(-1f);
		}
		else if (tunnel != null)
		{
			ScriptableSingleton<SoundAssetManager>.Instance.buildPathTunnel.play2D(-1f);
		}
		else
		{
			pathStyle.spawnSound.play2D(-1f);
		}
	}

	/// <summary>
	/// Signs are checked only on the side facing fromBlock, and an unconnected fromBlock is
	/// refused. Guests are any non-employees; each staff flag excludes only its own staff type.
	/// </summary>
	public override bool canBeSteppedOn(Block fromBlock, IPathfindingAgent byPerson)
	{
		if (__hasSigns)
		{
			int connectedSide = getConnectedSide(fromBlock);
			if (connectedSide < 0)
			{
				return false;
			}
			PathTextSign pathTextSign = attachments[connectedSide] as PathTextSign;
			if (pathTextSign != null && ((pathTextSign.isNoEntryForGuests && !byPerson.isEmployee()) || (pathTextSign.isNoEntryForJanitors && byPerson is Janitor) || (pathTextSign.isNoEntryForHaulers && byPerson is Handyman) || (pathTextSign.isNoEntryForMechanics && byPerson is Mechanic) || (pathTextSign.isNoEntryForSecurity && byPerson is Security) || (pathTextSign.isNoEntryForEntertainers && byPerson is Entertainer)))
			{
				return false;
			}
		}
		return base.canBeSteppedOn(fromBlock, byPerson);
	}

	/// <summary>
	/// Paths can't be selected while paths are hidden.
	/// </summary>
	public override bool canBeSelected()
	{
		if (base.canBeSelected())
		{
			return !gameController.park.hidePathsEnabled;
		}
		return false;
	}

	/// <summary>
	/// Offers sides with no connection bit, or all four when the attachment can sit across paths.
	/// Slopes offer none unless canBuildOnSlopes is set. For example, a straight path with bitmask
	/// 5 (sides 0 and 2) offers sides 1 and 3.
	/// </summary>
	public virtual List<PathAttachmentPoint> getAttachmentPoints(PathAttachment forPathAttachment)
	{
		List<PathAttachmentPoint> attachmentPoints = new List<PathAttachmentPoint>();
		if (slopeHeight > 0f && !forPathAttachment.canBuildOnSlopes)
		{
			return attachmentPoints;
		}
		int tileBitmask = getTileMappingBitmask();
		if ((tileBitmask & 1) <= 0 || forPathAttachment.canBuildAcrossPaths)
		{
			attachmentPoints.Add(new PathAttachmentPoint
			{
				path = this,
				side = 0
			});
		}
		if ((tileBitmask & 2) <= 0 || forPathAttachment.canBuildAcrossPaths)
		{
			attachmentPoints.Add(new PathAttachmentPoint
			{
				path = this,
				side = 1
			});
		}
		if ((tileBitmask & 4) <= 0 || forPathAttachment.canBuildAcrossPaths)
		{
			attachmentPoints.Add(new PathAttachmentPoint
			{
				path = this,
				side = 2
			});
		}
		if ((tileBitmask & 8) <= 0 || forPathAttachment.canBuildAcrossPaths)
		{
			attachmentPoints.Add(new PathAttachmentPoint
			{
				path = this,
				side = 3
			});
		}
		return attachmentPoints;
	}

	/// <summary>
	/// With seats or bins present, each horizontal axis of the target is clamped to ±0.16 from the
	/// centre, which keeps walkers inside the attachment ring at 0.34. For example, an x offset of
	/// 0.3 moves back by 0.14.
	/// </summary>
	public override Vector3 makeValidWalkToPosition(Vector3 walkFrom, Vector3 walkTo)
	{
		if (__hasSeatings || __hasTrashBins)
		{
			float maxOffset = 0.16f;
			Vector3 offset = walkTo - centerPosition;
			if (offset.x < 0f - maxOffset)
			{
				walkTo.x += (0f - maxOffset) - offset.x;
			}
			else if (offset.x > maxOffset)
			{
				walkTo.x += maxOffset - offset.x;
			}
			if (offset.z < 0f - maxOffset)
			{
				walkTo.z += (0f - maxOffset) - offset.z;
			}
			else if (offset.z > maxOffset)
			{
				walkTo.z += maxOffset - offset.z;
			}
		}
		return base.makeValidWalkToPosition(walkFrom, walkTo);
	}

	/// <summary>
	/// Styles that don't put tiles on platforms drop the tile whenever a platform exists. Otherwise
	/// the tile object is created once and reused; its mesh is a full ramp above slope 0.5, a half
	/// ramp for slopes up to 0.5, or looked up by bitmask when the tile is flat.
	/// </summary>
	protected virtual void spawnCorrectTile()
	{
		if (!pathStyle.spawnTilesOnPlatforms && platform != null)
		{
			if (tile != null)
			{
				DestroyPart(tile.gameObject);
				tile = null;
			}
		}
		else
		{
			bool tileExisted = true;
			if (tile == null)
			{
				tile = new GameObject("Tile");
				tileMeshRenderer = tile.AddComponent<MeshRenderer>();
				tileMeshFilter = tile.AddComponent<MeshFilter>();
				tile.SetLayerRecursively(LayerMasks.ID_PATHS, -1);
				tile.transform.parent = base.transform;
				tileExisted = false;
			}
			int tileBitmask = getTileMappingBitmask();
			// Preview bits make the tile show connections to neighbours that are still being
			// placed.
			tileBitmask |= previewConnectedTileMappingBitmask;
			GameObject tilePrefab;
			if (slopeHeight > 0.5f)
			{
				tilePrefab = getTileMapper().tileRamp;
			}
			else if (slopeHeight > 0f)
			{
				tilePrefab = getTileMapper().tileRampHalf;
			}
			else
			{
				tilePrefab = getTileMapper().getTileFor(tileBitmask);
			}
			tileMeshFilter.sharedMesh = tilePrefab.GetComponent<MeshFilter>().sharedMesh;
			MeshRenderer prefabRenderer = tilePrefab.GetComponent<MeshRenderer>();
			tileMeshRenderer.shadowCastingMode = prefabRenderer.shadowCastingMode;
			// The prefab's material list is copied first; the next sharedMaterial assignment then
			// replaces it with the style material.
			tileMeshRenderer.sharedMaterials = prefabRenderer.sharedMaterials;
			tile.transform.localPosition = new Vector3(0f, 0.004f, 0f);
			if (slopeHeight > 0f)
			{
				tile.transform.localRotation = Quaternion.identity;
			}
			else
			{
				tile.transform.forward = getTileMapper().getTileForwardFor(tileBitmask);
			}
			tileMeshRenderer.sharedMaterial = pathStyle.material;
			// Mouse colliders and batching are set up only for real tiles that aren't showing
			// preview connections.
			if (!base.isPreview && previewConnectedTileMappingBitmask == 0)
			{
				MouseCollisions.Instance.addColliders(this);
				if (tunnel != null)
				{
					MouseCollisions.Instance.removeColliders(this, tunnel);
				}
				RuntimeBatcher.Instance.addToBatchQueue(base.gameObject);
			}
			// tileExisted is true only when the tile already existed. A reused tile needs its material
			// replacements reapplied after its materials were swapped above.
			if (tileExisted)
			{
				MaterialReplacementManager materialReplacementManager = tile.GetComponent<MaterialReplacementManager>();
				if (materialReplacementManager != null)
				{
					materialReplacementManager.reapplyWithChangedOriginalMaterials();
				}
			}
		}
		// Colors follow the tile, or target nothing when the tile was dropped.
		if (customColors != null)
		{
			if (tile != null)
			{
				customColors.applyToTransform = tile.transform;
			}
			else
			{
				customColors.applyToTransform = null;
			}
			customColors.apply();
		}
	}

	protected virtual PathTileMapper getTileMapper()
	{
		return ScriptableSingleton<AssetManager>.Instance.pathTileMapper;
	}

	/// <summary>
	/// Falls back to the base mapper until a style is resolved.
	/// </summary>
	protected override PathTileMapper getPlatformTileMapper()
	{
		if (pathStyle == null)
		{
			return base.getPlatformTileMapper();
		}
		return pathStyle.platformTileMapper;
	}

	/// <summary>
	/// Ramps use the half or full ramp prefab. If that prefab is null, no platform is created.
	/// </summary>
	protected override void instantiatePlatform(int connectedSides)
	{
		if (slopeHeight > 0f)
		{
			GameObject platformPrefab = getPlatformTileMapper().tileRampHalf;
			if (slopeHeight > 0.5f)
			{
				platformPrefab = getPlatformTileMapper().tileRamp;
			}
			if (!(platformPrefab == null))
			{
				platform = UnityEngine.Object.Instantiate(platformPrefab, base.transform);
				platform.transform.localPosition = Vector3.zero;
				platform.transform.localRotation = Quaternion.identity;
			}
		}
		else
		{
			base.instantiatePlatform(connectedSides);
		}
	}

	protected override void instantiateTunnel(int connectedSides, PathTileMapper tileMapper)
	{
		if (slopeHeight > 0f)
		{
			GameObject tunnelPrefab = tileMapper.tileRampHalf;
			if (slopeHeight > 0.5f)
			{
				tunnelPrefab = tileMapper.tileRamp;
			}
			tunnel = UnityEngine.Object.Instantiate(tunnelPrefab, base.transform);
			tunnel.transform.localPosition = Vector3.zero;
			tunnel.transform.localRotation = Quaternion.identity;
		}
		else
		{
			base.instantiateTunnel(connectedSides, tileMapper);
		}
	}

	/// <summary>
	/// Runs one check per side: a newly connected side destructs its attachment unless it can sit
	/// across paths. The cached flags are rebuilt once at the end, and only if something was
	/// removed.
	/// </summary>
	private void destructInvalidAttachments()
	{
		bool removedAny = false;
		int tileBitmask = getTileMappingBitmask();
		if ((tileBitmask & 1) != 0 && attachments[0] != null && !attachments[0].canBuildAcrossPaths)
		{
			attachments[0].destruct();
			removedAny = true;
		}
		if ((tileBitmask & 2) != 0 && attachments[1] != null && !attachments[1].canBuildAcrossPaths)
		{
			attachments[1].destruct();
			removedAny = true;
		}
		if ((tileBitmask & 4) != 0 && attachments[2] != null && !attachments[2].canBuildAcrossPaths)
		{
			attachments[2].destruct();
			removedAny = true;
		}
		if ((tileBitmask & 8) != 0 && attachments[3] != null && !attachments[3].canBuildAcrossPaths)
		{
			attachments[3].destruct();
			removedAny = true;
		}
		if (removedAny)
		{
			onAttachmentsChanged();
		}
	}

	/// <summary>
	/// Old rails are always cleared first, so blueprints, tunnels and paths with canHaveHandrails
	/// off end up with none. New rails are then placed only on unconnected sides, including sides
	/// connected only to previews.
	/// </summary>
	protected void spawnHandrails()
	{
		if (handrails != null)
		{
			foreach (GameObject handrail in handrails)
			{
				DestroyPart(handrail);
			}
			handrails.Clear();
		}
		if (isBlueprint || !canHaveHandrails || tunnel != null)
		{
			return;
		}
		if (handrails == null)
		{
			handrails = new List<GameObject>();
		}
		int tileBitmask = getTileMappingBitmask() | previewConnectedTileMappingBitmask;
		if ((tileBitmask & 1) <= 0)
		{
			spawnHandrailAt(0, -1, 0);
		}
		if ((tileBitmask & 2) <= 0)
		{
			spawnHandrailAt(1, 0, 1);
		}
		if ((tileBitmask & 4) <= 0)
		{
			spawnHandrailAt(0, 1, 2);
		}
		if ((tileBitmask & 8) <= 0)
		{
			spawnHandrailAt(-1, 0, 3);
		}
	}

	/// <summary>
	/// Uses the neighbouring cell's terrain. A flat path needs a rail when that terrain's lowest
	/// point is below the path; a ramp also needs one when it is level. For example, a path at y 2
	/// beside terrain lowest at 2 gets a rail only when sloped. No terrain means no rail.
	/// </summary>
	protected virtual bool needsHandrailAt(int dx, int dz, int side)
	{
		LandPatch terrain = gameController.park.getTerrain(centerPosition, dx, 0, dz);
		if (terrain == null)
		{
			return false;
		}
		bool needsHandrail = ((!(slopeHeight > 0f)) ? (terrain.getLowestHeight() < tilePosition.y) : (terrain.getLowestHeight() <= tilePosition.y));
		if (needsHandrail && isHandrailReplacedByWall(side))
		{
			return false;
		}
		return needsHandrail;
	}

	/// <summary>
	/// A rail is dropped only for walls that opt in and might block at the side centre's height.
	/// </summary>
	protected bool isHandrailReplacedByWall(int side)
	{
		List<Wall> wallsForSide = gameController.park.walls.getWallsForSide(tilePosition.x, tilePosition.z, side);
		if (wallsForSide.Count > 0)
		{
			float y = getSideCenterPosition(side).y;
			foreach (Wall wall in wallsForSide)
			{
				if (wall.removeAdjacentHandrails && wall.mightBlockAtHeight(y))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// On ramps, sides running along the slope get a ramp rail. Sides parallel to the ramp's
	/// forward axis (|dot| &gt; 0.5) are its level ends, so they get the flat rail. A null prefab
	/// skips the side.
	/// </summary>
	protected virtual void spawnHandrailAt(int dx, int dz, int side)
	{
		if (!needsHandrailAt(dx, dz, side))
		{
			return;
		}
		GameObject handrailPrefab = null;
		if (slopeHeight > 0f)
		{
			handrailPrefab = pathStyle.handRailRampHalfGO;
			if (slopeHeight > 0.5f)
			{
				handrailPrefab = pathStyle.handRailRampGO;
			}
			Vector3 sideDirection = new Vector3(dx, 0f, dz);
			if (Mathf.Abs(Vector3.Dot(base.transform.forward, sideDirection)) > 0.5f)
			{
				handrailPrefab = pathStyle.handRailGO;
			}
		}
		else
		{
			handrailPrefab = pathStyle.handRailGO;
		}
		if (!(handrailPrefab == null))
		{
			GameObject handrail = UnityEngine.Object.Instantiate(handrailPrefab);
			setTopSidePosition(handrail, 0.485f, side);
			handrails.Add(handrail);
			if (slopeHeight > 0f)
			{
				handrail.transform.localRotation = Quaternion.identity;
			}
		}
	}

	/// <summary>
	/// The side is the first attachmentForwards entry within a dot of 0.8 of the attachment's
	/// effective facing, falling back to 0 when none match. Any attachment already on that side is
	/// destructed and replaced.
	/// </summary>
	public virtual void addAttachment(PathAttachment attachment)
	{
		int side = 0;
		for (int i = 0; i < Block.attachmentForwards.Length; i++)
		{
			if (Vector3.Dot(attachment.transform.forward * attachment.getFacingDirection(), Block.attachmentForwards[i]) > 0.8f)
			{
				side = i;
				break;
			}
		}
		setTopSidePosition(attachment.gameObject, 0.34f, side);
		attachment.transform.forward = getAttachmentForward(side) * attachment.getFacingDirection();
		attachment.onPositionedOnPath();
		if (attachments[side] != null)
		{
			attachments[side].destruct();
		}
		attachments[side] = attachment;
		onAttachmentsChanged();
	}

	/// <summary>
	/// side must be 0..3.
	/// </summary>
	public bool hasAttachmentOnSide(int side)
	{
		return attachments[side] != null;
	}

	/// <summary>
	/// Clears every slot that holds this attachment, then rebuilds the cached flags.
	/// </summary>
	public virtual void onAttachmentRemoved(PathAttachment attachment)
	{
		for (int i = 0; i < attachments.Length; i++)
		{
			if (attachments[i] == attachment)
			{
				attachments[i] = null;
			}
		}
		onAttachmentsChanged();
	}

	/// <summary>
	/// Rebuilding from scratch keeps the flags, the count and the vandalized count in step with the
	/// array after any add or remove.
	/// </summary>
	private void onAttachmentsChanged()
	{
		__hasSeatings = false;
		__hasTrashBins = false;
		__hasSigns = false;
		__hasPhotoSpots = false;
		attachmentsCount = 0;
		foreach (PathAttachment pathAttachment in attachments)
		{
			if (pathAttachment == null)
			{
				continue;
			}
			if (!__hasSeatings && pathAttachment is Seating)
			{
				__hasSeatings = true;
			}
			if (!__hasTrashBins && pathAttachment is TrashBin)
			{
				__hasTrashBins = true;
			}
			if (!__hasSigns && pathAttachment is PathTextSign)
			{
				__hasSigns = true;
			}
			if (!__hasPhotoSpots && pathAttachment is PhotoSpot)
			{
				__hasPhotoSpots = true;
			}
			attachmentsCount++;
		}
		updatedVandalizedObjectsCount();
	}

	public int getPathAttachmentsCount()
	{
		return attachmentsCount;
	}

	public PathAttachment[] getPathAttachments()
	{
		return attachments;
	}

	public bool canRestOn()
	{
		return __hasSeatings;
	}

	public bool hasTrashBins()
	{
		return __hasTrashBins;
	}

	public bool hasPhotoSpots()
	{
		return __hasPhotoSpots;
	}

	/// <summary>
	/// The search starts at a random side and wraps (start 2 checks 2, 3, 0, 1), which spreads use
	/// across seatings. When nothing is found, seating comes back null.
	/// </summary>
	public Seat getFreeSeat(out Seating seating)
	{
		int startSide = RandomGenerator.Instance().Range(0, 4);
		for (int i = 0; i < 4; i++)
		{
			PathAttachment pathAttachment = attachments[(startSide + i) % 4];
			if (pathAttachment != null && pathAttachment.canBeUsed() && pathAttachment is Seating)
			{
				Seat freeSeat = (pathAttachment as Seating).getFreeSeat();
				if (freeSeat != null)
				{
					seating = pathAttachment as Seating;
					return freeSeat;
				}
			}
		}
		seating = null;
		return null;
	}

	/// <summary>
	/// Same random-start scan as getFreeSeat, returning a usable bin that isn't full.
	/// </summary>
	public TrashBin getEmptyTrashBin()
	{
		if (!__hasTrashBins)
		{
			return null;
		}
		int startSide = RandomGenerator.Instance().Range(0, 4);
		for (int i = 0; i < 4; i++)
		{
			PathAttachment pathAttachment = attachments[(startSide + i) % 4];
			if (pathAttachment != null && pathAttachment.canBeUsed() && pathAttachment is TrashBin)
			{
				TrashBin trashBin = pathAttachment as TrashBin;
				if (!trashBin.isFull())
				{
					return trashBin;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Skips bins already reserved by another emptier.
	/// </summary>
	public TrashBin getTrashBinForEmptying()
	{
		if (!__hasTrashBins)
		{
			return null;
		}
		int startSide = RandomGenerator.Instance().Range(0, 4);
		for (int i = 0; i < 4; i++)
		{
			PathAttachment pathAttachment = attachments[(startSide + i) % 4];
			if (pathAttachment != null && pathAttachment.canBeUsed() && pathAttachment is TrashBin)
			{
				TrashBin trashBin = pathAttachment as TrashBin;
				if (!trashBin.reservedForEmptying && trashBin.requiresEmptying())
				{
					return trashBin;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the first usable photo spot in random-start order.
	/// </summary>
	public PhotoSpot getPhotoSpot()
	{
		if (!__hasPhotoSpots)
		{
			return null;
		}
		int startSide = RandomGenerator.Instance().Range(0, 4);
		for (int i = 0; i < 4; i++)
		{
			PathAttachment pathAttachment = attachments[(startSide + i) % 4];
			if (pathAttachment != null && pathAttachment.canBeUsed() && pathAttachment is PhotoSpot)
			{
				return pathAttachment as PhotoSpot;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns a vandalized attachment in random-start order, whether or not it is usable.
	/// </summary>
	public PathAttachment getVandalizedAttachment()
	{
		if (attachmentsCount <= 0)
		{
			return null;
		}
		int startSide = RandomGenerator.Instance().Range(0, 4);
		for (int i = 0; i < 4; i++)
		{
			PathAttachment pathAttachment = attachments[(startSide + i) % 4];
			if (pathAttachment != null && pathAttachment.hasBeenVandalized)
			{
				return pathAttachment;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns an attachment that can still be vandalized, in random-start order.
	/// </summary>
	public PathAttachment getAttachmentToVandalize()
	{
		if (attachmentsCount <= 0)
		{
			return null;
		}
		int startSide = RandomGenerator.Instance().Range(0, 4);
		for (int i = 0; i < 4; i++)
		{
			PathAttachment pathAttachment = attachments[(startSide + i) % 4];
			if (pathAttachment != null && pathAttachment.canBeVandalized())
			{
				return pathAttachment;
			}
		}
		return null;
	}

	/// <summary>
	/// Recounts from scratch; the result feeds dirtCount and therefore decoScore.
	/// </summary>
	public void updatedVandalizedObjectsCount()
	{
		vandalizedObjectsCount = 0;
		foreach (PathAttachment pathAttachment in attachments)
		{
			if (pathAttachment != null && pathAttachment.hasBeenVandalized)
			{
				vandalizedObjectsCount++;
			}
		}
	}

	public Vector3 getAttachmentLocalPosition(int side)
	{
		// This offset ignores the top surface height; the world variant below follows the top
		// side, which matters on ramps.
		return Block.attachmentDirections[side] * 0.34f;
	}

	public Vector3 getAttachmentWorldPosition(int side)
	{
		return getTopSideWorldPosition(0.34f, side);
	}

	public override string getDebugInfo()
	{
		string debugInfo = base.getDebugInfo();
		debugInfo = debugInfo + "\nTrash: " + trashCount;
		debugInfo = debugInfo + "\nVandalism: " + vandalizedObjectsCount;
		debugInfo = debugInfo + "\nDirt: " + dirtCount;
		if (dirt != null)
		{
			debugInfo = debugInfo + "\nDirt Objects: " + dirt.Count;
		}
		debugInfo = debugInfo + "\nPersons: " + PeopleOnBlock;
		debugInfo = debugInfo + "\nDeco score: " + decoResultScore;
		debugInfo = debugInfo + "\nHas solid cover: " + gameController.park.hasSolidCover((Vector3)(tilePosition + new TileVector3(0, slopeHeight, 0)), 15, 1f);
		return debugInfo;
	}

	/// <summary>
	/// Saves older than version 11 stored a numeric pathType; it is mapped to a style identifier
	/// only when it is in range, and otherwise pathStyleID keeps its deserialized value. Saves
	/// older than 13 listed attachment references, which are resolved after all objects exist and
	/// then reattached. Style and colors are resolved here because Initialize skips that step for
	/// deserialized paths.
	/// </summary>
	public override void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.deserialize(context, values);
		if (context.header.savegameVersion < 11)
		{
			int idx = (int)(long)values["pathType"];
			if (getPathStyleContainer().getPathStyles().Count > idx)
			{
				pathStyleID = getPathStyleContainer().getPathStyles()[idx].identifier;
			}
		}
		if (context.header.savegameVersion < 13 && values.ContainsKey("attachments"))
		{
			Deserializer.Instance.addAfterDeserializationHandler(delegate
			{
				foreach (object attachmentReference in (List<object>)values["attachments"])
				{
					if (attachmentReference != null)
					{
						PathAttachment pathAttachment = Deserializer.Instance.resolveReference<PathAttachment>((string)attachmentReference);
						if (pathAttachment != null)
						{
							pathAttachment.attachToPath(this);
						}
					}
				}
			});
		}
		pathStyle = getPathStyleContainer().getPathStyle(pathStyleID);
		setupCustomColors();
	}

	public override VoxelizeInstruction getVoxelizeInstruction()
	{
		// Marks the four quarter cells just below the tile as solid and opaque, which is separate
		// from the cells above it that are tracked for the deco score.
		return new VoxelizeInstruction
		{
			flags = VisibilityGridObjectTypeFlag.SOLID_OPAQUE,
			localToWorldMatrix = logicTransform.localToWorldMatrix,
			precalculated = new VisibilityGridCell[4]
			{
				new VisibilityGridCell((Vector3)tilePosition + new Vector3(0.25f, -0.25f, 0.25f)),
				new VisibilityGridCell((Vector3)tilePosition + new Vector3(0.25f, -0.25f, 0.75f)),
				new VisibilityGridCell((Vector3)tilePosition + new Vector3(0.75f, -0.25f, 0.25f)),
				new VisibilityGridCell((Vector3)tilePosition + new Vector3(0.75f, -0.25f, 0.75f))
			}
		};
	}

	public override VisualScoreInfo getVisualScore()
	{
		return new VisualScoreInfo(0f, "path", 1f);
	}

	/// <summary>
	/// Returns the deco sample points, which may be null.
	/// </summary>
	public IList<Vector3> getTrackerPositions()
	{
		return cellPositions;
	}
}
