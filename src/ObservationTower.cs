/*
 * Runs a tower ride as a state machine: the car climbs, spins at the top, then comes back down.
 * startCycle resets the height and speed and enters ASCENDING. Each tick then moves through
 * ROTATING, ROTATING_STOPPING and DESCENDING, adding currentSpeed into currentHeight and clamping
 * the height between 0 and getHeight() - 1. The rotator and the two loop sounds are switched as
 * the states change. eventUpdate and setPositionsOnLetGuestsInOrOut place the car from
 * interpolatedHeight, which tick refreshes after every step.
 */
using Unity.Mathematics;
using UnityEngine;

public class ObservationTower : TowerRide
{
	/// <summary>
	/// Speed cap for currentSpeed in both directions; tick scales speed by 1/3, so the car moves at
	/// most about 0.56 units per second.
	/// </summary>
	private const float targetSpeed = 1.6666667f;

	private const float acceleration = 0.2f;

	public CaldavoEvent spinLoopSound;

	public CaldavoEvent elevationChangeLoopSound;

	private const float rotAccelerationSpeed = 0.75f;

	private const float rotMaxSpeed = 15f;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private State currentState;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Rotator mainRotator = new Rotator();

	private Motor.InterpolatedFloat interpolatedHeight = new Motor.InterpolatedFloat();

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private float currentSpeed;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private float currentHeight;

	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	private AttractionSettingRounds roundSettings = new AttractionSettingRounds(3, I18N.GetString("Rotations"));

	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	private AttractionSettingDirection directionSettings = new AttractionSettingDirection(GlobalStrings.CLOCKWISE, GlobalStrings.COUNTERCLOCKWISE);

	private enum State
	{
		ASCENDING,
		ROTATING,
		ROTATING_STOPPING,
		DESCENDING
	}

	protected override void Awake()
	{
		base.Awake();
		addAttractionSetting(roundSettings);
		addAttractionSetting(directionSettings);
	}

	public override void Initialize()
	{
		addMotor(mainRotator).Initialize(car, 0.75f);
		// A rotator restored from a multiplayer state keeps its serialized max speed; every other
		// path sets 15 here.
		if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
		{
			mainRotator.setMaxSpeed(15f);
		}
		// Seeds the interpolated height with the restored or default currentHeight, so the first
		// eventUpdate places the car there.
		interpolatedHeight.set(currentHeight);
		base.Initialize();
	}

	protected override bool startCycle()
	{
		mainRotator.setDirection(directionSettings.getDirection());
		currentState = State.ASCENDING;
		elevationChangeLoopSound.playFlat(car.transform);
		currentHeight = 0f;
		currentSpeed = 0f;
		return true;
	}

	public override void tick(StationController stationController)
	{
		// Nothing advances while a station controller exists and is not ACTIVE.
		if (stationController == null || stationController.getState() == StationController.State.ACTIVE)
		{
			mainRotator.tick(Time.deltaTime);
			switch (currentState)
			{
			case State.ASCENDING:
				// At 0.2 per second, speed reaches the 1.6667 cap after about 8.3 seconds, and the
				// clamp below holds it there.
				currentSpeed += 0.2f * Time.deltaTime;
				// ASCENDING ends two units below the cap, and ROTATING carries the car over the
				// last stretch with eased speed.
				if (currentHeight >= getHeight() - 2f)
				{
					currentState = State.ROTATING;
					spinLoopSound.playFlat(car.transform);
					elevationChangeLoopSound.stop();
				}
				break;
			case State.ROTATING:
			{
				// distanceToTop is the distance left to the top cap. Mathf.Lerp clamps t to [0,1], so easing
				// only acts within one unit. At distanceToTop = 0.5 the speed moves halfway toward
				// min(speed, 0.933).
				float distanceToTop = getHeight() - 1f - currentHeight;
				// The +0.1 floor keeps the speed positive near the cap, so the car still reaches
				// the cap instead of stalling short of it.
				currentSpeed = Mathf.Lerp(currentSpeed, Mathf.Min(currentSpeed, 1.6666667f * distanceToTop + 0.1f), 1f - distanceToTop);
				if (mainRotator.isStopped())
				{
					// The top clamp below makes distanceToTop reach exactly 0, so the spin starts only at
					// the cap.
					if (distanceToTop <= 0f)
					{
						mainRotator.start();
					}
				}
				else if (mainRotator.getRotationsCount() >= (float)roundSettings.value - 0.5f)
				{
					mainRotator.stop();
					spinLoopSound.stop();
					currentState = State.ROTATING_STOPPING;
				}
				break;
			}
			case State.ROTATING_STOPPING:
				// While triggerIsBroken reports a STUCK break, the car stays at the top and this
				// check repeats on later ticks.
				if (mainRotator.isStopped() && !triggerIsBroken(BreakReason.STUCK))
				{
					currentState = State.DESCENDING;
					elevationChangeLoopSound.playFlat(car.transform);
				}
				break;
			case State.DESCENDING:
				currentSpeed -= 0.2f * Time.deltaTime;
				if (currentHeight < baseHeight)
				{
					// Below baseHeight the downward speed is eased toward at most 1.6667 * height
					// + 0.1. At height 0.3 that limit is 0.6, and the weight 1 - height /
					// baseHeight grows as the car nears 0.
					currentSpeed = Mathf.Lerp(currentSpeed, Mathf.Max(currentSpeed, -1.6666667f * currentHeight - 0.1f), 1f - currentHeight / baseHeight);
				}
				break;
			}
			currentSpeed = Mathf.Clamp(currentSpeed, -1.6666667f, 1.6666667f);
			currentHeight += currentSpeed * (1f / 3f) * Time.deltaTime;
			// Landing sets height and speed to 0 and stops the elevation sound, so with the state
			// still DESCENDING, shouldLetGuestsOut then returns true.
			if (currentHeight < 0f)
			{
				currentSpeed = 0f;
				currentHeight = 0f;
				elevationChangeLoopSound.stop();
			}
			// Same cap that ROTATING's distanceToTop measures against.
			if (currentHeight >= getHeight() - 1f)
			{
				currentSpeed = 0f;
				currentHeight = getHeight() - 1f;
			}
			interpolatedHeight.set(currentHeight);
		}
	}

	public override void eventUpdate()
	{
		base.eventUpdate();
		mainRotator.setPosition();
		car.localPosition = new Vector3(0f, interpolatedHeight.getValue(), 0f);
	}

	public override void setPositionsOnLetGuestsInOrOut()
	{
		base.setPositionsOnLetGuestsInOrOut();
		// Uses rawValue rather than the interpolated getValue, so the car sits exactly at the last
		// ticked height while guests board or leave.
		car.localPosition = new Vector3(0f, interpolatedHeight.rawValue, 0f);
	}

	public override bool shouldLetGuestsOut(StationController stationController)
	{
		if (currentState == State.DESCENDING && currentSpeed <= 0f)
		{
			return currentHeight <= 0f;
		}
		return false;
	}
}
