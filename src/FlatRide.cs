/*
 * Base behaviour for rides that stand on a rectangular tile footprint and run in cycles: it sets
 * up seats, restraints, platform tiles, fences, lights and rain cover, moves guests between
 * entrance, seats and exit, and scales ratings by how long a cycle really took. Awake builds the
 * seat collection and sorts restraint controllers. Initialize must then run in order: transforms,
 * restraint states, base init, light colours, station controllers, then platform tiles and
 * decoration trackers, because tiles bind to the first station controller. Subclasses supply
 * startCycle and tick and register motors through addMotor, and eventUpdate pushes those motors'
 * positions each frame. Most geometry goes through getTilePos and the rotation-aware sizes
 * getXSizeReal and getZSizeReal.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

[SerializedPosition]
[SerializedRotation]
[RequireComponent(typeof(Waypoints))]
public abstract class FlatRide : Attraction, IUpdateEvent, IEventedObject, ITileSolidCoverChange
{
		protected FlatRide()
	{
	}

		/// <summary>
		/// Node that links this ride into the update-event list, assigned from outside.
		/// </summary>
		public PooledLinkedListNode<IUpdateEvent> updateListNode { get; set; }

				public event FlatRide.OnDisableFencesChangedHandler OnDisableFencesChanged;

				public event FlatRide.OnDisableLightsChangedHandler OnDisableLightsChanged;

				public event FlatRide.OnLightColorsChangedHandler OnLightColorsChanged;

		/// <summary>
		/// Platform tiles read this flag when they rebuild their fences in setDisableFences.
		/// </summary>
		[Serialized]
	public bool disableFences { get; private set; }

		/// <summary>
		/// One colour per slot of the ride's LightSequence.customColors, kept in sync by Initialize
		/// and setLightColors.
		/// </summary>
		[Serialized]
	public Color[] lightColors { get; private set; }

		[Serialized]
	public bool disableLights { get; private set; }

		/// <summary>
		/// Left out of blueprints and not written while false, so a saved ride only records a cycle
		/// that was running.
		/// </summary>
		[DontSerializeIn(new SerializationContext.Context[]
	{
		SerializationContext.Context.Blueprint
	})]
	[DontSerializeIfValue(false)]
	[Serialized]
	public bool rideCycleIsRunning { get; private set; }

		protected override void Awake()
	{
		base.Awake();
		// Seats are built before the restraint lookup so seat transforms exist for
		// setupAttractionTransforms.
		this.initializeSeats();
		this.restraintControllers = base.GetComponentsInChildren<RestraintController>();
		// restraintsClosed scans this array from first to last and restraintsOpened from last to
		// first, so both rely on this ascending sort by order.
		Array.Sort<RestraintController>(this.restraintControllers, RestraintController.restraintComparerByOrderAscending);
	}

		protected override void Reset()
	{
		base.Reset();
		// Editor defaults: the three ride sounds come from the shared sound assets.
		this.despawnSound = new CaldavoEvent
		{
			mObject = ScriptableSingleton<SoundAssetManager>.Instance.rideDestroy.mObject
		};
		this.startSound = new CaldavoEvent
		{
			mObject = ScriptableSingleton<SoundAssetManager>.Instance.rideStart.mObject
		};
		this.stopSound = new CaldavoEvent
		{
			mObject = ScriptableSingleton<SoundAssetManager>.Instance.rideStop.mObject
		};
		this.collidesWith = (BoundingVolume.Layers.Buildvolume | BoundingVolume.Layers.Terrain);
		// STUCK is cleared from the allowed break reasons here, while
		// getRandomBreakReasonProbabilities still lists a weight for it.
		this.possibleBreakReasons &= ~Attraction.BreakReason.STUCK;

		this.categoryTag = "Attractions/Thrill Rides";

		this.isStatic = false;
	}

		protected abstract bool startCycle();

		/// <summary>
		/// Registers a motor so eventUpdate and setPositionsOnLetGuestsInOrOut drive it, and
		/// returns the same motor so a subclass can assign and register in one expression.
		/// </summary>
		protected T addMotor<T>(T motor) where T : Motor
	{
		this.motors.Add(motor);
		return motor;
	}

		public override Builder instantiateBuilder()
	{
		Builder builder = UnityEngine.Object.Instantiate<Builder>(ScriptableSingleton<AssetManager>.Instance.flatRideBuilderGO);
		builder.setBuiltObject(this);
		return builder;
	}

		public override void retrieveObjectsBelongingToThis(List<SerializedMonoBehaviour> objectsBelongingToThis)
	{
		base.retrieveObjectsBelongingToThis(objectsBelongingToThis);
		// Platform tiles belong to the ride, so they are collected with it.
		foreach (FlatRidePlatform flatRidePlatform in this.platformTiles)
		{
			flatRidePlatform.retrieveObjectsBelongingToThis(objectsBelongingToThis);
		}
	}

		public void initializeSeats()
	{
		// If any RabbitHole child exists, even an inactive one, the default seat collection is
		// swapped for the rabbit-hole kind, which also changes how letGuestsOut releases guests.
		if (base.gameObject.GetComponentInChildren<RabbitHole>(true) != null)
		{
			this.seats = new SeatsRabbitHole<FlatRideSeat>();
		}
		this.seats.initialize(base.transform);
		this.seats.applySeatConfigurations(this.seatConfigurations);
		// Each seat gets a back-reference to this ride.
		foreach (object seat in this.seats)
		{
			((FlatRideSeat)seat).flatRide = this;
		}
		this.setupAttractionTransforms();
	}

		public override StationController getNewStationControllerInstance()
	{
		return new FlatRideStationController();
	}

		public override Builder getNewEntranceBuilderInstance()
	{
		FlatRideEntranceExitBuilder flatRideEntranceExitBuilder = UnityEngine.Object.Instantiate<FlatRideEntranceExitBuilder>(this.entranceExitBuilderGO);
		flatRideEntranceExitBuilder.setBuiltObject(this.entranceGO);
		flatRideEntranceExitBuilder.flatRide = this;
		return flatRideEntranceExitBuilder;
	}

		public override Builder getNewExitBuilderInstance()
	{
		FlatRideEntranceExitBuilder flatRideEntranceExitBuilder = UnityEngine.Object.Instantiate<FlatRideEntranceExitBuilder>(this.entranceExitBuilderGO);
		flatRideEntranceExitBuilder.setBuiltObject(this.exitGO);
		flatRideEntranceExitBuilder.flatRide = this;
		return flatRideEntranceExitBuilder;
	}

		public override Dictionary<Attraction.PanelGroup, List<RectTransform>> getSettingsUIPanels()
	{
		Dictionary<Attraction.PanelGroup, List<RectTransform>> settingsUIPanels = base.getSettingsUIPanels();
		settingsUIPanels[Attraction.PanelGroup.UNSORTED].Insert(0, (Instantiate<RectTransform>(ScriptableSingleton<UIAssetManager>.Instance.flatRideColorSettingsPanelGO)));
		return settingsUIPanels;
	}

		/// <summary>
		/// Adds an AttractionTransform to the root, then to each seat and every ancestor between it
		/// and the root. For each seat, the walk up the parents stops at the root or at the first
		/// ancestor that already has one. The chain is stacked and popped so components are added
		/// from the top down. Seats that share a parent therefore add that parent only once.
		/// </summary>
		private void setupAttractionTransforms()
	{
		base.gameObject.AddComponent<AttractionTransform>();
		Stack<Transform> stack = new Stack<Transform>();
		foreach (object seat in this.seats)
		{
			Transform node = ((FlatRideSeat)seat).transform;
			for (;;)
			{
				stack.Push(node);
				node = node.parent;
				if (!(node != null) || !(node != base.transform))
				{
					break;
				}
				AttractionTransform attractionTransform;
				if (node.TryGetComponent<AttractionTransform>(out attractionTransform))
				{
					break;
				}
			}
			while (stack.Count > 0)
			{
				node = stack.Pop();
				node.gameObject.AddComponent<AttractionTransform>();
			}
		}
	}

		public override void Initialize()
	{
		// Preview copies skip transform setup, tile registration and score trackers throughout
		// this method.
		if (!this.isPreview)
		{
			AttractionTransform[] componentsInChildren = base.GetComponentsInChildren<AttractionTransform>();
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				componentsInChildren[i].Initialize();
			}
		}
		// States are rebuilt when missing or when the controller count no longer matches, so a
		// loaded array is kept only if it lines up one to one with restraintControllers.
		if (this.restraintControllerStates == null || this.restraintControllerStates.Length != this.restraintControllers.Length)
		{
			this.restraintControllerStates = new RestraintControllerState[this.restraintControllers.Length];
			for (int j = 0; j < this.restraintControllerStates.Length; j++)
			{
				this.restraintControllerStates[j] = new RestraintControllerState();
			}
		}
		for (int k = 0; k < this.restraintControllers.Length; k++)
		{
			this.restraintControllers[k].Initialize(this.restraintControllerStates[k]);
		}
		base.Initialize();

		LightSequence lightSequence = base.GetComponent<LightSequence>();
		// A newly placed ride starts with the designer's expected duration and the sequence's
		// default colours. A loaded ride keeps its saved colours unless their count no longer
		// matches the sequence, then reapplies them.
		if (!this.isDeserialized)
		{
			this.duration = this.approximateRideDuration;
			if (lightSequence != null)
			{
				this.lightColors = (Color[])lightSequence.customColors.Clone();
			}
		}
		else if (lightSequence != null)
		{
			if (this.lightColors == null || this.lightColors.Length != lightSequence.customColors.Length)
			{
				this.lightColors = (Color[])lightSequence.customColors.Clone();
			}
			this.setLightColors(this.lightColors);
		}
		if (!this.isDeserialized && !this.isPreview)
		{
			// Loaded rides already have their station controllers, so only fresh, non-preview
			// rides add one here.
			this.addNewStationControllers();
		}
		if (!this.isPreview)
		{
			(this.stationControllers[0] as FlatRideStationController).waypoints = base.GetComponent<Waypoints>();
			int xsizeReal = this.getXSizeReal();
			int zsizeReal = this.getZSizeReal();
			// Every footprint tile is registered so cover changes over it call
			// onTileSolidCoverChanged; onKill removes the same tiles.
			for (int l = 0; l < xsizeReal; l++)
			{
				for (int m = 0; m < zsizeReal; m++)
				{
					Vector3 tilePos = this.getTilePos(l, m);
					int tileX = Mathf.FloorToInt(tilePos.x);
					int tileZ = Mathf.FloorToInt(tilePos.z);
					this.gameController.park.tileSolidCoverChangeRegistry.addObject(this, tileX, tileZ);
				}
			}
		}
		// Must come after the station controllers exist, because each platform tile is bound to
		// stationControllers[0].
		this.spawnPlatformTiles();
		this.spawnDecorators();
		if (!this.isPreview)
		{
			this.spawnDecoScoreTrackers();
		}
	}

		public override void eventFixedStart()
	{
		base.eventFixedStart();
		if (!this.isPreview)
		{
			// Cover is first measured at fixed start rather than in Initialize.
			this.updateCoveredPercentage();
		}
	}

		protected virtual void addNewStationControllers()
	{
		this.addStationController(this.getNewStationControllerInstance());
	}

		/// <summary>
		/// Places one visibility cell above the centre of each platform tile, offset (0.5, 0.75,
		/// 0.5) from its position, and listens to score changes there. Any change recomputes the
		/// combined decoration score over all cells.
		/// </summary>
		private void spawnDecoScoreTrackers()
	{
		for (int i = 0; i < this.platformTiles.Count; i++)
		{
			Vector3 pos = this.platformTiles[i].tilePosition + new Vector3(0.5f, 0.75f, 0.5f);
			VisibilityGridCell visibilityGridCell = new VisibilityGridCell(pos);
			// The tracker list is locked while a cell is added.
			lock (this.visibilityGridTrackers)
			{
				this.visibilityGridTrackers.Add(visibilityGridCell);
			}
			this.gameController.park.visibilityGrid.addScoreChangedListener(visibilityGridCell, this, new VisibilityGrid.ScoreChangedHandler(this.onDecoScoreChanged));
		}
	}

		/// <summary>
		/// Unregisters every cell with a handler built from the same method, then empties the list
		/// so spawnDecoScoreTrackers can start over.
		/// </summary>
		private void removeDecoScoreTrackers()
	{
		for (int i = 0; i < this.visibilityGridTrackers.Count; i++)
		{
			this.gameController.park.visibilityGrid.removeScoreChangedListener(this.visibilityGridTrackers[i], this, new VisibilityGrid.ScoreChangedHandler(this.onDecoScoreChanged));
		}
		this.visibilityGridTrackers.Clear();
	}

		private void onDecoScoreChanged(VisibilityGridCell cell)
	{
		this.decoAttractionScore = this.gameController.park.visibilityGrid.getScore(this.visibilityGridTrackers);
	}

		protected override void onKill()
	{
		base.onKill();
		if (!this.isPreview)
		{
			this.removeDecoScoreTrackers();
			// Cover-registry entries exist only after Initialize, so an uninitialised ride has
			// nothing to remove.
			if (base.hasBeenInitialized)
			{
				int xsizeReal = this.getXSizeReal();
				int zsizeReal = this.getZSizeReal();
				for (int i = 0; i < xsizeReal; i++)
				{
					for (int j = 0; j < zsizeReal; j++)
					{
						Vector3 tilePos = this.getTilePos(i, j);
						int tileX = Mathf.FloorToInt(tilePos.x);
						int tileZ = Mathf.FloorToInt(tilePos.z);
						this.gameController.park.tileSolidCoverChangeRegistry.removeObject(this, tileX, tileZ);
					}
				}
			}
		}
		foreach (FlatRidePlatform flatRidePlatform in this.platformTiles)
		{
			flatRidePlatform.Kill();
		}
		foreach (object seat in this.seats)
		{
			((Seat)seat).kill();
		}
	}

		protected virtual void spawnDecorators()
	{
		this.spawnFences();
	}

		/// <summary>
		/// Trackers sit on tile positions, so they are removed before the tiles and rebuilt after
		/// them.
		/// </summary>
		protected void respawnPlatformTiles()
	{
		this.removeDecoScoreTrackers();
		foreach (FlatRidePlatform flatRidePlatform in this.platformTiles)
		{
			flatRidePlatform.Kill();
		}
		this.platformTiles.Clear();
		this.spawnPlatformTiles();
		this.spawnDecoScoreTrackers();
	}

		/// <summary>
		/// Two paths. If tiles were loaded, destroyed entries are dropped, and if any were missing
		/// the ride kills itself and throws NonFatalException. Otherwise the tiles are just rebound
		/// to this ride and its first station. With no tiles, one platform is created per footprint
		/// tile, but only where the park has terrain at that position.
		/// </summary>
		protected virtual void spawnPlatformTiles()
	{
		if (this.isPreview)
		{
			return;
		}
		if (this.platformTiles.Count > 0)
		{
			bool missingTiles = false;
			// Walks backwards so RemoveAt does not skip the next element.
			for (int i = this.platformTiles.Count - 1; i >= 0; i--)
			{
				if (this.platformTiles[i] == null)
				{
					this.platformTiles.RemoveAt(i);
					missingTiles = true;
				}
			}
			if (missingTiles)
			{
				this.Kill();
				throw new NonFatalException("FlatRide is missing some platform tiles! Killed.");
			}
			using (List<FlatRidePlatform>.Enumerator enumerator = this.platformTiles.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					FlatRidePlatform flatRidePlatform = enumerator.Current;
					flatRidePlatform.attraction = this;
					flatRidePlatform.stationController = this.stationControllers[0];
				}
				return;
			}
		}
		int xsizeReal = this.getXSizeReal();
		int zsizeReal = this.getZSizeReal();
		for (int j = 0; j < xsizeReal; j++)
		{
			for (int k = 0; k < zsizeReal; k++)
			{
				Vector3 tilePos = this.getTilePos(j, k);
				if (this.gameController.park.getTerrain(tilePos) != null)
				{
					FlatRidePlatform newPlatform = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<FlatRidePlatform>(Prefabs.FlatRidePlatform);
					newPlatform.transform.parent = base.transform;
					newPlatform.transform.position = tilePos;
					newPlatform.attraction = this;
					newPlatform.stationController = this.stationControllers[0];
					newPlatform.Initialize();
					this.platformTiles.Add(newPlatform);
				}
			}
		}
	}

		/// <summary>
		/// Makes every platform tile mirror its style.
		/// </summary>
		public void setPathTilesMaterial()
	{
		foreach (StationController stationController in this.stationControllers)
		{
			if (stationController.getExit() != null)
			{
				stationController.getExit();
				break;
			}
		}
		using (List<FlatRidePlatform>.Enumerator enumerator = this.platformTiles.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				enumerator.Current.mirrorStyle();
			}
		}
	}

		/// <summary>
		/// Spreads the base price evenly over the unrotated footprint, then scales each tile by its
		/// terrain's extra-cost multiplier, using 1 where there is no terrain. Example: base 1200
		/// over 3x4 tiles gives 100 per tile; if two tiles have multiplier 1.5 and the rest 1, the
		/// total is 10*100 + 2*150 = 1300.
		/// </summary>
		public override float getRealPrice()
	{
		float pricePerTile = base.getRealPrice() / (float)(this.xSize * this.zSize);
		float totalPrice = 0f;
		int xsizeReal = this.getXSizeReal();
		int zsizeReal = this.getZSizeReal();
		for (int i = 0; i < xsizeReal; i++)
		{
			for (int j = 0; j < zsizeReal; j++)
			{
				Vector3 tilePos = this.getTilePos(i, j);
				LandPatch terrain = this.gameController.park.getTerrain(tilePos);
				float costMultiplier = 1f;
				if (terrain != null)
				{
					costMultiplier = terrain.calculateExtraBuildingCostsMultiplier(tilePos);
				}
				totalPrice += pricePerTile * costMultiplier;
			}
		}
		return totalPrice;
	}

		public override float calculateRequiredTimeForTransportationBetweenStations(StationController fromStation, StationController toStation)
	{
		// A flat ride has only one station, so travel time between stations is the cycle duration.
		return this.getDuration();
	}

		/// <summary>
		/// For each station, picks the waypoints nearest to points half a unit back from the
		/// entrance and exit along their forward direction. These become the entranceWaypoint and
		/// exitWaypoint used by the path methods. A warning is logged when a station has no
		/// waypoints, or has an entrance or exit but no matched waypoint.
		/// </summary>
		private void updateEntranceExitWaypoints()
	{
		foreach (StationController stationController in this.stationControllers)
		{
			FlatRideStationController flatRideStationController = stationController as FlatRideStationController;
			if (flatRideStationController.waypoints == null)
			{
				Debug.LogWarning("Flat Ride \"" + this.getReferenceName() + "\" has no waypoints set for a station");
			}
			else
			{
				// Start at float.MaxValue so the first waypoint checked always wins, and later
				// ones replace it only when strictly closer.
				float closestEntranceDistance = float.MaxValue;
				float closestExitDistance = float.MaxValue;
				foreach (Waypoint waypoint in flatRideStationController.waypoints.waypoints)
				{
					Vector3 worldPosition = waypoint.getWorldPosition(base.transform);
					if (stationController.getEntrance() != null)
					{
						float entranceDistance = Vector3.Distance(worldPosition, stationController.getEntrance().centerPosition - stationController.getEntrance().transform.forward * 0.5f);
						if (entranceDistance < closestEntranceDistance)
						{
							closestEntranceDistance = entranceDistance;
							flatRideStationController.entranceWaypoint = waypoint;
						}
					}
					if (stationController.getExit() != null)
					{
						float exitDistance = Vector3.Distance(worldPosition, stationController.getExit().centerPosition - stationController.getExit().transform.forward * 0.5f);
						if (exitDistance < closestExitDistance)
						{
							closestExitDistance = exitDistance;
							flatRideStationController.exitWaypoint = waypoint;
						}
					}
				}
				if (stationController.getEntrance() != null && flatRideStationController.entranceWaypoint == null)
				{
					Debug.LogWarning("Flat Ride \"" + this.getReferenceName() + "\" has no entrance waypoint set for a station");
				}
				if (stationController.getExit() != null && flatRideStationController.exitWaypoint == null)
				{
					Debug.LogWarning("Flat Ride \"" + this.getReferenceName() + "\" has no exit waypoint set for a station");
				}
			}
		}
	}

		/// <summary>
		/// Adding or removing an entrance or exit changes the nearest waypoints, so all four hooks
		/// recompute them.
		/// </summary>
		public override void onAddEntrance(Entrance entrance)
	{
		base.onAddEntrance(entrance);
		this.onChangeEntrance();
	}

		public override void onAddExit(Exit exit)
	{
		base.onAddExit(exit);
		this.onChangeExit();
	}

		public override void onRemoveEntrance(Entrance entrance)
	{
		base.onRemoveEntrance(entrance);
		this.onChangeEntrance();
	}

		public override void onRemoveExit(Exit exit)
	{
		base.onRemoveExit(exit);
		this.onChangeExit();
	}

		private void onChangeEntrance()
	{
		this.updateEntranceExitWaypoints();
	}

		private void onChangeExit()
	{
		this.updateEntranceExitWaypoints();
	}

		/// <summary>
		/// Stores the style id, then rebuilds the ride's own fence objects.
		/// </summary>
		public void setFenceStyle(string fenceStyleIdentifier)
	{
		this.fenceStyle = fenceStyleIdentifier;
		this.spawnFences();
	}

		/// <summary>
		/// Does nothing when the value is unchanged, so tiles are not rebuilt and listeners are not
		/// notified again.
		/// </summary>
		public void setDisableFences(bool disableFences)
	{
		if (this.disableFences == disableFences)
		{
			return;
		}
		this.disableFences = disableFences;
		foreach (FlatRidePlatform flatRidePlatform in this.platformTiles)
		{
			flatRidePlatform.spawnFences();
		}

		this.OnDisableFencesChanged?.Invoke();
	}

		/// <summary>
		/// Destroys the current fence objects, then puts one fence on the outer edge of every
		/// border tile, facing outward. On a 1-wide side, the same tile gets fences on both
		/// opposite edges.
		/// </summary>
		private void spawnFences()
	{
		if (!this.isPreview)
		{
			return;
		}
		foreach (GameObject fenceGO in this.fences)
		{
			DestroyPart(fenceGO);
		}
		this.fences.Clear();
		int xsizeReal = this.getXSizeReal();
		int zsizeReal = this.getZSizeReal();
		for (int i = 0; i < xsizeReal; i++)
		{
			this.spawnFence(i, 0, Vector3.back);
			this.spawnFence(i, zsizeReal - 1, Vector3.forward);
		}
		for (int j = 0; j < zsizeReal; j++)
		{
			this.spawnFence(0, j, Vector3.left);
			this.spawnFence(xsizeReal - 1, j, Vector3.right);
		}
	}

		private void spawnFence(int x, int z, Vector3 direction)
	{
		// With an unknown style or a style with no prefab, no fence is placed.
		RideFenceStyle rideFenceStyle = ScriptableSingleton<AssetManager>.Instance.rideFenceStyles.getRideFenceStyle(this.fenceStyle);
		if (rideFenceStyle == null || rideFenceStyle.fenceGO == null)
		{
			return;
		}
		Vector3 tilePos = this.getTilePos(x, z);
		GameObject fence = UnityEngine.Object.Instantiate<GameObject>(rideFenceStyle.fenceGO);
		// 0.4875 units from the tile centre puts the fence just inside the tile's edge.
		fence.transform.position = tilePos + direction * 0.4875f;
		fence.transform.forward = direction;
		fence.transform.parent = base.transform;
		this.fences.Add(fence);
	}

		/// <summary>
		/// Pathfinds over the station's waypoints from the waypoint nearest the seat to the exit
		/// waypoint, then puts two points before that path. The point 0.55 along the exit's path
		/// direction ends up first and the one at 0.25 second, each nudged sideways by up to 0.15
		/// and 0.1 so guests do not line up exactly. With no seat the path holds only those two
		/// points.
		/// </summary>
		public override List<Vector3> getPathFromSeatToExit(Seat seat, Exit exit)
	{
		List<Vector3> path;
		if (seat != null)
		{
			FlatRideStationController flatRideStationController = exit.getStationController() as FlatRideStationController;
			Waypoint closestWaypointTo = flatRideStationController.waypoints.getClosestWaypointTo(seat.cachedTransform.position, false);
			path = PathfindingWaypoints.Instance.findPath(flatRideStationController.waypoints, closestWaypointTo, flatRideStationController.exitWaypoint, true);
		}
		else
		{
			path = new List<Vector3>();
		}
		Vector3 pathDirection = exit.getPathDirection();
		// Cross product with up gives a horizontal unit vector perpendicular to the exit
		// direction.
		Vector3 sideways = Vector3.Cross(pathDirection, Vector3.up).normalized;
		path.Insert(0, exit.centerPosition + pathDirection * 0.25f + sideways * RandomGenerator.Instance().Range(-0.1f, 0.1f));
		path.Insert(0, exit.centerPosition + pathDirection * 0.55f + sideways * RandomGenerator.Instance().Range(-0.15f, 0.15f));
		return path;
	}

		/// <summary>
		/// Pathfinds from the entrance waypoint to the waypoint nearest the seat, then appends the
		/// entrance centre as the last point.
		/// </summary>
		public override List<Vector3> getPathFromEntranceToSeat(Entrance entrance, Seat seat)
	{
		FlatRideStationController flatRideStationController = entrance.getStationController() as FlatRideStationController;
		Waypoint closestWaypointTo = flatRideStationController.waypoints.getClosestWaypointTo(seat.cachedTransform.position, false);
		FlatRideStationController flatRideStationController2 = entrance.getStationController() as FlatRideStationController;
		List<Vector3> path = PathfindingWaypoints.Instance.findPath(flatRideStationController.waypoints, flatRideStationController2.entranceWaypoint, closestWaypointTo, true);
		path.Add(entrance.centerPosition);
		return path;
	}

		public override bool canLetMoreGuestsIn()
	{
		// Blocks new guests once every seat is taken.
		return base.canLetMoreGuestsIn() && this.guestsOnRide.Count < this.seats.Count;
	}

		public float getFillAmountPercentage()
	{
		// Returns a fraction from 0 to 1, not 0 to 100: 3 guests on 12 seats give 0.25.
		return (float)this.guestsOnRide.Count / (float)this.seats.Count;
	}

		/// <summary>
		/// Full protection from the base wins at once. An underground ride is fully covered.
		/// Otherwise the larger of the base value and the share of covered tiles is used.
		/// </summary>
		public override float getRainProtection()
	{
		float baseProtection = base.getRainProtection();
		if (baseProtection >= 1f)
		{
			return baseProtection;
		}
		if (this.isUnderground())
		{
			return 1f;
		}
		return Mathf.Max(this.coveredPercentage, baseProtection);
	}

		public override bool canBeStruckByLightning()
	{
		// Lightning needs the ride to be above ground and less than 75% covered: 3 of 4 covered
		// tiles gives 0.75, which already protects it.
		return base.canBeStruckByLightning() && !this.isUnderground() && this.coveredPercentage < 0.75f;
	}

		public void onTileSolidCoverChanged()
	{
		this.updateCoveredPercentage();
	}

		/// <summary>
		/// Counts footprint tiles that have solid cover by the park's test with arguments 15 and 1,
		/// and divides by xSize*zSize. Example: 2 covered of 6 gives about 0.33.
		/// </summary>
		private void updateCoveredPercentage()
	{
		int coveredTiles = 0;
		int xsizeReal = this.getXSizeReal();
		int zsizeReal = this.getZSizeReal();
		for (int i = 0; i < xsizeReal; i++)
		{
			for (int j = 0; j < zsizeReal; j++)
			{
				Vector3 tilePos = this.getTilePos(i, j);
				if (this.gameController.park.hasSolidCover(tilePos, 15, 1f))
				{
					coveredTiles++;
				}
			}
		}
		this.coveredPercentage = (float)coveredTiles / (float)(this.xSize * this.zSize);
	}

		/// <summary>
		/// True only if every footprint tile has terrain and the ride's origin is below that
		/// terrain's highest point. Any tile without terrain, or with terrain at or below the ride,
		/// returns false.
		/// </summary>
		public override bool isUnderground()
	{
		int xsizeReal = this.getXSizeReal();
		int zsizeReal = this.getZSizeReal();
		for (int i = 0; i < xsizeReal; i++)
		{
			for (int j = 0; j < zsizeReal; j++)
			{
				Vector3 tilePos = this.getTilePos(i, j);
				LandPatch terrain = this.gameController.park.getTerrain(tilePos);
				if (terrain == null)
				{
					return false;
				}
				float highestHeight = terrain.getHighestHeight();
				if (this.cachedTransform.position.y >= highestHeight)
				{
					return false;
				}
			}
		}
		return true;
	}

		/// <summary>
		/// The counterpart check: true as soon as any tile has terrain higher than the ride, so a
		/// partly buried ride needs the underground view without counting as underground.
		/// </summary>
		public override bool needsUndergroundViewEnabled()
	{
		int xsizeReal = this.getXSizeReal();
		int zsizeReal = this.getZSizeReal();
		for (int i = 0; i < xsizeReal; i++)
		{
			for (int j = 0; j < zsizeReal; j++)
			{
				Vector3 tilePos = this.getTilePos(i, j);
				LandPatch terrain = this.gameController.park.getTerrain(tilePos);
				if (terrain != null)
				{
					float highestHeight = terrain.getHighestHeight();
					if (this.cachedTransform.position.y < highestHeight)
					{
						return true;
					}
				}
			}
		}
		return false;
	}

		public virtual void eventUpdate()
	{
		if (!this.isPreview)
		{
			foreach (Motor motor in this.motors)
			{
				motor.setPosition();
			}
		}
	}

		public virtual bool shouldLetGuestsOut(StationController stationController)
	{
		return true;
	}

		public virtual bool isCycleFinished()
	{
		return true;
	}

		public override void onStartRide()
	{
		base.onStartRide();
		// The start time is taken only when the previous cycle has finished, so resuming a cycle
		// keeps measuring from its first start.
		if (this.isCycleFinished())
		{
			this.startedRunningAtTime = ParkInfo.ParkTimeDouble;
		}
		// The subclass decides in startCycle whether a new cycle really begins.
		if (this.startCycle())
		{
			this.onStartRideCycle();
		}
	}

		/// <summary>
		/// When park time has advanced and the cycle is finished, the measured time becomes the
		/// ride's duration. Example: started at 100.0, stopped at 145.5 gives duration 45.5, which
		/// then feeds the rating multiplier.
		/// </summary>
		public virtual void onStopRide()
	{
		if (this.startedRunningAtTime < ParkInfo.ParkTimeDouble && this.isCycleFinished())
		{
			this.onStopRideCycle();
			this.duration = (float)(ParkInfo.ParkTimeDouble - this.startedRunningAtTime);
			this.onStatsUpdated();
		}
	}

		protected override void onStartRideCycle()
	{
		base.onStartRideCycle();
		this.rideCycleIsRunning = true;
	}

		protected override void onStopRideCycle()
	{
		base.onStopRideCycle();
		this.rideCycleIsRunning = false;
	}

		/// <summary>
		/// Plays the run-loop sound on the ride root; the overload can attach it to a moving part
		/// instead. Preview copies stay silent.
		/// </summary>
		protected void triggerAccelerateSound()
	{
		this.triggerAccelerateSound(base.transform);
	}

		protected void triggerAccelerateSound(Transform transform)
	{
		if (!this.isPreview)
		{
			this.runloopSound.playFlat(transform, false);
		}
	}

		protected void triggerDecelerateSound()
	{
		if (!this.isPreview)
		{
			// -1 is passed as the stop argument of the run-loop sound.
			this.runloopSound.stop(-1f);
		}
	}

		public abstract void tick(StationController stationController);

		/// <summary>
		/// Every entrance and exit maps to the single first station controller.
		/// </summary>
		public override StationController getStationControllerForEntrance(Entrance entrance)
	{
		return this.stationControllers[0];
	}

		public override StationController getStationControllerForExit(Exit exit)
	{
		return this.stationControllers[0];
	}

		public virtual void letGuestIn(StationController stationController, Guest guest)
	{
		// getFreeSeat may return null, which makePersonWalkToSeat logs and ignores.
		Seat freeSeat = this.seats.getFreeSeat();
		this.makePersonWalkToSeat(guest, stationController, freeSeat);
	}

		protected void makePersonWalkToSeat(Person person, StationController stationController, Seat seat)
	{
		if (seat == null)
		{
			Debug.LogError("Can't make guest walk to flat ride seat - seat is null. " + this.getUnlocalizedName());
			return;
		}
		WalkToSeatBehaviour behaviour = person.getBehaviour<WalkToSeatBehaviour>();
		behaviour.StationController = stationController;
		// The seat is reserved before the behaviour starts, so the next guest let in gets a
		// different free seat.
		seat.reserve();
		behaviour.Seat = seat;
		person.changeBehaviour(behaviour, false);
	}

		/// <summary>
		/// Counts seats from the hierarchy rather than the seat collection, so it works before
		/// initialisation. It adds each RabbitHole's seatCount, including inactive ones, to the
		/// number of transforms whose names start with "Seat".
		/// </summary>
		public override int getSeatCount()
	{
		int seatCount = 0;
		foreach (RabbitHole rabbitHole in base.gameObject.GetComponentsInChildren<RabbitHole>(true))
		{
			seatCount += rabbitHole.seatCount;
		}
		List<Transform> seatTransforms = new List<Transform>();
		Utility.recursiveFindTransformsStartingWith("Seat", base.transform, seatTransforms);
		seatCount += seatTransforms.Count;
		return seatCount;
	}

		/// <summary>
		/// Sums each seat's cached-transform checksum; a change in the sum shows that cached seat
		/// positions moved.
		/// </summary>
		public override float getSeatCachedPositionsChecksum()
	{
		float checksum = 0f;
		foreach (object seat in this.seats)
		{
			checksum += ((FlatRideSeat)seat).getCachedTransformChecksum();
		}
		return checksum;
	}

		public virtual void setPositionsOnLetGuestsInOrOut()
	{
		// Motors jump to their end positions so seats are where the loading position expects them.
		foreach (Motor motor in this.motors)
		{
			motor.setEndPosition();
		}
	}

		/// <summary>
		/// Copies each seat's AttractionTransform into its cached transform;
		/// setupAttractionTransforms must have added those components first.
		/// </summary>
		public void readSeatPositions()
	{
		if (this.isPreview)
		{
			return;
		}
		foreach (object seatObject in this.seats)
		{
			Seat seat = (Seat)seatObject;
			seat.cachedTransform.copyFrom(seat.transform.GetComponent<AttractionTransform>());
		}
	}

		/// <summary>
		/// Normal seats send every seated guest to the exit in one call. Rabbit-hole seats release
		/// one guest, set a one-third-second delay and return false, then count the delay down by
		/// frame time on later calls. Only when no seat has a guest left to send are all seats
		/// freed and true returned.
		/// </summary>
		public virtual bool letGuestsOut(StationController stationController)
	{
		bool isRabbitHole = this.seats is SeatsRabbitHole<FlatRideSeat>;
		if (isRabbitHole && this.letGuestOutDelay > 0f)
		{
			this.letGuestOutDelay -= Time.deltaTime;
			return false;
		}
		foreach (object seat in this.seats)
		{
			if (this.makePersonOnSeatWalkToExit((Seat)seat, stationController))
			{
				if (isRabbitHole)
				{
					this.letGuestOutDelay = 0.33333334f;
					return false;
				}
			}
		}
		foreach (object seat in this.seats)
		{
			((Seat)seat).beFreed();
		}
		return true;
	}

		protected bool makePersonOnSeatWalkToExit(Seat seat, StationController stationController)
	{
		// Empty seats count as nothing released.
		if (seat.occupiedByPerson == null)
		{
			return false;
		}
		Person occupiedByPerson = seat.occupiedByPerson;
		// The seat is freed before the behaviour check, so a guest who is no longer riding still
		// leaves the seat empty but returns false.
		seat.beFreed();
		if (occupiedByPerson == null || !(occupiedByPerson.currentBehaviour is OnAttractionBehaviour))
		{
			return false;
		}
		WalkToAttractionExitBehaviour behaviour = occupiedByPerson.getBehaviour<WalkToAttractionExitBehaviour>();
		behaviour.stationController = stationController;
		behaviour.fromSeat = seat;
		occupiedByPerson.changeBehaviour(behaviour, false);
		return true;
	}

		public virtual bool rideIsReadyForNewGuests()
	{
		return true;
	}

		public virtual bool isReadyToStart()
	{
		return true;
	}

		/// <summary>
		/// Walks from the highest order down and is true only if every controller is open. After an
		/// unopened one is found it finishes that order group and returns false at the next group
		/// boundary. Returns true when there are no restraints.
		/// </summary>
		public virtual bool restraintsOpened()
	{
		if (this.restraintControllers.Length == 0)
		{
			return true;
		}
		bool allOpen = true;
		int groupOrder = this.restraintControllers[this.restraintControllers.Length - 1].order;
		for (int i = this.restraintControllers.Length - 1; i >= 0; i--)
		{
			RestraintController restraintController = this.restraintControllers[i];
			if (!allOpen && restraintController.order != groupOrder)
			{
				return allOpen;
			}
			if (!restraintController.isOpen())
			{
				allOpen = false;
			}
			groupOrder = restraintController.order;
		}
		return allOpen;
	}

		/// <summary>
		/// Mirror of restraintsOpened, walking from the lowest order up and testing isClosed.
		/// </summary>
		public virtual bool restraintsClosed()
	{
		if (this.restraintControllers.Length == 0)
		{
			return true;
		}
		bool allClosed = true;
		int groupOrder = this.restraintControllers[0].order;
		for (int i = 0; i < this.restraintControllers.Length; i++)
		{
			RestraintController restraintController = this.restraintControllers[i];
			if (!allClosed && restraintController.order != groupOrder)
			{
				return allClosed;
			}
			if (!restraintController.isClosed())
			{
				allClosed = false;
			}
			groupOrder = restraintController.order;
		}
		return allClosed;
	}

		public virtual bool guestsAreOut(StationController stationController)
	{
		// Guests count as out once nobody is still walking to this station's exit.
		return !this.guestsAreWalkingToExit(stationController.getExit());
	}

		public virtual bool shouldLetGuestsIn(StationController stationController)
	{
		return this.guestsAreOut(stationController);
	}

		public Attraction getAttraction()
	{
		return this;
	}

		public string getDebugInfo()
	{
		return "FlatRide";
	}

		/// <summary>
		/// The designer rating is damped by how far the real duration falls short of or exceeds the
		/// expected one, then boosted by bonuses and decoration score. The factor is 1-(1-m)*0.75
		/// with m from getDurationRatingMultiplicator. m=0.5 gives 0.625, m=2 gives 1.75. The
		/// result never drops below 0.
		/// </summary>
		public override float getExcitementRating()
	{
		return Mathf.Max(0f, this.excitementRating * (1f - (1f - this.getDurationRatingMultiplicator()) * 0.75f) * this.getExcitementBonusMultiplier() + this.maxDecorationContributionExcitement * this.getDecoResultScore());
	}

		public override float getIntensityRating()
	{
		// Same shape as excitement, with a 0.5 weight and no decoration term: m=0.5 gives 0.75.
		return Mathf.Max(0f, this.intensityRating * (1f - (1f - this.getDurationRatingMultiplicator()) * 0.5f) * this.getIntensityBonusMultiplier());
	}

		public override float getNauseaRating()
	{
		// Weight 0.25, so duration matters least for nausea: m=0.5 gives 0.875.
		return Mathf.Max(0f, this.nauseaRating * (1f - (1f - this.getDurationRatingMultiplicator()) * 0.25f) * this.getNauseaBonusMultiplier());
	}

		public override float getDuration()
	{
		return this.duration;
	}

		public override float getExcitementRatingForUI()
	{
		return this.getExcitementRating();
	}

		public override float getIntensityRatingForUI()
	{
		return this.getIntensityRating();
	}

		public override float getNauseaRatingForUI()
	{
		return this.getNauseaRating();
	}

		public override float getDurationForUI()
	{
		return this.getDuration();
	}

		/// <summary>
		/// Ratio of actual to expected duration, clamped to 0..3. If either value is zero or
		/// negative it returns 1, leaving the ratings unscaled. Example: 90 s over an expected 60 s
		/// gives 1.5.
		/// </summary>
		private float getDurationRatingMultiplicator()
	{
		if (this.approximateRideDuration <= 0f || this.getDuration() <= 0f)
		{
			return 1f;
		}
		return Mathf.Clamp(this.getDuration() / this.approximateRideDuration, 0f, 3f);
	}

		public int getXSizeReal()
	{
		return this.getXSizeReal(this.cachedTransform.forward);
	}

		/// <summary>
		/// Swaps the sizes when the ride faces mostly along the world x axis (|dot| &lt; 0.5).
		/// Example: xSize 2, zSize 3 turned 90 degrees gives a real x size of 3 and z size of 2.
		/// </summary>
		public int getXSizeReal(Vector3 forward)
	{
		if (Mathf.Abs(Vector3.Dot(forward, Vector3.forward)) < 0.5f)
		{
			return this.zSize;
		}
		return this.xSize;
	}

		public int getZSizeReal()
	{
		return this.getZSizeReal(this.cachedTransform.forward);
	}

		public int getZSizeReal(Vector3 forward)
	{
		if (Mathf.Abs(Vector3.Dot(forward, Vector3.forward)) < 0.5f)
		{
			return this.xSize;
		}
		return this.zSize;
	}

		public Vector3 getTilePos(int x, int z)
	{
		return this.getTilePos(x, z, this.cachedTransform.position, this.cachedTransform.forward);
	}

		/// <summary>
		/// Returns the centre of tile (x, z) in world space, with the footprint centred on
		/// position; y is taken from position alone. For odd sizes the centre tile sits on
		/// position. For size 3, x = 0..2 gives offsets -1, 0, 1. For even sizes tiles are offset
		/// by half a tile: for size 4, x = 0..3 gives -1.5, -0.5, 0.5, 1.5.
		/// </summary>
		public Vector3 getTilePos(int x, int z, Vector3 position, Vector3 forward)
	{
		int xsizeReal = this.getXSizeReal(forward);
		int zsizeReal = this.getZSizeReal(forward);
		int halfX = xsizeReal / 2;
		int halfZ = zsizeReal / 2;
		float centerOffsetX = 0.5f - ((float)xsizeReal / 2f - (float)Mathf.FloorToInt((float)xsizeReal / 2f));
		float centerOffsetZ = 0.5f - ((float)zsizeReal / 2f - (float)Mathf.FloorToInt((float)zsizeReal / 2f));
		return new Vector3((float)(x - halfX) + centerOffsetX, 0f, (float)(z - halfZ) + centerOffsetZ) + position;
	}

		/// <summary>
		/// The corner helpers take an explicit position and forward so a placement can be tested
		/// before the ride is moved there.
		/// </summary>
		public Vector3 getBottomLeft(Vector3 position, Vector3 forward)
	{
		return this.getTilePos(0, 0, position, forward);
	}

		public Vector3 getBottomRight(Vector3 position, Vector3 forward)
	{
		return this.getTilePos(this.getXSizeReal(forward) - 1, 0, position, forward);
	}

		public Vector3 getTopLeft(Vector3 position, Vector3 forward)
	{
		return this.getTilePos(0, this.getZSizeReal(forward) - 1, position, forward);
	}

		public Vector3 getTopRight(Vector3 position, Vector3 forward)
	{
		return this.getTilePos(this.getXSizeReal(forward) - 1, this.getZSizeReal(forward) - 1, position, forward);
	}

		public Vector3 getBottomLeft()
	{
		return this.getBottomLeft(base.transform.position, base.transform.forward);
	}

		public Vector3 getBottomRight()
	{
		return this.getBottomRight(base.transform.position, base.transform.forward);
	}

		public Vector3 getTopLeft()
	{
		return this.getTopLeft(base.transform.position, base.transform.forward);
	}

		public Vector3 getTopRight()
	{
		return this.getTopRight(base.transform.position, base.transform.forward);
	}

		[DontInstantiateNewWhenDeserializing]
	[DontSerializeIn(new SerializationContext.Context[]
	{
		SerializationContext.Context.Blueprint
	})]
	[Serialized]
	protected Seats<FlatRideSeat> seats = new Seats<FlatRideSeat>();

		public FlatRideEntranceExitBuilder entranceExitBuilderGO;

		/// <summary>
		/// Applied to the seats in initializeSeats.
		/// </summary>
		public AttractionSeatConfiguration[] seatConfigurations = new AttractionSeatConfiguration[]
	{
		new AttractionSeatConfiguration()
	};

		[RideFenceStyle]
	public string fenceStyle = "generic";

		private List<GameObject> fences = new List<GameObject>();

	/// <summary>
	/// Tiles are saved only when the list is not empty. A loaded list makes spawnPlatformTiles
	/// rebind the tiles instead of creating new ones.
	/// </summary>
	[DontInstantiateNewWhenDeserializing]
	[DontSerializeIn(new SerializationContext.Context[]
	{
		SerializationContext.Context.Blueprint
	})]
	[DontSerializeEmpty]
	[SerializedReference]
	protected List<FlatRidePlatform> platformTiles = new List<FlatRidePlatform>();

		[Range(0f, 1f)]
	public float excitementRating;

		[Range(0f, 1f)]
	public float intensityRating;

		[Range(0f, 1f)]
	public float nauseaRating;

		/// <summary>
		/// Footprint in tiles before rotation; use getXSizeReal and getZSizeReal for world axes.
		/// </summary>
		public int xSize;

		public int zSize;

		public CaldavoEvent startSound;

		public CaldavoEvent stopSound;

		public CaldavoEvent runloopSound;

		private List<Motor> motors = new List<Motor>();

		/// <summary>
		/// Saved one entry per sorted restraint controller; Initialize rebuilds the array when the
		/// counts differ.
		/// </summary>
		[Serialized]
	private RestraintControllerState[] restraintControllerStates;

		protected RestraintController[] restraintControllers;

		/// <summary>
		/// Visibility cells whose combined score sets decoAttractionScore.
		/// </summary>
		private readonly List<VisibilityGridCell> visibilityGridTrackers = new List<VisibilityGridCell>();

		/// <summary>
		/// Saved only for multiplayer, where the countdown between rabbit-hole releases must match
		/// across peers.
		/// </summary>
		[OnlySerializeIn(new SerializationContext.Context[]
	{
		SerializationContext.Context.Multiplayer
	})]
	[Serialized]
	private float letGuestOutDelay;

		private object __debugCurrentStateValue;

		/// <summary>
		/// Expected cycle length: it is the starting duration of new rides and the reference for
		/// the rating duration factor.
		/// </summary>
		[OnlySerializeIn(new SerializationContext.Context[]
	{
		SerializationContext.Context.Multiplayer
	})]
	[Serialized]
	public float approximateRideDuration;

		/// <summary>
		/// Share of footprint tiles with solid cover, from 0 to 1, refreshed at fixed start and on
		/// each cover change.
		/// </summary>
		private float coveredPercentage;

		GameObject ITileSolidCoverChange.gameObject
	{
		get
		{
			return base.gameObject;
		}
	}

		public override void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.deserialize(context, values);
		// Saves from version 4 and older get a fresh station controller in place of the loaded
		// ones.
		if (context.header.savegameVersion <= 4)
		{
			this.clearStationControllers();
			this.addStationController(this.getNewStationControllerInstance());
		}
	}

		public override void addHappyBots()
	{
		foreach (object seat in this.seats)
		{
			HappyBotSeatExtensions.addHappyBot((Seat)seat);
		}
	}

		public override void removeHappyBots()
	{
		foreach (object seat in this.seats)
		{
			HappyBotSeatExtensions.removeHappyBot((Seat)seat);
		}
	}

		/// <summary>
		/// Marks every footprint tile as crossed if the base did not already, using tile indices
		/// relative to the bottom-left tile. The offsets are that tile's world position rounded
		/// down.
		/// </summary>
		public override CrossedTiles getCrossedTiles()
	{
		CrossedTiles crossedTiles = base.getCrossedTiles();
		for (int i = 0; i < this.getXSizeReal(); i++)
		{
			for (int j = 0; j < this.getZSizeReal(); j++)
			{
				if (!crossedTiles.isCrossedLocal(i, j))
				{
					crossedTiles.addCrossedTile(new CrossedTileInfo(i, j));
				}
			}
		}
		Vector3 bottomLeft = this.getBottomLeft();
		crossedTiles.offsetX = Mathf.FloorToInt(bottomLeft.x);
		crossedTiles.offsetY = Mathf.FloorToInt(bottomLeft.y);
		crossedTiles.offsetZ = Mathf.FloorToInt(bottomLeft.z);
		return crossedTiles;
	}

		public override Dictionary<Attraction.BreakReason, float> getRandomBreakReasonProbabilities()
	{
		Dictionary<Attraction.BreakReason, float> randomBreakReasonProbabilities = base.getRandomBreakReasonProbabilities();
		// Both reasons are added after the base, so Add throws if the base dictionary already
		// holds either key.
		randomBreakReasonProbabilities.Add(Attraction.BreakReason.CONTROL_FAILURE, 0.05f);
		randomBreakReasonProbabilities.Add(Attraction.BreakReason.STUCK, 0.1f);
		return randomBreakReasonProbabilities;
	}

		/// <summary>
		/// Ignores calls that do not change the flag, so listeners fire only on real changes.
		/// </summary>
		public void setDisableLights(bool disableLights)
	{
		if (this.disableLights == disableLights)
		{
			return;
		}
		this.disableLights = disableLights;
		this.updateLightEffectsState();

		this.OnDisableLightsChanged?.Invoke();
	}

		protected override void updateLightEffectsState()
	{
		base.updateLightEffectsState();
		using (IEnumerator<LightSequence> enumerator = this.GetComponentsBySMB<LightSequence>().GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				LightSequence lightSequence = enumerator.Current;
				// A sequence stays enabled only if it was already enabled and lights are not
				// switched off.
				lightSequence.setEnabled(lightSequence.getEnabled() && !this.disableLights);
			}
		}
	}

		/// <summary>
		/// Copies as many colours as both arrays share into lightColors, so its length never
		/// changes. The given array itself is passed to every LightSequence, and listeners are
		/// notified afterwards.
		/// </summary>
		public void setLightColors(Color[] newColors)
	{
		if (newColors != null)
		{
			int i = 0;
			int copyCount = Mathf.Min(newColors.Length, this.lightColors.Length);
			while (i < copyCount)
			{
				this.lightColors[i] = newColors[i];
				i++;
			}
		}
		using (IEnumerator<LightSequence> enumerator = this.GetComponentsBySMB<LightSequence>().GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				LightSequence lightSequence = enumerator.Current;
				lightSequence.setCustomColors(newColors);
			}
		}
		this.OnLightColorsChanged?.Invoke();
	}

		public delegate void OnDisableFencesChangedHandler();

		public delegate void OnDisableLightsChangedHandler();

		public delegate void OnLightColorsChangedHandler();
}
