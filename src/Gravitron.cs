/*
 * Spins a single rotor in the chosen direction. startCycle sets the direction and starts it; tick
 * waits for full speed, then counts completed rotations up to the rounds setting before stopping.
 * Guests may leave once STOPPING is reached and the rotor is at rest.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Serialization;

/// <summary>
/// Gravitron Ride Implementation
/// </summary>
public class Gravitron : FlatRide
{
	[SerializeField] public Transform mainAxis;

	private const int accelerationSpeed = 8;
	private const float maxSpeed = 144f;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Rotator mainRotator = new Rotator();

    [Serialized]
    [DontInstantiateNewWhenDeserializing]
    private AttractionSettingRounds roundSettings = new AttractionSettingRounds(20);

    [Serialized]
    [DontInstantiateNewWhenDeserializing]
    private AttractionSettingDirection directionSettings = new AttractionSettingDirection(GlobalStrings.CLOCKWISE, GlobalStrings.COUNTERCLOCKWISE);

    private enum State
    {
	    STARTING, RUNNING, STOPPING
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
	    addMotor(mainRotator).Initialize(mainAxis, accelerationSpeed);
	    // The 144 degrees/s top speed is applied unless the ride was deserialized from a
	    // multiplayer context.
	    if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer)) mainRotator.setMaxSpeed(maxSpeed);

	    base.Initialize();
    }

    protected override bool startCycle()
    {
	    // The direction is read at each start, so a changed setting applies from the next ride.
	    mainRotator.setDirection(directionSettings.getDirection());

	    currentState = State.STARTING;

	    mainRotator.start();
	    triggerAccelerateSound();

	    return true;
    }

    public override void tick(StationController stationController)
    {
        // A present station controller must be ACTIVE, while a null one lets the ride tick.
        if (stationController != null && stationController.getState() != StationController.State.ACTIVE) return;

        mainRotator.tick(Time.deltaTime);

        if (currentState == State.STARTING)
        {
	        if (mainRotator.reachedFullSpeed())
	        {
	            currentState = State.RUNNING;
	        }
        }
        else if (currentState == State.RUNNING)
        {
	        // This check runs only after full speed is reached. With the default 20 rounds, the
	        // stop begins at 20 completed rotations.
	        if (mainRotator.getCompletedRotationsCount() >= roundSettings.value)
	        {
	            currentState = State.STOPPING;
	            mainRotator.stop();
	            triggerDecelerateSound();
	        }
        }
    }

    public override bool shouldLetGuestsOut(StationController stationController)
	{
		return currentState == State.STOPPING && mainRotator.isStopped();
	}
}
