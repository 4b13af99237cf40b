/*
 * Runs a hammer ride whose first arm swings on a PendulumRotator about local X, while a second arm
 * mirrors it and a lift moves between two heights. startCycle sets STARTING, where tick scripts a
 * growing swing into pendulumRotation and moves the lift toward liftBottomPosition. Once the
 * wind-up phase passes 3π, the rotator takes over at full speed. After the set rounds plus an
 * eighth, the rotator stops and swings as a pendulum. When it is still, the lift returns to the
 * top and STOPPING lets guests out.
 */
using Unity.Mathematics;
using UnityEngine;

public class TwinHammer : FlatRide
{
    public Transform arm1;
    public Transform arm2;
    public Transform lift;

    private const float armLength = 2.0f;
    private const int accelerationSpeed = 7;
    private const float maxSpeed = 36;
    private const float windUpAngleTarget = 140;
    /// <summary>
    /// About 3.89. The phase gains 1/3.89 per second, so reaching 3π takes about 36.7 seconds.
    /// </summary>
    private const float windUpDuration = 7 / 1.8f; // windup speed = 1.8f rad/ sec
    private const float liftDuration = 4; // Seconds from start to top

    /// <summary>
    /// Scripted wind-up angle in degrees. It is applied to arm1 only in STARTING.
    /// </summary>
    private Motor.InterpolatedFloat pendulumRotation = new Motor.InterpolatedFloat();

    /// <summary>
    /// Read from the lift's authored local height in Awake. liftPosition 0 maps to this height and
    /// 1 to liftBottomPosition.
    /// </summary>
    private float liftTopPosition;
    private const float liftBottomPosition = -0.05f;
    
    private Motor.InterpolatedFloat interpolatedLiftPosition = new Motor.InterpolatedFloat();

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private PendulumRotator armRotator = new PendulumRotator();

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private State currentState;

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float startPendulumPosition;

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float liftPosition;

    [Serialized, DontInstantiateNewWhenDeserializing]
    private AttractionSettingRounds roundSettings = new AttractionSettingRounds(4);

    private enum State
    {
        STARTING,
        RUNNING,
        SLOWING_DOWN,
        STOPPING
    }

    protected override void Awake()
    {
        base.Awake();
        
        addAttractionSetting(roundSettings);

        liftTopPosition = lift.localPosition.y;
    }

    public override void Initialize()
    {
        interpolatedLiftPosition.set(liftTopPosition);
        
        addMotor(armRotator).Initialize(arm1, accelerationSpeed, Vector3.right);
        armRotator.setDirection(-1);
        armRotator.setPendulumSettings(6, Global.GRAVITY, 0.6f);

        // Multiplayer state keeps the deserialized rotator's max speed. Every other path sets it
        // to 36.
        if (!(isDeserialized && deserializedFromContext.isContext(SerializationContext.Context.Multiplayer)))
            armRotator.setMaxSpeed(maxSpeed);
        
        base.Initialize();
    }

    protected override bool startCycle()
    {        
        currentState = State.STARTING;
        
        startPendulumPosition = 0;

        liftPosition = 0;
        interpolatedLiftPosition.reset(liftTopPosition);

        // Pendulum behaviour stays off through the run and is switched on only when slowing down.
        armRotator.setActAsPendulum(false);
        
        triggerAccelerateSound();
        
        return true;
    }

    public override void tick(StationController stationController)
    {
        if (stationController != null &&
            stationController.getState() != StationController.State.ACTIVE)
            return;

        armRotator.tick(Time.deltaTime);

        if (currentState == State.STARTING)
        {
            startPendulumPosition += Time.deltaTime / windUpDuration;
            liftPosition = Mathf.Clamp01(liftPosition + Time.deltaTime / liftDuration);

            // A sine swing whose amplitude grows linearly from 0 to 140 degrees over the 3π phase.
            // At phase 1.5π it gives -70 degrees (sine -1 times amplitude 70).
            pendulumRotation.set(Mathf.Sin(startPendulumPosition) * Mathf.Lerp(0, windUpAngleTarget, startPendulumPosition / (Mathf.PI * 3)));
            
            // The end of the phase starts the rotator and sets it straight to 36.
            if (startPendulumPosition > Mathf.PI * 3)
            {
                currentState = State.RUNNING;
                armRotator.start();
                armRotator.setCurrentSpeed(maxSpeed);
            }
        }
        else if (currentState == State.RUNNING)
        {
            // Needs no control-failure hold, a speed at or under 36, and rounds plus 0.125
            // rotations: 4.125 for the default 4.
            if (!triggerIsBroken(Attraction.BreakReason.CONTROL_FAILURE) && 
                armRotator.getCurrentSpeed() <= maxSpeed && 
                armRotator.getRotationsCount() >= (roundSettings.value + 1 / 8.0f))
            {
                currentState = State.SLOWING_DOWN;
                armRotator.stop();
                armRotator.setActAsPendulum(true);
                triggerDecelerateSound();
            }
        }
        else if (currentState == State.SLOWING_DOWN)
        {
            // The lift heads back toward the top over 4 seconds, but only after the arm has
            // stopped. Reaching 0 enters STOPPING.
            if (armRotator.isStopped())
            {
                liftPosition = Mathf.Clamp01(liftPosition - Time.deltaTime / liftDuration);

                if (liftPosition <= 0)
                    currentState = State.STOPPING;
            }
        }

        interpolatedLiftPosition.set(Mathfx.Hermite(liftTopPosition, liftBottomPosition, liftPosition));
    }

    public override void eventUpdate()
    {
        base.eventUpdate();

        // The scripted swing drives arm1 only while starting.
        if (currentState == State.STARTING)
            arm1.localRotation = quaternion.Euler(pendulumRotation.getValue() * Mathf.Deg2Rad, 0f, 0, math.RotationOrder.ZXY);
        
        positionSecondArmAndLift();
    }

    public override void setPositionsOnLetGuestsInOrOut()
    {
        base.setPositionsOnLetGuestsInOrOut();
        
        positionSecondArmAndLift();
    }

    private void positionSecondArmAndLift()
    {
        // arm2 takes the inverse rotation, turning by the same angle the other way.
        arm2.localRotation = Quaternion.Inverse(arm1.localRotation);

        Vector3 pos = lift.localPosition;
        pos.y = interpolatedLiftPosition.getValue();
        lift.localPosition = pos;
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        return currentState == State.STOPPING && armRotator.isStopped();
    }

    protected override void onConditionChanged(Attraction.Condition previousCondition)
    {
        base.onConditionChanged(previousCondition);

        if (breakReason == Attraction.BreakReason.CONTROL_FAILURE)
        {
            if (condition == Attraction.Condition.BROKEN)
            {
                // A control-failure breakdown raises the limit from 36 to 216. Another condition
                // change under that reason restores 36.
                armRotator.setMaxSpeed(216f);
                return;
            }

            armRotator.setMaxSpeed(maxSpeed);
        }
    }
}
