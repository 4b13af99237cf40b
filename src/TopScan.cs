/*
 * Runs a ride that tilts its arm up by 30°, spins the arm and seat carrier for a set number of
 * rounds, waits for both to stop, then lowers the arm before guests leave. Each seat hangs on its
 * own damped pendulum, simulated from its transform's tilt. tick advances the tilt and both
 * rotators, steps through STARTING, RUNNING, SLOWING_DOWN and STOPPING, and starts and stops the
 * looped sounds at each step. eventUpdate draws the smoothed seat angles. A CONTROL_FAILURE break
 * doubles both speed limits, and a speed above maxSpeed keeps the ride in RUNNING.
 */
using System;
using UnityEngine;
using Unity.Mathematics;

public class TopScan : FlatRide
{
    public Transform tiltAxis;
    public Transform armAxis;
    public Transform seatAxis;
    public Transform[] seatSpinnerTransforms;
    public CaldavoEvent raiseRunloopSound;
    public CaldavoEvent lowerRunloopSound;
    public CaldavoEvent rotateRunloopSound;
    private const int accelerationSpeed = 8;
    private const float maxSpeed = 45;
    private const int seatAccelerationSpeed = 5;
    private const float seatMaxSpeed = 60;
    /// <summary>
    /// Recreated in Initialize unless restored from a multiplayer snapshot; Initialize walks this
    /// array and indexes seatSpinnerTransforms with it, so the lengths must match.
    /// </summary>
    [Serialized, DontInstantiateNewWhenDeserializing, OnlySerializeIn(SerializationContext.Context.Multiplayer)] private SeatSpinner[] seatSpinners;

    /// <summary>
    /// Moves the tilt axis between its rest and raised poses.
    /// </summary>
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)] private RotateBetween armTilt = new RotateBetween();
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)] private Rotator armRotator = new Rotator();
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)] private Rotator seatRotator = new Rotator();

    /// <summary>
    /// Defaults to 4 rounds.
    /// </summary>
    [Serialized, DontInstantiateNewWhenDeserializing] private AttractionSettingRounds roundSettings = new AttractionSettingRounds(accelerationSpeed - 4);
    [Serialized, DontInstantiateNewWhenDeserializing] private AttractionSettingDirection directionSettings = new AttractionSettingDirection(GlobalStrings.CLOCKWISE, GlobalStrings.COUNTERCLOCKWISE);

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)] private State currentState;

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

        this.addAttractionSetting(roundSettings);
        this.addAttractionSetting(directionSettings);
    }

    public override void Initialize()
    {
        if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
        {
            seatSpinners = new SeatSpinner[this.seatSpinnerTransforms.Length];

            for(int i = 0; i < this.seatSpinners.Length; ++i)
            {
                seatSpinners[i] = new SeatSpinner();
            }
        }

        for(int i = 0; i < this.seatSpinners.Length; ++i)
        {
            this.seatSpinners[i].Initialize(this.seatSpinnerTransforms[i], isPreview);
        }

        // The raised pose is −π/6 rad (−30°) about x from the identity rest pose.
        this.addMotor<RotateBetween>(this.armTilt).Initialize(this.tiltAxis, Quaternion.identity, quaternion.Euler(-Mathf.PI/6, 0f, 0f), 20.0f);
        this.addMotor<Rotator>(this.armRotator).Initialize(this.armAxis, accelerationSpeed);
        // A multiplayer restore keeps the motors' saved max speed.
        if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
        {
            this.armRotator.setMaxSpeed(maxSpeed);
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
        armRotator.setDirection(directionSettings.getDirection());
        seatRotator.setDirection(directionSettings.getDirection());
        this.currentState = State.STARTING;
        // Only the tilt moves at first; tick starts the seats and then the arm.
        this.armTilt.startFromTo();
        this.raiseRunloopSound.playFlat(this.tiltAxis);

        return true;
    }
    
    public override void tick(StationController stationController)
    {
        if(stationController != null && stationController.getState() != StationController.State.ACTIVE)
            return;

        armTilt.tick(Time.deltaTime);
        armRotator.tick(Time.deltaTime);
        seatRotator.tick(Time.deltaTime);

        if (currentState == State.STARTING)
        {
            // The seats start once the tilt is past halfway, and only while they are stopped.
            if (armTilt.currentPosition > 0.5f && seatRotator.isStopped())
            {
                this.seatRotator.start();
                this.triggerAccelerateSound(this.armRotator.axis.transform);
            }

            // Raising is done: the raise loop gives way to the rotate loop and the arm starts.
            if (armTilt.isStopped())
            {
                this.raiseRunloopSound.stop();
                this.rotateRunloopSound.playFlat(this.armAxis);

                this.currentState = State.RUNNING;
                this.armRotator.start();
            }
        }
        else if(this.currentState == State.RUNNING)
        {
            // With 4 rounds the arm starts stopping after 3.5 rotations; stopping waits while
            // triggerIsBroken(CONTROL_FAILURE) is true or the speed exceeds maxSpeed, which the
            // doubled limit allows.
            if (!(this.triggerIsBroken(Attraction.BreakReason.CONTROL_FAILURE) || armRotator.getCurrentSpeed() > maxSpeed) && armRotator.getRotationsCount() >= this.roundSettings.value - 0.5f)
            {
                this.currentState = State.SLOWING_DOWN;
                this.seatRotator.stop();
                this.armRotator.stop();
                this.rotateRunloopSound.stop();
                this.triggerDecelerateSound();
            }
        }
        else if(this.currentState == State.SLOWING_DOWN)
        {
            // The arm is lowered only once both rotators have stopped and triggerIsBroken(STUCK)
            // is false.
            if(!this.triggerIsBroken(Attraction.BreakReason.STUCK) && this.armRotator.isStopped() && this.seatRotator.isStopped())
            {
                this.currentState = State.STOPPING;
                this.lowerRunloopSound.playFlat(this.tiltAxis);
                this.armTilt.startToFrom();
            }
        }

        // Raw end poses come first, so each spinner's tick reads the current tilt of its seat.
        this.armTilt.setEndPosition();
        this.armRotator.setEndPosition();
        this.seatRotator.setEndPosition();

        foreach(SeatSpinner seatSpinner in this.seatSpinners)
        {
            seatSpinner.setEndPosition();
            seatSpinner.tick(Time.deltaTime);
        }
    }

    public override void eventUpdate()
    {
        base.eventUpdate();

        // Smoothed angles are drawn here; tick uses raw ones.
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
            seatSpinner.setEndPosition();
        }
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        // Guests may leave only after lowering has finished.
        bool hasStopped = this.currentState == State.STOPPING && this.armTilt.isStopped();
        if(hasStopped)
        {
            // Polling this also ends the lowering loop sound.
            this.lowerRunloopSound.stop();
        }

        return hasStopped;
    }

    protected override void onConditionChanged(Condition previousCondition)
    {
        base.onConditionChanged(previousCondition);
        // Only a CONTROL_FAILURE break changes limits: BROKEN doubles both, any other condition
        // restores them.
        if(breakReason != BreakReason.CONTROL_FAILURE)
            return;
        if(condition == Condition.BROKEN)
        {
            armRotator.setMaxSpeed(maxSpeed * 2f);
            seatRotator.setMaxSpeed(seatMaxSpeed * 2f);
        }
        else
        {
            armRotator.setMaxSpeed(maxSpeed);
            seatRotator.setMaxSpeed(seatMaxSpeed);
        }
    }

    /// <summary>
    /// Damped pendulum for one seat, driven by the tilt of its own transform.
    /// </summary>
    class SeatSpinner : SerializedRawObject
    {
        AttractionTransform seatSpinnerTransform;
        /// <summary>
        /// Serialized in every context, unlike the spinner array that holds it.
        /// </summary>
        [Serialized] Motor.InterpolatedAngle zAngle = new Motor.InterpolatedAngle();
        Vector3 initialEulerAngles;

        [Serialized]
        float armLength;
        [Serialized]
        float angularFriction;
        [Serialized]
        float angularVelocity;

        public void Initialize(Transform seatSpinnerTransform, bool isPreview)
        {
            this.seatSpinnerTransform = seatSpinnerTransform.GetComponent<AttractionTransform>();
            this.initialEulerAngles = seatSpinnerTransform.localEulerAngles * Mathf.Deg2Rad;

            if (!isDeserialized)
            {
                if (isPreview)
                {
                    armLength = 1.2f;
                    angularFriction = 0.35f;
                }
                else
                {
                    // 0.3–0.5 scaled by 3 gives 0.9–1.5; deserialized spinners keep their saved
                    // values.
                    armLength = RandomGenerator.Instance().Range(0.3f, 0.5f) * 3;
                    angularFriction = RandomGenerator.Instance().Range(0.2f, 0.5f);
                }
            }
        }

        public void tick(float dt)
        {
            // Angle of the right axis above horizontal, in −π/2..π/2; the clamp stops acos from
            // returning NaN.
            float angle = ((Mathf.PI * 0.5f) - Mathf.Acos(Mathf.Clamp(Vector3.Dot(seatSpinnerTransform.right, Vector3.up), -1.0f, 1.0f)));
            // With armLength 1.2, a 30° tilt gives −GRAVITY × 0.5 / 1.2 ≈ −0.42 × GRAVITY.
            float angularAcceleration = (-Global.GRAVITY * Mathf.Sin(angle)) / armLength;

            // Damping comes before gravity; friction 0.5 at dt 0.02 removes 1% of the speed per
            // tick.
            this.angularVelocity -= this.angularVelocity * this.angularFriction * dt;
            this.angularVelocity += angularAcceleration * dt;

            // Integrated in degrees on the raw value; setPosition shows the smoothed value and
            // setEndPosition the raw one.
            this.zAngle.set(this.zAngle.rawValue + this.angularVelocity * dt * Mathf.Rad2Deg);
        }

        public void setPosition()
        {
            Vector3 eulerAngles = initialEulerAngles;
            eulerAngles.z = this.zAngle.getValue() * Mathf.Deg2Rad;
            this.seatSpinnerTransform.localRotation = quaternion.Euler(eulerAngles);
        }

        public void setEndPosition()
        {
            Vector3 eulerAngles = initialEulerAngles;
            eulerAngles.z = this.zAngle.rawValue * Mathf.Deg2Rad;
            this.seatSpinnerTransform.localRotation = quaternion.Euler(eulerAngles);
        }
    }
}
