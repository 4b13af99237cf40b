using System;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;

/// <summary>
/// Generates the land of a new park from the land generator's settings: hills and valleys from
/// noise around landHeight, pools, two terrain types split by a second noise, and forests where a
/// third noise is high plus some trees anywhere. Works on the park's current land (it does not
/// change the park's size).
/// </summary>
public class TerrainGenerator
{
	private const float maxTerrainHeight = 16f;

	public int xSize = 100;
	public int zSize = 100;
	public int landHeight = 4;
	public int buildHeight = 64;
	public bool flatLand;

	public float upMultiplier = 0.5f;
	public float downMultiplier = 0.5f;
	public float filledHoles;
	public int pools;
	public int maxPoolSize = 60;
	public float terrainScale = 0.5f;

	public int primaryTerrainType;
	public int secondaryTerrainType;
	public float secondaryTerrainTypeThreshold = 0.7f;
	public float beachesValue;
	public float beachSize;
	public float terrainTypeScale = 0.5f;

	public TreesPreset[] treeGOPresets = new TreesPreset[0];
	public float randomTrees;
	public float treesScale = 0.05f;
	public float treesThreshold = 1f;
	public float treeOdds = 0.5f;
	public float treeSpread = 2f;

	/// <summary>
	/// Runs the generation a step at a time, yielding its progress from 0 to 1. afterResize is
	/// called once the land has its size, before it is shaped.
	/// </summary>
	public IEnumerator<float> generateCoroutine(Random random, Action afterResize)
	{
		if (random == null)
		{
			random = new Random();
		}
		Park park = GameController.Instance.park;
		float heightOffsetX = random.Next(10000);
		float heightOffsetZ = random.Next(10000);
		float typeOffset = random.Next(10000);
		float treeOffset = random.Next(10000);

		afterResize?.Invoke();
		yield return 0f;

		int sizeX = Mathf.Min(xSize, park.xSize);
		int sizeZ = Mathf.Min(zSize, park.zSize);
		park.prepareTerraforming();
		for (int x = 0; x < sizeX; x++)
		{
			for (int z = 0; z < sizeZ; z++)
			{
				LandPatch patch = park.getTerrain(x, z);
				if (patch == null)
				{
					continue;
				}
				for (int corner = 0; corner < 4; corner++)
				{
					Vector3 point = patch.CornerPoints[corner];
					float target = getHeight(point.x, point.z, heightOffsetX, heightOffsetZ);
					patch.changeHeight(corner, target - patch.CornerPoints[corner].y, false);
				}

				float typeNoise = Mathf.PerlinNoise(x * terrainTypeScale * 0.1f + typeOffset, z * terrainTypeScale * 0.1f);
				park.setTerrainTexture(x, z, (byte)(typeNoise > secondaryTerrainTypeThreshold ? secondaryTerrainType : primaryTerrainType), 0);
			}
			yield return 0.8f * (x + 1) / sizeX;
		}
		digPools(park, sizeX, sizeZ, random);
		park.completeTerraforming();

		List<TreeEntity> trees = new List<TreeEntity>();
		foreach (TreesPreset preset in treeGOPresets)
		{
			trees.AddRange(preset.treeGOs);
		}
		if (trees.Count > 0)
		{
			for (int x = 1; x < sizeX - 1; x++)
			{
				for (int z = 1; z < sizeZ - 1; z++)
				{
					float forest = Mathf.PerlinNoise(x * treesScale + treeOffset, z * treesScale + treeOffset);
					bool inForest = forest >= treesThreshold && random.NextDouble() < treeOdds / treeSpread;
					if (inForest || random.NextDouble() < randomTrees)
					{
						plantTree(park, trees[random.Next(trees.Count)], x + (float)random.NextDouble(), z + (float)random.NextDouble(), random);
					}
				}
				yield return 0.8f + 0.2f * (x + 1) / sizeX;
			}
		}
		yield return 1f;
	}

	/// <summary>
	/// landHeight, raised by up to 8 units on hills and lowered on valleys; flat land stays level.
	/// </summary>
	private float getHeight(float x, float z, float offsetX, float offsetZ)
	{
		float height = landHeight;
		if (!flatLand)
		{
			float scale = Mathf.Lerp(0.01f, 0.08f, terrainScale);
			float noise = Mathf.PerlinNoise(x * scale + offsetX, z * scale + offsetZ) * 2f - 1f;
			height += noise * 8f * (noise > 0 ? upMultiplier : downMultiplier);
		}
		return Mathf.Clamp(Mathf.Round(height * 4f) / 4f, 0f, maxTerrainHeight);
	}

	/// <summary>
	/// Digs pools one unit deep, each of up to maxPoolSize tiles; the share filledHoles of them is
	/// filled with water up to the rim.
	/// </summary>
	private void digPools(Park park, int sizeX, int sizeZ, Random random)
	{
		for (int i = 0; i < pools; i++)
		{
			int centerX = random.Next(2, Mathf.Max(3, sizeX - 2));
			int centerZ = random.Next(2, Mathf.Max(3, sizeZ - 2));
			float radius = Mathf.Sqrt(random.Next(1, maxPoolSize + 1) / Mathf.PI);
			float rim = park.getHeightAt(new Vector3(centerX + 0.5f, 0f, centerZ + 0.5f));
			for (int x = Mathf.FloorToInt(centerX - radius); x <= centerX + radius; x++)
			{
				for (int z = Mathf.FloorToInt(centerZ - radius); z <= centerZ + radius; z++)
				{
					LandPatch patch = park.getTerrain(x, z);
					if (patch == null || (x - centerX) * (x - centerX) + (z - centerZ) * (z - centerZ) > radius * radius)
					{
						continue;
					}
					for (int corner = 0; corner < 4; corner++)
					{
						patch.changeHeight(corner, -1f, false);
					}
				}
			}
			if (random.NextDouble() < filledHoles)
			{
				park.createWaterBodyAt(centerX, centerZ).height = rim;
			}
		}
	}

	private void plantTree(Park park, TreeEntity treeGO, float x, float z, Random random)
	{
		Vector3 position = new Vector3(x, 0f, z);
		position.y = park.getHeightAt(position);
		TreeEntity tree = UnityEngine.Object.Instantiate(treeGO, position, Quaternion.Euler(0f, (float)random.NextDouble() * 360f, 0f));
		tree.Initialize();
	}
}
