/*
 * Serves mouse picking against buildable objects. Static colliders are stored in an octree under
 * their world bounds, while dynamic ones sit in a plain list that every query scans. Each query
 * gathers octree candidates into a shared list, then runs per-triangle tests on those candidates
 * and on every dynamic collider. Colliders come from a pool and are returned to it on removal,
 * including lazily during queries when their GameObject has been destroyed. Octree removal uses
 * the bounds recorded at insertion, so a static collider must be removed before it is re-added
 * elsewhere.
 */
using UnityEngine;
using System.Collections.Generic;

public class MouseCollisions {
	
	// contains a cube, that contains a mouseCollider, that is contained within an octree structure
	public Octree<MouseCollider> octree;
	// pool for spawning and recycling mouse colliders 
	private readonly ObjectPool<MouseCollider> mouseCollidersPool = new ObjectPool<MouseCollider>(500);

	/// <summary>
	/// Non-static colliders, never put in the octree and tested on every query.
	/// </summary>
	private readonly List<MouseCollider> dynamicColliders = new List<MouseCollider>();

	/// <summary>
	/// Buffer passed to the octree for candidate lookups and reused across queries.
	/// </summary>
	private readonly List<MouseCollider> queryList= new List<MouseCollider>(20);

	// stuff for getting mesh-colliders through recursive meshFilter search
	private List<MeshFilter> resultListMeshFilter = new List<MeshFilter>();

	private static MouseCollisions __instance;
	public static MouseCollisions Instance {
		get {
			if (__instance == null) {
				__instance = new MouseCollisions();
			}
			return __instance;
		}
	}

	/// <summary>
	/// Dropping the instance makes the next Instance access build a new octree sized to the current
	/// park.
	/// </summary>
	public static void cleanup() {
		if (__instance != null) {
			__instance.doCleanup();
		}
	}


	// do not allow instances from the outside
	private MouseCollisions() {
		// The octree spans the park from the origin, for example a 100 x 20 x 100 park gives
		// center (50, 10, 50) and size (100, 20, 100).
		var boundsSize = new Vector3(GameController.Instance.park.xSize, GameController.Instance.park.ySize, GameController.Instance.park.zSize);
		this.octree = new Octree<MouseCollider>(new Bounds(boundsSize / 2f, boundsSize),8,0.5f);
	}

	public void updateCollider(MouseCollider mouseCollider) {
		// Only static colliders live in the octree; if removal fails, the collider is not
		// registered and is not added.
		if (!mouseCollider.isStatic) {
			return;
		}

		if (!this.removeColliderFromStructure(mouseCollider))
			return;

		this.addColliderToStructure(mouseCollider);
	}


	#region add/remove collider from buildableObject
	public void addColliders(BuildableObject buildableObject) {
		this.addColliders(buildableObject, buildableObject.gameObject, false);
	}

	public void addColliders(BuildableObject buildableObject, GameObject gameObject, bool addition = true) {
		// Without addition, existing colliders are removed first, so the object's collider set is
		// rebuilt rather than extended.
		if (!addition) {
			this.removeColliders(buildableObject);
		}
		// Includes inactive children and refills the reused list.
		gameObject.transform.GetComponentsInChildren(true, this.resultListMeshFilter);
		foreach (MeshFilter meshFilter in this.resultListMeshFilter) {
			if (meshFilter.gameObject.layer == 25 || meshFilter.gameObject.layer == 1) {
				continue;
			}

			var smb = meshFilter.GetComponentInParent<SerializedMonoBehaviour>();
			// Meshes owned by a different nested buildable object, item or person are skipped,
			// leaving only this object's own or unowned meshes.
			if (smb != buildableObject && (smb is BuildableObject || smb is Item || smb is Person)) {
				continue;
			}

			if (meshFilter.sharedMesh == null) {
				continue;
			}

			this.addCollider(buildableObject, meshFilter, true);
		}
	}

	public void addCollider(BuildableObject buildableObject, MeshFilter meshFilter, bool cache) {
		this.addCollider(buildableObject,meshFilter.gameObject, meshFilter.sharedMesh, cache);
	}
	public void addCollider(BuildableObject buildableObject, GameObject gameObject, Mesh mesh, bool cache) {
		if (!SerializedMonoBehaviour.exists(buildableObject))
			return;

		var mouseCollider = this.mouseCollidersPool.spawn();
		mouseCollider.buildableObject = buildableObject;
		mouseCollider.gameObject = gameObject;

		// The collider's static flag is copied from the object at add time and decides which
		// structure holds it.
		mouseCollider.setMesh(mesh, buildableObject.isStatic, buildableObject.mouseColliderMargin,cache);

		if (buildableObject.mouseColliders == null) {
			buildableObject.mouseColliders = new List<MouseCollider>();
		}
		buildableObject.mouseColliders.Add(mouseCollider);
		// Must follow setMesh, since placement reads isStatic and the bounds it sets.
		addColliderToStructure(mouseCollider);
	}

	public void removeColliders(BuildableObject buildableObject) {
		if (GameController.Instance.isQuittingGame || buildableObject.mouseColliders == null)
			return;

		foreach (var mouseCollider in buildableObject.mouseColliders) {
			// Removal happens before recycle because recycle resets oldBounds, which octree
			// removal needs.
			this.removeColliderFromStructure(mouseCollider);
			mouseCollider.recycle();
			mouseCollidersPool.recycle(mouseCollider);
		}
		buildableObject.mouseColliders = null;
	}

	public void removeColliders(BuildableObject buildableObject, GameObject gameObject) {
		if (GameController.Instance.isQuittingGame)
			return;

		if (buildableObject == null) {
			Debug.LogError("Can't remove mouse collider, no buildable object provided");
			return;
		}
		if (!SerializedMonoBehaviour.exists(buildableObject))
			return;

		if (gameObject == null) {
			Debug.LogError("Can't remove mouse collider, no game object provided");
			return;
		}

		if (buildableObject.mouseColliders != null) {
			// walk backwards to avoid issues when deleting
			for (var i = buildableObject.mouseColliders.Count - 1; i >= 0; i--) {
				var mouseCollider = buildableObject.mouseColliders[i];

				// gets rids of mouse colliders whose gameobjects are gone, the ones provided and children of the provided game object
				if (mouseCollider.gameObject == null || mouseCollider.gameObject == gameObject || mouseCollider.gameObject.transform.IsChildOf(gameObject.transform)) {
					// The collider goes back to the pool only when it was actually found in its
					// structure.
					if (removeCollider(mouseCollider)) {
						mouseCollider.recycle();
						mouseCollidersPool.recycle(mouseCollider);
					}
				}
			}
		}
	}

	/// <summary>
	/// Drops the collider from its owner's list and reports whether it was removed from the octree
	/// or the dynamic list.
	/// </summary>
	private bool removeCollider(MouseCollider mouseCollider) {

		if (mouseCollider.buildableObject == null) {
			Debug.LogWarning("Mouse collider's buildable object is null");
		} else {
			mouseCollider.buildableObject.mouseColliders.Remove(mouseCollider);
		}
		return removeColliderFromStructure(mouseCollider);
	}

	private void addColliderToStructure(MouseCollider mouseCollider) {
		if (mouseCollider.isStatic) {
			// getAndStoreBounds records the world bounds in oldBounds, which later removal relies
			// on.
			octree.add(mouseCollider, mouseCollider.getAndStoreBounds());
			return;
		}

		dynamicColliders.Add(mouseCollider);
	}

	private bool removeColliderFromStructure(MouseCollider mouseCollider) {
		if (mouseCollider.isStatic) {
			return octree.remove(mouseCollider, mouseCollider.oldBounds);
		}
		return dynamicColliders.Remove(mouseCollider);
	}
	#endregion

	private void doCleanup() {
		__instance = null;
	}

	public MouseCollider.HitInfo raycast(Ray ray,float maxDistance) {
		var info = new MouseCollider.HitInfo();
		// The best distance starts at maxDistance and is passed to each collider, so every later
		// hit must be closer; the nearest hit wins, and with no hit hitSomething stays false.
		info.hitDistance = maxDistance;

		this.octree.getColliding(ray, maxDistance, this.queryList);
		for (var i = 0; i < this.queryList.Count; i++) {
			if (!this.checkAndSanitizeCollider(this.queryList[i]))
				continue;

			var hitInfo = this.queryList[i].raycast(ray, info.hitDistance);
			if (hitInfo.hitSomething) {
				info = hitInfo;
			}
		}

		for (var i = 0; i < this.dynamicColliders.Count; i++) {
			if (!this.checkAndSanitizeCollider (this.dynamicColliders[i]))
				continue;

			var hitInfo = this.dynamicColliders[i].raycast(ray, info.hitDistance);
			if (hitInfo.hitSomething) {
				info = hitInfo; 
			}
		}
		return info;
	}

	/// <summary>
	/// Returns every hit, unsorted, each tested against the full maxDistance.
	/// </summary>
	public MouseCollider.HitInfo[] raycastAll(Ray ray, float maxDistance) {
		var list = new List<MouseCollider.HitInfo>();
		this.octree.getColliding(ray, maxDistance, this.queryList);
		for (var i = 0; i < this.queryList.Count; i++) {
			if (!this.checkAndSanitizeCollider(this.queryList[i]))
				continue;

			var hitInfo = this.queryList[i].raycast(ray, maxDistance);
			if (hitInfo.hitSomething) {
				list.Add(hitInfo);
			}
		}

		for (var i = 0; i < this.dynamicColliders.Count; i++) {
			if (!this.checkAndSanitizeCollider(this.dynamicColliders[i]))
				continue;

			var hitInfo = this.dynamicColliders[i].raycast(ray, maxDistance);
			if (hitInfo.hitSomething) {
				list.Add(hitInfo);
			}
		}
		return list.ToArray();
	}

	/// <summary>
	/// Each collider contributes at most one hit, with only the object and hit flag set.
	/// </summary>
	public MouseCollider.HitInfo[] boxcastAll(Bounds bounds) {
		var list = new List<MouseCollider.HitInfo>();
		this.octree.getColliding(bounds, this.queryList);
		for (var i = 0; i < this.queryList.Count; i++) {
			if (!this.checkAndSanitizeCollider(this.queryList[i]))
				continue;

			var hitInfo = this.queryList[i].boxcast(bounds);
			if (hitInfo.hitSomething) {
				list.Add(hitInfo);
			}
		}

		for (var i = 0; i < this.dynamicColliders.Count; i++) {
			if (!this.checkAndSanitizeCollider(this.dynamicColliders[i]))
				continue;

			var hitInfo = this.dynamicColliders[i].boxcast(bounds);
			if (hitInfo.hitSomething) {
				list.Add(hitInfo);
			}
		}
		return list.ToArray();
	}

	/// <summary>
	/// Colliders whose GameObject is gone are removed and recycled here; false tells the caller to
	/// skip them.
	/// </summary>
	private bool checkAndSanitizeCollider(MouseCollider mouseCollider) {
		if (mouseCollider.gameObject == null) {
			if (this.removeCollider(mouseCollider)) {
				mouseCollider.recycle();
				mouseCollidersPool.recycle(mouseCollider);
			}
			return false;
		}

		return true;
	}
}
