/*
 * Runs a ride whose arms spin on a rotating, lifting main axis, with its gondolas split into two
 * alternating sides that are loaded and unloaded on separate runs. Each run raises the axis, spins
 * the arms for the configured rounds, stops them and lowers the axis again. The tick method
 * advances this through a state machine. The eventUpdate and setPositionsOnLetGuestsInOrOut
 * methods make the other arms and all gondolas follow the first arm. The seat methods and
 * restraintsOpened use nextUnloadedSide, which startCycle flips, so two runs make one full cycle.
 */
using Unity.Mathematics;
using UnityEngine;

public class Clockwork : FlatRide
{
	public Transform mainAxis;
	public Transform[] arms;
	public Transform[] gondolas;
	public CaldavoEvent armRunloopSound;
    public CaldavoEvent lowerSound;

	private enum State
	{
		STARTING,
		RUNNING,
		SLOWING_DOWN,
		STOPPING,
        LOWERING
	}

	/// <summary>
	/// Starts in SLOWING_DOWN, which tick has no branch for, so nothing moves until startCycle sets
	/// STARTING.
	/// </summary>
	[Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
	private State currentState = State.SLOWING_DOWN;

	[Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Rotator mainRotator = new Rotator();

    /// <summary>
    /// Lifts the main axis up by 0.55 units at the start of a run and lowers it back at the end.
    /// </summary>
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Mover mainMover = new Mover();

    /// <summary>
    /// Drives only arms[0]; updateArms derives every other arm's rotation from it.
    /// </summary>
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Rotator armRotator = new Rotator();

    [Serialized, DontInstantiateNewWhenDeserializing]
	private AttractionSettingRounds roundSettings = new AttractionSettingRounds(6);
    [Serialized, DontInstantiateNewWhenDeserializing]
    private AttractionSettingDirection directionSettings = new AttractionSettingDirection(GlobalStrings.CLOCKWISE, GlobalStrings.COUNTERCLOCKWISE);

    private const int accelerationSpeed = 2;
	private const float maxSpeed = 15;

    private const int armAccelerationSpeed = 8;
    private const float armMaxSpeed = 72f;

    private const int seatsPerGondola = 4;
    
    /// <summary>
    /// Selects which half of the gondolas the seat methods use: 0 gives gondolas 0, 2, 4 and so on,
    /// and 1 gives gondolas 1, 3, 5 and so on.
    /// </summary>
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private int nextUnloadedSide = 0;
    /// <summary>
    /// Holds the arms' rest rotations as set in the scene, captured in Awake, so updateArms can
    /// apply arms[0]'s spin on top of them.
    /// </summary>
    private Quaternion[] armStartRotations;

    private MHandle armRunloopSoundInstance;

    protected override void Awake()
    {
		base.Awake();
        armStartRotations = new Quaternion[arms.Length];
        for (int i = 0; i < arms.Length; i++)
        { 
            armStartRotations[i] = arms[i].localRotation;
        }
        addAttractionSetting(roundSettings);
		addAttractionSetting(directionSettings);
	}

	public override void Initialize()
	{
		addMotor(mainRotator).Initialize(mainAxis, accelerationSpeed);
		mainRotator.setMinRotationSpeedPercent(0.8f);
		// Keeps the speed limit restored from the save when the ride was deserialized from a
		// multiplayer context; otherwise it applies the default.
		if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
        {
            mainRotator.setMaxSpeed(maxSpeed);
	    }
        addMotor(mainMover).Initialize(mainAxis, Vector3.zero, Vector3.up * 0.55f, armAccelerationSpeed);
        addMotor(armRotator).Initialize(arms[0], armAccelerationSpeed, Vector3.right);
        // Puts the arm 180 degrees around when side 1 is next, so the saved side matches the arm's
        // pose after loading.
        armRotator.setInitialRotation(quaternion.Euler(180 * nextUnloadedSide * Mathf.Deg2Rad, 0, 0));
        if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
        {
            armRotator.setMaxSpeed(armMaxSpeed);
        }
        base.Initialize();
	}

	protected override bool startCycle()
    {
        mainRotator.setDirection(directionSettings.getDirection());
        armRotator.setDirection(directionSettings.getDirection());
		currentState = State.STARTING;
        // Flips the side before the run, so the arm is reset toward the other half. startCycle
        // itself always returns true.
        nextUnloadedSide = 1 - nextUnloadedSide;
        armRotator.resetInitialRotation(quaternion.Euler(180 * nextUnloadedSide * Mathf.Deg2Rad, 0, 0));

		mainRotator.start();
        mainMover.startFromTo();
		triggerAccelerateSound();
		return true;
	}

	public override void tick(StationController stationController)
	{
        if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
        {
            return;
        }

        // All three motors advance before the state checks, so a motor that finishes this frame is
        // seen as stopped at once.
        mainRotator.tick(Time.deltaTime);
        mainMover.tick(Time.deltaTime);
        armRotator.tick(Time.deltaTime);

        if (currentState == State.STARTING)
        {
            if (mainMover.isStopped())
            {
                // The arms only start once the axis has finished rising.
                currentState = State.RUNNING;
                armRotator.start();
                armRunloopSoundInstance = armRunloopSound.playFlat(transform, false);
            }
        }
        else if (currentState == State.RUNNING)
        {
            // Asks for the stop once the arm has counted half a round less than the setting (6
            // rounds gives 5.5), which leaves the rest of the spin for slowing down. While
            // triggerIsBroken reports a control failure, the run keeps going.
            if (!triggerIsBroken(BreakReason.CONTROL_FAILURE) && (mainRotator.getCurrentSpeed() <= maxSpeed && armRotator.getRotationsCount() >= roundSettings.value - 0.5f))
            {
                armRotator.stop();
                mainRotator.stop();
                if (armRunloopSoundInstance != null)
                {
                    armRunloopSoundInstance.Stop(-1f);
                    armRunloopSoundInstance = null;
                }

                triggerDecelerateSound();
                currentState = State.STOPPING;
            }
        }
        else if (currentState == State.STOPPING)
        {
            // The axis is lowered only after the arms have come to rest, and this moves the state
            // to LOWERING, which shouldLetGuestsOut waits for.
            if (armRotator.isStopped())
            {
                lowerSound.playFlat(transform, false);
                mainMover.startToFrom();
                currentState = State.LOWERING;
            }
        }
    }

	public override void eventUpdate()
	{
		base.eventUpdate();
        updateArms();
        updateGondolas();
    }

	public override void setPositionsOnLetGuestsInOrOut()
	{
		base.setPositionsOnLetGuestsInOrOut();
        updateArms();
        updateGondolas();
    }

	public override bool shouldLetGuestsOut(StationController stationController)
	{
		return currentState == State.LOWERING && mainRotator.isStopped() && mainMover.isStopped();
    }

	/// <summary>
	/// True only when side 0 is next. That happens after every second startCycle, once both halves
	/// have had a run.
	/// </summary>
	public override bool isCycleFinished()
    {
		return nextUnloadedSide == 0;
	}

    private void updateArms()
    {
        // Starts at 1 because arms[0] is driven by armRotator. Odd arms take the inverse of its
        // rotation and even arms take the same rotation, so neighbouring arms turn opposite ways.
        for (int i = 1; i < arms.Length; i++)
        {
            Quaternion armInverseRotation = arms[0].localRotation;
            if (i % 2 != 0)
            {
                armInverseRotation = Quaternion.Inverse(armInverseRotation);
            }
            arms[i].localRotation = armStartRotations[i] * armInverseRotation;
        }
    }

    private void updateGondolas()
    {
        foreach (Transform trans in gondolas)
        {
            // Sets a world rotation from the parent arm's right axis, so each gondola keeps a
            // fixed attitude however its arm is turned.
            trans.rotation = Quaternion.LookRotation(trans.parent.right) * Quaternion.Euler(0, -90, 0);
        }
    }

	public override bool canLetMoreGuestsIn()
	{
        for (int i = 0; i < arms.Length; i++)
        {
            for (int j = 0; j < seatsPerGondola; j++)
            {
                // Seat index is (side + 2*arm) * 4 + seat, wrapped by the seat count. For example,
                // side 1, arm 2, seat 3 gives (1+4)*4+3 = 23.
                if (!seats[((nextUnloadedSide + i * 2) * seatsPerGondola + j) % seats.Count].isOccupied)
                    return true;
            }
        }
        return false;
	}

	public override void letGuestIn(StationController stationController, Guest guest)
    {
		Seat seatToUse = null;
        for (int i = 0; i < arms.Length; i++)
        {
            for (int j = 0; j < seatsPerGondola; j++)
            {
                if (!seats[((nextUnloadedSide + i * 2) * seatsPerGondola + j) % seats.Count].isOccupied)
                {
                    seatToUse = seats[((nextUnloadedSide + i * 2) * seatsPerGondola + j) % seats.Count];
                    break;
                }
            }
        } 
		makePersonWalkToSeat(guest, stationController, seatToUse);
	}

	public override bool letGuestsOut(StationController stationController)
	{
        for (int i = 0; i < arms.Length; i++)
        {
            for (int j = 0; j < seatsPerGondola; j++)
            {
                makePersonOnSeatWalkToExit(seats[((nextUnloadedSide + i * 2) *seatsPerGondola + j) % seats.Count], stationController);
            }
        }
        return true;
	}

	public override bool restraintsOpened()
	{
		// Reads the restraint controller at the side's index, so one controller is expected per
		// side.
		return restraintControllers[nextUnloadedSide].isOpen();
	}

	protected override void onConditionChanged(Condition previousCondition)
	{
		base.onConditionChanged(previousCondition);
        // While a control failure breaks the ride, the arm's top speed is tripled (72 to 216). It
        // returns to 72 for any other condition with that reason.
        if (breakReason == BreakReason.CONTROL_FAILURE)
		{
			if(condition == Condition.BROKEN)
			{
                armRotator.setMaxSpeed(armMaxSpeed * 3);
			}
			else
			{
                armRotator.setMaxSpeed(armMaxSpeed);
			}
		}
	}
}
