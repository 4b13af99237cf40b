/*
 * Runs a ride whose arm first swings like a pendulum with growing amplitude, then turns fully
 * round while the seat carrier spins and each seat hangs on its own simulated pendulum. startCycle
 * resets the state and starts only the seat motor. tick advances both motors and moves the state
 * from STARTING through RUNNING to STOPPING. eventUpdate draws the smoothed wind-up angle and seat
 * angles each frame. During STARTING the arm pose comes only from pendulumRotation, which tick
 * writes and eventUpdate applies; from RUNNING on the PendulumRotator motor drives it.
 */
using System;
using UnityEngine;
using Unity.Mathematics;

public class StarShape : FlatRide
{
    [NonSerialized]
    public static readonly int animationParamOpenRamp = Animator.StringToHash("OpenRamp");

    public Transform armAxis;
    public Transform seatAxis;
    public Transform[] seatSpinnerTransforms;
    public CaldavoEvent closePlatformSound;
    private const int accelerationSpeed = 5;
    private const float maxSpeed = 50;
    private const int seatAccelerationSpeed = 5;
    private const float seatMaxSpeed = 30;
    /// <summary>
    /// The wind-up spans 2π of startPendulumPosition, which grows by 1/windUpDuration per second,
    /// so it lasts about 3 × 2π ≈ 18.8 s.
    /// </summary>
    private const float windUpDuration = 3.0f;
    private const float windUpAngleTarget = 100.0f;
    /// <summary>
    /// Built afresh in Initialize unless restored from a multiplayer snapshot, and indexed together
    /// with seatSpinnerTransforms, so both must have the same length.
    /// </summary>
    [Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)] private SeatSpinner[] seatSpinners;
    /// <summary>
    /// Wind-up arm angle in degrees, signed by thisRoundDirection; tick sets the raw value and
    /// eventUpdate reads the smoothed one.
    /// </summary>
    [Serialized, DontInstantiateNewWhenDeserializing, OnlySerializeIn(SerializationContext.Context.Multiplayer)] private Motor.InterpolatedFloat pendulumRotation = new Motor.InterpolatedFloat();

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)] private PendulumRotator armRotator = new PendulumRotator();
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)] private Rotator seatRotator = new Rotator();

    [Serialized, DontInstantiateNewWhenDeserializing] private AttractionSettingRounds roundSettings = new AttractionSettingRounds(accelerationSpeed);
    [Serialized, DontInstantiateNewWhenDeserializing] private AttractionSettingDirection directionSettings = new AttractionSettingDirection(GlobalStrings.CLOCKWISE, GlobalStrings.COUNTERCLOCKWISE);
    /// <summary>
    /// Copy of the direction taken at startCycle, used as the sign of the wind-up amplitude for the
    /// rest of the cycle.
    /// </summary>
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)] private int thisRoundDirection = 1;

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)] private State currentState;
    /// <summary>
    /// Phase of the wind-up sine in radians, from 0 at startCycle to just past 2π.
    /// </summary>
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)] private float startPendulumPosition;
    /// <summary>
    /// Arm rest pose in radians; the wind-up replaces only its z component.
    /// </summary>
    private Vector3 initialArmAxisLocalEulerAngles;
    private Animator animator;

    private enum State
    {
        STARTING,
        RUNNING,
        STOPPING
    }

    protected override void Awake()
    {
        base.Awake();

        this.addAttractionSetting(roundSettings);
        this.addAttractionSetting(directionSettings);

        animator = this.GetComponent<Animator>();
    }

    public override void Initialize()
    {
        // Converted to radians because quaternion.Euler from Unity.Mathematics takes radians.
        initialArmAxisLocalEulerAngles = this.armAxis.localEulerAngles * Mathf.Deg2Rad;
        
        // A multiplayer snapshot already carries the spinners and their state, so new ones are
        // made only in every other case.
        if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
        {
            seatSpinners = new SeatSpinner[this.seatSpinnerTransforms.Length];

            for(int i = 0; i < seatSpinnerTransforms.Length; ++i)
            {
                seatSpinners[i] = new SeatSpinner();
            }
        }

        // Runs for fresh and restored spinners alike to bind transforms; restored ones keep their
        // saved arm length and friction.
        for(int i = 0; i < this.seatSpinnerTransforms.Length; ++i)
        {
            this.seatSpinners[i].Initialize(this.seatSpinnerTransforms[i], isPreview);
        }

        this.addMotor<PendulumRotator>(armRotator).Initialize(this.armAxis, accelerationSpeed, Vector3.forward);
        armRotator.setPendulumSettings(9.75f, Global.GRAVITY, 0.3f);
        // In a multiplayer restore the motor's max speed is not reset here.
        if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
        {
            armRotator.setMaxSpeed(maxSpeed);
        }
        this.addMotor<Rotator>(seatRotator).Initialize(this.seatAxis, seatAccelerationSpeed);
        if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
        {
            this.seatRotator.setMaxSpeed(seatMaxSpeed);
        }

        base.Initialize();
    }
	
    protected override bool startCycle()
    {
        armRotator.setDirection(this.directionSettings.getDirection());
        this.seatRotator.setDirection(this.directionSettings.getDirection());
        this.thisRoundDirection = this.directionSettings.getDirection();
        this.currentState = State.STARTING;
        this.startPendulumPosition = 0;

        seatRotator.start();
        // The arm is not started until RUNNING; it leaves pendulum mode here and returns to it in
        // STOPPING.
        armRotator.setActAsPendulum(false);

        animator.SetBool(animationParamOpenRamp, true);
        this.triggerAccelerateSound(this.armRotator.axis.transform);

        return true;
    }

    public override void tick(StationController stationController)
    {
        // A null stationController still ticks; only a station that exists and is not ACTIVE
        // pauses the ride.
        if(stationController != null && stationController.getState() != StationController.State.ACTIVE)
            return;

        armRotator.tick(Time.deltaTime);
        seatRotator.tick(Time.deltaTime);

        if(this.currentState == State.STARTING)
        {
            // Lerp clamps its factor at 1, so the amplitude reaches windUpAngleTarget as the phase
            // nears 2π.
            this.startPendulumPosition += Time.deltaTime / windUpDuration;
            // Example: at phase π/2 (about 4.7 s) sin is 1 and the Lerp factor 0.25, giving 25° ×
            // direction; at 3π/2 it gives −75°, so each half-swing is larger than the last.
            this.pendulumRotation.set(Mathf.Sin(this.startPendulumPosition) * Mathf.Lerp(0.0f, windUpAngleTarget * thisRoundDirection, this.startPendulumPosition / (Mathf.PI * 2.0f)));

            // At 2π the sine is back near zero, so the arm is near its rest angle when the motor
            // takes over.
            if(this.startPendulumPosition > Mathf.PI * 2.0f)
            {
                this.currentState = State.RUNNING;

                armRotator.start();
                // Starts at two thirds of maxSpeed, about 33.3, not from rest.
                armRotator.setCurrentSpeed(maxSpeed / 1.5f);
            }
        }
        else if(this.currentState == State.RUNNING)
        {
            // Stops at rounds − 1/3 rotations (4.67 for 5 rounds), but not while
            // triggerIsBroken(CONTROL_FAILURE) is true or the arm exceeds maxSpeed, which the 4×
            // limit from onConditionChanged allows.
            if (!(this.triggerIsBroken(Attraction.BreakReason.CONTROL_FAILURE) || armRotator.getCurrentSpeed() > maxSpeed) && armRotator.getRotationsCount() >= this.roundSettings.value - 1.0f / 3.0f)
            {
                this.currentState = State.STOPPING;

                seatRotator.stop();
                armRotator.stop();
                armRotator.setActAsPendulum(true);
                this.triggerDecelerateSound();
            }
        }
        else if(this.currentState == State.STOPPING)
        {
            // Reading the bool back makes the ramp close and its sound play only once per cycle.
            if(seatRotator.isStopped() && animator.GetBool(animationParamOpenRamp))
            {
                animator.SetBool(animationParamOpenRamp, false);
                this.closePlatformSound.playFlat(this.transform);
            }
        }

        this.armRotator.setEndPosition();
        this.seatRotator.setEndPosition();

        // Each spinner first writes its raw angle to its own transform, so tick measures gravity
        // against the pose just set.
        foreach(SeatSpinner seatSpinner in this.seatSpinners)
        {
            seatSpinner.setEndPosition();
            seatSpinner.tick(Time.deltaTime);
        }
    }

    public override void eventUpdate()
    {
        base.eventUpdate();

        if(this.currentState == State.STARTING)
        {
            // Only z changes; the arm keeps its rest x and y.
            Vector3 eulerAngles = initialArmAxisLocalEulerAngles;
            eulerAngles.z = this.pendulumRotation.getValue() * Mathf.Deg2Rad;
            this.armAxis.localRotation = quaternion.Euler(eulerAngles);
        }

        // Smoothed angles are drawn here; tick works on raw ones.
        foreach(SeatSpinner seatSpinner in this.seatSpinners)
        {
            seatSpinner.setPosition();
        }
    }

    public override void setPositionsOnLetGuestsInOrOut()
    {
        base.setPositionsOnLetGuestsInOrOut();

        foreach(SeatSpinner seatSpinner in this.seatSpinners)
        {
            // Snaps each seat to its raw simulated angle, not the smoothed one.
            seatSpinner.setEndPosition();
        }
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        // The ramp state is not checked; only the two motors decide.
        return this.currentState == State.STOPPING && armRotator.isStopped() && seatRotator.isStopped();
    }

    protected override void onConditionChanged(Condition previousCondition)
    {
        base.onConditionChanged(previousCondition);
        // Only a CONTROL_FAILURE break changes limits: BROKEN raises both to 4×, any other
        // condition restores the defaults.
        if(breakReason != BreakReason.CONTROL_FAILURE)
            return;
        if(condition == Condition.BROKEN)
        {
            armRotator.setMaxSpeed(maxSpeed * 4f);
            seatRotator.setMaxSpeed(seatMaxSpeed * 4f);
        }
        else
        {
            armRotator.setMaxSpeed(maxSpeed);
            seatRotator.setMaxSpeed(seatMaxSpeed);
        }
    }

    /// <summary>
    /// Simulates one hanging seat as a damped pendulum driven by the tilt of its own transform.
    /// </summary>
    private class SeatSpinner : SerializedRawObject
    {
        private AttractionTransform seatSpinnerTransform;
        [Serialized, DontInstantiateNewWhenDeserializing] private Motor.InterpolatedAngle seatZAngle = new Motor.InterpolatedAngle();
        private Vector3 initialSpinnerLocalEulerAngles;
        [Serialized] private float armLength;
        [Serialized] private float angularFriction;
        [Serialized] private float angularVelocity;

        public void Initialize(Transform seatSpinnerTransform, bool isPreview)
        {
            this.seatSpinnerTransform = seatSpinnerTransform.GetComponent<AttractionTransform>();
            this.initialSpinnerLocalEulerAngles = seatSpinnerTransform.localEulerAngles * Mathf.Deg2Rad;

            // Deserialized spinners keep their saved length and friction.
            if (!isDeserialized)
            {
                if (isPreview)
                {
                    armLength = 0.75f;
                    angularFriction = 0.35f;
                }
                else
                {
                    // 0.2–0.3 scaled by 3 gives an arm length of 0.6–0.9.
                    armLength = RandomGenerator.Instance().Range(0.2f, 0.3f) * 3.0f;
                    angularFriction = RandomGenerator.Instance().Range(0.2f, 0.5f);
                }
            }
        }
		
        public void tick(float dt)
        {
            // π/2 − acos(dot) is the angle of the local right axis above horizontal, in −π/2..π/2;
            // the clamp keeps acos from returning NaN when rounding pushes the dot past ±1.
            float angle = ((Mathf.PI * 0.5f) - Mathf.Acos(Mathf.Clamp(Vector3.Dot(seatSpinnerTransform.right, Vector3.up), -1.0f, 1.0f)));
            // A right axis tilted 30° up gives sin 0.5, so with armLength 0.75 the acceleration is
            // −0.67 × GRAVITY.
            float angularAcceleration = (-Global.GRAVITY * Mathf.Sin(angle)) / armLength;

            // Damping is applied before gravity; with friction 0.35 and dt 0.02 the speed drops by
            // 0.7% per tick.
            this.angularVelocity -= this.angularVelocity * this.angularFriction * dt;
            this.angularVelocity += angularAcceleration * dt;

            // Integrated in degrees on the raw value; setPosition shows the smoothed value.
            this.seatZAngle.set(this.seatZAngle.rawValue + this.angularVelocity * dt * Mathf.Rad2Deg);
        }

        public void setPosition()
        {
            Vector3 eulerAngles = initialSpinnerLocalEulerAngles;
            eulerAngles.z = this.seatZAngle.getValue() * Mathf.Deg2Rad;
            this.seatSpinnerTransform.localRotation = quaternion.Euler(eulerAngles);
        }

        public void setEndPosition()
        {
            Vector3 eulerAngles = initialSpinnerLocalEulerAngles;
            // Raw angle, so the pose matches the simulation exactly, as tick needs.
            eulerAngles.z = this.seatZAngle.rawValue * Mathf.Deg2Rad;
            this.seatSpinnerTransform.localRotation = quaternion.Euler(eulerAngles);
        }
    }
}
