/*
 * Runs a ride where a main axis carries two wheels of gondolas, which are loaded one wheel at a
 * time. For each gondola, startCycle steps the loading wheel one gondola along, and tick eases it
 * into place over five seconds. Once the wheel is back at gondola 0, startCycle sets both wheels
 * spinning and turns the main axis so the other wheel faces the station. tick counts rounds, stops
 * the axis and then stops the newly front wheel. shouldLetGuestsOut switches between these phases
 * through the shared loading flag. Seat indexing depends on nextUnloadedWheel and nextGondola.
 */
using Unity.Mathematics;
using UnityEngine;

public class DoubleFerrisWheel : FlatRide
{
	private enum State
	{
		SPEED_UP,
        SLOW_DOWN,
        STOPPING_WHEEL,
    }

	[Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
	private State currentState = State.SLOW_DOWN;

	[Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Rotator mainRotator = new Rotator();
	
	/// <summary>
	/// Together with wheel1Rotator, spins one wheel. wheelRotators lets the code index the two
	/// wheels by nextUnloadedWheel.
	/// </summary>
	[Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Rotator wheel0Rotator = new Rotator();

	[Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Rotator wheel1Rotator = new Rotator();

	public CaldavoEvent wheelsRunloopSound;

	private const int accelerationSpeed = 2;
	private const float maxSpeed = 15;
    private const int seatsPerGondola = 2;
    private int gondolasPerWheel;
    private Rotator[] wheelRotators;
    private MHandle[] wheelRunloopSoundInstances;
	public Transform mainAxis;
	public Transform[] gondolas;
	public Transform[] wheels;

	[Serialized]
    private Motor.InterpolatedAngle[] loadingProgressRotations;

	[Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
	private int nextUnloadedWheel = 0;

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private bool loading = true;
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private int thisRoundDirection = 1;
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float loadingProgress = 0;
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private int nextGondola = 0;

    [Serialized, DontInstantiateNewWhenDeserializing]
	private AttractionSettingRounds roundSettings = new AttractionSettingRounds(2);
    [Serialized, DontInstantiateNewWhenDeserializing]
    private AttractionSettingDirection directionSettings = new AttractionSettingDirection(1);

    private const float lerpTimeBetweenGondolas = 5;

    protected override void Awake()
    {
        base.Awake();
		addAttractionSetting(roundSettings);
		addAttractionSetting(directionSettings);
	}

    public override void Initialize()
    {
        addMotor(mainRotator).Initialize(mainAxis, accelerationSpeed, Vector3.forward);
        // Puts the structure 180 degrees around when wheel 1 is next, which matches the
        // orientation startCycle leaves it in.
        mainRotator.setInitialRotation(quaternion.Euler(0, 0, 180 * nextUnloadedWheel * Mathf.Deg2Rad));
        if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
        {
            mainRotator.setMaxSpeed(maxSpeed);
        }

        addMotor(wheel0Rotator).Initialize(wheels[0], 1, Vector3.forward);
		wheel0Rotator.setMinRotationSpeedPercent(0.8f);
        if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
        {
            wheel0Rotator.setMaxSpeed(maxSpeed);
        }

        addMotor(wheel1Rotator).Initialize(wheels[1], 1, Vector3.forward);
        // The second wheel starts half a turn around, consistent with the 180-degree offset per
        // wheel used in the loading angles.
        wheel1Rotator.setInitialRotation(quaternion.Euler(0, 0, Mathf.PI));
		wheel1Rotator.setMinRotationSpeedPercent(0.8f);
        if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
        {
            wheel1Rotator.setMaxSpeed(maxSpeed);
        }

        wheelRotators = new Rotator[] { wheel0Rotator, wheel1Rotator };
        wheelRunloopSoundInstances = new MHandle[2];
        if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
        {
            loadingProgressRotations = new Motor.InterpolatedAngle[] { new Motor.InterpolatedAngle(), new Motor.InterpolatedAngle() };
            for (int i = 0; i < wheelRotators.Length; i++)
            {
                loadingProgressRotations[i].set(wheelRotators[i].axis.transform.localRotation.z);
            }
        }
        
		// Assumes the gondolas are split evenly between the wheels and listed wheel by wheel,
		// which the seat index relies on.
		gondolasPerWheel = gondolas.Length / wheels.Length;
        base.Initialize();
    }
    
    protected override bool startCycle()
    {
        if (nextGondola == 0)
        {
            thisRoundDirection = directionSettings.getDirection();
			mainRotator.setDirection(directionSettings.getDirection());
		}

		currentState = State.SPEED_UP;
        // Steps against the direction and wraps around. With 8 gondolas and direction 1, the
        // sequence runs 0, 7, 6, ..., 1, 0. With direction -1, it runs 0, 1, ..., 7, 0.
        nextGondola -= thisRoundDirection;
        if (nextGondola >= gondolasPerWheel)
        {
            nextGondola = 0;
        }
        else if (nextGondola < 0)
        {
            nextGondola = gondolasPerWheel - 1;
        }

        // Reaching 0 again means every gondola of this wheel has been at the station, so the main
        // rotation begins.
        if (nextGondola == 0)
        {
            wheelRunloopSoundInstances[nextUnloadedWheel] = wheelsRunloopSound.playFlat(wheelRotators[nextUnloadedWheel].axis.transform, false);
            wheelRotators[nextUnloadedWheel].setDirection(thisRoundDirection);
            // Sets the rotation to one gondola back from the wheel's base angle, so the wheel
            // continues from where the last loading step left it.
            wheelRotators[nextUnloadedWheel].setCurrentRotation(quaternion.Euler(0, 0, (nextUnloadedWheel * 180 - 360f / gondolasPerWheel * thisRoundDirection) * Mathf.Deg2Rad));
            wheelRotators[nextUnloadedWheel].start();
            
            nextUnloadedWheel = (nextUnloadedWheel + 1) % wheels.Length;
            // The other wheel is started only if it is not already turning.
            if (wheelRotators[nextUnloadedWheel].isStopped())
            {
                wheelRunloopSoundInstances[nextUnloadedWheel] = wheelsRunloopSound.playFlat(wheelRotators[nextUnloadedWheel].axis.transform, false);
                wheelRotators[nextUnloadedWheel].setDirection(thisRoundDirection);
                wheelRotators[nextUnloadedWheel].start();
            }

			loading = false;
            triggerAccelerateSound();
			mainRotator.resetInitialRotation(quaternion.Euler(0, 0, 180 * nextUnloadedWheel * Mathf.Deg2Rad));
			mainRotator.start();
        }
        // Returns true only when the main rotation was started. A plain gondola step returns
        // false.
        return !loading;
    }

    public override void tick(StationController stationController)
    {
        // Wheel rotators advance even while the station is not active, so spinning wheels keep
        // turning.
        foreach (Rotator rotator in wheelRotators)
		{ 
			rotator.tick(Time.deltaTime);
		}

        if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
        {
            return;
        }
        
        if(loading)
		{
            // Eases from the previous gondola's angle to the target gondola's angle. For example,
            // with 8 gondolas, wheel 1, nextGondola 6 and direction 1, it moves from 495 to 450
            // degrees, negated, with Hermite smoothing.
            float gondolaAngle = 360f / gondolasPerWheel * (nextGondola + thisRoundDirection) + 180 * nextUnloadedWheel;
			float gondolaAngleTarget = 360f / gondolasPerWheel * nextGondola + 180 * nextUnloadedWheel;
            loadingProgress += Time.deltaTime / lerpTimeBetweenGondolas;
            loadingProgressRotations[nextUnloadedWheel].set(Mathf.Lerp(-gondolaAngle, -gondolaAngleTarget, Mathfx.Hermite(0, 1, loadingProgress)));
		}
		else
		{
			mainRotator.tick(Time.deltaTime);

			if(currentState == State.SPEED_UP)
			{
				// Asks for the stop 0.65 rounds early (2 rounds gives 1.35), leaving the slowdown
				// to finish the turn.
				if(mainRotator.getRotationsCount() >= roundSettings.value - 0.5f - 0.15f)
				{
					currentState = State.SLOW_DOWN;
					triggerDecelerateSound();
					mainRotator.stop();
				}
			}
			else if(currentState == State.SLOW_DOWN)
			{
				if(mainRotator.isStopped())
				{
					currentState = State.STOPPING_WHEEL;
                    if (wheelRunloopSoundInstances[nextUnloadedWheel] != null)
                    {
                        wheelRunloopSoundInstances[nextUnloadedWheel].Stop(-1f);
                        wheelRunloopSoundInstances[nextUnloadedWheel] = null;
                    }
                    // Stops the wheel that now faces the station. shouldLetGuestsOut waits for it
                    // to come to rest.
                    wheelRotators[nextUnloadedWheel].stop();
                }
            }
		}
	}

	public override void eventUpdate()
	{
		base.eventUpdate();

		if (loading)
		{
            // During loading, the wheel's angle is written straight from the interpolated value,
            // overriding its rotator. The setPositionsOnLetGuestsInOrOut method below uses the raw
            // value instead of the interpolated one.
            wheelRotators[nextUnloadedWheel].axis.localRotation = quaternion.Euler(0, 0, loadingProgressRotations[nextUnloadedWheel].getValue() * Mathf.Deg2Rad);
		}
        updateGondolas();
    }

	public override void setPositionsOnLetGuestsInOrOut()
	{
		base.setPositionsOnLetGuestsInOrOut();

		if (loading)
		{
            wheelRotators[nextUnloadedWheel].axis.localRotation = quaternion.Euler(0, 0, loadingProgressRotations[nextUnloadedWheel].rawValue * Mathf.Deg2Rad);
		}
        updateGondolas();
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        // Returns true once per finished gondola step and resets the progress for the next one.
        if (loading)
        {
			bool loadingDone = loadingProgress >= 1;
            if (loadingDone)
            {
                loadingProgress = 0;
            }
            return loadingDone;
        }
		bool startLoading = currentState == State.STOPPING_WHEEL && wheelRotators[nextUnloadedWheel].isStopped();
		if(startLoading)
		{
			loading = true;
			// On entering loading, the wheel's angle is snapped to its base of 180 degrees times
			// the wheel index.
			loadingProgressRotations[nextUnloadedWheel].reset(180 * nextUnloadedWheel);
		}
        return startLoading;
    }

    public override bool isCycleFinished()
    {
		// True only with wheel 0 next and its first gondola at the station, which means both
		// wheels have been served.
		return nextUnloadedWheel == 0 && nextGondola == 0;
	}

    private void updateGondolas()
    {
        foreach (Transform trans in gondolas)
        {
            trans.forward = transform.forward;
        }
    }

	public override bool canLetMoreGuestsIn()
    {
        for (int i = 0; i < seatsPerGondola; i++)
        {
            // Seat index is (wheel * gondolasPerWheel + gondola) * 2 + seat. For example, with 8
            // gondolas per wheel, wheel 1 and gondola 3, this gives seats 22 and 23.
            if (!seats[(nextUnloadedWheel * gondolasPerWheel + nextGondola) * seatsPerGondola + i].isOccupied)
                return true;
        }
        return false;
	}

	public override void letGuestIn(StationController stationController, Guest guest)
	{
		Seat seatToUse = null;
        for (int i = 0; i < seatsPerGondola; i++)
        {
            if (!seats[(nextUnloadedWheel * gondolasPerWheel + nextGondola) * seatsPerGondola + i].isOccupied)
            {
                seatToUse = seats[(nextUnloadedWheel * gondolasPerWheel + nextGondola) * seatsPerGondola + i];
                break;
            }
        } 
        makePersonWalkToSeat(guest, stationController, seatToUse);
	}

	public override bool letGuestsOut(StationController stationController)
	{
        for (int i = 0; i < seatsPerGondola; i++)
        {
            makePersonOnSeatWalkToExit(seats[(nextUnloadedWheel * gondolasPerWheel + nextGondola) * seatsPerGondola + i], stationController);
        }
        return true;
	}
}
