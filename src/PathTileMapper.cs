/*
 * Maps a bitmask of a path tile's connected neighbours to a prefab and a facing, and instantiates
 * the matching tile. getTileIndex sets one bit per connected side or diagonal using the constants
 * below. getTileFor and getTileForwardFor pass the index through sanitizeTileIndex, then look it
 * up in tables that loadMappings fills when the asset is enabled. This class masks the index to
 * the four side bits, so diagonals are ignored and the sixteen entries in loadMappings cover every
 * result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class PathTileMapper : ScriptableObject
{
	public const int BOTTOM = 1;

	public const int RIGHT = 2;

	public const int UP = 4;

	public const int LEFT = 8;

	public const int BOTTOM_LEFT = 16;

	public const int BOTTOM_RIGHT = 32;

	public const int UP_RIGHT = 64;

	public const int UP_LEFT = 128;

	/// <summary>
	/// DIAGONALS is 16+32+64+128 and AXIS_ALIGNED is 1+2+4+8.
	/// </summary>
	public const int DIAGONALS = 240;

	public const int AXIS_ALIGNED = 15;

	/// <summary>
	/// Not serialized, so both tables start empty and OnEnable fills them; Dictionary.Add throws if
	/// loadMappings runs twice on the same filled tables.
	/// </summary>
	[NonSerialized]
	private Dictionary<int, GameObject> tileMap = new Dictionary<int, GameObject>();

	[NonSerialized]
	private Dictionary<int, Vector3> forwards = new Dictionary<int, Vector3>();

	public GameObject tileCornerGO;

	public GameObject tileStraightGO;

	public GameObject tile4WayGO;

	public GameObject tile3WayGO;

	public GameObject tileEndGO;

	public GameObject tileSingleGO;

	public GameObject tileRamp;

	public GameObject tileRampHalf;

	public GameObject tileShopConnectorGO;

	public GameObject supportPillarGO;

	public GameObject supportPillarRampGO;

	public void OnEnable()
	{
		loadMappings();
	}

	public virtual void loadMappings()
	{
		addTileMapping(15, tile4WayGO, Vector3.forward);
		addTileMapping(0, tileSingleGO, Vector3.forward);
		// Example: 5 is BOTTOM|UP, a straight tile facing forward; 10 is RIGHT|LEFT, the same
		// prefab turned right.
		addTileMapping(5, tileStraightGO, Vector3.forward);
		addTileMapping(10, tileStraightGO, Vector3.right);
		addTileMapping(8, tileEndGO, Vector3.right);
		addTileMapping(4, tileEndGO, Vector3.back);
		addTileMapping(2, tileEndGO, Vector3.left);
		addTileMapping(1, tileEndGO, Vector3.forward);
		addTileMapping(7, tile3WayGO, Vector3.right);
		addTileMapping(11, tile3WayGO, Vector3.back);
		addTileMapping(13, tile3WayGO, Vector3.left);
		addTileMapping(14, tile3WayGO, Vector3.forward);
		addTileMapping(12, tileCornerGO, Vector3.left);
		addTileMapping(6, tileCornerGO, Vector3.forward);
		addTileMapping(3, tileCornerGO, Vector3.right);
		addTileMapping(9, tileCornerGO, Vector3.back);
	}

	private void addTile(bool down, bool right, bool up, bool left, GameObject go, Vector3 forward)
	{
		int tileIndex = getTileIndex(down, right, up, left, downLeft: false, downRight: false, upLeft: false, upRight: false);
		addTileMapping(tileIndex, go, forward);
	}

	protected void addTileMapping(int index, GameObject go, Vector3 forward)
	{
		tileMap.Add(index, go);
		forwards.Add(index, forward);
	}

	protected GameObject getTileInstance(int index)
	{
		// The facing is set after instantiation through transform.forward.
		GameObject tile = UnityEngine.Object.Instantiate(getTileFor(index));
		tile.transform.forward = getTileForwardFor(index);
		return tile;
	}

	public GameObject instantiateTileFor(bool down, bool right, bool up, bool left)
	{
		return instantiateTileFor(down, right, up, left, downLeft: false, downRight: false, upLeft: false, upRight: false);
	}

	public GameObject instantiateTileFor(bool down, bool right, bool up, bool left, bool downLeft, bool downRight, bool upLeft, bool upRight)
	{
		int tileIndex = getTileIndex(down, right, up, left, downLeft, downRight, upLeft, upRight);
		return instantiateTileFor(tileIndex);
	}

	public GameObject instantiateTileFor(int tileIndex)
	{
		return getTileInstance(tileIndex);
	}

	public GameObject getTileFor(int tileIndex)
	{
		tileIndex = sanitizeTileIndex(tileIndex);
		// An unmapped index logs a warning and falls back to tileSingleGO.
		if (!tileMap.TryGetValue(tileIndex, out var tile))
		{
			Debug.LogWarning("Tile Mapper has no tile for tile index " + tileIndex);
			tile = tileSingleGO;
		}
		return tile;
	}

	public virtual Vector3 getTileForwardFor(int tileIndex)
	{
		// No fallback here: an index missing from forwards throws KeyNotFoundException.
		return forwards[sanitizeTileIndex(tileIndex)];
	}

	protected virtual int sanitizeTileIndex(int tileIndex)
	{
		// Example: 17 is BOTTOM_LEFT|BOTTOM and masks to 1, an end tile facing forward.
		return tileIndex & AXIS_ALIGNED;
	}

	protected int getTileIndex(bool down, bool right, bool up, bool left, bool downLeft, bool downRight, bool upLeft, bool upRight)
	{
		int tileIndex = 0;
		if (down)
		{
			tileIndex |= BOTTOM;
		}
		if (right)
		{
			tileIndex |= RIGHT;
		}
		if (up)
		{
			tileIndex |= UP;
		}
		if (left)
		{
			tileIndex |= LEFT;
		}
		if (downLeft)
		{
			tileIndex |= BOTTOM_LEFT;
		}
		if (downRight)
		{
			tileIndex |= BOTTOM_RIGHT;
		}
		if (upLeft)
		{
			// UP_LEFT is 128 and UP_RIGHT is 64, so each bit follows the flag's name, not the
			// argument order.
			tileIndex |= UP_LEFT;
		}
		if (upRight)
		{
			tileIndex |= UP_RIGHT;
		}
		return tileIndex;
	}
}
