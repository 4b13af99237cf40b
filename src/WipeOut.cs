/*
 * Runs a spinning ride with three motors. The main rotator turns mainAxis, the arm-spin rotator
 * turns armSpinAxis the opposite way, and armRaise tilts armRaiseAxis between no rotation and 42
 * degrees about local X. tick advances the motors, raises or lowers the arm at speed thresholds,
 * and steps a state machine from STARTING through RUNNING and LOWERING to STOPPING. A
 * control-failure breakdown doubles both top speeds until the condition changes back.
 */
using Unity.Mathematics;
using UnityEngine;

public class WipeOut : FlatRide {
    public Transform mainAxis;
    public Transform armRaiseAxis;
    public Transform armSpinAxis;
    public CaldavoEvent raiseArmSound;
    public CaldavoEvent lowerArmSound;

    /// <summary>
    /// Passed to both rotators' Initialize alongside their axes.
    /// </summary>
    private const int accelerationSpeed = 12;
    private const float maxSpeed = 160f;
    private const float armSpinAxisMaxSpeed = 64f;
    private readonly Quaternion armTargetRotation = quaternion.Euler(math.radians(42f), 0f, 0f);

    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Rotator mainRotator = new Rotator();
    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Rotator armSpinRotator = new Rotator();
    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private RotateBetween armRaise = new RotateBetween();
    [Serialized]
    [DontInstantiateNewWhenDeserializing]
    private AttractionSettingRounds roundSettings = new AttractionSettingRounds(4);
    [Serialized]
    [DontInstantiateNewWhenDeserializing]
    private AttractionSettingDirection directionSettings = new AttractionSettingDirection(GlobalStrings.CLOCKWISE, GlobalStrings.COUNTERCLOCKWISE);
    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private State currentState;

    private enum State {
        STARTING,
        RUNNING,
        LOWERING,
        STOPPING
    }

    protected override void Awake() {
        base.Awake();
        addAttractionSetting(roundSettings);
        addAttractionSetting(directionSettings);
    }

    public override void Initialize() {
        RotateBetween rotateBetween = addMotor(armRaise);
        rotateBetween.Initialize(armRaiseAxis, Quaternion.identity, armTargetRotation, 4f);
        Rotator rotator = addMotor(mainRotator);
        rotator.Initialize(mainAxis, accelerationSpeed);
        // When deserialized in the Multiplayer context, the rotators keep their loaded max speeds
        // instead.
        if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer)) {
            mainRotator.setMaxSpeed(maxSpeed);
        }
        rotator = addMotor(armSpinRotator);
        rotator.Initialize(armSpinAxis, accelerationSpeed);
        if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer)) {
            armSpinRotator.setMaxSpeed(armSpinAxisMaxSpeed);
        }
        base.Initialize();
    }

    protected override bool startCycle() {
        mainRotator.setDirection(directionSettings.getDirection());
        armSpinRotator.setDirection(-directionSettings.getDirection());
        currentState = State.STARTING;
        mainRotator.start();
        triggerAccelerateSound();
        return true;
    }

    public override void tick(StationController stationController) {
        if (stationController != null && stationController.getState() != StationController.State.ACTIVE) {
            return;
        }

        armRaise.tick(Time.deltaTime);
        mainRotator.tick(Time.deltaTime);
        armSpinRotator.tick(Time.deltaTime);
        // Arm movement sits outside the switch. Before lowering, the arm rises once the main
        // rotator passes 80 percent of max (128 of 160); afterwards it falls once arm spin drops
        // under 20 percent (12.8 of 64). Each sound plays only when the start call returns true.
        if (currentState != State.LOWERING && currentState != State.STOPPING) {
            if (mainRotator.getCurrentSpeed() > mainRotator.getMaxSpeed() * 0.8f && armRaise.startFromTo()) {
                raiseArmSound.playFlat(transform);
            }
        } else {
            if (armSpinRotator.getCurrentSpeed() < armSpinRotator.getMaxSpeed() * 0.2f && armRaise.startToFrom()) {
                lowerArmSound.playFlat(transform);
            }
        }
        switch (currentState) {
            case State.STARTING:
                // The arm begins spinning only after the main rotator reaches full speed.
                if (mainRotator.reachedFullSpeed()) {
                    armSpinRotator.start();
                    currentState = State.RUNNING;
                }
                break;
            case State.RUNNING:
                // Stops after the configured rounds of arm spin (default 4) while arm speed is at
                // most 64. With a control failure doubling the arm max to 128, this also waits for
                // the arm to slow, and triggerIsBroken reporting the failure holds the ride in
                // RUNNING.
                if (!triggerIsBroken(BreakReason.CONTROL_FAILURE)
                && armSpinRotator.getCurrentSpeed() <= armSpinAxisMaxSpeed
                && armSpinRotator.getCompletedRotationsCount() >= roundSettings.value) {
                    armSpinRotator.stop();
                    currentState = State.LOWERING;
                }
                break;
            case State.LOWERING:
                // The main rotator is stopped only after the arm has stopped.
                if (armSpinRotator.isStopped()) {
                    currentState = State.STOPPING;
                    mainRotator.stop();
                    triggerDecelerateSound();
                }
                break;
        }
    }

    public override bool shouldLetGuestsOut(StationController stationController) {
        return currentState == State.STOPPING && mainRotator.isStopped();
    }

    protected override void onConditionChanged(Condition previousCondition) {
        base.onConditionChanged(previousCondition);
        // Only control failures change speeds: broken doubles them to 320 and 128, and any other
        // condition restores 160 and 64.
        if (breakReason == BreakReason.CONTROL_FAILURE) {
            if (condition == Condition.BROKEN) {
                mainRotator.setMaxSpeed(maxSpeed * 2f);
                armSpinRotator.setMaxSpeed(armSpinAxisMaxSpeed * 2);
            } else {
                mainRotator.setMaxSpeed(maxSpeed);
                armSpinRotator.setMaxSpeed(armSpinAxisMaxSpeed);
            }
        }
    }
}
