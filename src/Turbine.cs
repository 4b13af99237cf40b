/*
 * Drives a ride whose main arm turns about its local X axis and carries gondolas that hang from
 * pivots and swing under simulated gravity. Cycles alternate between two kinds. After a STOPPING
 * cycle, startCycle enters LOADING, which turns the arm 180 degrees in the round's direction over
 * fifteen seconds, and startCycle returns false. The next start runs the arm for the set number of
 * rounds and ends in STOPPING. tick advances simulation state and writes raw targets, and
 * eventUpdate applies the interpolated values each frame. nextGondola picks the seat block of ten,
 * the restraint controller and the spinner held still at the station.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

public class Turbine : FlatRide
{
    public Transform mainAxis;
    public Transform[] seatSpinnerTransforms;
    public Transform[] fans;
    public Transform[] fenceRestraints;

    /// <summary>
    /// Passed to the rotator as its acceleration. 40 is the normal top speed, which a
    /// control-failure breakdown raises to 120 in onConditionChanged.
    /// </summary>
    private const int mainRotatorAccelerationSpeed = 6;
    private const float mainRotatorMaxSpeed = 40.0f;
    /// <summary>
    /// Seats are stored as consecutive blocks of ten per gondola, so gondola g owns seats g*10
    /// through g*10+9.
    /// </summary>
    private const int seatsPerGondola = 10;
    /// <summary>
    /// Radius at which getArmPos places each arm tip that a seat spinner hangs from.
    /// </summary>
    private const float armLength = 6;

    /// <summary>
    /// Smoothed copy of loadingProgress that eventUpdate reads so the visible loading turn is
    /// continuous between ticks.
    /// </summary>
    private Motor.InterpolatedFloat interpolatedLoadingProgress = new Motor.InterpolatedFloat();
    private Turbine.FenceController[] fenceControllers;

    /// <summary>
    /// Only multiplayer data keeps the spinners. In every other case Initialize rebuilds them
    /// fresh.
    /// </summary>
    [Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private SeatSpinner[] seatSpinners;
    
    /// <summary>
    /// Taken from the main rotor speed in tick, held at 10 while loading, and decayed every frame
    /// in eventUpdate to spin the fan transforms.
    /// </summary>
    private float fanSpeed;

    /// <summary>
    /// Starting as STOPPING makes the first startCycle go through LOADING.
    /// </summary>
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private State currentState = State.STOPPING;

    /// <summary>
    /// Index of the gondola at the station. startCycle advances it modulo the spinner count.
    /// </summary>
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private int nextGondola;

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float loadingProgress;

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Rotator mainRotator = new Rotator();

    [Serialized, DontInstantiateNewWhenDeserializing]
    private AttractionSettingRounds roundSettings = new AttractionSettingRounds(4);
    
    [Serialized, DontInstantiateNewWhenDeserializing]
    private AttractionSettingDirection directionSettings = new AttractionSettingDirection(0);
    
    /// <summary>
    /// Captured at cycle start, so the loading turn ends at +180 or -180 degrees.
    /// </summary>
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)] 
    private int thisRoundDirection = 1;

    private Quaternion mainRotatorInitialRotation;

    private enum State
    {
        LOADING,
        RUNNING,
        STOPPING
    }

    protected override void Awake()
    {
        base.Awake();
        
        addAttractionSetting(roundSettings);
        addAttractionSetting(directionSettings);
    }

    public override void Initialize()
    {
        interpolatedLoadingProgress.set(loadingProgress);
        addMotor(mainRotator).Initialize(mainAxis, mainRotatorAccelerationSpeed, Vector3.right);
        
        // Multiplayer state keeps whatever max speed the deserialized rotator carries. Every other
        // path sets it to 40.
        if (!(isDeserialized && deserializedFromContext.isContext(SerializationContext.Context.Multiplayer)))
            mainRotator.setMaxSpeed(mainRotatorMaxSpeed);

        mainRotatorInitialRotation = mainRotator.initialRotation;

        if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
        {
            seatSpinners = new SeatSpinner[seatSpinnerTransforms.Length];
            
            for (int i = 0; i < seatSpinnerTransforms.Length; i++)
                seatSpinners[i] = new SeatSpinner();
        }

        // Spinner i hangs from an arm offset by 180*i degrees, so spinner 1 sits opposite spinner
        // 0.
        for (int i = 0; i < seatSpinnerTransforms.Length; i++)
            seatSpinners[i].Initialize(seatSpinnerTransforms[i], mainRotator, 180 * i, isPreview);

        // Each fence opens to 125 degrees about X from its authored rotation.
        fenceControllers = new Turbine.FenceController[fenceRestraints.Length];
        for (int i = 0; i < fenceRestraints.Length; i++)
            fenceControllers[i] = new Turbine.FenceController(fenceRestraints[i], 125 * Vector3.right);

        // A ride restored mid-load regains its loading pose and advances its progress at once.
        if (currentState == State.LOADING)
            updateArmLoading();
        
        base.Initialize();
    }

    protected override bool startCycle()
    {        
        thisRoundDirection = directionSettings.getDirection();
        mainRotator.setDirection(directionSettings.getDirection());

        // The gondola at the station is released to swing before the index moves on. With two
        // spinners, nextGondola 0 starts spinner 0 and then becomes 1.
        seatSpinners[nextGondola].start();
        nextGondola = (nextGondola + 1) % seatSpinnerTransforms.Length; 

        // After a finished run, the arm snaps to initialRotation turned by 180*nextGondola
        // degrees. The gondola now due is put into stopping mode, so its swing is blended toward
        // its rest angle during loading.
        if (currentState == State.STOPPING)
        {
            currentState = State.LOADING;
            loadingProgress = 0;

            interpolatedLoadingProgress.reset(0);
            mainRotator.setCurrentRotation(mainRotatorInitialRotation * quaternion.AxisAngle(Vector3.right, 180 * nextGondola * Mathf.Deg2Rad));
            seatSpinners[nextGondola].stop();
        }
        else
        {
            currentState = State.RUNNING;
            mainRotator.start();
        }

        openFences();

        triggerAccelerateSound(mainRotator.axis.transform);
        // False while loading, true when the arm starts running.
        return currentState != State.LOADING;
    }

    public override void tick(StationController stationController)
    {
        // Raw progress is used here so that spinner physics, which reads the axis rotation, sees
        // the simulated pose. Hermite eases from 0 to 180*direction, so progress 0.5 gives 90
        // degrees.
        if (currentState == State.LOADING)
            mainRotator.axis.localRotation = quaternion.Euler(Mathfx.Hermite(0, 180 * thisRoundDirection, interpolatedLoadingProgress.rawValue) * Mathf.Deg2Rad, 0f, 0, math.RotationOrder.ZXY);
        else
            mainRotator.setEndPosition();

        for (int i = 0; i < seatSpinners.Length; i++)
        {
            // While the station is not active, the spinner of the gondola at the station is left
            // untouched and all others keep swinging.
            if (stationController != null &&
                stationController.getState() != StationController.State.ACTIVE &&
                i == nextGondola)
                continue;
            
            seatSpinners[i].setEndPosition();
            seatSpinners[i].tick(Time.deltaTime);
        }

        // The rotor and loading progress pause while the station is not active.
        if (stationController != null &&
            stationController.getState() != StationController.State.ACTIVE)
            return;

        mainRotator.tick(Time.deltaTime);

        fanSpeed = mainRotator.getCurrentSpeed();

        if (currentState == State.LOADING)
        {
            updateArmLoading();
            return;
        }

        // The run ends only when the ride is not held by control failure, the rotor is back at or
        // under the normal top speed, and the set rounds are done. The gondola due next is told to
        // settle.
        if (currentState == State.RUNNING && 
            !triggerIsBroken(Attraction.BreakReason.CONTROL_FAILURE) && 
            mainRotator.getCurrentSpeed() <= mainRotatorMaxSpeed && 
            mainRotator.getRotationsCount() >= roundSettings.value)
        {
            mainRotator.stop();
            seatSpinners[nextGondola].stop();
            triggerDecelerateSound();
            currentState = State.STOPPING;
        }
    }

    public override void eventUpdate()
    {
        base.eventUpdate();
        
        // fanSpeed shrinks by half of itself per second in proportion, leaving about 0.61 of it
        // after one second at a steady frame rate.
        fanSpeed -= fanSpeed * 0.5f * Time.deltaTime;
        foreach (Transform fan in fans)
        {
            // Fans turn fanSpeed*50 degrees per second about local Z.
            fan.Rotate(0, 0, fanSpeed * Time.deltaTime  * 50f);
        }
        
        // Unlike tick, this uses the interpolated value, so the visible loading turn is smooth.
        if (currentState == State.LOADING)
            mainRotator.axis.localRotation = quaternion.Euler(Mathfx.Hermite(0, 180 * thisRoundDirection, interpolatedLoadingProgress.getValue()) * Mathf.Deg2Rad, 0f, 0, math.RotationOrder.ZXY);

        foreach (SeatSpinner seatSpinner in seatSpinners)
            seatSpinner.setPosition();
    }

    public override void setPositionsOnLetGuestsInOrOut()
    {
        // The boarding pose uses raw, non-interpolated values for both the loading turn and the
        // spinners.
        base.setPositionsOnLetGuestsInOrOut();

        if (currentState == State.LOADING)
            mainRotator.axis.localRotation = quaternion.Euler(Mathfx.Hermite(0, 180 * thisRoundDirection, interpolatedLoadingProgress.rawValue) * Mathf.Deg2Rad, 0f, 0, math.RotationOrder.ZXY);

        foreach (SeatSpinner seatSpinner in seatSpinners)
            seatSpinner.setEndPosition();
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        // This method is reached both when a stop completes and when loading completes, and it
        // closes the fences in either case.
        bool stopCompleted = currentState == State.STOPPING && mainRotator.isStopped();
        bool loadingCompleted = currentState == State.LOADING && loadingProgress >= 1;

        if (stopCompleted || loadingCompleted)
            closeFences();

        return loadingCompleted || stopCompleted;
    }

    public override bool isCycleFinished()
    {
        return currentState == State.STOPPING;
    }

    private void updateArmLoading()
    {
        // Progress rises by 1/15 per second and clamps at 1, so loading takes 15 seconds. From 0.6
        // (nine seconds in) the decelerate sound is triggered on each call.
        fanSpeed = 10;
        loadingProgress = Mathf.Clamp01(loadingProgress + Time.deltaTime / 15.0f);

        if (loadingProgress >= 3 / 5.0f)
            triggerDecelerateSound();

        interpolatedLoadingProgress.set(loadingProgress);
    }

    public override bool canLetMoreGuestsIn()
    {
        // Only the ten seats of the gondola at the station are checked. For example, nextGondola 1
        // scans seats 10 to 19.
        for (int i = 0; i < seatsPerGondola; i++)
            if (!seats[nextGondola * seatsPerGondola + i].isOccupied)
                return true;

        return false;
    }

    public override void letGuestIn(StationController stationController, Guest guest)
    {
        // With all the seat methods the seat selecting shouldn't move to station controller. 
        // The seat needs to be selected first
        Seat finalSeat = null;
        
        // Scanning starts at a random seat and wraps: random 7 checks 7, 8, 9, 0 and on to 6 of
        // the block. finalSeat stays null if all ten are occupied.
        int random = RandomGenerator.Instance().Range(0, seatsPerGondola);
        for (int i = 0; i < seatsPerGondola; i++)
        {
            if (!seats[nextGondola * seatsPerGondola + (random + i) % seatsPerGondola].isOccupied)
            {
                finalSeat = seats[nextGondola * seatsPerGondola + (random + i) % seatsPerGondola];
                break;
            }
        }

        makePersonWalkToSeat(guest, stationController, finalSeat);
    }

    public override bool letGuestsOut(StationController stationController)
    {
        // Unloads every seat of the gondola at the station and always reports true.
        for (int i = 0; i < seatsPerGondola; i++)
            makePersonOnSeatWalkToExit(seats[nextGondola * seatsPerGondola + i], stationController);

        return true;
    }

    public override bool restraintsOpened()
    {
        // Restraint controllers are indexed per gondola, matching the seat blocks.
        return restraintControllers[nextGondola].isOpen();
    }

    private void openFences()
    {
        // Each fence runs its own coroutine on this component.
        foreach (FenceController fc in fenceControllers)
            StartCoroutine(fc.animateOpen());
    }
    
    private void closeFences()
    {
        foreach (FenceController fc in fenceControllers)
            StartCoroutine(fc.animateClose());
    }

    protected override void onConditionChanged(Attraction.Condition previousCondition)
    {
        base.onConditionChanged(previousCondition);

        // A control-failure breakdown lets the rotor reach 120. A later condition change under the
        // same reason restores 40, and other break reasons leave the speed alone.
        if (breakReason == Attraction.BreakReason.CONTROL_FAILURE)
        {
            if (condition == Attraction.Condition.BROKEN)
            {
                mainRotator.setMaxSpeed(120f);
                return;
            }

            mainRotator.setMaxSpeed(mainRotatorMaxSpeed);
        }
    }

    /// <summary>
    /// Simulates one gondola as a 2D pendulum bob hanging from its arm tip in the plane of the main
    /// rotation. It steps the bob with Verlet integration and turns the transform by the bob's
    /// angle relative to the arm.
    /// </summary>
    private class SeatSpinner : SerializedRawObject
    {
        private AttractionTransform seatSpinnerTransform;

        private Rotator mainRotator;
        private int armAngleOffset;

        [Serialized, DontInstantiateNewWhenDeserializing] private Motor.InterpolatedQuaternion spinnerLocalRotation = new Motor.InterpolatedQuaternion();

        /// <summary>
        /// Pendulum length is random between 1.2 and 1.5, or 1.35 in previews. It is serialized so
        /// reloads keep it.
        /// </summary>
        [Serialized] private float seatSpinnerArmLength;

        [Serialized] private Vector2 pos;
        [Serialized] private Vector2 prevPos;
        [Serialized] private float angle;
        [Serialized] private float prevAngle;
        /// <summary>
        /// Set by stop and cleared by start. While set, tick pulls the swing toward the arm angle
        /// near the upright tilt.
        /// </summary>
        [Serialized] private bool stopping;

        public void Initialize(Transform seatSpinnerTransform, Rotator mainRotator, int armAngleOffset, bool isPreview)
        {
            this.seatSpinnerTransform = seatSpinnerTransform.GetComponent<AttractionTransform>();
            this.mainRotator = mainRotator;
            this.armAngleOffset = armAngleOffset;

            if (!isDeserialized)
            {
                spinnerLocalRotation.set(seatSpinnerTransform.localRotation);

                if (isPreview)
                    seatSpinnerArmLength = 1.35f;
                else
                    seatSpinnerArmLength = RandomGenerator.Instance().Range(0.4f, 0.5f) * 3;
            }

            // The bob starts hanging straight down from the arm tip at rest, because prevPos
            // equals pos.
            Vector2 armPos = getArmPos(out angle);

            pos = armPos + Vector2.down * seatSpinnerArmLength;
            prevPos = pos;

            prevAngle = angle;
        }

        public void stop()
        {
            stopping = true;
        }

        /// <summary>
        /// Puts the bob at the arm tip with no velocity. The next tick's gravity step moves it off
        /// the tip, and the length constraint pushes it out to full length.
        /// </summary>
        public void start()
        {
            stopping = false;
            
            prevPos = pos = getArmPos(out angle);
            prevAngle = angle;
        }

        public void tick(float deltaTime)
        {
            Vector2 tmp = pos;
            
            // Gravity is a third of Global.GRAVITY, pointing down in the rotation plane.
            Vector2 acc = new Vector2(0, -Global.GRAVITY / 3.0f);
            
            pos = pos + (pos - prevPos) * deltaTime / deltaTime * 0.99f + acc * (deltaTime * deltaTime);

            Vector2 armPos = getArmPos(out float angleOut);
            Vector2 diff = (pos - armPos);
            pos = armPos + diff.normalized * seatSpinnerArmLength;

            prevAngle = angle;
            // The bob's direction from the arm tip, in degrees within -180 to 180.
            angle = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;

            if (stopping)
            {
                // This measures the tilt of axis up from world up plus this arm's offset, wrapped.
                // blend is 0 at 40 degrees or more and 1 within 5 degrees, and Hermite eases it,
                // so angle snaps fully to angleOut only near that tilt.
                float angleDot = Mathf.Abs(Mathf.DeltaAngle(Mathf.Repeat(Mathf.Acos(Mathf.Clamp(Vector3.Dot(mainRotator.axis.up, Vector3.up), -1f, 1f)) * Mathf.Rad2Deg+ armAngleOffset, 360), 0));
                float blend = Mathf.InverseLerp(mainRotatorMaxSpeed, 5, angleDot);
                float diffAngle = Mathf.DeltaAngle(Mathf.Repeat(angle, 360), angleOut);
                angle = Mathf.Lerp(angle, angle + diffAngle, Mathfx.Hermite(0, 1, blend));
            }

            
            // The rotation stored is the bob angle relative to the arm angle plus the arm offset,
            // as an interpolated target.
            spinnerLocalRotation.set(quaternion.Euler((angle - angleOut + armAngleOffset) * Mathf.Deg2Rad, 0, 0, math.RotationOrder.ZXY));
            
            // prevPos takes the pre-step position so the next step carries this step's velocity.
            prevPos = tmp;

            Debug.DrawLine(mainRotator.axis.transform.position, mainRotator.axis.transform.position + (Vector3) armPos, Color.gray);
            Debug.DrawLine(mainRotator.axis.transform.position + (Vector3) armPos, mainRotator.axis.transform.position + (Vector3) pos, Color.magenta);
        }

        public void setPosition()
        {
            seatSpinnerTransform.localRotation = spinnerLocalRotation.getValue();
        }

        public void setEndPosition()
        {
            seatSpinnerTransform.localRotation = spinnerLocalRotation.rawValue;
        }

        private Vector2 getArmPos(out float armAngle)
        {
            // Extracts the rotor's rotation about X with atan2, adds 270 degrees and the arm
            // offset, and places the tip at radius 6. At identity with offset 0 the angle is 270
            // and the tip is at (0, -6).
            float test = mainRotator.axis.localRotation.value.x;
            float z = mainRotator.axis.localRotation.value.z;
            float y = mainRotator.axis.localRotation.value.y;
            float w = mainRotator.axis.localRotation.value.w;
            float diffAngle = Mathf.Atan2(2 * test * w - 2 * y * z, 1 - 2 * test * test - 2 * z * z);
            armAngle = (diffAngle * Mathf.Rad2Deg + 180 + (90) + armAngleOffset);
            Vector2 armPos = Vector2.zero;
            armPos.x = Turbine.armLength * Mathf.Cos(armAngle * Mathf.Deg2Rad);
            armPos.y = Turbine.armLength * Mathf.Sin(armAngle * Mathf.Deg2Rad);
            return armPos;
        }
    }

    /// <summary>
    /// Swings one fence between its authored rotation and that rotation plus openedAngles, one
    /// coroutine step per frame.
    /// </summary>
    public class FenceController
    {
        private const float duration = 0.5f;
        private UnityEngine.Transform transform;
        private Vector3 openedAngles;
        private Quaternion neutralRotation;

        public FenceController(Transform transform, Vector3 openedAngles)
        {
            this.transform = transform;
            this.openedAngles = openedAngles;
            this.neutralRotation = transform.localRotation;
        }

        private bool reachedClosedState()
        {
            return rotateTo(Vector3.zero);
        }

        private bool reachedOpenedState()
        {
            return rotateTo(openedAngles);
        }

        private bool rotateTo(Vector3 closedAngles)
        {
            bool isCompleted = true;

            Quaternion currentPosition = transform.localRotation;
            Quaternion target = neutralRotation * Quaternion.Euler(closedAngles);
            // Each frame it covers dt/0.5 of the remaining rotation, so motion eases out. It
            // reports done once Angle to the target is within 0.5.
            currentPosition = Quaternion.Slerp(currentPosition, target, Time.deltaTime / duration);
            transform.localRotation = currentPosition;
            
            if (((quaternion)currentPosition).Angle(target) > 0.5f)
                isCompleted = false;

            return isCompleted;
        }

        private void setToClosedPosition()
        {
            Quaternion target = neutralRotation;
            transform.localRotation = target;
        }
        
        private void setToOpenedPosition()
        {
            Quaternion target = neutralRotation * Quaternion.Euler(openedAngles);
            transform.localRotation = target;
        }

        public IEnumerator animateClose()
        {
            // Loops one frame at a time until the fence is close enough, then snaps exactly onto
            // the target.
            while (!reachedClosedState())
                yield return null;
            
            setToClosedPosition();
        }
        
        public IEnumerator animateOpen()
        {
            while (!reachedOpenedState())
                yield return null;
            
            setToOpenedPosition();
        }
    }
}
