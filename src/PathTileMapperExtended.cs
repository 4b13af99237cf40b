/*
 * Adds prefabs for filled path areas where diagonal neighbours matter, and widens
 * sanitizeTileIndex to keep all eight bits. loadMappings keeps the sixteen side-only entries from
 * the base and adds thirty-one entries, each a prefab with one of four facings. Indices that match
 * none of these fall back to tileSingleGO in getTileFor.
 */
using UnityEngine;

[CreateAssetMenu]
public class PathTileMapperExtended : PathTileMapper
{
	public GameObject tileFilledGO;

	public GameObject tileFilledDoubleInnerCornerGO;

	public GameObject tileFilledEdgeGO;

	public GameObject tileFilledInnerCornerGO;

	public GameObject tileFilledOuterCornerGO;

	public GameObject tileFilledTo1WayGO;

	public GameObject tileFilledTo2WayGO;

	public GameObject tileFilledTo1WayEdgeGO;

	public GameObject tileFilledTo1WayEdgeFlippedGO;

	public override void loadMappings()
	{
		base.loadMappings();
		// 255 has all eight bits set.
		addTileMapping(255, tileFilledGO, Vector3.forward);
		// Example: 95 = 64+16+15, all four sides plus UP_RIGHT and BOTTOM_LEFT; 175 = 128+32+15 is
		// the other diagonal pair, the same prefab turned right.
		addTileMapping(95, tileFilledDoubleInnerCornerGO, Vector3.forward);
		addTileMapping(175, tileFilledDoubleInnerCornerGO, Vector3.right);
		addTileMapping(206, tileFilledEdgeGO, Vector3.forward);
		addTileMapping(103, tileFilledEdgeGO, Vector3.right);
		addTileMapping(59, tileFilledEdgeGO, Vector3.back);
		addTileMapping(157, tileFilledEdgeGO, Vector3.left);
		addTileMapping(191, tileFilledInnerCornerGO, Vector3.forward);
		addTileMapping(223, tileFilledInnerCornerGO, Vector3.right);
		addTileMapping(239, tileFilledInnerCornerGO, Vector3.back);
		addTileMapping(127, tileFilledInnerCornerGO, Vector3.left);
		// 70 = 64+4+2, UP_RIGHT with the UP and RIGHT sides on either side of it.
		addTileMapping(70, tileFilledOuterCornerGO, Vector3.forward);
		addTileMapping(35, tileFilledOuterCornerGO, Vector3.right);
		addTileMapping(25, tileFilledOuterCornerGO, Vector3.back);
		addTileMapping(140, tileFilledOuterCornerGO, Vector3.left);
		addTileMapping(63, tileFilledTo1WayGO, Vector3.forward);
		addTileMapping(159, tileFilledTo1WayGO, Vector3.right);
		addTileMapping(207, tileFilledTo1WayGO, Vector3.back);
		addTileMapping(111, tileFilledTo1WayGO, Vector3.left);
		addTileMapping(47, tileFilledTo2WayGO, Vector3.forward);
		addTileMapping(31, tileFilledTo2WayGO, Vector3.right);
		addTileMapping(143, tileFilledTo2WayGO, Vector3.back);
		addTileMapping(79, tileFilledTo2WayGO, Vector3.left);
		addTileMapping(142, tileFilledTo1WayEdgeGO, Vector3.forward);
		addTileMapping(71, tileFilledTo1WayEdgeGO, Vector3.right);
		addTileMapping(43, tileFilledTo1WayEdgeGO, Vector3.back);
		addTileMapping(29, tileFilledTo1WayEdgeGO, Vector3.left);
		addTileMapping(78, tileFilledTo1WayEdgeFlippedGO, Vector3.forward);
		addTileMapping(39, tileFilledTo1WayEdgeFlippedGO, Vector3.right);
		addTileMapping(27, tileFilledTo1WayEdgeFlippedGO, Vector3.back);
		addTileMapping(141, tileFilledTo1WayEdgeFlippedGO, Vector3.left);
	}

	private void addTile(bool down, bool right, bool up, bool left, bool downLeft, bool downRight, bool upLeft, bool upRight, GameObject go, Vector3 forward)
	{
		int tileIndex = getTileIndex(down, right, up, left, downLeft, downRight, upLeft, upRight);
		addTileMapping(tileIndex, go, forward);
	}

	protected override int sanitizeTileIndex(int tileIndex)
	{
		// Keeping all eight bits lets diagonals pick different prefabs; any unmapped result falls
		// back in getTileFor but throws in getTileForwardFor.
		return tileIndex & 0xFF;
	}
}
