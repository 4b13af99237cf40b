/*
 * Builds a fence segment on a tile edge by cloning the flat fence model under itself, shearing
 * that mesh to follow sloped terrain or a block surface, and adding corner posts and an optional
 * middle post. Initialize creates the segment and sets the built-on side before shearing, and
 * terraforming reshears the mesh and moves the recorded posts. Corner posts are rebuilt whenever a
 * nearby wall changes; where two fences of at least equal height meet, a precedence rule lets only
 * one of them own the shared post. Preview rendering instead builds a fixed model with posts at
 * both ends.
 */
using System.Collections.Generic;
using UnityEngine;

public class Fence : Wall, IOnPreviewRendered, ICustomizedVisibilityGridEntry {
	public GameObject flatGO;
	public GameObject postGO;
	public bool hasMidPosts = true;
	/// <summary>
	/// Controls how the mesh follows the ground; see shearToTerrain.
	/// </summary>
	public SlopeShear slopeShear;
	/// <summary>
	/// Corner posts owned by this fence, rebuilt in onNearbyWallChanged and grown in
	/// startAnimateSpawn.
	/// </summary>
	private List<GameObject> postInstances = new List<GameObject>();
	/// <summary>
	/// Maps each corner post to its corner index so onMovedByTerraforming can place it again.
	/// </summary>
	private Dictionary<GameObject, int> postCornerIndices = new Dictionary<GameObject, int>();

	public event OnFenceInitializedHandler onFenceInitialized;

	public delegate void OnFenceInitializedHandler();

	/// <summary>
	/// EDGE_ONLY bends the mesh only when the built-on side is sloped, following that side's slope
	/// line; FULL follows the surface height under every vertex whenever the surface is not flat.
	/// </summary>
	public enum SlopeShear : int {
		EDGE_ONLY = 0,
		FULL = 1
	}

	private GameObject fenceInstance;
	/// <summary>
	/// Created once and then only repositioned by each shearToTerrain call.
	/// </summary>
	private GameObject midPostInstance;
	private CustomColorsAbstract customColors;
	/// <summary>
	/// The unsheared mesh of flatGO; every shear starts from its vertices, so repeated shears never
	/// add up.
	/// </summary>
	private Mesh originalMesh;
	/// <summary>
	/// Sheared copy owned by this fence; OnDestroy frees it, since a Mesh made with Instantiate is
	/// not freed along with the GameObject.
	/// </summary>
	private Mesh meshInstance;

	[System.NonSerialized]
	public bool isParkFence;


	protected override void Awake() {
		base.Awake();

		this.customColors = GetComponentInParent<CustomColorsAbstract>();
	}

	public override void Initialize() {
		// Removes any earlier segment so that calling Initialize again does not stack duplicate
		// models.
		if (this.fenceInstance != null) {
			this.DestroyPart(this.fenceInstance);
			this.fenceInstance = null;
		}

		LandPatch patch = this.gameController.park.getTerrain(this.getTileX(), (this.getTileZ()));
		// A placed fence gets a model only where terrain exists at its tile; a preview always gets
		// one.
		if (this.isPreview || patch != null) {
			this.originalMesh = this.flatGO.GetComponent<MeshFilter>().sharedMesh;

			this.fenceInstance = Object.Instantiate(this.flatGO);
			this.fenceInstance.transform.parent = this.transform;
			this.fenceInstance.transform.localPosition = Vector3.zero;
			this.fenceInstance.transform.localRotation = Quaternion.identity;
			this.fenceInstance.layer = this.gameObject.layer;

			// The built-on side must be known before shearing, because shearToTerrain reads it to
			// pick the surface side.
			if (!this.isPreview) {
				this.updateBuiltOnSide();
				this.shearToTerrain();
			}
		}

		// The wall base registers the fence in the park's wall list only after the model exists.
		base.Initialize();

		this.onFenceInitialized?.Invoke();
	}

	public GameObject getGameObjectForVoxelization() {
		return this.flatGO;
	}

	/// <summary>
	/// Tile in front of the edge: the position is moved half a tile along forward and floored; e.g.
	/// x = 3.0 with forward (1,0,0) gives floor(3.5) = 3.
	/// </summary>
	public override int getTileX() {
		return Mathf.FloorToInt(this.transform.position.x + this.transform.forward.x * 0.5f);
	}

	public override int getTileZ() {
		return Mathf.FloorToInt(this.transform.position.z + this.transform.forward.z * 0.5f);
	}

	/// <summary>
	/// Tile behind the edge, half a tile against forward; in the same example floor(2.5) = 2.
	/// </summary>
	public int getNeighborTileX() {
		return Mathf.FloorToInt(this.transform.position.x + this.transform.forward.x * 0.5f * -1);
	}

	public int getNeighborTileZ() {
		return Mathf.FloorToInt(this.transform.position.z + this.transform.forward.z * 0.5f * -1);
	}

	public override Builder instantiateBuilder() {
		Builder builder = Object.Instantiate((Builder) AssetManager.Instance.fenceBuilderGO);
		builder.setBuiltObject(this);

		return builder;
	}


	protected override void OnDestroy() {
		base.OnDestroy();

		if (this.meshInstance != null) {
			Destroy(this.meshInstance);
		}
	}


	public override void onPositionedForPreview() {
		base.onPositionedForPreview();

		this.updateBuiltOnSide();

		this.shearToTerrain();
	}

	/// <summary>
	/// Blueprints keep the unsheared model.
	/// </summary>
	private void shearToTerrain() {
		if (this.isBlueprint) {
			return;
		}
		int builtOnSide = this.getBuiltOnSide();
		ISurface anchoredTo = this.getAnchoredToSurface(ref builtOnSide);

		if (anchoredTo != null && ((this.slopeShear == SlopeShear.EDGE_ONLY && anchoredTo.isSideSloped(builtOnSide))
			|| (this.slopeShear == SlopeShear.FULL && !anchoredTo.isFlat()))) {
			// Mesh.vertices returns a new array on each read, so this array collects the results
			// while the second read supplies the untouched source vertices.
			Vector3[] originalVertices = this.originalMesh.vertices;

			if (this.meshInstance == null) {
				this.meshInstance = Object.Instantiate(this.originalMesh);
			}

			Vector3[] vertices = this.originalMesh.vertices;

			for (int i = 0; i < originalVertices.Length; i++) {
				Vector3 vertex = vertices[i];

				if (this.slopeShear == SlopeShear.EDGE_ONLY) {
					// Lifts each vertex by how far the slope at its world position lies above the
					// fence origin, so a vertex over ground 0.5 higher moves up 0.5.
					vertex.y += anchoredTo.getSideSlopePosition(builtOnSide, this.transform.TransformPoint(vertex)).y -
					            this.transform.position.y;
				} else {
					vertex.y += anchoredTo.getPoint(this.transform.TransformPoint(vertex)).y -
					            this.transform.position.y;
				}

				originalVertices[i] = vertex;
			}

			this.meshInstance.vertices = originalVertices;
			this.meshInstance.RecalculateNormals();
			this.meshInstance.RecalculateBounds();

			// A sheared fence draws its own mesh, so chunked instancing is switched off for it;
			// the branch below restores the shared mesh and the global setting once the ground is
			// flat again.
			if (this.fenceInstance != null) {
				this.fenceInstance.GetComponent<MeshFilter>().sharedMesh = this.meshInstance;

				if (this.fenceInstance.TryGetComponent<ChunkedMesh>(out var chunkedMesh)) {
					chunkedMesh.enabled = false;
				}
			}
		} else if (this.fenceInstance != null) {
			this.fenceInstance.GetComponent<MeshFilter>().sharedMesh = this.originalMesh;

			if (this.fenceInstance.TryGetComponent<ChunkedMesh>(out var chunkedMesh)) {
				chunkedMesh.enabled = Global.USE_CHUNKED_INSTANCING;
			}
		}

		// The middle post sits at the centre of the anchored side, or at the fence origin when no
		// surface is flush.
		if (!this.isPreview && this.hasMidPosts) {
			if (this.postGO != null) {
				if (this.midPostInstance == null) {
					this.midPostInstance = Object.Instantiate(this.postGO);
					this.midPostInstance.transform.parent = this.transform;
					this.midPostInstance.transform.localRotation = Quaternion.identity;
				}

				if (anchoredTo != null && !this.isPreview) {
					this.midPostInstance.transform.position = anchoredTo.getSideCenterPosition(builtOnSide);
				} else {
					this.midPostInstance.transform.localPosition = new Vector3(0, 0, 0);
				}
			}
		}
	}

	/**
	 * Side index might get changed. Can be used to detect which tile the mesh is anchored at
	 * @return the surface it's anchored at, or null
	 */
	private ISurface getAnchoredToSurface(ref int sideIndex) {
		LandPatch tile = this.gameController.park.getTerrain(this.getTileX(), this.getTileZ());
		if (tile != null && Mathf.Abs(this.transform.position.y - tile.getPoint(this.transform.position).y) < 0.1f) {
			return tile;
		}

		tile = this.gameController.park.getTerrain(this.getNeighborTileX(), this.getNeighborTileZ());
		if (tile != null && Mathf.Abs(this.transform.position.y - tile.getPoint(this.transform.position).y) < 0.1f) {
			// Seen from the tile behind, the same edge is the opposite side, so the index turns by
			// two: side 1 becomes 3, and side 3 becomes 1.
			sideIndex = (sideIndex + 2) % 4;
			return tile;
		}

		Block block = this.gameController.park.blockData.getBlock(this.getTileX(), this.transform.position.y, this.getTileZ());
		if (block != null && Mathf.Abs(this.transform.position.y - block.getPoint(this.transform.position).y) < 0.1f) {
			return block;
		}

		return null;
	}


	/// <summary>
	/// Builds the preview model: the flat segment with posts at x = -0.5 and 0.5, plus a middle
	/// post if enabled. These posts are not recorded in postInstances.
	/// </summary>
	public void onPreviewRendered() {
		this.fenceInstance = Object.Instantiate(this.flatGO);
		this.fenceInstance.transform.parent = this.transform;
		this.fenceInstance.transform.localPosition = Vector3.zero;
		this.fenceInstance.transform.localRotation = Quaternion.identity;

		if (this.postGO != null) {
			GameObject a = Object.Instantiate(this.postGO);
			a.transform.parent = this.transform;
			a.transform.localPosition = new Vector3(-0.5f, 0, 0);
			a.transform.localRotation = Quaternion.identity;

			GameObject b = Object.Instantiate(this.postGO);
			b.transform.parent = this.transform;
			b.transform.localPosition = new Vector3(0.5f, 0, 0);
			b.transform.localRotation = Quaternion.identity;

			if (this.hasMidPosts) {
				GameObject c = Object.Instantiate(this.postGO);
				c.transform.parent = this.transform;
				c.transform.localPosition = new Vector3(0, 0, 0);
				c.transform.localRotation = Quaternion.identity;
			}
		}
	}


	public override void startAnimateSpawn(Vector3 ghostVelocity) {
		base.startAnimateSpawn(ghostVelocity);

		// Posts start at zero height, with full width and depth, and grow upward.
		foreach (GameObject part in this.postInstances) {
			GrowAnimator growAnimator = part.AddComponent<GrowAnimator>();
			growAnimator.startScale = new Vector3(1, 0, 1);
		}
	}

	public override void onNearbyWallChanged() {
		base.onNearbyWallChanged();

		if (this.postGO == null) {
			return;
		}

		// Colliders are removed while the posts are replaced and added back afterwards, so they
		// match the new set of posts.
		MouseCollisions.Instance.removeColliders(this);

		foreach (GameObject part in this.postInstances) {
			this.DestroyPart(part);
		}

		this.postCornerIndices.Clear();
		this.postInstances.Clear();

		// Only this fence's two corners can get a post: the corner at builtOnSide and the next one
		// clockwise.
		int side = this.getBuiltOnSide();
		int sideRow = side;
		int nextSide = (side + 1) % 4;
		bool addedPostForSideRow = true;
		bool addedPostForNextSide = true;
		foreach (Wall wall in this.gameController.park.walls.getNearbyWalls(this.getTileX(), this.getTileZ())) {
			// Only fences at least as tall as this one can take over a shared post.
			if (!(wall is Fence && wall.height >= this.height)) {
				continue;
			}

			Fence fence = (Fence) wall;
			if (fence.postGO == null) {
				continue;
			}

			// a and b are the shared corner as each fence numbers it; -1 means the two fences
			// share no corner or share both.
			int a = this.getSharedCornerWith(fence);
			int b = fence.getSharedCornerWith(this);

			// The other fence owns the shared post if its corner index is higher, if the indices
			// tie and this fence's side is lower, or if it is taller; otherwise this fence keeps
			// its post.
			if (!(a > b || (a == b && side < fence.getBuiltOnSide()) || fence.height > this.height)) {
				continue;
			}

			if (a == sideRow) {
				addedPostForSideRow = false;
			}
			else if (a == nextSide) {
				addedPostForNextSide = false;
			}

			// Once both corners have been given to other fences, no further wall can change the
			// result.
			if (addedPostForSideRow == false && addedPostForNextSide == false) {
				break;
			}
		}

		if (addedPostForSideRow)
		{
			this.instantiatePost(sideRow);
		}
		if (addedPostForNextSide)
		{
			this.instantiatePost(nextSide);
		}

		if (!this.isPreview) {
			MouseCollisions.Instance.addColliders(this);

			// New posts need the parent's custom colours applied.
			if ((addedPostForSideRow || addedPostForNextSide) && this.customColors != null) {
				this.customColors.apply();
			}
		}
	}

	private void instantiatePost(int cornerIndex) {
		GameObject post = Object.Instantiate(this.postGO);
		post.transform.parent = this.transform;
		post.transform.localRotation = Quaternion.identity;
		post.transform.position = this.getCornerPosition(cornerIndex);
		post.layer = this.gameObject.layer;

		this.postInstances.Add(post);
		this.postCornerIndices.Add(post, cornerIndex);
	}

	protected override Vector3 getCornerPosition(int cornerIndex) {
		// The corner index is passed by reference, so it turns by two whenever the fence is
		// anchored on the tile behind.
		ISurface anchoredTo = this.getAnchoredToSurface(ref cornerIndex);
		if (anchoredTo != null) {
			return anchoredTo.getCornerPoint(cornerIndex);
		}
		// Without a surface, the corner lies on the front tile at fence height; e.g. tile (3, 5)
		// with corner 2 gives (4, y, 6).
		return new Vector3(this.getTileX(), this.transform.position.y, (float) this.getTileZ()) + cornerPositions[cornerIndex];
	}

	protected override void onMovedByTerraforming(Vector3 newPosition) {
		base.onMovedByTerraforming(newPosition);

		this.shearToTerrain();

		foreach (KeyValuePair<GameObject, int> pair in this.postCornerIndices) {
			pair.Key.transform.position = this.getCornerPosition(pair.Value);
		}
	}

	public override void deserialize(SerializationContext context, Dictionary<string, object> values) {
		base.deserialize(context, values);

		// Savegames older than version 12 have their fence height snapped to the terrain height at
		// the fence's position.
		if (context.isContext(SerializationContext.Context.Savegame) && context.header.savegameVersion < 12) {
			Vector3 position = this.transform.position;
			position.y = this.gameController.park.getHeightAt(position);
			this.transform.position = position;
		}
	}
}
