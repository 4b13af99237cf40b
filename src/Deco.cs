using UnityEngine;

/// <summary>
/// A freely placed decoration object. The fields set how the deco builder places it (grid,
/// surfaces, height steps); a built deco adds its scenery score to the visibility grid and, unless
/// told otherwise, follows the ground when the tile it stands on is terraformed.
/// </summary>
[SerializedPosition, SerializedRotation]
public class Deco : BuildableObject, IVisibilityGridEntry, ITileListenerTerraformingChange, IResearchable
{
	public enum OrientationAlongNormal
	{
		UP,
		FORWARD
	}

	/// <summary>
	/// The research package that unlocks this deco in scenarios.
	/// </summary>
	public string researchPackage = "uncategorized";

	public bool buildOnGrid;
	public bool defaultSnapToGridCenter = true;
	public float defaultGridSubdivision = 1f;
	public float gridSnapOffset;
	public float heightChangeDelta = 0.25f;
	public bool randomRotation;
	public LayerMask buildOnLayerMask = -1;
	public bool stickToAnySurface;
	public bool stickToHorizontalSurfaces;
	public bool stickToVerticalSurfaces;
	public float stickToSurfaceForwardOffset;
	public bool snapToDefaultHeightWhenStickingToSurface;
	public bool orientToSurfaceNormal;
	public OrientationAlongNormal axisToOrientAlongSurfaceNormal = OrientationAlongNormal.UP;
	public bool useGhostMaterial = true;

	/// <summary>
	/// Whether guests can look through it; a deco that can't blocks the view in the visibility grid.
	/// </summary>
	public bool canSeeThrough = true;

	/// <summary>
	/// Scenery score set in the scenario editor; 0 keeps the default.
	/// </summary>
	[Serialized]
	[DontSerializeIfValue(0f)]
	public float overrideSceneryRatingScore;

	/// <summary>
	/// False for decos that another object places and moves itself (fences of land patches).
	/// </summary>
	public bool registerTileListeners = true;

	private const float defaultSceneryRatingScore = 0.1f;

	private bool registeredAtTile;
	private int tileX;
	private int tileZ;
	private float groundHeight;

	public VisibilityGridEntryData visibilityGridData { get; set; }

	public override void Initialize()
	{
		base.Initialize();
		if (isPreview)
		{
			return;
		}

		gameController.park.visibilityGrid.add(this);
		if (registerTileListeners)
		{
			tileX = Mathf.FloorToInt(transform.position.x);
			tileZ = Mathf.FloorToInt(transform.position.z);
			groundHeight = gameController.park.getHeightAt(transform.position);
			gameController.park.tileTerraformingChangeRegistry.addObject(this, tileX, tileZ);
			registeredAtTile = true;
		}
	}

	protected override void onKill()
	{
		base.onKill();
		if (isPreview)
		{
			return;
		}

		gameController.park.visibilityGrid.remove(this);
		if (registeredAtTile)
		{
			gameController.park.tileTerraformingChangeRegistry.removeObject(this, tileX, tileZ);
			registeredAtTile = false;
		}
	}

	/// <summary>
	/// A deco standing on the ground moves up or down with it; one placed above it stays.
	/// </summary>
	public virtual void onTileTerraformed()
	{
		float newGroundHeight = gameController.park.getHeightAt(transform.position);
		if (Mathf.Abs(transform.position.y - groundHeight) < 0.01f)
		{
			Vector3 position = transform.position;
			position.y = newGroundHeight;
			onMovedByTerraforming(position);
		}
		groundHeight = newGroundHeight;
	}

	protected virtual void onMovedByTerraforming(Vector3 newPosition)
	{
		transform.position = newPosition;
		updateLogicTransform();
	}

	/// <summary>
	/// Scales the wobble of the ghost while it is being placed; 0 for rigid parts.
	/// </summary>
	public virtual float previewWobbleMultiplier()
	{
		return 1f;
	}

	/// <summary>
	/// Called once a built deco has started, with the velocity its ghost had when placed; drops it
	/// in, carrying the ghost's swing on into its wobble.
	/// </summary>
	public virtual void startAnimateSpawn(Vector3 ghostVelocity)
	{
		WiggleDropAnimator wiggleDropAnimator = gameObject.AddComponent<WiggleDropAnimator>();
		wiggleDropAnimator.ghostVelocity = ghostVelocity;
		wiggleDropAnimator.plopParticlesGO = ScriptableSingleton<AssetManager>.Instance.plopParticlesSmallGO;
	}

	public override Builder instantiateBuilder()
	{
		Builder builder = Instantiate(ScriptableSingleton<AssetManager>.Instance.decoBuilderGO);
		builder.setBuiltObject(this);
		return builder;
	}

	public VoxelizeInstruction getVoxelizeInstruction()
	{
		return new VoxelizeInstruction
		{
			flags = canSeeThrough ? VisibilityGridObjectTypeFlag.SOLID : VisibilityGridObjectTypeFlag.SOLID_OPAQUE,
			localToWorldMatrix = logicTransform.localToWorldMatrix,
			obj = this
		};
	}

	public virtual VisualScoreInfo getVisualScore()
	{
		float score = overrideSceneryRatingScore != 0f ? overrideSceneryRatingScore : defaultSceneryRatingScore;
		return new VisualScoreInfo(score, getReferenceName(), 10f);
	}

	public uint getVisibilityGridOctreeID()
	{
		return objectID;
	}

	public BuildableObject getBuildableObject()
	{
		return this;
	}

	public ResearchCategoryType getResearchCategory()
	{
		return ResearchCategoryType.DECO;
	}

	public string getResearchReferenceName()
	{
		return researchPackage;
	}

	public string getResearchName()
	{
		return I18N.GetString(researchPackage);
	}

	public bool isResearchableInPark()
	{
		return DLC.isOwnedAndEnabledInCurrentPark(dlcID);
	}

	/// <summary>
	/// In a scenario only once its research package is unlocked; always in sandbox parks and the
	/// scenario editor.
	/// </summary>
	public override bool isAvailable()
	{
		if (!base.isAvailable())
		{
			return false;
		}
		return GameController.Instance?.park?.scenario == null || GameController.Instance.park.scenario.research.isUnlocked(getResearchReferenceName()) || GameController.Instance.isInScenarioEditor;
	}
}
