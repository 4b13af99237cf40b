using UnityEngine;
using System.Collections.Generic;

// Represents a collider that is used to see if the player is hovering on top of it with the mouse.
// Because doing raycasts against any possible object in the game would be way too slow,
// we store a triangle-based representation of each object so we can quickly test if the mouse slopes.
// On top of that, we store a simple bounding box (axis aligned) of the object within an octree.
// This way, we can first query a bunch of mouse colliders at once in constant time by using a raycast against the octree.
// The returned MouseColliders then can be tested again, this time with the triangle representation.
public class MouseCollider {
	
	#region cache-unrelated fields
	/// <summary>
	/// Shared by every MouseCollider built with cache=true, keyed by mesh; entries are never
	/// dropped one by one, only all at once by cleanup().
	/// </summary>
	private static Dictionary<Mesh,MeshCache> meshMeshCacheAssoc = new Dictionary<Mesh, MeshCache>();
	private Vector3[] vertices;
	private int[] triangles;
	
	public BuildableObject buildableObject;
	public GameObject gameObject;
	private Bounds bounds;
	#endregion

	/// <summary>
	/// Static colliders live in the octree; non-static ones are kept in a flat list and tested on
	/// every query.
	/// </summary>
	public bool isStatic { get; private set; }
	/// <summary>
	/// World-space bounds last put into the octree; removal needs exactly these, so they must be
	/// refreshed each time the collider is re-added.
	/// </summary>
	public Bounds oldBounds { get; private set; }

	private class MeshCache {
		public Vector3[] vertices;
		public int[] triangles;
	}

	public static void cleanup() {
		meshMeshCacheAssoc.Clear();
	}

	// Sets the mesh for this MouseCollider.
	public void setMesh(Mesh mesh, bool isMeshStatic, Vector3 margin, bool cache) {
		// Without caching, each collider holds its own copy of the vertex and triangle arrays read
		// from the mesh.
		if (!cache) {
			this.vertices = mesh.vertices;
			this.triangles = mesh.triangles;
		} else {
			MeshCache meshCache;
			// With caching, colliders sharing a mesh share the arrays, which then must never be
			// modified in place.
			if (!meshMeshCacheAssoc.TryGetValue(mesh, out meshCache)) {
				meshCache = new MeshCache();
				meshCache.vertices = mesh.vertices;
				meshCache.triangles = mesh.triangles;
				meshMeshCacheAssoc.Add(mesh, meshCache);
			}
			this.vertices = meshCache.vertices;
			this.triangles = meshCache.triangles;
		}

		this.bounds = mesh.bounds;
		// Margin grows the full size, so each side grows by half of it; a margin of (1,0,0) widens
		// the box by 0.5 on each x side.
		this.bounds.size += margin;
		this.isStatic = isMeshStatic;
	}

	// Recycles the mouse collider.
	public void recycle() {
		this.gameObject = null;
		this.buildableObject = null;

		// Zero bounds keep a pooled collider from reporting a stale octree position before it is
		// added again.
		this.oldBounds = new Bounds(Vector3.zero, Vector3.zero);
		this.bounds = this.oldBounds;

		this.vertices = null;
		this.triangles = null;
	}

	// Updates the position in the octree, bounding box must have changed manually beforehand.
	public void updatePosition() {
		// Only static colliders move in the octree; non-static ones return early in
		// updateCollider.
		MouseCollisions.Instance.updateCollider(this);
	}

	// Raycasts against the triangle representation of this MouseCollider.
	public struct HitInfo {
		public bool hitSomething;
		public GameObject hitObject;
		public Vector3 hitPosition;
		public Vector3 hitNormal;
		public float hitDistance;
	}

	public HitInfo raycast(Ray ray, float maxDistance) {
		var info = new HitInfo();
		// MaxValue lets the first triangle hit always win the closer-hit comparison below.
		info.hitDistance = float.MaxValue;

		if (this.gameObject == null) {
			Debug.Log("null for GameObject of MouseCollider " + this.buildableObject);
			return info;
		}
		// Assumes buildableObject is set whenever gameObject is; a recycled collider has both null
		// and returns above.
		if (!this.buildableObject.isActiveAndEnabled || !this.gameObject.activeInHierarchy) {
			return info;
		}

		float tmp;
		// Cheap world-space box test first; tmp is the distance to the box, so a box beyond
		// maxDistance skips all triangles.
		if (!this.gameObject.transform.TransformBounds(this.bounds).IntersectRay(ray, out tmp) || tmp > maxDistance) {
			return info;
		}

		// Triangles are index triples; every triangle is tested so the nearest hit is kept, not
		// the first.
		for (int i = 0; i < this.triangles.Length; i+=3) {
			var a = this.gameObject.transform.TransformPoint(this.vertices[this.triangles[i]]);
			var b = this.gameObject.transform.TransformPoint(this.vertices[this.triangles[i + 1]]);
			var c = this.gameObject.transform.TransformPoint(this.vertices[this.triangles[i + 2]]);
			float distance;
			if (!TriangleRayIntersectionTest.intersects(a, b, c, ray, out distance)) {
				continue;
			}

			if (distance > maxDistance || distance > info.hitDistance) {
				continue;
			}

			// The normal's side depends on winding order; dot is computed but not used.
			var normal = Vector3.Cross(c - b, a - b).normalized;
			var dot = Vector3.Dot(ray.direction, normal);

			info.hitDistance = distance;
			info.hitPosition = ray.GetPoint(distance);
			info.hitNormal = normal;
			info.hitObject = this.gameObject;
			info.hitSomething = true;
		}

		return info;
	}

	public HitInfo boxcast(Bounds castBounds) {
		var info = new HitInfo();

		if (this.gameObject == null) {
			Debug.Log("null for GameObject of MouseCollider " + this.buildableObject);
			return info;
		}
		// Unlike raycast, this checks activeSelf, so an object under an inactive parent can still
		// be hit.
		if (!this.buildableObject.isActiveAndEnabled || !this.gameObject.activeSelf) {
			return info;
		}

		if (!this.gameObject.transform.TransformBounds(this.bounds).Intersects(castBounds)) {
			return info;
		}

		for (int i = 0; i < this.triangles.Length; i += 3) {
			var a = this.gameObject.transform.TransformPoint(this.vertices[this.triangles[i]]);
			var b = this.gameObject.transform.TransformPoint(this.vertices[this.triangles[i + 1]]);
			var c = this.gameObject.transform.TransformPoint(this.vertices[this.triangles[i + 2]]);

			if (TriangleBoxIntersectionTest.intersects(castBounds.center, castBounds.extents, a, b, c)) {
				info.hitObject = this.gameObject;
				info.hitSomething = true;
				// Any single overlapping triangle is enough, so distance, position and normal are
				// left unset.
				break;
			}
		}

		return info;
	}

	// gets and stores the current bounds of this MouseCollider, so it knows where to move when updated next time
	public Bounds getAndStoreBounds() {
		if (this.gameObject == null) {
			Debug.LogError("Cannot compute bounds of mouse collider " + this.buildableObject + " because the game object is gone!");
			return default(Bounds);
		}

		// Must be called whenever the collider goes into the octree, since removal looks it up by
		// oldBounds.
		this.oldBounds = this.gameObject.transform.TransformBounds(this.bounds);
		return this.oldBounds;
	}
}
