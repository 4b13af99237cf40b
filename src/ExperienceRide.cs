/*
 * Runs a ride whose arms tilt up, spin on three motors started in stages, and tilt back down after
 * the set rounds. tick advances all four motors, and its state machine starts and stops them from
 * the tilt progress and the main rotation count. Only the first element of each mirrored transform
 * array is motor-driven. copyArmRotation copies those poses onto the rest during eventUpdate and
 * when guests board or leave. A control-failure break triples the main top speed until the
 * condition changes.
 */
using UnityEngine;
using Unity.Mathematics;
using UnityEngine.Serialization;

/// <summary>
/// Experience Ride Implementation
/// </summary>
public class ExperienceRide : FlatRide
{
	[SerializeField] public Transform mainAxis;
	[SerializeField] public Transform[] armAxis;
	[SerializeField] public Transform[] armSpinners;
	[SerializeField] public Transform[] seatSpinnersEven;
	[SerializeField] public Transform[] seatSpinnersOdd;
	[SerializeField] public CaldavoEvent raiseSound;
	[SerializeField] public CaldavoEvent lowerSound;

	private const int accelerationSpeed = 6;
	private const float maxSpeed = 72f;
	private const int armAccelerationSpeed = 15;
	private const float armMaxSpeed = 90f;
	private const int seatAccelerationSpeed = 30;
	private const float seatMaxSpeed = 90f;

	/// <summary>
	/// Static and filled once with the local Euler angles of armAxis[1] onward, in radians for
	/// Unity.Mathematics quaternion.Euler; index i-1 belongs to armAxis[i].
	/// </summary>
	private static Vector3[] initialArmAxisEulerAngles;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Rotator mainRotator = new Rotator();

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private RotateBetween armTilt = new RotateBetween();

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Rotator armRotator = new Rotator();

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Rotator seatRotator = new Rotator();

	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	private AttractionSettingRounds roundSettings = new AttractionSettingRounds(8);

	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	private AttractionSettingDirection directionSettings =
		new AttractionSettingDirection(GlobalStrings.CLOCKWISE, GlobalStrings.COUNTERCLOCKWISE);

	private enum State
	{
		STARTING,
		RUNNING,
		SLOWING_DOWN,
		STOPPING
	}

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private State currentState;

	protected override void Awake()
	{
		base.Awake();

		addAttractionSetting(roundSettings);
		addAttractionSetting(directionSettings);
	}

	public override void Initialize()
	{
		if (initialArmAxisEulerAngles == null)
		{
			initialArmAxisEulerAngles = new Vector3[armAxis.Length - 1];

			for (int i = 1; i < armAxis.Length; ++i)
			{
				initialArmAxisEulerAngles[i - 1] = armAxis[i].localEulerAngles * Mathf.Deg2Rad;
			}
		}

		addMotor(mainRotator).Initialize(mainAxis, accelerationSpeed);
		if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
			mainRotator.setMaxSpeed(maxSpeed);

		// The tilt swings armAxis[0] between identity and 45 degrees about x.
		addMotor(armTilt).Initialize(armAxis[0], Quaternion.identity, Quaternion.Euler(45, 0, 0), armAccelerationSpeed);
		addMotor(armRotator).Initialize(armSpinners[0], armAccelerationSpeed);
		if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
			armRotator.setMaxSpeed(armMaxSpeed);

		// Only seatSpinnersEven[0] is driven, turning about its x axis.
		addMotor(seatRotator).Initialize(seatSpinnersEven[0], seatAccelerationSpeed, Vector3.right);
		if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
			seatRotator.setMaxSpeed(seatMaxSpeed);

		base.Initialize();
	}

	protected override bool startCycle()
	{
		mainRotator.setDirection(directionSettings.getDirection());
		armRotator.setDirection(directionSettings.getDirection());
		seatRotator.setDirection(directionSettings.getDirection());

		currentState = State.STARTING;

		armTilt.startFromTo();
		raiseSound.playFlat(mainAxis);

		return true;
	}

	public override void tick(StationController stationController)
	{
		if (stationController != null && stationController.getState() != StationController.State.ACTIVE) return;

		mainRotator.tick(Time.deltaTime);
		armTilt.tick(Time.deltaTime);
		armRotator.tick(Time.deltaTime);
		seatRotator.tick(Time.deltaTime);

		if (currentState == State.STARTING)
		{
			// Staged start: the main rotor starts once the tilt passes a quarter and the seats
			// start when the tilt has finished. The arm spinners are started on each tick from
			// half tilt until the seats start, and the isStopped check keeps the main start from
			// repeating.
			if (armTilt.currentPosition > 0.25f && mainRotator.isStopped())
			{
				mainRotator.start();
				triggerAccelerateSound(mainAxis);
			}

			if (armTilt.currentPosition > 0.5f && seatRotator.isStopped())
				armRotator.start();

			if (armTilt.isStopped())
			{
				currentState = State.RUNNING;
				seatRotator.start();
			}
		}

		else if (currentState == State.RUNNING)
		{
			// With the default 8 rounds the run ends at 7.5 main rotations. The speed test holds
			// the stop while a control-failure break keeps the speed above 72 degrees/s.
			if (!triggerIsBroken(BreakReason.CONTROL_FAILURE) && mainRotator.getCurrentSpeed() <= maxSpeed &&
				mainRotator.getRotationsCount() >= roundSettings.value - .5f) // not break on speed accumulation
			{
				currentState = State.SLOWING_DOWN;

				mainRotator.stop();
				seatRotator.stop();
				armRotator.stop();
				triggerDecelerateSound();
			}
		}

		else if (currentState == State.SLOWING_DOWN)
		{
			// The arms are lowered only after both spinners have stopped, and not while the ride
			// reports being stuck.
			if (!triggerIsBroken(BreakReason.STUCK) && armRotator.isStopped() && seatRotator.isStopped())
			{
				currentState = State.STOPPING;
				lowerSound.playFlat(mainAxis);
				
				armTilt.startToFrom();
			}
		}
	}

	public override void eventUpdate()
	{
		base.eventUpdate();
		copyArmRotation();
	}

    public override void setPositionsOnLetGuestsInOrOut()
    {
        base.setPositionsOnLetGuestsInOrOut();
        copyArmRotation();
    }

    private void copyArmRotation()
	{
		for (int i = 1; i < armAxis.Length; ++i)
		{
			// Each secondary arm keeps its stored y and z angles and takes the x tilt of
			// armAxis[0], converted to radians.
			Vector3 newArmEulerAngles = initialArmAxisEulerAngles[i - 1];
			newArmEulerAngles.x = armAxis[0].localEulerAngles.x * Mathf.Deg2Rad;

			armAxis[i].localRotation = quaternion.Euler(newArmEulerAngles);
		}

		for (int i = 1; i < armSpinners.Length; ++i)
		{
			armSpinners[i].localRotation = armSpinners[0].localRotation;
		}

		for (int i = 1; i < seatSpinnersEven.Length; ++i)
		{
			seatSpinnersEven[i].localRotation = seatSpinnersEven[0].localRotation;
		}

		for (int i = 0; i < seatSpinnersOdd.Length; i++)
		{
			// Odd seats get the inverse of the driven seat rotation, so they turn the opposite
			// way.
			seatSpinnersOdd[i].localRotation = Quaternion.Inverse(seatSpinnersEven[0].localRotation);
		}
	}

	public override bool shouldLetGuestsOut(StationController stationController)
	{
		return currentState == State.STOPPING && armTilt.isStopped();
	}

	protected override void onConditionChanged(Condition previousCondition)
	{
		base.onConditionChanged(previousCondition);

		// The else pairs with the inner if. With a control-failure reason, BROKEN sets 216
		// degrees/s and any other condition restores 72.
		if (breakReason == BreakReason.CONTROL_FAILURE)
			if (condition == Condition.BROKEN)
				mainRotator.setMaxSpeed(maxSpeed * 3); // frenetic
			else
				mainRotator.setMaxSpeed(maxSpeed);
	}
}
