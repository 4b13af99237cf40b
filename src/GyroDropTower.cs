/*
 * Simulates a spinning drop tower. A rotator spins the car while it climbs slowly to a stop point
 * near the top. The car then falls under gravity and is braked near the base. A separate catch car
 * follows the car up, then lowers itself on its own during the drop, and its height sets the cable
 * scale. tick updates heights, speeds and the state, and stores the heights in interpolated values
 * that eventUpdate reads to place the transforms. The car and catch car must both reach height
 * zero before guests leave or a new cycle can start.
 */
using UnityEngine;
using ScriptableObjectArchitecture;
using UnityEngine.Serialization;

public class GyroDropTower : TowerRide
{
    [SerializeField] protected Transform carRotator;
    [SerializeField] protected Transform catchCar;
    [SerializeField] protected Transform catchCarCables;

    /// <summary>
    /// There are two phases only. Just startCycle sets ASCENDING, so a landed car stays in
    /// DROPPING, and shouldLetGuestsOut depends on that.
    /// </summary>
    private enum State
    {
        ASCENDING,
        DROPPING,
    }

    [Serialized][DontSerializeIn(SerializationContext.Context.Blueprint)]
    private State currentState;

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float currentSpeed;

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float currentHeight;

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float catchCarCurrentSpeed;
    
    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float catchCarCurrentHeight;

    /// <summary>
    /// These are not serialized. Initialize seeds them from the serialized heights, each tick sets
    /// them, eventUpdate reads getValue() and setPositionsOnLetGuestsInOrOut reads rawValue.
    /// </summary>
    private Motor.InterpolatedFloat interpolatedHeight = new Motor.InterpolatedFloat();
    private Motor.InterpolatedFloat interpolatedCatchCarHeight = new Motor.InterpolatedFloat();

    public CaldavoEvent spinLoopSound;
    public CaldavoEvent elevationChangeLoopSound;
    public CaldavoEvent catchCarLowerLoopSound;

    [Serialized][DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Rotator mainRotator = new Rotator();
    [Serialized][DontInstantiateNewWhenDeserializing]
    private AttractionSettingDirection directionSettings = new AttractionSettingDirection(GlobalStrings.CLOCKWISE, GlobalStrings.COUNTERCLOCKWISE);

    /// <summary>
    /// Climb cap of about 1.667 per second. Height advances by speed / 3, so that is about 0.556
    /// height units per second. terminalVelocity is 110 km/h in m/s, about 30.56.
    /// </summary>
    private const float targetSpeed = 100f / 60f;
    private const float terminalVelocity = 110 * 1000f / 3600f;
    private const float acceleration = .2f;

    /// <summary>
    /// About 3.33, twice the climb cap. The catch car's speed is clamped to this magnitude in both
    /// directions.
    /// </summary>
    private const float catchCarDropTargetSpeed = 3.3333335f;

    private const float rotAccelerationSpeed = 3f;
    private const float rotMaxSpeed = 15f;
    
    protected override void Awake()
    {
        base.Awake();
        
        addAttractionSetting(directionSettings);
    }

    public override void Initialize()
    {
        // Runs before the seeding so the cables match a deserialized catchCarCurrentHeight at
        // once.
        updateCable();
        
        interpolatedHeight.set(currentHeight);
        interpolatedCatchCarHeight.set(catchCarCurrentHeight);

        addMotor(mainRotator).Initialize(carRotator, rotAccelerationSpeed);
        // Fresh rides and non-multiplayer loads get the max speed here. A rotator restored from a
        // multiplayer context is left as deserialized.
        if (isDeserialized == false || deserializedFromContext.isContext(SerializationContext.Context.Multiplayer) == false)
        {
            mainRotator.setMaxSpeed(rotMaxSpeed);
        }
        
        base.Initialize();
    }

    /// <summary>
    /// Only the car is reset here. The catch car is not touched, and during ASCENDING tickCatchCar
    /// copies currentHeight into it.
    /// </summary>
    protected override bool startCycle()
    {
        mainRotator.setDirection(directionSettings.getDirection());
        currentState = State.ASCENDING;
        elevationChangeLoopSound.playFlat(car.transform);
        
        currentHeight = 0;
        currentSpeed = 0;

        return true;
    }

    public override void tick(StationController stationController)
    {
        if (stationController == null)
        {
            return;
        }

        // The car moves only while the station is ACTIVE. The catch car is ticked in any station
        // state, so it can keep lowering after the car has landed.
        if (stationController.getState() == StationController.State.ACTIVE)
        {
            tickCar(stationController);
        }
        tickCatchCar(stationController);
    }

    public void tickCar(StationController stationController)
    {
        // The spin stops advancing once the drop starts, so the rotator is frozen for the fall.
        if (currentState != State.DROPPING)
        {
            mainRotator.tick(Time.deltaTime);
        }
        
        if (currentState == State.ASCENDING)
        {
            currentSpeed += acceleration * Time.deltaTime;
            currentSpeed = Mathf.Min(currentSpeed, targetSpeed);
            // The speed is capped in proportion to the distance left to the top stop, getHeight()
            // - 2, and floored at 0.1 so the car never stalls. Example: getHeight() 30 and
            // currentHeight 27.5 leave 0.5, which gives a cap of 1.667 * 0.5 ≈ 0.83.
            currentSpeed = Mathf.Max(0.1f, Mathf.Min(currentSpeed, targetSpeed * ((getHeight()-2) - currentHeight)));

            if (currentHeight >= getHeight() - 4)
            {
                // Within 4 of the top, the spin stops only once getRotationsCount exceeds
                // getCompletedRotationsCount by more than 0.85.
                if (mainRotator.getRotationsCount() > mainRotator.getCompletedRotationsCount() + (850f/1000f))
                {
                    mainRotator.stop();
                    spinLoopSound.stop();
                }
            }
            else if (currentHeight >= 100f / 200f && mainRotator.isStopped())
            {
                // The spin starts once the car is above 0.5. Because this is the else branch, it
                // cannot restart within 4 of the top.
                mainRotator.start();
                spinLoopSound.playFlat(car.transform);
            }

            if (currentHeight >= getHeight() - 2f)
            {
                elevationChangeLoopSound.stop();

                // At the top stop the car drops only when the rotator has stopped and the STUCK
                // check returns false. Otherwise it waits, held there by the top clamp below.
                if (mainRotator.isStopped() && !triggerIsBroken(BreakReason.STUCK))
                {
                    currentState = State.DROPPING;
                    triggerAccelerateSound(car.transform);
                }
            }
        }
        else if (currentState == State.DROPPING)
        {
            currentSpeed -= Global.GRAVITY * Time.deltaTime;
            currentSpeed = Mathf.Max(currentSpeed, -terminalVelocity);

            // The braking zone reaches min(6, getHeight() / 5) above baseHeight. For example,
            // getHeight() 20 gives a zone below baseHeight + 4. Mathf.Lerp clamps its weight 1 - h
            // / baseHeight, so the blend toward the limit -1.667 * h - 0.1 acts only below
            // baseHeight, fully at h = 0, where the limit is -0.1. triggerDecelerateSound is
            // called on every tick inside the zone.
            if (currentHeight < baseHeight + Mathf.Min(600f / 100f, getHeight() / 5))
            {
                currentSpeed -= currentSpeed * Mathf.Clamp01(Time.deltaTime * 1750f / 1000f);
                currentSpeed = Mathf.Lerp(currentSpeed, Mathf.Max(currentSpeed, -100f / 60f * currentHeight - 1f / 10f), 1f - currentHeight / baseHeight);
                triggerDecelerateSound();
            }
        }

        // The 1/3 factor converts speed into height units, as in tickCatchCar.
        currentHeight += currentSpeed * 1f / 3f * Time.deltaTime;

        if (currentHeight < 0)
        {
            currentSpeed = 0;
            currentHeight = 0;
            
            elevationChangeLoopSound.stop();
        }

        // This top clamp applies in both states and keeps the car waiting at the stop point.
        if (currentHeight >= getHeight() - 2f)
        {
            currentSpeed = 0;
            currentHeight = getHeight() - 2f;
        }

        interpolatedHeight.set(currentHeight);
    }

    public void tickCatchCar(StationController stationController)
    {
        if (currentState == State.ASCENDING)
        {
            // The catch car rides with the car on the way up.
            catchCarCurrentHeight = currentHeight;
        }
        else if (currentState == State.DROPPING)
        {
            // The catch car speeds up downward at 0.2 per second squared, so it takes about 16.7 s
            // to reach its cap of 3.33. It is much slower than the car's gravity fall.
            catchCarCurrentSpeed -= acceleration * Time.deltaTime;
            catchCarCurrentSpeed = Mathf.Clamp(catchCarCurrentSpeed, -catchCarDropTargetSpeed, catchCarDropTargetSpeed);

            catchCarCurrentHeight += catchCarCurrentSpeed * 1f / 3f * Time.deltaTime;

            if (catchCarCurrentHeight < baseHeight)
            {
                // Below baseHeight the speed blends toward -3.33 * h - 0.1 with weight 1 - h /
                // baseHeight, so it slows to about 0.1 near the ground.
                catchCarCurrentSpeed = Mathf.Lerp(catchCarCurrentSpeed, Mathf.Max(catchCarCurrentSpeed, -catchCarDropTargetSpeed * catchCarCurrentHeight - 1f / 10f), 1f - catchCarCurrentHeight / baseHeight);
                catchCarLowerLoopSound.stop();
            }
            else if(catchCarLowerLoopSound.isPlaying() == false)
            {
                catchCarLowerLoopSound.playFlat(catchCar.transform);
            }
        }

        if (catchCarCurrentHeight < 0)
        {
            catchCarCurrentSpeed = 0;
            catchCarCurrentHeight = 0;
        }

        if (catchCarCurrentHeight >= getHeight() - 2f)
        {
            catchCarCurrentSpeed = 0;
            catchCarCurrentHeight = getHeight() - 2f;
        }

        interpolatedCatchCarHeight.set(catchCarCurrentHeight);
    }

    public override void eventUpdate()
    {
        base.eventUpdate();
        
        // Uses the interpolated heights for smooth rendering, then rescales the cables to the
        // catch car's new position.
        car.localPosition = new Vector3(0, interpolatedHeight.getValue(), 0);
        catchCar.localPosition = new Vector3(0, interpolatedCatchCarHeight.getValue(), 0);
        
        updateCable();
    }

    public override void setPositionsOnLetGuestsInOrOut()
    {
        base.setPositionsOnLetGuestsInOrOut();
        
        car.localPosition = new Vector3(0, interpolatedHeight.rawValue, 0);
        catchCar.localPosition = new Vector3(0, interpolatedCatchCarHeight.rawValue, 0);
    }

    public override void setHeight(float height, bool updateSections = true, bool updateBounds = true)
    {
        base.setHeight(height, updateSections, updateBounds);
        
        updateCable();
    }

    private void updateCable()
    {
        // The cables span from the catch car to one unit below the top. Example: getHeight() 30
        // gives 29 with the catch car at 0, and 1 at its top clamp of 28.
        float scale = getHeight() - 1 - catchCarCurrentHeight;
        catchCarCables.localScale = new Vector3(1, scale, 1);
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        return currentState == State.DROPPING && currentSpeed <= 0 && currentHeight <= 0;
    }

    public override bool isReadyToStart()
    {
        // A new cycle needs the catch car back at the bottom and not rising.
        return catchCarCurrentSpeed <= 0 && catchCarCurrentHeight <= 0;
    }
}
