/*
 * Swings a ride arm with a PendulumRotator, which is driven during the cycle and switched to
 * pendulum mode to stop. Each seat hangs on a SeatSpinner that simulates a damped gravity pendulum
 * on its own z angle. tick advances the arm and derives a signed acceleration from the arm's place
 * in its current loop and its speed. It feeds that value to every spinner and counter-rotates the
 * seat axis against the arm. A CONTROL_FAILURE break raises the arm's max speed to 200 and holds
 * off the normal stop.
 */
using System;
using Unity.Mathematics;
using UnityEngine;

public class HeartBreaker : FlatRide
{
    public Transform armAxis;
    public Transform seatAxis;
    public Transform[] seatSpinnerTransforms;

    private const int accelerationSpeed = 14;
    private const float maxSpeed = 100f;
    
    [Serialized][DontSerializeIn(SerializationContext.Context.Blueprint)]
    private PendulumRotator armRotator = new PendulumRotator();

    [Serialized][DontInstantiateNewWhenDeserializing]
    private AttractionSettingRounds roundSettings = new AttractionSettingRounds(10);
    [Serialized][DontInstantiateNewWhenDeserializing]
    private AttractionSettingDirection directionSettings = new AttractionSettingDirection(GlobalStrings.CLOCKWISE, GlobalStrings.COUNTERCLOCKWISE);

    /// <summary>
    /// Holds one seat's swing state. The angle, arm length, friction and velocity are serialized.
    /// </summary>
    private class SeatSpinner : SerializedRawObject
    {
        [Serialized] private Motor.InterpolatedAngle zAngle = new Motor.InterpolatedAngle();
        [Serialized] private float armLength;
        [Serialized] private float angularFriction;
        [Serialized] private float angularVelocity;
        
        private Vector3 initialLocalEulerAngles;

        public AttractionTransform seatSpinnerTransform { get; private set; }

        public void Initialize(Transform seatSpinnerTransform, bool isPreview)
        {
            this.seatSpinnerTransform = seatSpinnerTransform.GetComponent<AttractionTransform>();
            // Stored in radians because Unity.Mathematics quaternion.Euler takes radians.
            initialLocalEulerAngles = seatSpinnerTransform.localEulerAngles * Mathf.Deg2Rad;

            if (isDeserialized == false)
            {
                // Arm length is set only when not deserialized. Previews get a fixed 1.65, and
                // real rides a random 1.5–1.8, so seats swing at slightly different rates.
                if (isPreview)
                {
                    armLength = 0.55f * 3f;
                }
                else
                {
                    armLength = RandomGenerator.Instance().Range(0.5f, 0.6f) * 3;
                }
            }
        }

        public void randomizeFriction()
        {
            // Drawn anew each cycle in startCycle.
            angularFriction = RandomGenerator.Instance().Range(0.2f, 0.3f);
        }

        public void breakFriction()
        {
            // A higher damping value used for the stopping phase.
            angularFriction = 0.6f;
        }

        public void tick(float deltaTime, float acceleration)
        {
            // The value is 0 when the seat's right axis is horizontal. If right points straight
            // up, acos gives 0, angleToDown is π/2 and the pull is -GRAVITY / armLength, as for a
            // simple pendulum.
            float angleToDown = (Mathf.PI / 2) - Mathf.Acos(Mathf.Clamp(Vector3.Dot(seatSpinnerTransform.right, Vector3.up), -1f, 1f));
            float gravityAcceleration = -1f * Global.GRAVITY * Mathf.Sin(angleToDown) / armLength;

            // Friction damps the velocity before gravity is added.
            angularVelocity -= angularVelocity * angularFriction * deltaTime;
            angularVelocity += gravityAcceleration * deltaTime;
            
            const int accelerationSpeed = 95;
            // The angle is kept in degrees. The ride's drive adds acceleration * 95 per second,
            // and the pendulum velocity is converted from rad/s.
            zAngle.set(zAngle.rawValue + acceleration * accelerationSpeed * deltaTime + angularVelocity * deltaTime * Mathf.Rad2Deg);
        }

        public void setPosition()
        {
            var axis = initialLocalEulerAngles;
            axis.z = zAngle.getValue() * Mathf.Deg2Rad;

            // Uses the interpolated angle for rendering, while setEndPosition below uses the raw
            // angle.
            seatSpinnerTransform.localRotation = quaternion.Euler(axis);
        }
        
        public void setEndPosition()
        {
            var axis = initialLocalEulerAngles;
            axis.z = zAngle.rawValue * Mathf.Deg2Rad;

            seatSpinnerTransform.localRotation = quaternion.Euler(axis);
        }
    }
    
    /// <summary>
    /// Serialized only for multiplayer, so Initialize rebuilds the array in other cases.
    /// </summary>
    [Serialized][OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private SeatSpinner[] seatSpinners;

    private enum State
    {
        STARTING,
        RUNNING,
        SLOWING_DOWN,
        STOPPING,
    }

    [Serialized][DontSerializeIn(SerializationContext.Context.Blueprint)]
    private State currentState;

    private AttractionTransform seatAxisAttractionTransform;
    
    protected override void Awake()
    {
        base.Awake();
        
        seatAxisAttractionTransform = seatAxis.GetComponent<AttractionTransform>();
        addAttractionSetting(roundSettings);
        addAttractionSetting(directionSettings);
    }

    public override void Initialize()
    {
        // The array is kept only when restored from multiplayer. Every element is then
        // initialized, which needs seatSpinners to match seatSpinnerTransforms in length.
        if (isDeserialized == false || deserializedFromContext.isContext(SerializationContext.Context.Multiplayer) == false)
        {
            seatSpinners = new SeatSpinner[seatSpinnerTransforms.Length];
            for (int i = 0; i < seatSpinnerTransforms.Length; i++)
            {
                seatSpinners[i] = new SeatSpinner();
            }
        }
        for (int i = 0; i < seatSpinnerTransforms.Length; i++)
        {
            seatSpinners[i].Initialize(seatSpinnerTransforms[i], isPreview);
        }
        
        addMotor(armRotator).Initialize(armAxis, accelerationSpeed, Vector3.forward);
        armRotator.setPendulumSettings(9.75f, Global.GRAVITY, 1f / 2f);
        // Fresh rides and saves with savegameVersion below 51 get the normal max speed. Later
        // saves keep the deserialized value.
        if (isDeserialized == false || deserializedFromContext.header.savegameVersion < 51)
        {
            armRotator.setMaxSpeed(maxSpeed);
        }
        
        base.Initialize();
    }

    protected override bool startCycle()
    {
        armRotator.setDirection(directionSettings.getDirection());
        currentState = State.STARTING;
        armRotator.start();
        armRotator.setActAsPendulum(false);
        triggerAccelerateSound(armRotator.axis.transform);

        foreach (var seatSpinner in seatSpinners)
        {
            seatSpinner.randomizeFriction();
        }

        return true;
    }

    public override void tick(StationController stationController)
    {
        if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
        {
            return;
        }

        armRotator.tick(Time.deltaTime);

        float progressInLoop = armRotator.getRotationsCount();
        // The value is -cos(2π · fraction of the current loop) scaled by speed / max speed. A
        // fraction of 0 gives -1 · ratio, and 0.5 gives +ratio. While a failure sets the max to
        // 200, the ratio at speed 100 is only 0.5.
        float acceleration = -Mathf.Cos((progressInLoop - (int)progressInLoop) * 2 * Mathf.PI) * armRotator.getCurrentSpeed() / armRotator.getMaxSpeed();
        
        // The arm and seats are set to raw positions before the spinners tick, so
        // seatSpinnerTransform.right reflects this tick's pose in the gravity term.
        armRotator.setEndPosition();
        positionSeatAxis();
        foreach (var seatSpinner in seatSpinners)
        {
            seatSpinner.setEndPosition();
            seatSpinner.tick(Time.deltaTime, acceleration);
        }

        if (currentState == State.STARTING)
        {
            if (armRotator.reachedFullSpeed())
            {
                currentState = State.RUNNING;
            }
        }
        else if (currentState == State.RUNNING)
        {
            // The ride stops after roundSettings.value - 1/3 rotations at full speed, 9.667 for
            // the default of 10. While the CONTROL_FAILURE check returns true, the stop is skipped
            // and checked again on the next tick.
            if (triggerIsBroken(Attraction.BreakReason.CONTROL_FAILURE) == false &&
                armRotator.getCurrentSpeed() >= maxSpeed &&
                armRotator.getRotationsCount() >= roundSettings.value - 2 / 6f)
            {
                foreach (var seatSpinner in seatSpinners)
                {
                    seatSpinner.breakFriction();
                }
                
                // Pendulum mode lets the arm swing out as it stops. Guests leave once isStopped is
                // true.
                currentState = State.STOPPING;
                armRotator.stop();
                armRotator.setActAsPendulum(true);
                triggerDecelerateSound();
            }
        }
    }

    public override void eventUpdate()
    {
        base.eventUpdate();
        positionSeatAxis();
        foreach (var seatSpinner in seatSpinners)
        {
            seatSpinner.setPosition();
        }
    }

    public override void setPositionsOnLetGuestsInOrOut()
    {
        base.setPositionsOnLetGuestsInOrOut();
        positionSeatAxis();
        foreach (var seatSpinner in seatSpinners)
        {
            seatSpinner.setEndPosition();
        }
    }

    private void positionSeatAxis()
    {
        // Cancels the arm's local rotation so the seat axis keeps its parent orientation.
        seatAxisAttractionTransform.localRotation = Quaternion.Inverse(armRotator.axis.localRotation);
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        return currentState == State.STOPPING && armRotator.isStopped();
    }

    protected override void onConditionChanged(Condition previousCondition)
    {
        base.onConditionChanged(previousCondition);
        // Only control failures change the max speed: 200 while broken, and back to 100 otherwise.
        if (breakReason == BreakReason.CONTROL_FAILURE)
        {
            if (condition == Condition.BROKEN)
            {
                armRotator.setMaxSpeed(200);
            }
            else
            {
                armRotator.setMaxSpeed(maxSpeed);
            }
        }
    }
}
