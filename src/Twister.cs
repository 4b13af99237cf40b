/*
 * Spins a main axis with a Rotator and counter-rotates its arms at twice the axis angle.
 * startCycle starts the rotator opposite to the direction setting in SPEED_UP. tick moves to
 * RUNNING at full speed and, past the set rounds minus three quarters, stops the rotator in
 * SLOW_DOWN, which lets guests out once it is still. Each frame setArmRotation recomputes arm
 * poses from the axis, and running with direction 1 raises excitement, intensity and nausea
 * multipliers by 10 percent.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

public class Twister : FlatRide
{
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Twister.State currentState;

    public Transform mainAxis;
    public Transform[] arms;

    private const int accelerationSpeed = 12;
    private const float maxSpeed = 80;

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Rotator mainRotator = new Rotator();

    [Serialized, DontInstantiateNewWhenDeserializing]
    private AttractionSettingRounds roundSettings = new AttractionSettingRounds(6);
    
    [Serialized, DontInstantiateNewWhenDeserializing]
    private AttractionSettingDirection directionSettings = new AttractionSettingDirection(0);

    /// <summary>
    /// Static, so it is captured in radians from the first Twister to initialize and reused by
    /// every instance.
    /// </summary>
    private static Vector3[] initialArmLocalEulerAngles;

    private enum State
    {
        SPEED_UP,
        RUNNING,
        SLOW_DOWN
    }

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
                initialArmLocalEulerAngles[i] = arms[i].localEulerAngles * Mathf.Deg2Rad;
            }
        }

        addMotor(mainRotator).Initialize(mainAxis, accelerationSpeed);

        // Multiplayer state keeps the deserialized max speed. Every other path sets it to 80.
        if (!(isDeserialized && deserializedFromContext.isContext(SerializationContext.Context.Multiplayer)))
            mainRotator.setMaxSpeed(maxSpeed);
        
        base.Initialize();
    }

    protected override bool startCycle()
    {        
        // The rotator runs opposite to the sign the setting returns.
        mainRotator.setDirection(-directionSettings.getDirection());

        currentState = State.SPEED_UP;
        mainRotator.start();
        
        triggerAccelerateSound();
        
        return true;
    }

    public override void tick(StationController stationController)
    {
        if (stationController != null &&
            stationController.getState() != StationController.State.ACTIVE)
            return;

        mainRotator.tick(Time.deltaTime);
        
        if (currentState == State.SPEED_UP)
        {
            if (mainRotator.reachedFullSpeed())
                currentState = State.RUNNING;
        }
        else if (currentState == State.RUNNING)
        {
            // With 6 rounds the rotator is stopped after 5.25 rotations, unless held by control
            // failure.
            if (!triggerIsBroken(Attraction.BreakReason.CONTROL_FAILURE) && mainRotator.getRotationsCount() >= (roundSettings.value - 0.75f))
            {
                currentState = State.SLOW_DOWN;
                mainRotator.stop();
                triggerDecelerateSound();
            }
        }
    }

    public override void eventUpdate()
    {
        base.eventUpdate();
        
        setArmRotation();
    }

    public override void setPositionsOnLetGuestsInOrOut()
    {
        base.setPositionsOnLetGuestsInOrOut();
        
        setArmRotation();
    }

    private void setArmRotation()
    {
        for (int i = 0; i < arms.Length; i++)
        {
            Vector3 euler = initialArmLocalEulerAngles[i];
            // Arm yaw is minus twice the axis yaw, so an axis at 30 degrees gives arms at -60. The
            // other components keep their initial angles.
            euler.y = -mainAxis.localEulerAngles.y * 2 * Mathf.Deg2Rad;
            arms[i].localRotation = quaternion.Euler(euler, math.RotationOrder.ZXY);
        }
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        return currentState == State.SLOW_DOWN && mainRotator.isStopped();
    }

    protected override void onConditionChanged(Attraction.Condition previousCondition)
    {
        base.onConditionChanged(previousCondition);

        if (breakReason == Attraction.BreakReason.CONTROL_FAILURE)
        {
            if (condition == Attraction.Condition.BROKEN)
            {
                // A control-failure breakdown raises the limit from 80 to 240. A later change
                // under that reason restores 80.
                mainRotator.setMaxSpeed(240f);
                return;
            }

            mainRotator.setMaxSpeed(maxSpeed);
        }
    }

    public override float getExcitementBonusMultiplier()
    {
        float multiplier = base.getExcitementBonusMultiplier();

        // Only direction 1 of the rotator earns the 1.1 factor here and in the two methods below.
        if (mainRotator.getDirection() == 1)
            multiplier *= 1.1f;

        return multiplier;
    }

    public override float getIntensityBonusMultiplier()
    {
        float multiplier = base.getIntensityBonusMultiplier();

        if (mainRotator.getDirection() == 1)
            multiplier *= 1.1f;

        return multiplier;
    }

    public override float getNauseaBonusMultiplier()
    {
        float multiplier = base.getNauseaBonusMultiplier();

        if (mainRotator.getDirection() == 1)
            multiplier *= 1.1f;

        return multiplier;
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        // Saves with savegameVersion below 37 resume in SLOW_DOWN whatever state was stored, so
        // they unload once the rotator is stopped.
        if (context.header.savegameVersion < 37)
            currentState = State.SLOW_DOWN;
    }
}
