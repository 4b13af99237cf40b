/*
 * Shares one copy of a mesh's vertices, triangles and bounds among all users of that mesh,
 * counting uses and dropping the entry when the count reaches zero. The instance is created lazily
 * on a new GameObject and forgotten when that object is destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

public class MouseColliderMeshCache : MonoBehaviour {

	public class MouseColliderMeshData {
		public int usesCount = 0;
		public Vector3[] vertices;
		public int[] triangles;
		public Bounds bounds;
	}

	private static MouseColliderMeshCache __instance;
	public static MouseColliderMeshCache Instance {
		get {
			if (__instance == null) {
				// Lazily creates a host GameObject the first time the instance is requested.
				__instance = new GameObject("MouseColliderMeshCache").AddComponent<MouseColliderMeshCache>();
			}
			return __instance;
		}
	}

	private void OnDestroy() {
		// Lets the next Instance access create a fresh cache.
		__instance = null;
	}

	// all the meshes that are being used
	private Dictionary<Mesh,MouseColliderMeshData> meshDataCache = new Dictionary<Mesh, MouseColliderMeshData>();

	// Caches a mesh and it's mouse collider data.
	public MouseColliderMeshData addMesh(Mesh mesh) {
		MouseColliderMeshData meshData;
		if (!this.meshDataCache.TryGetValue(mesh, out meshData)) {
			meshData = new MouseColliderMeshData();
			meshData.bounds = mesh.bounds;
			meshData.vertices = mesh.vertices;
			meshData.triangles = mesh.triangles;
			this.meshDataCache.Add(mesh, meshData);
		}
		// Incremented for new and existing entries alike, so each addMesh needs one matching
		// removeMesh.
		meshData.usesCount++;
		return meshData;
	}

	public void removeMesh(Mesh mesh) {
		MouseColliderMeshData meshData;
		if (this.meshDataCache.TryGetValue(mesh, out meshData)) {
			meshData.usesCount -= 1;
			// Removing a mesh that was never added does nothing.
			if (meshData.usesCount <= 0) {
				this.meshDataCache.Remove(mesh);
			}
		}
	}
}
