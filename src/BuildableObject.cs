/*
 * Base component for anything the player can place in the park. It tracks price and refund value,
 * tests whether its current placement is buildable, and handles removal. Initialize records the
 * logic transform and, for non-preview objects, notifies tile listeners and registers bounding
 * volumes, which also wakes any supports they touch; onKill reverses these steps. canBuild
 * combines position rights, bounding-volume collisions, the underground rule and the results of
 * child buildable objects into one CanBuild value. Collision queries write into static lists
 * shared by every instance, so a returned list is only valid until the next query on any object.
 */
using System;
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;
using Random = System.Random;

[DisallowMultipleComponent]
public class BuildableObject : SerializedMonoBehaviour, IFixedStartEvent, IEventedObject, IExtractString
{
	/// <summary>
	/// Returned by getCategoryTag when categoryTag is null or empty.
	/// </summary>
	private const string UndefinedCategoryTag = "Other";


	[BuildableObjectThemeTagProperty] public string themeTag = "Generic";

	[SerializeField] private string displayName;

	[BuildableObjectCategoryTagProperty] public string categoryTag;

	[BuildableObjectGroupTagProperty] public string groupTag;

	[SerializeField] internal DLC_ID dlcID;

	/// <summary>
	/// Layers that getCollidingObjects tests this object's build volumes against.
	/// </summary>
	[EnumFlags] public BoundingVolume.Layers collidesWith = BoundingVolume.Layers.Buildvolume;

	public float price;

	public bool canBeBlueprinted = true;

	public bool isStatic = true;

	public bool isAvailableInParks = true;

	/// <summary>
	/// Objects with this flag (and not marked indestructible) are removed by a new build instead of
	/// blocking it, in both canBuild and destructCollidingObjects.
	/// </summary>
	public bool canAutoRemove;

	public Vector3 mouseColliderMargin;

	[NonSerialized] public List<MouseCollider> mouseColliders;

	public CaldavoEvent spawnSound = new CaldavoEvent();

	public CaldavoEvent despawnSound = new CaldavoEvent();

	/// <summary>
	/// Stored by the game's own serializer but skipped when false and skipped in blueprints, so a
	/// copied blueprint never carries the flag.
	/// </summary>
	[NonSerialized] [Serialized] [DontSerializeIfValue(false)] [DontSerializeIn(SerializationContext.Context.Blueprint)]
	public bool isMarkedIndestructible;

	/// <summary>
	/// Set by Initialize in the scenario editor. It makes the object non-refundable and is not
	/// written into blueprints.
	/// </summary>
	[Serialized] [DontSerializeIfValue(false)] [DontSerializeIn(SerializationContext.Context.Blueprint)]
	private bool hasBeenPlacedInScenarioEditor;

	/// <summary>
	/// Only one of the conditions checked in canBeDestroyedByPlayer; set through
	/// setCanBeDestroyedByPlayer.
	/// </summary>
	private bool __canBeDestroyedByPlayer = true;

	/// <summary>
	/// Cleared by executeDestruct before paying out, so a refund is paid at most once.
	/// </summary>
	[NonSerialized] public bool canBeRefunded = true;

	public LogicTransform logicTransform { get; private set; } = new LogicTransform();

	/// <summary>
	/// Preview objects and objects placed in the scenario editor never return money.
	/// </summary>
	public bool isRefundable => canBeRefunded && !hasBeenPlacedInScenarioEditor && !isPreview;

	/// <summary>
	/// Cached by getCrossedTilesInstance and rebuilt when the Y rotation changes.
	/// </summary>
	protected CrossedTiles _crossedTiles;

	private bool customSizeBehaviourLoaded = false;

	private CustomSize _lazyLoadedCustomSizeBehaviour;

	private BuildableObject[] _lazyLoadedChildBuildableObjects;

	private List<GameObject> boundingVolumeColliding;

	/// <summary>
	/// Uses a separate loaded flag because a missing CustomSize caches as null, and a null check
	/// alone would repeat GetComponent on every access.
	/// </summary>
	private CustomSize lazyLoadedCustomSizeBehaviour
	{
		get
		{
			if (!customSizeBehaviourLoaded)
			{
				_lazyLoadedCustomSizeBehaviour = GetComponent<CustomSize>();
				customSizeBehaviourLoaded = true;
			}

			return _lazyLoadedCustomSizeBehaviour;
		}
	}

	/// <summary>
	/// Includes this object itself, since GetComponentsInChildren also returns the component on its
	/// own GameObject.
	/// </summary>
	private BuildableObject[] lazyLoadedChildBuildableObjects
	{
		get
		{
			if (_lazyLoadedChildBuildableObjects == null)
			{
				_lazyLoadedChildBuildableObjects = GetComponentsInChildren<BuildableObject>();
			}

			return _lazyLoadedChildBuildableObjects;
		}
	}

	/// <summary>
	/// Scratch lists shared by all instances to avoid allocating on each query. Results handed out
	/// from them are overwritten by the next call.
	/// </summary>
	private static List<BuildableObject> collidingBuildableObjectsResultList = new List<BuildableObject>();

	private static List<GameObject> collidingObjectsResultList = new List<GameObject>();

	private static List<GameObject> collidingSupportsList = new List<GameObject>();

	private static HashSet<Support> notifiedSupportsSet = new HashSet<Support>();

	private static List<BoundingVolume> boundingVolumesResultList = new List<BoundingVolume>();

	public static void cleanup()
	{
		collidingBuildableObjectsResultList?.Clear();
		collidingObjectsResultList?.Clear();
		collidingSupportsList?.Clear();
		notifiedSupportsSet?.Clear();
		boundingVolumesResultList?.Clear();
		// Replaces the list instance after clearing it, while the other lists are only emptied.
		boundingVolumesResultList = new List<BoundingVolume>();
	}

	/// <summary>
	/// Caches are reset here so a re-initialized object looks its components up again instead of
	/// reusing earlier results.
	/// </summary>
	public override void Initialize()
	{
		base.Initialize();
		updateLogicTransform();
		// Only real placements in the editor are flagged, so previews stay refundable.
		if (!isPreview && gameController.isInScenarioEditor)
		{
			hasBeenPlacedInScenarioEditor = true;
		}

		customSizeBehaviourLoaded = false;
		_lazyLoadedCustomSizeBehaviour = null;
		_lazyLoadedChildBuildableObjects = null;
		boundingVolumeColliding?.Clear();
		boundingVolumeColliding = null;
		// Previews neither notify tile listeners nor register bounding volumes, so they do not
		// take part in collision queries or wake supports.
		if (!isPreview)
		{
			notifyObjectChangeListeners();
			registerBoundingVolumes();
		}
	}

	public override Vector3 getPositionForSerialization()
	{
		return logicTransform.position;
	}

	public override Quaternion getRotationForSerialization()
	{
		return logicTransform.rotation;
	}

	/// <summary>
	/// The CustomSize scale is applied so serialized position and rotation, and the logic
	/// transform, reflect resized objects.
	/// </summary>
	public virtual void updateLogicTransform()
	{
		var scale = Vector3.one;
		var customSize = lazyLoadedCustomSizeBehaviour;
		if (customSize is not null)
		{
			scale = customSize.getScaleFactor();
		}

		logicTransform.update(transform, scale);
	}

	/// <summary>
	/// Passing true makes notifyCollidingSupports register each bounding volume before querying
	/// supports.
	/// </summary>
	protected virtual void registerBoundingVolumes()
	{
		notifyCollidingSupports(true);
	}

	/// <summary>
	/// Removal only starts from the building tool; when the tool is off, the context click does
	/// nothing.
	/// </summary>
	public virtual void onContextClick(bool isInBuildingTool)
	{
		if (!isInBuildingTool)
		{
			return;
		}

		var mouseTool = GameController.Instance.getActiveMouseTool();
		bool pauseFail;
		// While the connected-block builder is active, removal is blocked whenever it would break
		// the no-building-while-paused goal.
		if (mouseTool is ConnectedBlockBuilder && GameController.Instance.park.scenario.goals
			    .buildingWillFailNoBuildingWhilePausingGoal(out pauseFail))
		{
			return;
		}

		if (!canBeDestroyedByPlayer())
		{
			// The error is shown only for indestructible objects outside the editor; other
			// refusals return silently.
			if (isMarkedIndestructible && !gameController.isInScenarioEditor)
			{
				ErrorMessageController.showErrorMessage(GlobalStrings.OBJECT_CANT_REMOVE);
			}

			return;
		}

		// Objects that need confirmation go through a dialog, whose confirm callback adds the same
		// DestructCommand.
		if (!requiresDestroyConfirmation())
		{
			CommandController.Instance.addCommand<DestructCommand>(new DestructCommand(this));
		}
		else
		{
			launchDestructConfirmationWindow();
		}
	}

	private void launchDestructConfirmationWindow()
	{
		// When removal would break the pause goal, the dialog shows that warning (optional or
		// required wording) instead of the generic question.
		if (GameController.Instance.park.scenario.goals.buildingWillFailNoBuildingWhilePausingGoal(out var optional))
		{
			string message;
			if (optional)
			{
				message = GlobalStrings.BUILDING_VIOLATES_NO_BUILDING_WHILE_PAUSING_GOAL_OPTIONAL;
			}
			else
			{
				message = GlobalStrings.BUILDING_VIOLATES_NO_BUILDING_WHILE_PAUSING_GOAL;
			}

			ConfirmationWindow.launch(message, onDestructionConfirmed);
		}
		else
		{
			ConfirmationWindow.launch(I18N.GetString("Are you sure you want to remove this?"), getName(),
				onDestructionConfirmed);
		}
	}

	private void onDestructionConfirmed()
	{
		CommandController.Instance.addCommand<DestructCommand>(new DestructCommand(this));
	}

	public bool destruct()
	{
		var objects = new List<SerializedMonoBehaviour>();
		// Collects the objects retrieveObjectsBelongingToThis returns and destructs each buildable
		// one. The result is true if any of them was killed.
		retrieveObjectsBelongingToThis(objects);

		var result = false;
		foreach (SerializedMonoBehaviour o in objects)
		{
			if (o is BuildableObject)
			{
				result |= ((BuildableObject)o).executeDestruct();
			}
		}

		return result;
	}

	/// <summary>
	/// Kills the object, then refunds its remaining value once and raises the destruction events.
	/// Returns false when TryKill did not kill it.
	/// </summary>
	protected virtual bool executeDestruct()
	{
		TryKill();
		if (hasBeenKilled)
		{
			if (isRefundable)
			{
				var remainingValue = getRemainingValue();
				canBeRefunded = false;
				// A zero refund skips both the transaction and the floating money label.
				if (remainingValue != 0f)
				{
					GameController.Instance.park.parkInfo.moneyTransaction(remainingValue,
						MonthlyTransactions.Transaction.CONSTRUCTION);
					MoneyLabelMerger.Instance.AddLabel(new MoneyLabelMerger.MoneyLabel
					{
						money = remainingValue,
						worldPosition = getMoneyLabelPosition(),
						useWorldPosition = true,
						speed = MoneyLabelMerger.MoneyLabel.Speed.SLOW
					});
				}
			}

			InternalEventManager.Instance.RaiseOnObjectDestructed(this);
			InternalEventManager.Instance.RaiseOnBuildableObjectTriggeringNoPauseGoalFailRemoved(this);
			return true;
		}

		return false;
	}

	public void destructCollidingObjects()
	{
		var collidingBuildableObjects = getCollidingBuildableObjects();
		// Sorting by objectID makes the removal order the same regardless of how the collision
		// query ordered its results.
		collidingBuildableObjects.Sort(sortBuildableObjectsByObjectID);

		foreach (var buildableObject in collidingBuildableObjects)
		{
			// Applies the same removable rule as canBuild, and skips entries that Unity has
			// already destroyed.
			if (buildableObject != null && buildableObject.canAutoRemove && !buildableObject.isMarkedIndestructible)
			{
				buildableObject.destruct();
			}
		}
	}

	private int sortBuildableObjectsByObjectID(BuildableObject buildableObjectA, BuildableObject buildableObjectB)
	{
		return buildableObjectA.objectID.CompareTo(buildableObjectB.objectID);
	}

	public void setCanBeDestroyedByPlayer(bool canBeDestructedByPlayer)
	{
		__canBeDestroyedByPlayer = canBeDestructedByPlayer;
	}

	public virtual Builder instantiateBuilder()
	{
		return null;
	}

	public virtual bool canBeDestroyedByPlayer()
	{
		// When the park restricts building to certain tiles, objects on a land patch outside that
		// set cannot be removed.
		if (gameController.park.limitedBuildPositionsTileIDs.Count > 0)
		{
			var landPatch = getRegisteredAtLandPatch();
			if (landPatch != null && !gameController.park.limitedBuildPositionsTileIDs.Contains(landPatch.getID()))
			{
				return false;
			}
		}

		// Every condition must hold: the player flag, not indestructible, canBeDestroyed, and
		// belonging to the park.
		return __canBeDestroyedByPlayer && !isMarkedIndestructible && canBeDestroyed() && belongsToPark();
	}

	/// <summary>
	/// The editor and the global build-outside-bounds setting both bypass the build-position check.
	/// </summary>
	public virtual bool belongsToPark()
	{
		return gameController.isInScenarioEditor || Global.CAN_BUILD_OUTSIDE_PARKBOUNDS || isValidBuildPosition();
	}

	/// <summary>
	/// Removes mouse colliders before destroying the part, then detaches it from its parent right
	/// away, because Unity's Destroy only takes effect later in the frame.
	/// </summary>
	public void DestroyPart(GameObject part)
	{
		// Uses a reference check rather than Unity's overloaded null so collider cleanup still
		// runs for an object Unity already reports as destroyed.
		if (part is not null)
		{
			MouseCollisions.Instance.removeColliders(this, part);
		}

		Destroy(part);
		if (part != null)
		{
			part.transform.parent = null;
		}
	}

	public virtual LandPatch getRegisteredAtLandPatch()
	{
		return GameController.Instance.park.getTerrain(transform.position);
	}

	protected virtual Vector3 getMoneyLabelPosition()
	{
		return transform.position;
	}

	public virtual void onPositionedForAnimatedPreview()
	{
	}

	public virtual void onPositionedForPreview()
	{
		updateLogicTransform();
	}

	/// <summary>
	/// Gathers, without duplicates or destroyed entries, every object hit by this object's
	/// build-volume bounding volumes. Returns the shared static list.
	/// </summary>
	public List<GameObject> getCollidingObjects(bool updateColliderPositions = false)
	{
		collidingObjectsResultList.Clear();
		// Only volumes on this GameObject are queried, not those on children; children are checked
		// through their own canBuild.
		GetComponents(boundingVolumesResultList);
		if (boundingVolumesResultList.Count > 0)
		{
			foreach (var boundingVolume in boundingVolumesResultList)
			{
				if (!boundingVolume.hasMask(BoundingVolume.Layers.Buildvolume))
				{
					continue;
				}

				if (boundingVolumeColliding == null)
				{
					boundingVolumeColliding = new List<GameObject>();
				}
				else
				{
					boundingVolumeColliding.Clear();
				}

				// When true, the query uses the current transform, so a preview can be tested at
				// its new position before its volumes are updated.
				if (updateColliderPositions)
				{
					Collisions.Instance.getColliding(boundingVolumeColliding, boundingVolume, collidesWith,
						transform.position, transform.rotation, transform.lossyScale);
				}
				else
				{
					Collisions.Instance.getColliding(boundingVolumeColliding, boundingVolume, collidesWith);
				}

				for (int i = 0; i < boundingVolumeColliding.Count; i++)
				{
					var collidingObject = boundingVolumeColliding[i];
					if (collidingObject != null && !collidingObjectsResultList.Contains(collidingObject))
					{
						collidingObjectsResultList.Add(collidingObject);
					}
				}
			}
		}

		return collidingObjectsResultList;
	}

	/// <summary>
	/// Reduces the colliding objects to their BuildableObject components, one entry per component.
	/// </summary>
	public List<BuildableObject> getCollidingBuildableObjects(bool updateColliderPositions = false)
	{
		collidingBuildableObjectsResultList.Clear();
		foreach (var collidingObject in getCollidingObjects(updateColliderPositions))
		{
			var buildableObject = collidingObject.GetComponent<BuildableObject>();
			if (buildableObject != null && !collidingBuildableObjectsResultList.Contains(buildableObject))
			{
				collidingBuildableObjectsResultList.Add(buildableObject);
			}
		}

		return collidingBuildableObjectsResultList;
	}

	protected void updateBoundingVolumesFromTransformPosition(Vector3 position, Quaternion rotation, Vector3 scale)
	{
		GetComponents(boundingVolumesResultList);

		foreach (var boundingVolume in boundingVolumesResultList)
		{
			boundingVolume.updatePosition(position, rotation, scale);
		}
	}

	/// <summary>
	/// Checks run in order: build rights, then collisions, then the underground rule, then each
	/// child. The first hard failure returns with its message.
	/// </summary>
	public virtual CanBuild canBuild()
	{
		var result = default(CanBuild);
		result.result = true;

		if (!isValidBuildPosition())
		{
			result.result = false;
			result.message = GlobalStrings.NO_BUILDING_RIGHTS_FOR_LOCATION;
			return result;
		}

		// Any colliding object that cannot be auto-removed fails the build at once. Auto-removable
		// ones only set removesObjects.
		var collidingObjects = getCollidingObjects(true);

		for (var i = 0; i < collidingObjects.Count; i++)
		{
			var collidingBuildable = collidingObjects[i].GetComponent<BuildableObject>();
			if (collidingBuildable != null && collidingBuildable.canAutoRemove && !collidingBuildable.isMarkedIndestructible)
			{
				result.removesObjects = true;
			}
			else
			{
				result.result = false;
				result.collidesWithObjects = true;
				result.message = GlobalStrings.LOCATION_OCCUPIED;
				return result;
			}
		}

		if (!isAllowedToBuildUnderground() && isUnderground())
		{
			result.result = false;
			result.message = GlobalStrings.CANT_BUILD_UNDERGROUND;
			return result;
		}

		if (result.result)
		{
			// Children are checked only if this object passed; merging stops at the first failing
			// child.
			var buildableObjects = this.lazyLoadedChildBuildableObjects;
			foreach (var buildableObject in buildableObjects)
			{
				// The cached array contains this object too, so skipping it prevents endless
				// recursion.
				if (buildableObject == this)
				{
					continue;
				}

				result.merge(buildableObject.canBuild());
				if (!result.result)
				{
					break;
				}
			}
		}

		return result;
	}

	protected virtual CrossedTiles getCrossedTilesInstance()
	{
		// A rotation change of one degree or more invalidates the cache, because the footprint
		// depends on orientation.
		if (_crossedTiles != null && Mathf.Abs(transform.eulerAngles.y - _crossedTiles.rotationY) >= 1f)
		{
			_crossedTiles = null;
		}

		// The default footprint is the single tile at relative (0, 0).
		if (_crossedTiles == null)
		{
			_crossedTiles = new CrossedTiles();
			_crossedTiles.addCrossedTile(new CrossedTileInfo(0, 0));
			_crossedTiles.rotationY = transform.eulerAngles.y;
		}

		return _crossedTiles;
	}

	/// <summary>
	/// X and Z are floored to the containing tile while Y keeps its fractional height. Example:
	/// position (3.7, 2.25, -0.4) gives offsets 3, 2.25, -1.
	/// </summary>
	protected virtual void setCrossedTilesOffset(CrossedTiles crossedTiles)
	{
		crossedTiles.offsetX = Mathf.FloorToInt(transform.position.x);
		crossedTiles.offsetY = transform.position.y;
		crossedTiles.offsetZ = Mathf.FloorToInt(transform.position.z);
	}

	public virtual CrossedTiles getCrossedTiles()
	{
		var crossedTilesInstance = getCrossedTilesInstance();
		setCrossedTilesOffset(crossedTilesInstance);
		return crossedTilesInstance;
	}

	public virtual bool isPlacedOnWater()
	{
		return Mathf.Abs(gameController.park.getTerrain(transform.position).WaterHeight - transform.position.y) <
		       0.1f;
	}

	protected virtual bool isAllowedToBuildUnderground()
	{
		return !gameController.park.settings.disallowUndergroundBuilding || gameController.isInScenarioEditor;
	}

	public virtual bool isUnderground()
	{
		return gameController.park.shouldEnableUndergroundMode(transform.position);
	}

	public virtual bool needsUndergroundViewEnabled()
	{
		return isUnderground();
	}

	protected virtual bool canBuildAboveTerrainHeightLimit()
	{
		return false;
	}

	/// <summary>
	/// Every crossed tile must be a valid build position, tested at the lower of the object's
	/// height and that tile's minimum height.
	/// </summary>
	protected virtual bool isValidBuildPosition()
	{
		var crossedTilesInfo = getCrossedTiles().crossedTilesInfo;
		var y = transform.position.y;
		// Objects allowed above the height limit are tested no higher than the top layer, ySize -
		// 1.
		if (canBuildAboveTerrainHeightLimit())
		{
			y = Mathf.Min(y, gameController.park.ySize - 1);
		}

		for (var i = 0; i < crossedTilesInfo.Count; i++)
		{
			if (!GameController.Instance.park.isValidBuildPosition(new Vector3(crossedTilesInfo[i].getWorldX(),
				    Mathf.Min(y, crossedTilesInfo[i].getMinY()), crossedTilesInfo[i].getWorldZ())))
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// A CustomSize multiplies the base price by its value; otherwise the plain price is used.
	/// </summary>
	public virtual float getBasePrice()
	{
		var basePrice = price;
		var customSize = lazyLoadedCustomSizeBehaviour;
		if (customSize != null)
		{
			basePrice *= customSize.getValue();
		}

		return basePrice;
	}

	public virtual float getRealPrice()
	{
		return getBasePrice();
	}

	/// <summary>
	/// Keeps the full price for 5 * 60 = 300 time units after spawning, then falls linearly to 20%
	/// over the next 2400, and is rounded to two decimals.
	/// </summary>
	public float getRemainingValue()
	{
		var realPrice = getRealPrice();
		var secondsSinceSpawn = ParkInfo.ParkTime - spawnedAtTime;
		// Mathf.Lerp clamps its factor to 0..1. Example: price 100 at 1500 units after spawn gives
		// (1500 - 300) / 2400 = 0.5, so 60.
		return Mathf.RoundToInt(Mathf.Lerp(realPrice, realPrice * 0.2f, (secondsSinceSpawn - 5 * 60) / (40f * 60f)) * 100f) / 100f;
	}

	public virtual float getTotalRealPrice()
	{
		return getRealPrice();
	}

	public virtual float getTotalRemainingValue()
	{
		return getRemainingValue();
	}
	
	public virtual bool isAvailable()
	{
		return isAvailableInParks && isOwnedAndEnabledInCurrentPark();
        }
        
        /// <summary>
        /// Counts as owned when the DLC is installed, or in any park running a
        /// BuildChallengeScenario, whatever the DLC.
        /// </summary>
        internal bool isOwned()
        {
        	if (ScriptableSingleton<AssetManager>.Instance.isDLCInstalled(dlcID))
        	{
        		return true;
        	}

        	return GameController.Instance?.park != null && GameController.Instance.park.scenario is BuildChallengeScenario;
        }
        
        internal bool isOwnedAndEnabledInCurrentPark()
        {
	        return DLC.isOwnedAndEnabledInCurrentPark(dlcID) && isOwned();
        }

	public string getCategoryTag()
	{
		if (isUncategorized())
		{
			return UndefinedCategoryTag;
		}

		return categoryTag;
	}

	public bool isUncategorized()
	{
		return string.IsNullOrEmpty(categoryTag);
	}

	/// <summary>
	/// Wakes each Support or SupportListener touching a build volume. The shared set ensures a
	/// support hit by several volumes is notified only once.
	/// </summary>
	private void notifyCollidingSupports(bool registerBoundingVolumes = false)
	{
		notifiedSupportsSet.Clear();
		GetComponentsInChildren(boundingVolumesResultList);

		foreach (var boundingVolume in boundingVolumesResultList)
		{
			// Registration happens for every volume, even those later skipped because they lack
			// the Buildvolume mask.
			if (registerBoundingVolumes)
			{
				boundingVolume.registerBoundingVolume();
			}

			if (!boundingVolume.hasMask(BoundingVolume.Layers.Buildvolume))
			{
				continue;
			}

			Collisions.Instance.getColliding(collidingSupportsList, boundingVolume,
				BoundingVolume.Layers.Support | BoundingVolume.Layers.SupportListener);

			for (var i = 0; i < collidingSupportsList.Count; i++)
			{
				var support = collidingSupportsList[i].GetComponentInParent<Support>(true);
				if (support != null && notifiedSupportsSet.Add(support))
				{
					support.onNewPossiblyCollidingObjectBuilt();
				}
			}
		}
	}

	public virtual void onBuild(AbstractCommand builtByCommand)
	{
	}

	/// <summary>
	/// Unregisters mouse colliders and bounding volumes first, so supports notified afterwards no
	/// longer see this object.
	/// </summary>
	protected override void onKill()
	{
		base.onKill();
		MouseCollisions.Instance.removeColliders(this);
		foreach (BoundingVolume boundingVolume in GetComponents<BoundingVolume>())
		{
			boundingVolume.unregister();
		}

		// Previews skip tile listeners, supports and the despawn sound.
		if (!isPreview)
		{
			notifyObjectChangeListeners();
			notifyCollidingSupports();
			despawnSound.play2D();
		}
	}

	/// <summary>
	/// Previews are neither batched nor given mouse colliders, so they cannot be clicked.
	/// </summary>
	public override void eventStart()
	{
		if (!isPreview)
		{
			RuntimeBatcher.Instance.addToBatchQueue(gameObject);
			MouseCollisions.Instance.addColliders(this);
		}

		base.eventStart();
	}

	public virtual void eventFixedStart()
	{
	}

	/// <summary>
	/// Notifies listeners registered at the tile under the object's floored X/Z position; null
	/// entries are skipped.
	/// </summary>
	private void notifyObjectChangeListeners()
	{
		foreach (var iTileListenerObjectChanged in gameController.park.tileObjectPlacedRegistry
			         .getObjects(Mathf.FloorToInt(transform.position.x), Mathf.FloorToInt(transform.position.z)))
		{
			if (iTileListenerObjectChanged != null)
			{
				iTileListenerObjectChanged.onTileObjectChanged();
			}
		}
	}

	public void setDisplayName(string displayName)
	{
		this.displayName = displayName;
	}

	public string getUnlocalizedName()
	{
		return displayName;
	}

	/// <summary>
	/// Localizes the stored display name with "BuildableObject" as the translation context.
	/// </summary>
	public override string getName()
	{
		return I18N.GetParticularString("BuildableObject", getUnlocalizedName());
	}

	/// <summary>
	/// Yields the display name paired with its translation context, then each segment of a
	/// slash-separated category path as its own string.
	/// </summary>
	public virtual IEnumerable<object> extractString()
	{
		yield return new[]
		{
			"BuildableObject",
			displayName
		};
		if (categoryTag != null)
		{
			foreach (var item in categoryTag.Split('/'))
			{
				yield return item;
			}
		}
	}

	/// <summary>
	/// Returns the centre of tile (x, z) in a grid centred on position. For xSize 3, x = 0..2 gives
	/// -1, 0, 1; for xSize 2, x = 0..1 gives -0.5, 0.5.
	/// </summary>
	public Vector3 getTilePos(int x, int z, int xSize, int zSize, Vector3 position)
	{
		var halfXSize = xSize / 2;
		var halfZSize = zSize / 2;
		// The offset is 0 for odd sizes and 0.5 for even sizes, so the tiles stay symmetric around
		// position.
		var tileOffsetX = 0.5f - (xSize / 2f - Mathf.FloorToInt(xSize / 2f));
		var tileOffsetZ = 0.5f - (zSize / 2f - Mathf.FloorToInt(zSize / 2f));


		return new Vector3(x - halfXSize + tileOffsetX, 0f, z - halfZSize + tileOffsetZ) + position;
	}

	public override void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.deserialize(context, values);
		// Savegames and scenarios with a savegameVersion below 36 do not store
		// hasBeenPlacedInScenarioEditor, so it is derived from spawnedAtTime being -1.
		if ((context.isContext(SerializationContext.Context.Savegame) ||
		     context.isContext(SerializationContext.Context.Scenario)) && context.header.savegameVersion < 36)
		{
			hasBeenPlacedInScenarioEditor = spawnedAtTime == -1;
		}
	}

	public virtual void copyFrom(BuildableObject from)
	{
		
	}
    
	/// <summary>
	/// Result of a placement test: whether building is allowed, whether it would auto-remove
	/// objects, whether it hit a blocking object, and the message to show.
	/// </summary>
	public struct CanBuild
	{
		public bool result;

		public bool removesObjects;

		public bool collidesWithObjects;

		public string message;

		/// <summary>
		/// Combines two results: allowed only if both allow, flags are OR-ed, and a non-null
		/// message from other replaces this one.
		/// </summary>
		public void merge(CanBuild other)
		{
			result = result && other.result;
			removesObjects = removesObjects || other.removesObjects;
			collidesWithObjects = collidesWithObjects || other.collidesWithObjects;
			if (other.message != null)
			{
				message = other.message;
			}
		}

		/// <summary>
		/// Compares only result and removesObjects, ignoring collidesWithObjects and the message.
		/// </summary>
		public bool isEquivalent(CanBuild other)
		{
			return result == other.result && removesObjects == other.removesObjects;
		}
	}
}
