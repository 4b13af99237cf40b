/*
 * Merges extruder geometry into one Unity Mesh through static lists shared by every combine. start
 * clears the lists, each add appends one submesh, and end transforms the data, writes it into the
 * mesh and clears the lists again. Because the lists are static, one start–add–end chain must
 * finish before another begins; calling start in the middle of a chain discards everything added
 * so far.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MeshCombiner
{
	private static List<Vector3> vertices = new List<Vector3>();

	private static List<Vector3> normals = new List<Vector3>();

	private static List<List<int>> indizesLists = new List<List<int>>();

	private static List<Vector2> uv = new List<Vector2>();

	private static List<Vector2> uv2 = new List<Vector2>();

	private MeshCombiner()
	{
	}

	private static void clearLists()
	{
		MeshCombiner.vertices.Clear();
		MeshCombiner.normals.Clear();
		MeshCombiner.indizesLists.Clear();
		MeshCombiner.uv.Clear();
		MeshCombiner.uv2.Clear();
	}

	public static MeshCombiner start()
	{
		MeshCombiner.clearLists();
		return new MeshCombiner();
	}

	/// <summary>
	/// Each call becomes one submesh, and null extruders are skipped. Each extruder's indices are
	/// shifted by the vertex count before its vertices are appended: if the first extruder has 40
	/// vertices, the second extruder's index 0 becomes 40. If every extruder is null, an empty
	/// submesh is still added.
	/// </summary>
	public MeshCombiner add(params Extruder[] extruders)
	{
		List<int> list = new List<int>();
		foreach (Extruder extruder in extruders)
		{
			if (extruder != null)
			{
				// end() is called on each extruder before its indices and vertices are read.
				extruder.end();
				int count = MeshCombiner.vertices.Count;
				List<int> indizes = extruder.getIndizes();
				for (int j = 0; j < indizes.Count; j++)
				{
					list.Add(indizes[j] + count);
				}
				MeshCombiner.vertices.InsertRange(MeshCombiner.vertices.Count, extruder.getVertices());
				MeshCombiner.normals.InsertRange(MeshCombiner.normals.Count, extruder.getNormals());
				MeshCombiner.uv.InsertRange(MeshCombiner.uv.Count, extruder.uv);
				MeshCombiner.uv2.InsertRange(MeshCombiner.uv2.Count, extruder.uv2);
			}
		}
		MeshCombiner.indizesLists.Add(list);
		return this;
	}

	public Mesh end(Matrix4x4 transform)
	{
		Mesh mesh = new Mesh();
		mesh.name = "MeshCombinerMesh";
		return this.end(mesh, transform);
	}

	public Mesh end(Mesh mesh, Matrix4x4 transform)
	{
		for (int i = 0; i < MeshCombiner.vertices.Count; i++)
		{
			// MultiplyPoint3x4 applies translation to positions, while MultiplyVector leaves it
			// out for normals; the normals are not renormalized afterwards.
			MeshCombiner.vertices[i] = transform.MultiplyPoint3x4(MeshCombiner.vertices[i]);
		}
		for (int j = 0; j < MeshCombiner.normals.Count; j++)
		{
			MeshCombiner.normals[j] = transform.MultiplyVector(MeshCombiner.normals[j]);
		}
		mesh.SetVertices(MeshCombiner.vertices);
		mesh.SetNormals(MeshCombiner.normals);
		mesh.SetUVs(0, MeshCombiner.uv);
		// uv2 is set only when it has exactly one entry per vertex; if any extruder left it short,
		// the whole channel is dropped.
		if (MeshCombiner.uv2.Count > 0 && MeshCombiner.uv2.Count == MeshCombiner.vertices.Count)
		{
			mesh.SetUVs(1, MeshCombiner.uv2);
		}
		// The submesh count must be set before SetTriangles is called for each index.
		mesh.subMeshCount = MeshCombiner.indizesLists.Count;
		for (int k = 0; k < MeshCombiner.indizesLists.Count; k++)
		{
			mesh.SetTriangles(MeshCombiner.indizesLists[k], k);
		}
		// Clearing the lists here leaves them empty for the next start.
		MeshCombiner.clearLists();
		return mesh;
	}
}
