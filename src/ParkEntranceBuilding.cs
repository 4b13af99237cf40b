/*
 * Builds and maintains a park entrance: it sits on the park border, spawns guest path tiles on
 * both sides, and keeps its signs showing the park's name. `Initialize` creates the tiles from the
 * subclass offsets, or reuses serialized ones, then registers the entrance with the park. `onKill`
 * later undoes that registration. `canBuild` checks that the footprint straddles the border with
 * the outside half facing away from the park. `deserialize` repositions entrances from saves below
 * set version numbers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public abstract class ParkEntranceBuilding : UtilityBuilding
{
	/// <summary>
	/// Filled by `Initialize` on first placement and serialized, so a reloaded entrance reuses its
	/// tiles instead of spawning duplicates.
	/// </summary>
	[SerializedReference]
	protected readonly List<Path> pathTiles = new List<Path>();

	/// <summary>
	/// Null until `towardsPark` is first read; it is never reset afterwards.
	/// </summary>
	private Vector3? _towardsPark;

	protected abstract IEnumerable<Vector3> getInsideParkPathOffets();
	protected abstract IEnumerable<Vector3> getOutsideParkPathOffets();

	public Vector3 towardsPark
	{
		get
		{
			if (_towardsPark != null)
				return _towardsPark.Value;

			// Samples the tile half a unit in front of the building to learn which facing points
			// into the park.
			var centerTile = gameController.park.getTerrain((transform.position + transform.forward * 0.5f).RoundToTile());
			// A missing tile counts as outside, so the result is then the reverse of `forward`.
			_towardsPark = centerTile?.BelongsToPark == true ? transform.forward : -transform.forward;
			return _towardsPark.Value;
		}
	}
	
	public override void Initialize()
	{
		base.Initialize();

		if (!isPreview)
		{
			// An empty list means no tiles were restored, so outside tiles are spawned as plain
			// `Path` and inside tiles as `GuestEntrance`.
			if (pathTiles.Count <= 0)
			{
				foreach (var offset in getOutsideParkPathOffets())
					pathTiles.Add(this.addPathTile(Prefabs.Path, offset));
				foreach (var offset in getInsideParkPathOffets())
					pathTiles.Add(this.addPathTile(Prefabs.GuestEntrance, offset));
			}
			else
			{
				// Restored tiles skip `addPathTile`, so the subclass hook is replayed here to
				// reapply its per-tile settings.
				foreach (var path in pathTiles)
					onBeforeInitializePathTile(path);
			}
			
			gameController.park.parkEntrances.Add(this);
			gameController.park.OnNameChanged += setParkName;

			// Pushes the current name once, because the event only fires on later changes.
			setParkName(gameController.park.parkName, gameController.park.parkName);
		}

		// Runs for previews too, locking the tiles against destruction and blueprinting.
		foreach (var path in pathTiles)
		{
			path.setCanBeDestroyed(false);
			path.canBeBlueprinted = false;
		}
	}

	protected virtual void onBeforeInitializePathTile(Path path)
	{
		
	}
	
	protected virtual Path addPathTile(Prefabs prefab, Vector3 offset)
	{
		var path = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Path>(prefab);
		path.transform.forward = transform.forward;

		// Places the tile at the entrance position plus offset, rounds it, then adds half a unit
		// on x and z.
		var position = transform.position + offset;
		position = position.RoundToTile();
		position.x += 0.5f;
		position.z += 0.5f;
		path.transform.position = position;
		
		// Called before `path.Initialize` so subclass flags are set before the tile initializes.
		this.onBeforeInitializePathTile(path);
		
		path.Initialize();

		return path;
	}

	public Path getRandomPathTileInsidePark()
	{
		// Walks the list from a random start by a fixed prime stride. For example, with 6 tiles,
		// start 2 and prime 5, it visits 1, 0, 5, 4, 3, 2. It returns the first tile on park-owned
		// terrain, or null if there is none or the list is empty.
		int startOffset = RandomGenerator.Instance().Range(0, pathTiles.Count);
		int prime = Utility.getRandomListTraversalPrime();

		for (var i = 0; i < pathTiles.Count; i++)
		{
			startOffset = (startOffset + prime) % pathTiles.Count;
			var pathTile = pathTiles[startOffset];

			var terrain = gameController.park.getTerrain(pathTile.tilePosition.x, pathTile.tilePosition.z);
			if (terrain != null && terrain.BelongsToPark)
				return pathTile;
		}

		return null;
	}

	public List<Path> getPathTiles()
	{
		return this.pathTiles;
	}

	public override bool canBeDestroyed()
	{
		// Only removable in the scenario editor, and only if the base rules also allow it.
		return base.canBeDestroyed() && gameController.isInScenarioEditor;
	}

	public override bool onOpenInfoWindow()
	{
		Parkitect.UI.UIWindowsController.Instance.spawnWindowFromPrefab<Parkitect.UI.ParkInfoWindow>(ScriptableSingleton<UIAssetManager>.Instance.parkInfoWindowGO);
		return true;
	}

	protected override void onKill()
	{
		// Kills the owned tiles and drops the registration and the event handler added in
		// `Initialize` before base teardown.
		foreach (var path in pathTiles)
			path.Kill();
		
		gameController.park.parkEntrances.Remove(this);
		gameController.park.OnNameChanged -= setParkName;

		base.onKill();
	}

	protected bool isValidBuildPosition(Vector3 blockPosition)
	{
		return gameController.park.isValidPosition(blockPosition);
	}

	public override Builder instantiateBuilder()
	{
		Builder gameObject = Instantiate((Builder)ScriptableSingleton<AssetManager>.Instance.parkEntranceBuilderGO);
		gameObject.setBuiltObject(this);
		return gameObject;
	}

	public override bool isAvailable()
	{
		return GameController.Instance.isInScenarioEditor && base.isAvailable();
	}

	private void setParkName(string oldName, string newName)
	{
		// Ignores `oldName` and writes the new name to every scrolling sign in the hierarchy.
		foreach (ScrollingSignText componentsInChild in base.GetComponentsInChildren<ScrollingSignText>())
		{
			componentsInChild.setText(newName);
		}
	}

	public override CanBuild canBuild()
	{
		CanBuild result = base.canBuild();
		if (!result.result)
		{
			return result;
		}
		
		bool insideEntranceFound = false;
		bool insideEntranceInsidePark = false;

		// Checks each footprint tile. A missing tile, a park tile in front along `forward`, or
		// for-sale terrain each fail immediately.
		for (int xOffset = 0; xOffset < xSize; xOffset++)
		{
			for (int zOffset = 0; zOffset < zSize; zOffset++)
			{
				var tileCenter = getTilePos(xOffset, zOffset);
				var tileOwnerInfo = GameController.Instance.park.getTerrain(tileCenter);
				if (tileOwnerInfo == null)
				{
					result.result = false;
					result.message = I18N.GetString("This needs to be placed on the border of the park.");
					return result;
				}
				
				bool tileIsInPark = tileOwnerInfo.BelongsToPark;
				if (tileIsInPark && Vector3.Dot(tileCenter - transform.position, transform.forward) > 0f)
				{
					result.result = false;
					result.message = I18N.GetString("The outside of the entrance needs to be placed outside the park.");
					return result;
				}
				
				// Integer division: rows below zSize/2 count as the inner half. With zSize 2, only
				// row 0 qualifies; with zSize 3, still only row 0.
				bool isInsideForComplexBuilding = zOffset < zSize / 2;
				if (tileOwnerInfo.Ownership == OwnershipState.FOR_SALE)
				{
					result.result = false;
					result.message = I18N.GetString("This cannot be placed on purchasable terrain.");
					return result;
				}

				if (insideEntranceFound)
				{
					// The first tile sets the reference. Inner-half tiles must match it, and
					// outer-half tiles must differ from it. With zSize 2 and tile (0,0) in the
					// park, the reference is true, so tile (0,1) must be outside the park.
					if (isInsideForComplexBuilding && tileIsInPark != insideEntranceInsidePark || !isInsideForComplexBuilding && tileIsInPark == insideEntranceInsidePark)
					{
						result.result = false;
						result.message = I18N.GetString("This needs to be placed on the border of the park.");
						return result;
					}
				}
				else
				{
					insideEntranceFound = true;
					insideEntranceInsidePark = tileIsInPark && isInsideForComplexBuilding;
				}
			}
		}

		return result;
	}

	public override void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.deserialize(context, values);

		// For save version 5 or lower, shifts the building half a unit down x. It then spawns
		// three plain paths two units ahead, centered and one unit to either side; these are not
		// added to `pathTiles`.
		if (context.header.savegameVersion <= 5)
		{
			Vector3 position = base.transform.position;
			position.x -= 0.5f;
			base.transform.position = position;

			// spawn missing paths
			Path path = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Path>(Prefabs.Path);
			position = base.transform.position - new Vector3(0.5f, 0, 0) + base.transform.forward * 2.0f;
			path.transform.position = position.RoundToTile();
			path.Initialize();

			path = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Path>(Prefabs.Path);
			position = base.transform.position - new Vector3(0.5f, 0, 0) + base.transform.forward * 2.0f + base.transform.right;
			path.transform.position = position.RoundToTile();
			path.Initialize();

			path = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Path>(Prefabs.Path);
			position = base.transform.position - new Vector3(0.5f, 0, 0) + base.transform.forward * 2.0f - base.transform.right;
			path.transform.position = position.RoundToTile();
			path.Initialize();
		}
		// For save versions below 26, flips `forward` when tile (0,0) is in the park and ahead of
		// the building, or outside the park and behind it.
		if (context.header.savegameVersion < 26)
		{
			var gridPos = getTilePos(0, 0);
			var tileIsInPark = GameController.Instance.park.getTerrain(gridPos).BelongsToPark;
			var offset = gridPos - base.transform.position;

			var offsetIndicatesParkTile = Vector3.Dot(offset, base.transform.forward) > 0f;
			if ((tileIsInPark && offsetIndicatesParkTile) || (!tileIsInPark && Vector3.Dot(offset, base.transform.forward) < 0f))
				transform.forward = -transform.forward;
		}
	}

	public override VisualScoreInfo getVisualScore()
	{
		return new VisualScoreInfo(0.1f);
	}
}
