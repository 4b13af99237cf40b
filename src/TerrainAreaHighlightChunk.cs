/*
 * Builds a dynamic mesh from the two triangles of each land patch in its set, raised slightly
 * above the terrain. It tracks patches added and removed since the last render, so render can skip
 * unchanged chunks. When anything changed, the whole mesh is rebuilt from the current set.
 * allocate must be called before render, because render uses the lists it creates.
 */
using System.Collections.Generic;
using UnityEngine;

public class TerrainAreaHighlightChunk : MonoBehaviour
{
	public Mesh mesh { get; private set; }
	public MeshFilter meshFilter { get; private set; }
	public MeshRenderer meshRenderer { get; private set; }

	HashSet<LandPatch> landPatches = new HashSet<LandPatch>();
	HashSet<LandPatch> addedPatches = new HashSet<LandPatch>();
	HashSet<LandPatch> removedPatches = new HashSet<LandPatch>();

	List<Vector3> vertices;
	List<int> triangles;
	List<Vector3> normals;
	List<Vector2> uvs;

	const float offsetY = 0.01f;

	protected virtual void Awake()
	{
		// Expects a MeshFilter and a MeshRenderer on the same object. The mesh created here is
		// owned by the chunk and destroyed in OnDestroy.
		meshFilter = GetComponent<MeshFilter>();
		meshRenderer = GetComponent<MeshRenderer>();

		mesh = new Mesh();
		mesh.name = "TerrainAreaHighlightChunkMesh";
		mesh.MarkDynamic();

		meshFilter.sharedMesh = mesh;
	}

	public void allocate(int chunkSize)
	{
		// Reserves 6 entries per cell (2 triangles of 3 vertices), so a chunk size of 80 reserves
		// 38400 entries.
		vertices = new List<Vector3>(chunkSize * chunkSize * 2 * 3);
		triangles = new List<int>(chunkSize * chunkSize * 2 * 3);
		normals = new List<Vector3>(chunkSize * chunkSize * 2 * 3);
		uvs = new List<Vector2>(chunkSize * chunkSize * 2 * 3);
	}

	/// <summary>
	/// Moves every current patch into removedPatches, merged with any removals still pending, and
	/// reuses the emptied old set as the new, empty landPatches. The next render then sees changes
	/// and clears the mesh.
	/// </summary>
	public void clear()
	{
		var temp = removedPatches;
		removedPatches = landPatches;
		if (temp.Count > 0)
		{
			removedPatches.UnionWith(temp);
			temp.Clear();
		}
		landPatches = temp;
	}

	public void addLandPatch(LandPatch landPatch)
	{
		landPatches.Add(landPatch);
		// A patch removed and re-added before the next render cancels out instead of counting as
		// added.
		if (!removedPatches.Remove(landPatch))
		{
			addedPatches.Add(landPatch);
		}
	}

	public void removeLandPatch(LandPatch landPatch)
	{
		if (landPatches.Remove(landPatch))
		{
			// Removing a patch that was only added since the last render cancels the addition.
			// Removing a patch not in the set does nothing.
			if (!addedPatches.Remove(landPatch))
			{
				removedPatches.Add(landPatch);
			}
		}
	}

	public bool containsLandPatch(LandPatch landPatch)
	{
		return landPatches.Contains(landPatch);
	}

	public void render()
	{
		// Skips the rebuild when nothing changed since the last render.
		if (addedPatches.Count == 0 && removedPatches.Count == 0)
		{
			return;
		}
		vertices.Clear();
		triangles.Clear();
		normals.Clear();
		uvs.Clear();

		foreach (var landPatch in landPatches)
		{
			// Triangle vertices are converted from world space into the chunk's local space and
			// lifted by offsetY above the terrain surface.
			vertices.Add(transform.InverseTransformPoint(landPatch.Triangles[0].vertex0 + Vector3.up * offsetY));
			vertices.Add(transform.InverseTransformPoint(landPatch.Triangles[0].vertex1 + Vector3.up * offsetY));
			vertices.Add(transform.InverseTransformPoint(landPatch.Triangles[0].vertex2 + Vector3.up * offsetY));

			vertices.Add(transform.InverseTransformPoint(landPatch.Triangles[1].vertex0 + Vector3.up * offsetY));
			vertices.Add(transform.InverseTransformPoint(landPatch.Triangles[1].vertex1 + Vector3.up * offsetY));
			vertices.Add(transform.InverseTransformPoint(landPatch.Triangles[1].vertex2 + Vector3.up * offsetY));

			// Each patch adds 6 vertices and 6 indices, so the index count before adding equals
			// the first new vertex index. For the second patch this is 6, giving indices 6 to 11.
			var triangleOffset = triangles.Count;

			triangles.Add(triangleOffset);
			triangles.Add(triangleOffset + 1);
			triangles.Add(triangleOffset + 2);

			triangles.Add(triangleOffset + 3);
			triangles.Add(triangleOffset + 4);
			triangles.Add(triangleOffset + 5);

			normals.Add(-landPatch.Triangles[0].normal);
			normals.Add(-landPatch.Triangles[0].normal);
			normals.Add(-landPatch.Triangles[0].normal);

			normals.Add(-landPatch.Triangles[1].normal);
			normals.Add(-landPatch.Triangles[1].normal);
			normals.Add(-landPatch.Triangles[1].normal);

			uvs.Add(landPatch.Triangles[0].uv0);
			uvs.Add(landPatch.Triangles[0].uv1);
			uvs.Add(landPatch.Triangles[0].uv2);

			uvs.Add(landPatch.Triangles[1].uv0);
			uvs.Add(landPatch.Triangles[1].uv1);
			uvs.Add(landPatch.Triangles[1].uv2);
		}

		// Clearing first drops the old triangles, so no old indices point past a shorter vertex
		// list when the new vertices are set.
		mesh.Clear();

		mesh.SetVertices(vertices);
		mesh.SetTriangles(triangles, 0);
		mesh.SetNormals(normals);
		mesh.SetUVs(0, uvs);
		mesh.RecalculateBounds();

		addedPatches.Clear();
		removedPatches.Clear();
	}

	protected virtual void OnDestroy()
	{
		Destroy(mesh);
	}
}
