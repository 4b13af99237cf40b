/*
 * Keeps each park tile's walls in a per-tile list. Adding or removing a wall schedules
 * onNearbyWallChanged through DelayedExecution for every wall in the surrounding 3×3 tiles.
 * Lookups outside the park return a shared empty list.
 */
using System.Collections.Generic;
using UnityEngine;

public class Walls
{
	private List<Wall>[,] walls;
	private List<Wall> results = new List<Wall>();
	private readonly List<Wall> emptyWalls = new List<Wall>();
	public Walls(int xSize, int zSize)
	{
		walls = new List<Wall>[xSize, zSize];
		for (int x = 0; x < xSize; x++)
		{
			for (int z = 0; z < zSize; z++)
			{
				walls[x, z] = new List<Wall>();
			}
		}
	}

	public void add(Wall wall)
	{
		int x = wall.getTileX();
		int z = wall.getTileZ();
		// A wall on a tile outside the park is ignored without notice.
		if (GameController.Instance.park.isValidPosition(x, 0, z))
		{
			walls[x, z].Add(wall);

			notifyNearbyWalls(x, z);
		}
	}

	public void remove(Wall wall)
	{
		int x = wall.getTileX();
		int z = wall.getTileZ();
		if (GameController.Instance.park.isValidPosition(x, 0, z))
		{
			// Neighbours are notified only when the wall was actually present.
			if (walls[x, z].Remove(wall))
			{
				notifyNearbyWalls(x, z);
			}
		}
	}

	public static TileVector3[] wallSideForwards = new TileVector3[]
	{
		TileVector3.forward,
		TileVector3.left,
		TileVector3.back,
		TileVector3.right
	};

	public List<Wall> getWalls(int x, int z)
	{
		if (!GameController.Instance.park.isValidPosition(x, 0, z))
			return emptyWalls;

		return walls[x, z];
	}

	public List<Wall> getWallsForSide(int x, int z, int side)
	{
		// results is reused, so the next call overwrites the list returned by this one.
		results.Clear();
		List<Wall> wallList = getWalls(x, z);

		for (int i = 0; i < wallList.Count; i++)
		{
			Wall wall = wallList[i];
			if (wall.isSideBlocked(side))
				results.Add(wall);
		}

		// A side is also blocked by a wall in the adjoining tile, found by stepping back along
		// wallSideForwards[side], if that wall blocks the opposite side; side 1 pairs with side 3.
		int opposite = (side + 2)%4;
		TileVector3 opposite_wall = wallSideForwards[side];

		wallList = getWalls(x - opposite_wall.x, z - opposite_wall.z);
		if (wallList != null)
		{
			for (int i = 0; i < wallList.Count; i++)
			{
				Wall wall = wallList[i];
				if (wall.isSideBlocked(opposite))
					results.Add(wall);
			}
		}

		return results;
	}

	public List<Wall> getNearbyWalls(int x, int z)
	{
		var result = new List<Wall>();
		for (int _x = x - 1; _x <= x + 1; _x++)
		{
			for (int _z = z - 1; _z <= z + 1; _z++)
			{
				var walls = getWalls(_x, _z);
				if (walls != null)
				{
					result.AddRange(walls);
				}
			}
		}

		return result;
	}

	private void notifyNearbyWalls(int x, int z)
	{
		for (int _x = x - 1; _x <= x + 1; _x++)
		{
			for (int _z = z - 1; _z <= z + 1; _z++)
			{
				notifyWalls(_x, _z);
			}
		}
	}

	private void notifyWalls(int x, int z)
	{
		// Tiles outside the park are skipped, because the 3×3 neighbourhood of an edge tile
		// reaches beyond the park.
		if (!GameController.Instance.park.isValidPosition(x, 0, z))
			return;

		foreach (Wall wall in walls[x,z])
		{
			DelayedExecution.add(wall.gameObject, wall.onNearbyWallChanged);
		}
	}
}
