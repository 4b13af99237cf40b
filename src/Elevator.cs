/*
 * Moves a car up and down a tower between a ground station (stationControllers[0]) and a top
 * station (stationControllers[1]). Each startCycle reverses the direction. tick, driven only from
 * the ground station, accelerates the car, limits its speed near the end of travel and clamps it
 * at either end. The station checks compare the direction with the car's height to decide where
 * guests may leave and board. The rest places the top waypoints, platforms and tower sections for
 * the tower's height, and picks underground sections where terrain rises above a section.
 */
using UnityEngine;

public class Elevator : TowerRide, ITerraformListener
{
	/// <summary>
	/// The speeds are in km/h converted to m/s: 20 km/h is about 5.56 m/s, and 5 km/h per second is
	/// about 1.39 m/s².
	/// </summary>
	private const float targetSpeed = 20.0f / 3.6f;
	private const float acceleration = 5.0f / 3.6f;
	public Waypoints topStationWaypoints;

	[SerializeField]
	private GameObject undergroundSectionGO;

	[Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
	private float currentSpeed;
	[Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
	private float currentHeight;

	/// <summary>
	/// Starts at -1, so the first startCycle flips it to 1, meaning upward.
	/// </summary>
	[Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
	private int currentDirection = -1;
	private Motor.InterpolatedFloat interpolatedHeight = new Motor.InterpolatedFloat();

	private AttractionTransform carAttractionTransform;

	public override void Initialize()
	{
		carAttractionTransform = car.GetComponent<AttractionTransform>();

		base.Initialize();
		interpolatedHeight.set(currentHeight);

		if(!isPreview)
		{
            ((FlatRideStationController)stationControllers[1]).waypoints = topStationWaypoints;
        }
	}

	protected override bool startCycle()
    {
        currentDirection *= -1;
		currentSpeed = 0;
		triggerAccelerateSound(car.transform);
		return true;
	}

	public override void tick(StationController stationController)
	{
        if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
        {
            return;
        }

		// Only the ground station's tick moves the car, so the car is advanced once per frame even
		// though there are two stations.
		if(stationController != stationControllers[0])
			return;

		if(triggerIsBroken(BreakReason.STUCK))
			return;

		currentSpeed += acceleration*Time.deltaTime;

		float distanceToMove = 0f;
		if (currentDirection > 0)
		{
			distanceToMove = getHeight() - 1 - currentHeight;
		}
		else
		{
			distanceToMove = currentHeight;
		}

		// Caps the speed near the end of travel. With 1 unit left, the cap is 2 + 0.35 = 2.35,
		// below the 5.56 top speed, so the car eases in.
		float clampSpeed = Mathf.Min(targetSpeed, distanceToMove * 2f + acceleration / 4f);

		currentSpeed = Mathf.Clamp(currentSpeed, -clampSpeed, clampSpeed);

		// Divides by 3 when turning speed into height change per frame.
		currentHeight += currentSpeed * currentDirection * Time.deltaTime / 3;

		if(currentHeight < 0)
		{
			currentSpeed = 0;
			currentHeight = 0;
			triggerDecelerateSound();
		}
		// The top stop is at getHeight() - 1, the same level the top waypoints and platforms use.
		if(currentHeight >= (getHeight() - 1))
		{
			currentSpeed = 0;
			currentHeight = getHeight() - 1;
			triggerDecelerateSound();
		}
		interpolatedHeight.set(currentHeight);
	}

	public override void eventUpdate()
	{
		base.eventUpdate();
		carAttractionTransform.localPosition = new Vector3(0, interpolatedHeight.getValue(), 0);
	}

	public override void setPositionsOnLetGuestsInOrOut()
	{
		base.setPositionsOnLetGuestsInOrOut();
		carAttractionTransform.localPosition = new Vector3(0, interpolatedHeight.rawValue, 0);
	}

	public override bool shouldLetGuestsOut(StationController stationController)
	{
		// Index of the station the car left from. Guests are only let in or out at the other one,
		// once the car has stopped at its end.
		int stationIndex = currentDirection > 0 ? 0 : 1;

		return currentSpeed <= 0 && stationController != stationControllers[stationIndex] && ((currentDirection < 0 && currentHeight <= 0) || (currentDirection > 0 && currentHeight >= getHeight() - 1));
	}

	public override bool shouldLetGuestsIn(StationController stationController)
	{
		int stationIndex = currentDirection > 0 ? 0 : 1;

		return stationController != stationControllers[stationIndex] && base.shouldLetGuestsIn(stationController);
	}

	public override bool requiresEntrance()
	{
		foreach (StationController stationController in stationControllers)
		{
			if (stationController.getEntrance() == null)
			{
				return true;
			}
		}

		return false;
	}

	public override bool requiresExit()
	{
		foreach (StationController stationController in stationControllers)
		{
			if (stationController.getExit() == null)
			{
				return true;
			}
		}

		return false;
	}

	public override bool canBeUsedForTransportation()
	{
		return true;
	}

	public override void setHeight(float height, bool updateSections = true, bool updateBounds = true)
	{
		// Rejects a height that would put the top at or beyond the park's vertical size, and shows
		// an error message.
		if(transform.position.y + height - 1 >= gameController.park.ySize)
		{
			ErrorMessageController.showErrorMessage(GlobalStrings.NO_BUILDING_RIGHTS_FOR_LOCATION);
			return;
		}
		base.setHeight(height, updateSections, updateBounds);

		// After a height change, the top station's entrance and exit are removed.
		if(stationControllers[1].getEntrance() != null)
		{
			stationControllers[1].getEntrance().Kill();
		}
		if(stationControllers[1].getExit() != null)
		{
			stationControllers[1].getExit().Kill();
		}
	}

	public override void spawnSections(float height)
	{
		base.spawnSections(height);

		Vector3 topWaypointPosition = transform.position;
		topWaypointPosition.y += height - 1;
		topStationWaypoints.transform.position = topWaypointPosition;
		// Re-syncs the cached transform so the moved waypoints take effect.
		topStationWaypoints.cachedTransform.syncRead(false);
	}

	protected override GameObject getSectionGO(int sectionIndex, float sectionHeight)
	{
		int xSize = getXSizeReal();
		
		int zSize = getZSizeReal();
		for (int pX = 0; pX < xSize; pX++)
		{
			for (int pZ = 0; pZ < zSize; pZ++)
			{
				Vector3 tilePos = getTilePos(pX, pZ);
				LandPatch terrain = gameController.park.getTerrain(tilePos);
				// Uses the underground section when any footprint tile's terrain rises above the
				// top of this section.
				if(terrain != null && terrain.getHighestHeight() > transform.position.y + sectionHeight)
				{
					return undergroundSectionGO;
				}
			}
		}

		return base.getSectionGO(sectionIndex, sectionHeight);
	}

	public void onTerraformed()
    {
		float maxHeight = 0;
		int xSize = getXSizeReal();
		int zSize = getZSizeReal();
		for (int pX = 0; pX < xSize; pX++)
		{
			for (int pZ = 0; pZ < zSize; pZ++)
			{
				Vector3 tilePos = getTilePos(pX, pZ);
				LandPatch terrain = gameController.park.getTerrain(tilePos);
				if(terrain != null)
				{
					maxHeight = Mathf.Max(maxHeight, terrain.getHighestHeight());
				}
			}
		}

		// Rebuilds the sections only when the highest terrain lies within the tower's span.
		if(maxHeight > transform.position.y && maxHeight < transform.position.y + getHeight())
		{
			spawnSections(getHeight());
		}
	}

	protected override void addNewStationControllers()
	{
		base.addNewStationControllers();
		// Adds the second station, for the top, and activates it immediately.
		StationController stationController = getNewStationControllerInstance();
		stationController.changeState(StationController.State.ACTIVE);
		addStationController(stationController);
	}

	protected override void spawnPlatformTiles()
	{
		bool platformsExisted = platformTiles.Count > 0;
		base.spawnPlatformTiles();

		if(isPreview)
		{
			return;
		}

		// On a respawn, only platforms already at the top level are reassigned to the top station.
		if(platformsExisted == true)
		{
			Vector3 heightToLookFor = getTilePos(0, 0);
			heightToLookFor.y += getHeight() - 1;
			foreach(FlatRidePlatform platform in platformTiles)
			{
				if(platform.tilePosition.y == heightToLookFor.y)
				{
					assignUpperLevelStationPlatformProperties(platform);
				}
			}
		}
		else
		{
			int xSize = getXSizeReal();
			int zSize = getZSizeReal();
			for (int pX = 0; pX < xSize; pX++)
			{
				for (int pZ = 0; pZ < zSize; pZ++)
				{
					Vector3 tilePos = getTilePos(pX, pZ);
					tilePos.y += getHeight() - 1;
					// On a first spawn, creates an invisible fenced platform for the top station
					// at each footprint tile where the park reports terrain at the top level.
					if(gameController.park.getTerrain(tilePos) != null)
					{
						FlatRidePlatform platform = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<FlatRidePlatform>(Prefabs.FlatRidePlatformInvisible);
						platform.transform.parent = transform;
						platform.transform.position = tilePos;
						platform.attraction = this;
						this.assignUpperLevelStationPlatformProperties(platform);
						platform.Initialize();
						
						platformTiles.Add(platform);
					}
				}
			}
		}
	}

	private void assignUpperLevelStationPlatformProperties(FlatRidePlatform platform)
	{
		platform.hasFences = true;
		platform.stationController = stationControllers[1];
	}
}
