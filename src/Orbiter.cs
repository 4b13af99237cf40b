/*
 * Runs a spinning ride with three motors on a state machine. mainRotator spins mainAxis,
 * mainRaiser lifts raiseAxis, and armRaiser tilts arms[0]. startCycle starts the spin and the lift
 * together. Once the spin passes 30, the arm is raised, and the ride counts as RUNNING at full
 * speed. After the set number of completed rotations, the spin is stopped and the arm is lowered,
 * and only then does the raiser drop back. positionArmsAndSpinners, called on every eventUpdate
 * and before guests move, copies the arm tilt to all arms and counter-rotates the spinners against
 * the main axis.
 */
using Unity.Mathematics;
using UnityEngine;

public class Orbiter : FlatRide
{
	private enum State
	{
		STARTING,
		RAISE_ARM,
		RUNNING,
		LOWER_ARM,
		STOPPING
	}

	public Transform mainAxis;

	public Transform raiseAxis;

	public Transform[] arms;

	public Transform[] spinners;

	private const int accelerationSpeed = 8;

	private const float maxSpeed = 120f;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private State currentState;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Rotator mainRotator = new Rotator();

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Mover mainRaiser = new Mover();

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private RotateBetween armRaiser = new RotateBetween();

	/// <summary>
	/// Static, so it is filled once from the first Orbiter to initialize and shared by every later
	/// instance; the values are in radians for quaternion.Euler.
	/// </summary>
	private static Vector3[] initialArmLocalEulerAngles;

	private static Vector3[] initialSpinnerLocalEulerAngles;

	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	private AttractionSettingRounds roundSettings = new AttractionSettingRounds(20);

	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	private AttractionSettingDirection directionSettings = new AttractionSettingDirection(GlobalStrings.CLOCKWISE, GlobalStrings.COUNTERCLOCKWISE);

	protected override void Awake()
	{
		base.Awake();
		addAttractionSetting(roundSettings);
		addAttractionSetting(directionSettings);
	}

	public override void Initialize()
	{
		if (initialArmLocalEulerAngles == null)
		{
			initialArmLocalEulerAngles = new Vector3[arms.Length];
			for (int i = 0; i < arms.Length; i++)
			{
				initialArmLocalEulerAngles[i] = arms[i].localEulerAngles * ((float)System.Math.PI / 180f);
			}
			initialSpinnerLocalEulerAngles = new Vector3[spinners.Length];
			for (int j = 0; j < spinners.Length; j++)
			{
				initialSpinnerLocalEulerAngles[j] = spinners[j].localEulerAngles * ((float)System.Math.PI / 180f);
			}
		}
		addMotor(mainRotator).Initialize(mainAxis, 8f);
		if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
		{
			mainRotator.setMaxSpeed(120f);
		}
		Vector3 toPosition = raiseAxis.localPosition;
		// The raise target keeps raiseAxis's x and z and only sets its height to 0.54.
		toPosition.y = 0.54f;
		addMotor(mainRaiser).Initialize(raiseAxis, raiseAxis.localPosition, toPosition, 5f);
		// armRaiser drives only arms[0], from its current rotation to one with 70 degrees added
		// about z in ZXY order; positionArmsAndSpinners passes that z angle on to every arm.
		addMotor(armRaiser).Initialize(arms[0], arms[0].localRotation, quaternion.Euler((arms[0].localEulerAngles + new Vector3(0f, 0f, 70f)) * ((float)System.Math.PI / 180f), math.RotationOrder.ZXY), 10f);
		base.Initialize();
	}

	protected override bool startCycle()
	{
		mainRotator.setDirection(directionSettings.getDirection());
		currentState = State.STARTING;
		mainRotator.start();
		mainRaiser.startFromTo();
		triggerAccelerateSound();
		return true;
	}

	public override void tick(StationController stationController)
	{
		if (stationController == null || stationController.getState() == StationController.State.ACTIVE)
		{
			mainRotator.tick(Time.deltaTime);
			armRaiser.tick(Time.deltaTime);
			mainRaiser.tick(Time.deltaTime);
			switch (currentState)
			{
			case State.STARTING:
				// Arm raising begins once the spin passes 30, a quarter of the normal 120 cap,
				// while the rotator keeps accelerating.
				if (mainRotator.getCurrentSpeed() > 30f)
				{
					currentState = State.RAISE_ARM;
					armRaiser.startFromTo();
				}
				break;
			case State.RAISE_ARM:
				if (mainRotator.reachedFullSpeed())
				{
					currentState = State.RUNNING;
				}
				break;
			case State.RUNNING:
				// The speed check holds off lowering until the rotator is back at or below 120,
				// for example after a control failure let it go higher. While triggerIsBroken
				// reports CONTROL_FAILURE, the ride keeps running.
				if (!triggerIsBroken(BreakReason.CONTROL_FAILURE) && mainRotator.getCurrentSpeed() <= 120f && mainRotator.getCompletedRotationsCount() >= roundSettings.value)
				{
					currentState = State.LOWER_ARM;
					mainRotator.stop();
					armRaiser.startToFrom();
					triggerDecelerateSound();
				}
				break;
			case State.LOWER_ARM:
				// The main raiser drops only after the arm is fully lowered, and
				// shouldLetGuestsOut waits for both the raiser and the rotator to stop.
				if (armRaiser.isStopped())
				{
					currentState = State.STOPPING;
					mainRaiser.startToFrom();
				}
				break;
			}
		}
	}

	public override void eventUpdate()
	{
		base.eventUpdate();
		positionArmsAndSpinners();
	}

	public override void setPositionsOnLetGuestsInOrOut()
	{
		base.setPositionsOnLetGuestsInOrOut();
		positionArmsAndSpinners();
	}

	private void positionArmsAndSpinners()
	{
		for (int i = 0; i < spinners.Length; i++)
		{
			Vector3 euler = initialSpinnerLocalEulerAngles[i];
			// Spinner yaw is the negative of the main axis yaw, so a main axis at 90 degrees gives
			// spinners -90 degrees, converted to radians.
			euler.y = (0f - mainAxis.localEulerAngles.y) * ((float)System.Math.PI / 180f);
			spinners[i].localRotation = quaternion.Euler(euler, math.RotationOrder.ZXY);
		}
		for (int j = 0; j < arms.Length; j++)
		{
			Vector3 euler2 = initialArmLocalEulerAngles[j];
			// Every arm, arms[0] included, is rebuilt from its stored initial angles using the z
			// angle that armRaiser gave arms[0].
			euler2.z = arms[0].localEulerAngles.z * ((float)System.Math.PI / 180f);
			arms[j].localRotation = quaternion.Euler(euler2, math.RotationOrder.ZXY);
		}
	}

	public override bool shouldLetGuestsOut(StationController stationController)
	{
		if (currentState == State.STOPPING && mainRotator.isStopped())
		{
			return mainRaiser.isStopped();
		}
		return false;
	}

	protected override void onConditionChanged(Condition previousCondition)
	{
		base.onConditionChanged(previousCondition);
		if (breakReason == BreakReason.CONTROL_FAILURE)
		{
			if (condition == Condition.BROKEN)
			{
				// A control failure lets the spin reach 480, four times the normal cap; any other
				// condition change for that reason restores 120.
				mainRotator.setMaxSpeed(480f);
			}
			else
			{
				mainRotator.setMaxSpeed(120f);
			}
		}
	}
}
