/*
 * Turns a prefab's meshes into a set of 0.5-unit voxel centres in world space. prepare gathers
 * each mesh filter's vertices, triangle indices, local bounds and matrix relative to the root, and
 * caches them by reference name. voxelize then applies an instance's world matrix to that data.
 * Meshes that are narrow in x and z become a single vertical column, and all others are rasterized
 * triangle by triangle against the grid. Static scratch lists are reused between calls.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Voxelizer
{
	private const float gridSize = 0.5f;

	private static readonly Vector3 gridSizeVector = new Vector3(gridSize, gridSize, gridSize);
	private static readonly Vector3 halfGridSizeVector = new Vector3(gridSize / 2, gridSize / 2, gridSize / 2);

	private static readonly List<MeshFilter> meshFilters = new List<MeshFilter>();
	/// <summary>
	/// Scratch buffer that GetTriangles refills for each submesh before its contents are copied.
	/// </summary>
	private static readonly List<int> indices = new List<int>(20000);

	private static readonly Dictionary<string, TransformMeta> transformCache = new Dictionary<string, TransformMeta>();

	public struct Triangle
	{
		public Vector3 V0; 
		public Vector3 V1; 
		public Vector3 V2;

		public Triangle(Vector3 v0, Vector3 v1, Vector3 v2)
		{
			V0 = v0;
			V1 = v1;
			V2 = v2;
		}

		public Bounds getBounds()
		{
			Bounds bounds = new Bounds(V0, Vector3.zero);
			bounds.Encapsulate(V1);
			bounds.Encapsulate(V2);
			return bounds;
		}
	}

	public struct MeshMeta
	{
		public Vector3[] vertices;
		public List<int> indices;
		public Bounds bounds;
		public Matrix4x4 localPositionMatrix;
	}

	public struct TransformMeta
	{
		public List<MeshMeta> meshMetas;
	}

	public static TransformMeta prepare(SerializedMonoBehaviour smb)
	{
		string referenceName = smb.getReferenceName();
		TransformMeta transformMeta;
		// A later call with the same reference name returns the cached data without loading the
		// prefab again.
		if (transformCache.TryGetValue(referenceName, out transformMeta))
		{
			return transformMeta;
		}

		SerializedMonoBehaviour prefab = AssetManager.Instance.getPrefab<SerializedMonoBehaviour>(referenceName);
		GameObject gameObject = null;

		// Check for custom gameObject first.
		ICustomizedVisibilityGridEntry custom = prefab as ICustomizedVisibilityGridEntry;
		// A prefab that implements the interface may supply another object; a null result falls
		// back to the prefab itself.
		if (custom != null)
        {
			gameObject = custom.getGameObjectForVoxelization();	
        }

        if (gameObject == null)
        {
			gameObject = prefab.gameObject;
		}

		transformMeta = new TransformMeta();
		transformMeta.meshMetas = new List<MeshMeta>();

		// Collect mesh information for all children in GameObject.
		// Only MeshFilter types are supported atm.
		meshFilters.Clear();
		// The search includes the root's own MeshFilter; filters without a shared mesh are
		// skipped.
		gameObject.GetComponentsInChildren(meshFilters);
		for (int i = 0; i < meshFilters.Count; i++)
		{
			MeshFilter child = meshFilters[i];

			Mesh mesh = child.sharedMesh;
			if (mesh == null)
				continue;

			MeshMeta meshMeta = new MeshMeta();
			meshMeta.indices = new List<int>();

			// Maps child-local points into the root's space, so voxelize only needs each
			// instance's placement matrix.
			meshMeta.localPositionMatrix = gameObject.transform.worldToLocalMatrix * child.transform.localToWorldMatrix;
			meshMeta.bounds = mesh.bounds;

			meshMeta.vertices = mesh.vertices;
			// Concatenates the triangles of all submeshes into one index list.
			for (int iSubMesh = 0; iSubMesh < mesh.subMeshCount; iSubMesh++)
			{
				mesh.GetTriangles(indices, iSubMesh);
				meshMeta.indices.AddRange(indices);
			}

			transformMeta.meshMetas.Add(meshMeta);
		}

		transformCache[referenceName] = transformMeta;
		return transformMeta;
	}

	public static void voxelize(TransformMeta transformMeta, Matrix4x4 localToWorldMatrix, HashSet<Vector3> voxels)
	{
		// Clears and refills the caller's set, which also removes duplicate voxels shared by
		// several triangles or meshes.
		voxels.Clear();

		for (int i = 0; i < transformMeta.meshMetas.Count; i++)
		{
			MeshMeta meshMeta = transformMeta.meshMetas[i];
			// A mesh is thin when both its world x and z extents are under 0.95, judged from the
			// scale of the placement matrix only.
			bool isThin = meshMeta.bounds.size.x * localToWorldMatrix.lossyScale.x < 0.95f &&
						  meshMeta.bounds.size.z * localToWorldMatrix.lossyScale.z < 0.95f;

			// Scales the mesh to 85% about the root's origin before placing it.
			Matrix4x4 fullTransform = localToWorldMatrix * Matrix4x4.Scale(Vector3.one * 0.85f) * meshMeta.localPositionMatrix;
		
			if (isThin)
			{
				// The column sits at the grid cell of the mesh's transformed origin and spans the
				// height of the transformed bounds; Abs undoes sign flips that rotation
				// introduces.
				Vector3 position = floorToGrid(fullTransform.GetColumn(3), gridSize);
				Vector3 objPos = fullTransform.MultiplyPoint(meshMeta.bounds.center);
				Vector3 size = fullTransform.MultiplyVector(meshMeta.bounds.size);
				size.x = Mathf.Abs(size.x);
				size.y = Mathf.Abs(size.y);
				size.z = Mathf.Abs(size.z);

				Bounds bounds = new Bounds(objPos, size);
                
				float fTop = MathUtility.floorToNearest(bounds.min.y, gridSize);
				float fBottom = MathUtility.ceilToNearest(bounds.max.y, gridSize);

				// Steps by 0.5 from the snapped bottom to the snapped top: snapped y values 0 and
				// 1.5 give centres 0.25, 0.75 and 1.25.
				for (float y = fTop; y < fBottom; y += gridSize)
				{
					Vector3 voxel = new Vector3(position.x, y, position.z) + halfGridSizeVector;
					voxels.Add(voxel);
				}
			}
			else
			{
				for (int iTri = 0, n = meshMeta.indices.Count; iTri < n; iTri += 3)
				{
					Triangle tri = new Triangle(
						fullTransform.MultiplyPoint(meshMeta.vertices[meshMeta.indices[iTri]]),
						fullTransform.MultiplyPoint(meshMeta.vertices[meshMeta.indices[iTri + 1]]),
						fullTransform.MultiplyPoint(meshMeta.vertices[meshMeta.indices[iTri + 2]]));

					Bounds bounds = tri.getBounds();
					// The snapped bounds give the candidate boxes: min x 0 and max x 1 visit x 0
					// and 0.5, which are centres 0.25 and 0.75. Each box is kept only if the
					// triangle overlaps it.
					Vector3 min = floorToGrid(bounds.min, gridSize);
					Vector3 max = ceilToGrid(bounds.max, gridSize);

					for (float x = min.x; x < max.x; x += gridSize)
					{
						for (float y = min.y; y < max.y; y += gridSize)
						{
							for (float z = min.z; z < max.z; z += gridSize)
							{
								Vector3 voxel = new Vector3(x, y, z) + halfGridSizeVector;
								if (TriangleBoxIntersectionTest.intersects(voxel, halfGridSizeVector, tri.V0, tri.V1, tri.V2))
								{
									voxels.Add(voxel);
								}
							}
						}
					}
				}
			}
		}
	}

	private static Vector3 floorToGrid(Vector3 vector, float unit)
	{
		vector.x = MathUtility.floorToNearest(vector.x, unit);
		vector.y = MathUtility.floorToNearest(vector.y, unit);
		vector.z = MathUtility.floorToNearest(vector.z, unit);
		return vector;
	}

	private static Vector3 ceilToGrid(Vector3 vector, float unit)
	{
		vector.x = MathUtility.ceilToNearest(vector.x, unit);
		vector.y = MathUtility.ceilToNearest(vector.y, unit);
		vector.z = MathUtility.ceilToNearest(vector.z, unit);
		return vector;
	}
}
