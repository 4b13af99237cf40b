/*
 * Launches a car up a tower several times per cycle. Gravity acts on every tick. In ACCELERATING,
 * thrust is added until the speed exceeds targetSpeed, which is derived from the tower height; in
 * DROPPING the car coasts up, falls back and is braked below baseHeight. Each landing counts a
 * launch and relaunches the car until roundSettings.value launches are done. Guests then leave at
 * height zero.
 */
using UnityEngine;

public class LaunchedDropTower : TowerRide
{
    private enum State
    {
        ACCELERATING,
        DROPPING
    }

    [Serialized][DontSerializeIn(SerializationContext.Context.Blueprint)]
    private State currentState;

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float currentSpeed;
    
    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float currentHeight;
    
    /// <summary>
    /// Thrust in height-speed units. While accelerating, the net gain is 20 minus GRAVITY per
    /// second.
    /// </summary>
    private const float acceleration = 20f;
    private const float terminalVelocity = 110 * 1000f /3600f;

    /// <summary>
    /// The default of 50 km/h is about 13.89 m/s. It is replaced in Initialize and on every
    /// setHeight.
    /// </summary>
    private float targetSpeed = 50 * 1000f /3600f;

    public CaldavoEvent launchSound;

    public CaldavoEvent brakeSound;

    private Motor.InterpolatedFloat interpolatedHeight = new Motor.InterpolatedFloat();

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private int completedLaunches;

    [Serialized] [DontInstantiateNewWhenDeserializing]
    private AttractionSettingRounds roundSettings = new AttractionSettingRounds(3, I18N.GetString("Launches"));

    /// <summary>
    /// Not serialized. It lets brakeSound play only once per braking pass.
    /// </summary>
    private bool braking;

    protected override void Awake()
    {
        base.Awake();

        addAttractionSetting(roundSettings);
    }

    public override void Initialize()
    {
        recalculateTargetSpeed();
        
        interpolatedHeight.set(currentHeight);
        
        base.Initialize();
    }

    protected override bool startCycle()
    {
        currentState = State.ACCELERATING;

        currentHeight = 0f;
        currentSpeed = 0f;

        completedLaunches = 0;
        
        launchSound.playFlat(car.transform);
        runloopSound.setParameter(0f);
        runloopSound.playFlat(car.transform);
        interpolatedHeight.set(0f);
        
        return true;
    }

    public override void setHeight(float height, bool updateSections = true, bool updateBounds = true)
    {
        base.setHeight(height, updateSections, updateBounds);
        recalculateTargetSpeed();
    }

    private void recalculateTargetSpeed()
    {
        // The factor 3 matches the speed / 3 height conversion, and 0.9 scales the reach below the
        // top. Example: getHeight() 12 gives sqrt(2 · 20 · 10 · 0.9 · 3) = sqrt(1080) ≈ 32.86,
        // which is then multiplied by GRAVITY / 20.
        targetSpeed = Mathf.Sqrt(2f * acceleration * (getHeight() - 2) * .9f * 3f) *
                      Global.GRAVITY / acceleration;
    }

    public override void tick(StationController stationController)
    {
        if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
        {
            return;
        }

        // Gravity applies in both states, so it also opposes thrust while accelerating.
        currentSpeed -= Global.GRAVITY * Time.deltaTime;
        currentSpeed = Mathf.Max(currentSpeed, -terminalVelocity);

        if (currentState == State.ACCELERATING)
        {
            currentSpeed += acceleration * Time.deltaTime;
            braking = false;
            
            if (currentSpeed > targetSpeed)
            {
                currentState = State.DROPPING;
            }
        }
        else if (currentState == State.DROPPING)
        {
            if (currentHeight < baseHeight)
            {
                // The limit grows with height. For example, height 1 gives -8.1, and near the
                // ground it falls to -0.1. The blend weight 1 - h / baseHeight is strongest at the
                // bottom.
                float maxBrakingSpeed = -8 * currentHeight - .1f;

                if (maxBrakingSpeed > currentSpeed)
                {
                    currentSpeed = Mathf.Lerp(currentSpeed, Mathf.Max(currentSpeed, maxBrakingSpeed), 1f - currentHeight / baseHeight);

                    if(braking == false)
                    {
                        brakeSound.playFlat(transform);
                    }
                    
                    braking = true;
                }
                // Adds damping of 0.95 per second while below baseHeight, whether or not the limit
                // was hit.
                currentSpeed -= currentSpeed * .95f * Time.deltaTime;
            }

            if(currentHeight <= 0f)
            {
                // Each landing counts one launch and re-arms the thrust. The launch sound is
                // skipped once the last launch has landed.
                completedLaunches += 1;
                currentState = State.ACCELERATING;
                
                if(!shouldLetGuestsOut(stationController))
                {
                    launchSound.playFlat(transform);
                }
            }
        }

        currentHeight += currentSpeed * 1f / 3f * Time.deltaTime;
        // Sets the loop parameter to |speed| in km/h divided by 70.
        runloopSound.setParameter(Mathf.Abs(currentSpeed) * 3.6f / 70f);

        if (currentHeight < 0)
        {
            currentSpeed = 0f;
            currentHeight = 0f;
        }

        if(shouldLetGuestsOut(stationController))
        {
            runloopSound.stop();
        }

        interpolatedHeight.set(currentHeight);
    }

    public override void eventUpdate()
    {
        base.eventUpdate();
        
        car.localPosition = new Vector3(0, interpolatedHeight.getValue(), 0);
    }

    public override void setPositionsOnLetGuestsInOrOut()
    {
        base.setPositionsOnLetGuestsInOrOut();
        
        car.localPosition = new Vector3(0, interpolatedHeight.rawValue, 0);
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        // The car must be on the ground after the last counted launch.
        return completedLaunches >= roundSettings.value && currentHeight <= 0;
    }

    protected override float getRatingMultiplicator()
    {
        // The rating scales with the square root of launches over the default. Example: 6 launches
        // against a default of 3 gives √2 ≈ 1.41. The float cast avoids integer division.
        return Mathf.Sqrt((float)roundSettings.value / roundSettings.defaultValue);
    }
}
