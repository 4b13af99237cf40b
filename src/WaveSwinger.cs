/*
 * Runs a swing ride whose cycle is a state machine. startCycle lifts the first raiser and starts
 * the rotator; tick then moves through a second lift, acceleration, a tilt, running for half the
 * configured rounds, deceleration and a two-stage lowering until STOPPING. Four motors move the
 * axes: tick advances their timing, and eventUpdate applies their positions and derives the main
 * axis yaw and every chair's swing from the rotator. Motor and state fields are serialized outside
 * blueprints, so a ride saved mid-cycle resumes where it was.
 */
using Unity.Mathematics;
using UnityEngine;

public class WaveSwinger : FlatRide {
    public Transform mainAxis;
    public Transform raiser1Axis;
    public Transform raiser2Axis;
    public Transform tilterAxis;
    public Transform[] innerChairs;
    public Transform[] outerChairs;
    public CaldavoEvent lowerSound;
    public CaldavoEvent raiseSound;

    /// <summary>
    /// Chair swing radii; the outer ring swings further at the same speed.
    /// </summary>
    private const float innerRadius = 4.5f;
    private const float outerRadius = 6f;
    /// <summary>
    /// Multiplier from the raiser's yaw to the main axis yaw, not a motor acceleration.
    /// </summary>
    private const int accelerationSpeed = 3;
    /// <summary>
    /// Cap, in degrees, on a chair's swing angle.
    /// </summary>
    private const float maxSpeed = 90f;

    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Rotator raiserRotator = new Rotator();
    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Mover raiser1Mover = new Mover();
    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Mover raiser2Mover = new Mover();
    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private RotateBetween tilter = new RotateBetween();
    [Serialized]
    [DontInstantiateNewWhenDeserializing]
    private AttractionSettingRounds roundSettings = new AttractionSettingRounds(8);
    [Serialized]
    [DontInstantiateNewWhenDeserializing]
    private AttractionSettingDirection directionSettings = new AttractionSettingDirection(GlobalStrings.CLOCKWISE, GlobalStrings.COUNTERCLOCKWISE);
    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private State currentState;

    private enum State {
        RAISING1,
        ACCELERATING,
        RUNNING,
        DECELERATING,
        LOWERING1,
        LOWERING2,
        STOPPING
    }

    protected override void Awake() {
        base.Awake();
        addAttractionSetting(roundSettings);
        addAttractionSetting(directionSettings);
    }

    public override void Initialize() {
        Rotator rotator = addMotor(raiserRotator);
        rotator.Initialize(raiser1Axis, 1.5f);
        // A ride deserialized in the Multiplayer context skips this reset to 45 and keeps the max
        // speed it was loaded with.
        if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer)) {
            raiserRotator.setMaxSpeed(45f);
        }
        // Both raisers lift 0.6 units from the local positions they hold when Initialize runs.
        Vector3 raiser1TargetPosition = raiser1Axis.localPosition;
        raiser1TargetPosition.y += 0.6f;
        Mover mover = addMotor(raiser1Mover);
        mover.Initialize(raiser1Axis, raiser1Axis.localPosition, raiser1TargetPosition, 8f);
        Vector3 raiser2TargetPosition = raiser2Axis.localPosition;
        raiser2TargetPosition.y += 0.6f;
        mover = addMotor(raiser2Mover);
        mover.Initialize(raiser2Axis, raiser2Axis.localPosition, raiser2TargetPosition, 10f);
        RotateBetween rotateBetween = addMotor(tilter);
        // The tilter swings between no rotation and 10 degrees about local X.
        rotateBetween.Initialize(tilterAxis, quaternion.Euler(float3.zero), quaternion.Euler(new float3(math.radians(10f), 0f, 0f)), 5f);
        base.Initialize();
    }

    protected override bool startCycle() {
        // The rotator turns opposite the chosen direction; the bonus multipliers below key off
        // this negated value.
        raiserRotator.setDirection(-directionSettings.getDirection());
        currentState = State.RAISING1;
        raiserRotator.start();
        raiser1Mover.startFromTo();
        raiseSound.playFlat(transform);
        triggerAccelerateSound();
        return true;
    }

    public override void tick(StationController stationController) {
        // With a station that is not ACTIVE, everything freezes; a null station still runs.
        if (stationController != null && stationController.getState() != StationController.State.ACTIVE) {
            return;
        }

        // Motors advance before the switch so each check sees this frame's progress.
        raiserRotator.tick(Time.deltaTime);
        tilter.tick(Time.deltaTime);
        raiser1Mover.tick(Time.deltaTime);
        raiser2Mover.tick(Time.deltaTime);
        switch (currentState) {
            case State.RAISING1:
                if (raiser1Mover.reachedTarget()) {
                    currentState = State.ACCELERATING;
                    raiser2Mover.startFromTo();
                }
                break;
            case State.ACCELERATING:
                if (raiserRotator.reachedFullSpeed()) {
                    currentState = State.RUNNING;
                    tilter.startFromTo();
                }
                break;
            case State.RUNNING:
                // Runs half the configured rounds, for example 4 of the default 8, before
                // decelerating and untilting.
                if (raiserRotator.getCompletedRotationsCount() >= roundSettings.value / 2) {
                    currentState = State.DECELERATING;
                    raiserRotator.stop();
                    tilter.startToFrom();
                }
                break;
            case State.DECELERATING:
                // Lowering waits until speed falls to half the max, and is held back while
                // triggerIsBroken reports the STUCK break.
                if (raiserRotator.getCurrentSpeed() <= raiserRotator.getMaxSpeed() * 0.5f && !triggerIsBroken(BreakReason.STUCK)) {
                    currentState = State.LOWERING1;
                    raiser1Mover.startToFrom();
                    lowerSound.playFlat(transform);
                    triggerDecelerateSound();
                }
                break;
            case State.LOWERING1:
                if (raiser1Mover.reachedTarget()) {
                    currentState = State.LOWERING2;
                    raiser2Mover.startToFrom();
                }
                break;
            // STOPPING has no case; from here shouldLetGuestsOut waits for the rotator to stop.
            case State.LOWERING2:
                if (raiser2Mover.reachedTarget()) {
                    currentState = State.STOPPING;
                }
                break;
        }
    }

    public override void eventUpdate() {
        base.eventUpdate();
        raiserRotator.setPosition();
        tilter.setPosition();
        raiser1Mover.setPosition();
        raiser2Mover.setPosition();
        // Interpolated speed is used for per-frame drawing; setPositionsOnLetGuestsInOrOut uses
        // the current speed after snapping the motors to their end positions.
        setMainAxisAndChairPositions(raiserRotator.getInterpolatedSpeed());
    }

    private void setMainAxisAndChairPositions(float raiserRotatorSpeed) {
        Vector3 eulerAngles = mainAxis.localEulerAngles;
        // Example: a raiser at 10 degrees yaw puts the main axis at -30; read as 350, it gives
        // -1050, which is the same angle.
        eulerAngles.y = -raiser1Axis.localEulerAngles.y * accelerationSpeed;
        mainAxis.localRotation = quaternion.Euler(eulerAngles * Mathf.Deg2Rad);
        if (raiserRotator.isStopped()) {
            // When stopped, chairs copy their rest rotations from the prefab by index, so the
            // prefab's arrays must be at least as long as these.
            WaveSwinger prefab = ScriptableSingleton<AssetManager>.Instance.getPrefab<WaveSwinger>(Prefabs.WaveSwinger);
            for (int i=0; i<innerChairs.Length; ++i) {
                innerChairs[i].localRotation = prefab.innerChairs[i].localRotation;
            }
            for (int i=0; i<outerChairs.Length; ++i) {
                outerChairs[i].localRotation = prefab.outerChairs[i].localRotation;
            }
        } else {
            float horizontalVelocity = 0f;
            // Example: speed 45 doubled to 90 degrees is about 1.571 radians, or about 2.467
            // squared. The inner ring gives 4.5 * 2.467 * 3.25, about 36.1 degrees, and the outer
            // ring about 48.1; each is capped at 90.
            horizontalVelocity = Mathf.Min(maxSpeed, innerRadius * Mathf.Pow(raiserRotatorSpeed * 2f * Mathf.Deg2Rad, 2f) * 3.25f);
            foreach (Transform innerChair in innerChairs) {
                Vector3 eulerAngles2 = innerChair.localEulerAngles;
                // Only the z angle is replaced, negated; the chair's other angles are kept.
                eulerAngles2.z = -horizontalVelocity;
                innerChair.localRotation = quaternion.Euler(eulerAngles2 * Mathf.Deg2Rad);
            }
            horizontalVelocity = Mathf.Min(maxSpeed, outerRadius * Mathf.Pow(raiserRotatorSpeed * 2f * Mathf.Deg2Rad, 2f) * 3.25f);
            foreach (Transform outerChair in outerChairs) {
                Vector3 eulerAngles3 = outerChair.localEulerAngles;
                eulerAngles3.z = -horizontalVelocity;
                outerChair.localRotation = quaternion.Euler(eulerAngles3 * Mathf.Deg2Rad);
            }
        }
    }

    public override void setPositionsOnLetGuestsInOrOut() {
        raiserRotator.setEndPosition();
        tilter.setEndPosition();
        raiser1Mover.setEndPosition();
        raiser2Mover.setEndPosition();
        setMainAxisAndChairPositions(raiserRotator.getCurrentSpeed());
    }

    public override bool shouldLetGuestsOut(StationController stationController) {
        return currentState == State.STOPPING && raiserRotator.isStopped();
    }

    public override float getExcitementBonusMultiplier() {
        float multiplier = base.getExcitementBonusMultiplier();
        // Direction 1 here means the direction setting returned -1, since startCycle negates it.
        // That choice earns a 10 percent bonus, as it does in the two methods below.
        if (raiserRotator.getDirection() == 1) {
            multiplier *= 1.1f;
        }
        return multiplier;
    }

    public override float getIntensityBonusMultiplier() {
        float multiplier = base.getIntensityBonusMultiplier();
        if (raiserRotator.getDirection() == 1) {
            multiplier *= 1.1f;
        }
        return multiplier;
    }

    public override float getNauseaBonusMultiplier() {
        float multiplier = base.getNauseaBonusMultiplier();
        if (raiserRotator.getDirection() == 1) {
            multiplier *= 1.1f;
        }
        return multiplier;
    }
}
