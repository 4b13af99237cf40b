/*
 * Groups highlighted land patches into square chunks of chunkSize cells. Each chunk is a
 * TerrainAreaHighlightChunk with its own mesh, created the first time a patch falls into it.
 * Adding, removing and clearing only change the chunks' patch sets, and render() then rebuilds the
 * meshes of changed chunks. The material is remembered, so later chunks get it as well. Chunks are
 * never destroyed, only emptied.
 */
using System.Collections.Generic;
using UnityEngine;

public class TerrainAreaHighlight : MonoBehaviour
{
	public TerrainAreaHighlightChunk terrainAreaHighlightChunkGO;

	/// <summary>
	/// Subclasses set this before the first patch is added. Changing it afterwards would map
	/// patches to different IDs than the existing chunks use.
	/// </summary>
	protected int chunkSize = 80;

	Dictionary<int, TerrainAreaHighlightChunk> chunks = new Dictionary<int, TerrainAreaHighlightChunk>();

	Material material;

	public void setMaterial(Material material)
	{
		this.material = material;
		foreach (var entry in chunks.Values)
		{
			entry.meshRenderer.sharedMaterial = material;
		}
	}

	public virtual void clear()
	{
		foreach (var entry in chunks.Values)
		{
			entry.clear();
		}
	}

	public void render()
	{
		foreach (var entry in chunks.Values)
		{
			entry.render();
		}
	}

	/// <summary>
	/// Adds the land patch to the chunk according to its position.
	/// Warning: doesn't render the patch (use render())
	/// </summary>
	/// <param name="landPatch"></param>
	public void addLandPatch(LandPatch landPatch)
	{
		if (landPatch == null)
		{
			return;
		}
		var chunk = (TerrainAreaHighlightChunk)null;
		var hash = getChunkID(landPatch);
		if (!chunks.TryGetValue(hash, out chunk))
		{
			chunk = Instantiate(terrainAreaHighlightChunkGO);
			chunk.allocate(chunkSize);
			chunk.meshRenderer.sharedMaterial = material;
			chunk.transform.parent = this.transform;
			// Integer division rounds the origin down to the chunk's corner: with size 80, patch x
			// 173 gives 160.
			chunk.transform.position = new Vector3(landPatch.x / chunkSize * chunkSize, 0f, landPatch.z / chunkSize * chunkSize);
			chunks.Add(hash, chunk);
		}
		chunk.addLandPatch(landPatch);
	}

	/// <summary>
	/// Removes the land patch from the chunk according to its position.
	/// Warning: doesn't render the patch (use render())
	/// </summary>
	/// <param name="landPatch"></param>
	public void removeLandPatch(LandPatch landPatch)
	{
		if (landPatch == null)
		{
			return;
		}
		var chunk = (TerrainAreaHighlightChunk)null;
		var hash = getChunkID(landPatch);
		if (chunks.TryGetValue(hash, out chunk))
		{
			chunk.removeLandPatch(landPatch);
		}
	}

	public bool containsLandPatch(LandPatch landPatch)
	{
		if (landPatch == null)
		{
			return false;
		}
		var chunk = (TerrainAreaHighlightChunk)null;
		var hash = getChunkID(landPatch);
		if (!chunks.TryGetValue(hash, out chunk))
		{
			return false;
		}
		return chunk.containsLandPatch(landPatch);
	}

	private int getChunkID(LandPatch landPatch)
	{
		int x = landPatch.x / chunkSize;
		int z = landPatch.z / chunkSize;
		// Despite its name, this counts chunks along z. For zSize 200 and size 80 it is (200 + 79)
		// / 80 = 3, so patch (173, 45) lies in chunk (2, 0) with ID 2 * 3 + 0 = 6.
		int xChunks = (GameController.Instance.park.zSize + chunkSize - 1) / chunkSize;
		return x * xChunks + z;
	}
}
