/*
 * Runs a tower swing ride: a car rises up the tower, spins its seat ring at the top, then
 * descends. startCycle resets height and speed and sets ASCENDING. tick advances the rotator,
 * picks a vertical speed for the current state, clamps speed and height, then stores the height.
 * eventUpdate reads that height to move the car and swings the chairs outward according to spin
 * speed. Guests are let out once the car is at ground level and the rotator has stopped.
 */
using System;
using System.Linq;
using UnityEngine;

public class StarFlyer : TowerRide
{
	private enum State
	{
		ASCENDING,
		ROTATING,
		DESCENDING
	}

	private const float targetSpeed = 2.5f;

	private const float acceleration = 0.3f;

	private const float rotAccelerationSpeed = 2f;

	private const float rotMaxSpeed = 48f;

	private const float radius = 7.5f;

	[SerializeField]
	private Transform seatSpinner;

	[SerializeField]
	private Transform[] chairs;

	[SerializeField]
	private CaldavoEvent liftAscendRunloopSound;

	[SerializeField]
	private CaldavoEvent liftDescendRunloopSound;

	[Serialized]
	[DontSerializeIn(new SerializationContext.Context[] { SerializationContext.Context.Blueprint })]
	private State currentState;

	[Serialized]
	[DontSerializeIn(new SerializationContext.Context[] { SerializationContext.Context.Blueprint })]
	private float currentSpeed;

	[Serialized]
	[DontSerializeIn(new SerializationContext.Context[] { SerializationContext.Context.Blueprint })]
	private float currentHeight;

	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	[OnlySerializeIn(new SerializationContext.Context[] { SerializationContext.Context.Multiplayer })]
	private Motor.InterpolatedFloat interpolatedHeight = new Motor.InterpolatedFloat();

	[Serialized]
	[DontSerializeIn(new SerializationContext.Context[] { SerializationContext.Context.Blueprint })]
	private Rotator mainRotator = new Rotator();

	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	private AttractionSettingDirection directionSettings = new AttractionSettingDirection(1, GlobalStrings.CLOCKWISE, GlobalStrings.COUNTERCLOCKWISE);

	/// <summary>
	/// Static, so every instance shares it; it is filled once, from the chairs of the first
	/// instance to wake, in radians for quaternion.Euler.
	/// </summary>
	private static Vector3[] initialChairLocalEulerAngles;

	protected override void Awake()
	{
		base.Awake();
		addAttractionSetting(directionSettings);
		if (initialChairLocalEulerAngles == null)
		{
			initialChairLocalEulerAngles = new Vector3[chairs.Length];
			for (int i = 0; i < chairs.Length; i++)
			{
				initialChairLocalEulerAngles[i] = chairs[i].transform.localRotation.eulerAngles * (MathF.PI / 180f);
			}
		}
	}

	public override void Initialize()
	{
		base.Initialize();
		if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
		{
			interpolatedHeight.set(currentHeight);
		}
		addMotor(mainRotator).Initialize(seatSpinner, rotAccelerationSpeed);
		if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
		{
			mainRotator.setMaxSpeed(rotMaxSpeed);
		}
	}

	protected override bool startCycle()
	{
		mainRotator.setDirection(directionSettings.getDirection());
		currentState = State.ASCENDING;
		currentHeight = 0f;
		currentSpeed = 0f;
		liftAscendRunloopSound.playFlat(car.transform);
		return true;
	}

	public override void tick(StationController stationController)
	{
		if (!(stationController != null) || stationController.getState() == StationController.State.ACTIVE)
		{
			mainRotator.tick(Time.deltaTime);
			switch (currentState)
			{
				case State.ASCENDING:
					currentSpeed += acceleration * Time.deltaTime;
					// Spin starts once the car is 1 unit up, and the run loop sound starts on the
					// call where start returns true.
					if (currentHeight >= 1f && mainRotator.start())
					{
						runloopSound.playFlat(car.transform);
					}
					if (currentHeight >= getHeight() - 5f)
					{
						currentState = State.ROTATING;
						liftAscendRunloopSound.stop();
					}
					break;
				case State.ROTATING:
				{
					float distanceToTop = getHeight() - 4f - currentHeight;
					// Mathf.Lerp clamps its weight, so braking applies only within 1 unit of the
					// stop height; e.g. 0.4 away, speed moves 60% toward min(speed, 1.1).
					currentSpeed = Mathf.Lerp(currentSpeed, Mathf.Min(currentSpeed, 2.5f * distanceToTop + 0.1f), 1f - distanceToTop);
					// Descent begins at the top, or once speed has reached zero, but only after
					// two full rotations and with no STUCK break.
					if ((distanceToTop <= 0f || currentSpeed == 0f) && mainRotator.getRotationsCount() >= 2f && !triggerIsBroken(Attraction.BreakReason.STUCK))
					{
						currentState = State.DESCENDING;
						liftDescendRunloopSound.playFlat(car.transform);
					}
					break;
				}
				case State.DESCENDING:
					currentSpeed -= acceleration * Time.deltaTime;
					// Spin stops at a height of 20 or lower, and the run loop sound stops on the
					// call where stop returns true.
					if (currentHeight <= 20f && mainRotator.stop())
					{
						runloopSound.stop();
					}
					if (currentHeight < baseHeight)
					{
						// Below base height the descent blends toward max(speed, −2.5·h − 0.1),
						// reaching full weight at the ground.
						currentSpeed = Mathf.Lerp(currentSpeed, Mathf.Max(currentSpeed, -2.5f * currentHeight - 0.1f), 1f - currentHeight / baseHeight);
						liftDescendRunloopSound.stop();
					}
					break;
			}
			currentSpeed = Mathf.Clamp(currentSpeed, -targetSpeed, targetSpeed);
			// Height moves by a third of the speed, kept within [0, tower height − 4].
			currentHeight += currentSpeed * 1f / 3f * Time.deltaTime;
			if (currentHeight < 0f)
			{
				currentSpeed = 0f;
				currentHeight = 0f;
			}
			if (currentHeight >= getHeight() - 4f)
			{
				currentSpeed = 0f;
				currentHeight = getHeight() - 4f;
			}
			interpolatedHeight.set(currentHeight);
		}
	}

	public override void eventUpdate()
	{
		base.eventUpdate();
		car.localPosition = new Vector3(0f, interpolatedHeight.getValue(), 0f);
		reorientChairs(mainRotator.getInterpolatedSpeed());
	}

	public override void setPositionsOnLetGuestsInOrOut()
	{
		base.setPositionsOnLetGuestsInOrOut();
		car.localPosition = new Vector3(0f, interpolatedHeight.rawValue, 0f);
		reorientChairs(mainRotator.getCurrentSpeed());
	}

	private void reorientChairs(float currentSpeed)
	{
		// Outward swing grows with the square of the angular speed and is capped at 90°; e.g. a
		// speed of 48 gives about 23.7°.
		float swingAngle = Mathf.Min(90f, radius * Mathf.Pow(currentSpeed * 2f * (MathF.PI / 180f), 2f) * 1.125f);
		for (int i = 0; i < chairs.Length; i++)
		{
			Vector3 chairEulerAngles = initialChairLocalEulerAngles[i];
			// Only z is replaced; each chair keeps its initial x and y angles.
			chairEulerAngles.z = swingAngle * (MathF.PI / 180f);
			chairs[i].localRotation = Unity.Mathematics.quaternion.Euler(chairEulerAngles);
		}
	}

	public override bool shouldLetGuestsOut(StationController stationController)
	{
		if (currentHeight <= 0f)
		{
			return mainRotator.isStopped();
		}
		return false;
	}
}
