/*
 * Spins a central axis with a Rotator while each arm bobs up and down on a sine wave, scaled by
 * how close the rotator is to full speed. The cycle goes STARTING → RUNNING → STOPPING: the stop
 * starts half a round before the set rounds, and guests leave once the rotator has stopped. When
 * the rotator runs in direction -1, the excitement, intensity and nausea multipliers each get 10%
 * more.
 */
using UnityEngine;

public class Jumper : FlatRide
{
    public Transform mainAxis;
    public Transform[] arms;

    private const int accelerationSpeed = 10;
    private const float maxSpeed = 55f;
    private const float armRaiseAngle = -42f;
    
    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Rotator mainRotator = new Rotator();
    
    [Serialized][DontInstantiateNewWhenDeserializing]
    private AttractionSettingRounds roundSettings = new AttractionSettingRounds(12);

    [Serialized][DontInstantiateNewWhenDeserializing] 
    private AttractionSettingDirection directionSettings = new AttractionSettingDirection(GlobalStrings.CLOCKWISE, GlobalStrings.COUNTERCLOCKWISE);
    
    private enum State
    {
        STARTING,
        RUNNING,
        STOPPING,
    }

    [Serialized][DontSerializeIn(SerializationContext.Context.Blueprint)]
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
        // Fresh rides and non-multiplayer loads get the max speed here. A rotator restored from
        // multiplayer is left as deserialized.
        if (isDeserialized == false || deserializedFromContext.isContext(SerializationContext.Context.Multiplayer) == false)
        {
            mainRotator.setMaxSpeed(maxSpeed);
        }

        base.Initialize();
    }

    protected override bool startCycle()
    {
        mainRotator.setDirection(directionSettings.getDirection());
        currentState = State.STARTING;
        mainRotator.start();
        triggerAccelerateSound();

        return true;
    }

    public override void tick(StationController stationController)
    {
        if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
        {
            return;
        }

        mainRotator.tick(Time.deltaTime);
        // Arms are set every tick as well as in eventUpdate.
        jumpArms();

        if (currentState == State.STARTING)
        {
            if (mainRotator.reachedFullSpeed())
            {
                currentState = State.RUNNING;
            }
        }
        else if (currentState == State.RUNNING)
        {
            // Stopping starts half a round early. With the default of 12 rounds, it begins at 11.5
            // rotations.
            if (mainRotator.getRotationsCount() >= roundSettings.value - 0.5f)
            {
                mainRotator.stop();
                triggerDecelerateSound();
                currentState = State.STOPPING;
            }
        }
    }

    public override void eventUpdate()
    {
        base.eventUpdate();
        jumpArms();
    }

    public override void setPositionsOnLetGuestsInOrOut()
    {
        base.setPositionsOnLetGuestsInOrOut();

        // Resets each arm to the prefab's rotation, which needs the prefab to have at least as
        // many arms.
        Jumper prefab = AssetManager.Instance.getPrefab<Jumper>(Prefabs.Jumper);
        for(int i = 0; i < arms.Length; i++)
        {
            arms[i].localRotation = prefab.arms[i].localRotation;
        }
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        return currentState == State.STOPPING && mainRotator.isStopped();
    }

    private void jumpArms()
    {
        // Intensity is 0 at up to a tenth of max speed and 1 at max. With a max of 55, speed 5.5
        // gives 0 and 30.25 gives 0.5.
        float intensity = Mathf.Clamp01(Mathf.InverseLerp(mainRotator.getMaxSpeed() / 10f, mainRotator.getMaxSpeed(), mainRotator.getInterpolatedSpeed()));
        
        for (int i = 0; i < arms.Length; i++)
        {
            Transform arm = arms[i];
            Vector3 localEulerAngles = arm.localEulerAngles;
            // The angle goes from 0 to -42 degrees. The sine advances 22 radians per rotation, and
            // adding i gives each arm its own phase.
            localEulerAngles.z = (.5f + Mathf.Sin(mainRotator.getInterpolatedRotationsCount() * 22 + i) / 2) * armRaiseAngle * intensity;
            arm.localEulerAngles = localEulerAngles;
        }
    }

    public override float getExcitementBonusMultiplier()
    {
        float bonus = base.getExcitementBonusMultiplier();
        
        // The 1.1 bonus applies only when the direction is -1. The same rule is repeated in the
        // two multipliers below.
        if (mainRotator.getDirection() == -1)
        {
            bonus *= 1.1f;
        }

        return bonus;
    }
    
    public override float getIntensityBonusMultiplier()
    {
        float bonus = base.getIntensityBonusMultiplier();
        if (mainRotator.getDirection() == -1)
        {
            bonus *= 1.1f;
        }

        return bonus;
    }
    
    public override float getNauseaBonusMultiplier()
    {
        float bonus = base.getNauseaBonusMultiplier();
        
        if (mainRotator.getDirection() == -1)
        {
            bonus *= 1.1f;
        }

        return bonus;
    }
}
