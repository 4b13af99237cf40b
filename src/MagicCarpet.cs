/*
 * Animates a ride arm through one cycle: a growing swing winds it up, then it turns full circles
 * for the set number of rounds, then a fading swing brings it to rest, after which guests may
 * leave. tick advances the state at the simulation step and stores the angle in an interpolated
 * value. eventUpdate applies the blended angle to arm1, and the second arm and gondola follow it.
 */
using Unity.Mathematics;
using UnityEngine;

public class MagicCarpet : FlatRide
{
    enum State
    {
        STARTING,
        RUNNING,
        STOPPING,
        STOPPED
    }

    [Serialized]
    [DontSerializeIn( SerializationContext.Context.Blueprint )]
    State currentState;
    /// <summary>
    /// A phase in radians while starting and stopping, and an arm angle in degrees while running.
    /// </summary>
    [Serialized]
    [DontSerializeIn( SerializationContext.Context.Blueprint )]
    float startPendulumPosition;

    const float windUpAngleTarget = 180;
    const float windUpDuration = 1.5f;

    Motor.InterpolatedAngle interpolatedRotation = new Motor.InterpolatedAngle();

    [Serialized]
    [DontInstantiateNewWhenDeserializing]
    AttractionSettingRounds roundSettings = new AttractionSettingRounds( 6 );

    [Serialized]
    [DontInstantiateNewWhenDeserializing]
    AttractionSettingDirection directionSettings = new AttractionSettingDirection( GlobalStrings.CLOCKWISE, GlobalStrings.COUNTERCLOCKWISE );

    [Serialized]
    [DontSerializeIn( SerializationContext.Context.Blueprint )]
    float thisRoundDirection = 1.0f;

    public Transform arm1;
    public Transform arm2;
    public Transform gondola;

    protected override void Awake()
    {
        base.Awake();
        addAttractionSetting( roundSettings );
        addAttractionSetting( directionSettings );
    }

    protected override bool startCycle()
    {
        thisRoundDirection = directionSettings.getDirection();
        currentState = State.STARTING;
        startPendulumPosition = 0;
        triggerAccelerateSound();
        return true;
    }

    public override void tick( StationController stationController )
    {
        if( stationController != null && stationController.getState() != StationController.State.ACTIVE )
            return;

        float visualAngle = 0;

        if( currentState == State.STARTING )
        {
            // The phase gains one radian every 1.5 seconds while the amplitude grows toward 180
            // degrees.
            startPendulumPosition += Time.deltaTime / windUpDuration;
            visualAngle = Mathf.Sin( startPendulumPosition ) * Mathf.Lerp( 0, windUpAngleTarget, startPendulumPosition / 14.137167f );
            if( startPendulumPosition > 13.823009f )
            {
                // The current swing angle, in degrees, becomes the running angle so the arm goes
                // on without a jump.
                startPendulumPosition = visualAngle;
                currentState = State.RUNNING;
            }
        }
        else if( currentState == State.RUNNING )
        {
            // At 0 degrees the rate is 360/2.5 + 40 = 184 degrees per second, and at 180 it is
            // only 40, so the arm slows around 180.
            startPendulumPosition += (Mathf.Cos( startPendulumPosition / 360 * Mathf.PI * 2 ) + 1) / 2 * Time.deltaTime * 360 / 2.5f + 40 * Time.deltaTime;
            visualAngle = startPendulumPosition;

            if( startPendulumPosition > roundSettings.value * 360 )
            {
                // Gives a phase below π for the fading swing: 2170 degrees becomes 10, about 0.175
                // rad.
                startPendulumPosition %= windUpAngleTarget;
                startPendulumPosition *= Mathf.Deg2Rad;
                currentState = State.STOPPING;
                triggerDecelerateSound();
            }
        }
        else if( currentState == State.STOPPING )
        {
            startPendulumPosition += Time.deltaTime / windUpDuration;
            // The amplitude falls from 180 to 0 as the phase nears 4π, about 18.8 seconds.
            visualAngle = Mathf.Sin( startPendulumPosition ) * Mathf.Lerp( windUpAngleTarget, 0, startPendulumPosition / (4 * Mathf.PI) );
            if( startPendulumPosition > 4 * Mathf.PI )
            {
                currentState = State.STOPPED;
            }
        }

        // The parameter is 1 at 0 degrees and 0 at 180.
        runloopSound.setParameter( 1 - Mathf.Abs( Mathf.Sin( visualAngle * Mathf.Deg2Rad / 2 ) ) );

        interpolatedRotation.set( visualAngle );
    }

    public override void eventUpdate()
    {
        base.eventUpdate();
        arm1.localRotation = quaternion.Euler( interpolatedRotation.getValue() * thisRoundDirection * Mathf.Deg2Rad, 0, 0 );
        positionSecondArmAndGondola();
    }

    public override void setPositionsOnLetGuestsInOrOut()
    {
        base.setPositionsOnLetGuestsInOrOut();
        arm1.localRotation = quaternion.Euler( interpolatedRotation.rawValue * thisRoundDirection * Mathf.Deg2Rad, 0, 0 );
        positionSecondArmAndGondola();
    }

    private void positionSecondArmAndGondola()
    {
        // The gondola takes the ride's world forward, so it keeps its facing while the arms turn.
        arm2.localRotation = arm1.localRotation;
        gondola.transform.forward = transform.forward;
    }

    public override bool shouldLetGuestsOut( StationController stationController )
    {
        return currentState == State.STOPPED;
    }
}
