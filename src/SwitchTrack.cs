/*
 * Runs a block segment that catches a train, stops it and sends it back out in reverse along a
 * side exit. A caught train goes through four states in turn: waiting to enter, switching, waiting
 * to leave and returning. logicUpdate makes each change, once per fixed tick or, when the ride
 * ticks in eventUpdate, once per fixedDeltaTime of accumulated unscaled time. While switching or
 * returning, translationProgress eases between 0 and 1 along a Hermite curve. The speed,
 * acceleration and acceptance overrides read the same state and caughtTrain to hold, crawl or
 * release the train, and initiate builds the three curves those distances are measured on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SwitchTrack : TrackSegment4, ITrackSegmentWithSideDirection, ITranslatingTrackSegment, IFixedUpdateEvent, IEventedObject, IUpdateEvent, IMultiPartTrackSegment, IResettableTrackSegment
{
    private enum State
    {
        WAITING_FOR_TRAIN_ENTER,
        SWITCHING,
        WAITING_FOR_TRAIN_LEAVE,
        RETURNING
    }

    /// <summary>
    /// Skipped by Unity serialization but written by the game's own serializer; its sign picks
    /// which side the exit curve bends to.
    /// </summary>
    [NonSerialized]
    [Serialized]
    public int sideDirection;

    /// <summary>
    /// Cached t value just before the end of the entrance curve, set in Initialize and used to
    /// mirror a caught train in onWaitingForTrainLeave.
    /// </summary>
    private float brakingPointT;

    [SerializeField]
    private CaldavoEvent runloopSound;

    /// <summary>
    /// Runtime fields marked DontSerializeIn Blueprint are left out of blueprints, so a blueprint
    /// copy starts at the enum default WAITING_FOR_TRAIN_ENTER with no caught train.
    /// </summary>
    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private State state;

    /// <summary>
    /// Value of translationProgress when the current move began; it is the Hermite start point.
    /// </summary>
    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float lastTranslationProgressStart;

    /// <summary>
    /// Hermite parameter of the current move, from 0 to 1, advanced by getDeltaTime() /
    /// getAnimationDuration() per tick.
    /// </summary>
    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float lastTranslationProgressT;

    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Train caughtTrain;

    private bool translating;

    private float translatingFrom;

    private float translatingTo;

    /// <summary>
    /// Filled once in Initialize; every state hook flips these wheels' reverse flag.
    /// </summary>
    private FrictionWheelAnimator[] frictionWheelAnimators;

    /// <summary>
    /// Unscaled time not yet spent on logicUpdate calls while the ride ticks through eventUpdate.
    /// </summary>
    private float accumulatedPauseTickTime;

    public PooledLinkedListNode<IUpdateEvent> updateListNode { get; set; }

    /// <summary>
    /// 0 means the home position and 1 the fully switched one; logicUpdate is its only writer
    /// besides resetToInitialState.
    /// </summary>
    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Blueprint)]
    protected float translationProgress { get; private set; }
    protected override bool ignoreFlippedTangent => true;

    /// <summary>
    /// -1 marks "not yet computed"; the value is computed on first read and then reused.
    /// </summary>
    private float __entranceCurveLength = -1f;

    private float entranceCurveLength
    {
        get
        {
            if (__entranceCurveLength != -1f) return __entranceCurveLength;
            // Uses the chord between the curve's endpoints; initiate places this curve's control
            // points on the line between them, so the chord equals the curve length.
            return __entranceCurveLength = Vector3.Distance(curves[0].getPoint(1f), curves[0].getPoint(0f));
        }
    }

    private float __parkingCurveLength = -1f;

    private float parkingCurveLength
    {
        get
        {
            if (__parkingCurveLength != -1f) return __parkingCurveLength;
            return __parkingCurveLength = Vector3.Distance(curves[1].getPoint(1f), curves[1].getPoint(0f));
        }
    }

    public PooledLinkedListNode<IFixedUpdateEvent> fixedUpdateListNode { get; set; }

    /// <summary>
    /// Restores the state hooks with initial set, so a loaded segment keeps its sound, wheel
    /// direction and an unfinished move without re-running the train mirroring.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        frictionWheelAnimators = GetComponentsInChildren<FrictionWheelAnimator>();
        // Must run after base.Initialize, since it reads the curves through getTForDistance.
        brakingPointT = calculateBrakingPointT();
        if (state == State.WAITING_FOR_TRAIN_ENTER)
        {
            onWaitingForTrainEnter(initial: true);
        }

        if (state == State.SWITCHING)
        {
            onSwitching(initial: true);
            // The start value and parameter of the move come back from the save, so only the
            // target and flag need setting here.
            translating = true;
            translatingTo = 1f;
        }

        if (state == State.WAITING_FOR_TRAIN_LEAVE)
        {
            onWaitingForTrainLeave(initial: true);
        }

        if (state == State.RETURNING)
        {
            onReturning(initial: true);
            translating = true;
            translatingTo = 0f;
        }
    }

    /// <summary>
    /// Leaves out the track mesh between the braking point and the end of the parking curve, so
    /// that span is not drawn as ordinary track.
    /// </summary>
    public MeshExtrusionPart[] getTrackMeshParts()
    {
        float brakingPointPosition = calculateBrakingPointT();
        float tAfterSwitchPosition = calculateSplitPointT();
        return new MeshExtrusionPart[2]
        {
            new MeshExtrusionPart(0f, brakingPointPosition - 0.01f),
            new MeshExtrusionPart(tAfterSwitchPosition, 1f)
        };
    }

    public MeshExtrusionPart[] getBrakeMeshParts()
    {
        // The brake mesh skips the span between 1 and 2 distance units from the segment start.
        float meshPositionStart = getTForDistance(1f);
        float meshPositionEnd = getTForDistance(2f);
        float brakingPointPosition = calculateBrakingPointT();
        return new MeshExtrusionPart[2]
        {
            new MeshExtrusionPart(0f, meshPositionStart),
            new MeshExtrusionPart(meshPositionEnd, brakingPointPosition - 0.01f)
        };
    }

    public float calculateBrakingPointT()
    {
        return getTForDistance(entranceCurveLength) - 0.011f;
    }

    public float calculateSplitPointT()
    {
        // Same idea as the braking point, at the end of the parking curve, with a slightly
        // different offset.
        return getTForDistance(entranceCurveLength + parkingCurveLength) - 0.01205f;
    }

    /// <summary>
    /// Does not call onWaitingForTrainEnter, so the wheel direction is not reset here.
    /// </summary>
    public void resetToInitialState()
    {
        translating = false;
        translationProgress = 0f;
        state = State.WAITING_FOR_TRAIN_ENTER;
        caughtTrain = null;
        if (runloopSound.isPlaying())
        {
            runloopSound.stop();
        }
    }

    protected virtual float getAnimationDuration()
    {
        return 1f;
    }

    /// <summary>
    /// While the ride is edited with the game paused, unscaled time keeps the animation moving.
    /// </summary>
    private float getDeltaTime()
    {
        if (track.TrackedRide.isBeingEdited && Time.timeScale == 0f)
        {
            return Time.unscaledDeltaTime;
        }

        return Time.deltaTime;
    }

    protected virtual void onWaitingForTrainEnter(bool initial = false)
    {
        runloopSound.stop();
        FrictionWheelAnimator[] array = frictionWheelAnimators;
        foreach (FrictionWheelAnimator frictionWheelAnimator in array)
        {
            frictionWheelAnimator.setReverse(reverse: false);
        }
    }

    protected virtual void onSwitching(bool initial = false)
    {
        runloopSound.playFlat(transform);
        FrictionWheelAnimator[] array = frictionWheelAnimators;
        foreach (FrictionWheelAnimator frictionWheelAnimator in array)
        {
            frictionWheelAnimator.setReverse(reverse: true);
        }
    }

    protected virtual void onWaitingForTrainLeave(bool initial = false)
    {
        runloopSound.stop();
        FrictionWheelAnimator[] array = frictionWheelAnimators;
        foreach (FrictionWheelAnimator frictionWheelAnimator in array)
        {
            frictionWheelAnimator.setReverse(reverse: true);
        }

        // Mirrors only when the front and back of the train share this segment index and the front
        // has not passed the braking point.
        if (!initial && caughtTrain != null && (int)caughtTrain.currentTrackPosition == (int)caughtTrain.currentBackTrackPosition)
        {
            float trainTrackPosition = caughtTrain.currentTrackPosition - Mathf.Floor(caughtTrain.currentTrackPosition);
            if (trainTrackPosition < brakingPointT)
            {
                float backTrainTrackPosition = caughtTrain.currentBackTrackPosition - Mathf.Floor(caughtTrain.currentBackTrackPosition);
                float distBrakingPointToTrain = Mathf.Abs(getDistanceForT(brakingPointT) - getDistanceForT(trainTrackPosition));
                float trainLength = Mathf.Abs(getDistanceForT(trainTrackPosition) - getDistanceForT(backTrainTrackPosition));
                float trainDistanceToBrake = getDistanceForT(trainTrackPosition);
                // For a front at f, a back at b behind it and a braking point at B, this is f +
                // 2(B - f) + (f - b) = 2B - b, the back reflected about the braking point. For
                // example, B=5, f=4 and b=2 give 8, where the reversed train's leading end is
                // placed.
                float newTTrainTrackPosition = getTForDistance(trainDistanceToBrake + distBrakingPointToTrain * 2f + trainLength);
                caughtTrain.reverse();
                caughtTrain.setToPosition(Mathf.Floor(caughtTrain.currentTrackPosition) + newTTrainTrackPosition);
            }
        }
    }

    protected virtual void onReturning(bool initial = false)
    {
        runloopSound.playFlat(transform);
        FrictionWheelAnimator[] array = frictionWheelAnimators;
        foreach (FrictionWheelAnimator frictionWheelAnimator in array)
        {
            frictionWheelAnimator.setReverse(reverse: false);
        }
    }

    public void eventUpdate()
    {
        // Runs fixed-step logic from frame time when the ride asks for it, for example at 0.02 s
        // steps an unscaled frame of 0.05 s gives two calls and carries 0.01 s over.
        if (track.TrackedRide.shouldTickInEventUpdate)
        {
            accumulatedPauseTickTime += Time.unscaledDeltaTime;
            while (accumulatedPauseTickTime > Time.fixedDeltaTime)
            {
                logicUpdate();
                accumulatedPauseTickTime -= Time.fixedDeltaTime;
            }
        }
        else
        {
            // Clearing the accumulator stops stored time from firing a burst of ticks when event
            // ticking resumes.
            accumulatedPauseTickTime = 0f;
        }
    }

    public void eventFixedUpdate()
    {
        logicUpdate();
    }

    /// <summary>
    /// The checks run in order within one tick, so one call can chain transitions, such as going
    /// from switching to waiting to leave and straight on to returning.
    /// </summary>
    private void logicUpdate()
    {
        // Switching starts only once the caught train stands still, with velocity exactly 0, and
        // its back is on this segment.
        if (state == State.WAITING_FOR_TRAIN_ENTER && caughtTrain != null && caughtTrain.velocity == 0f && index == (int)caughtTrain.currentBackTrackPosition)
        {
            state = State.SWITCHING;
            StopAllCoroutines();
            onSwitching();
            translating = true;
            lastTranslationProgressStart = translationProgress;
            lastTranslationProgressT = 0f;
            translatingTo = 1f;
        }

        if (state == State.SWITCHING && translationProgress == 1f)
        {
            state = State.WAITING_FOR_TRAIN_LEAVE;
            translating = false;
            onWaitingForTrainLeave();
        }

        // The caught train is released once its back position is on another segment.
        if (state == State.WAITING_FOR_TRAIN_LEAVE && caughtTrain != null && track.trackSegments[(int)caughtTrain.currentBackTrackPosition] != this)
        {
            caughtTrain = null;
        }

        if (state == State.WAITING_FOR_TRAIN_LEAVE && caughtTrain == null)
        {
            state = State.RETURNING;
            StopAllCoroutines();
            onReturning();
            translating = true;
            lastTranslationProgressStart = translationProgress;
            lastTranslationProgressT = 0f;
            translatingTo = 0f;
        }

        if (state == State.RETURNING && translationProgress == 0f)
        {
            state = State.WAITING_FOR_TRAIN_ENTER;
            translating = false;
            onWaitingForTrainEnter();
        }

        if (translating)
        {
            if (lastTranslationProgressT < 1f)
            {
                // Progress is read before the parameter advances, so the first tick of a move
                // keeps the start value.
                translationProgress = Mathf.Clamp01(Mathfx.Hermite(lastTranslationProgressStart, translatingTo, lastTranslationProgressT));
                lastTranslationProgressT = Mathf.Clamp01(lastTranslationProgressT + getDeltaTime() / getAnimationDuration());
            }

            // At the end of a move the progress snaps to the exact target, which the equality
            // checks on 1 and 0 rely on.
            if (lastTranslationProgressT >= 1f)
            {
                translationProgress = translatingTo;
                translating = false;
            }
        }
    }
    
    public override string getDebugInfo()
    {
        return (base.getDebugInfo() + "\n" + "State: " + state) + "\n" + "Translation progress: " + translationProgress + "\n" + "Caught train: " + ((caughtTrain != null) ? caughtTrain.trainNumber.ToString() : "-");
    }

    /// <summary>
    /// With m = switchTrackMinSize, the result is size + m - 1 clamped to [m, max + m - 1]. For
    /// example, m = 2 and size 3 give 4.
    /// </summary>
    private int getParkingSize()
    {
        return Mathf.Clamp(size + (track.TrackedRide.switchTrackMinSize - 1), track.TrackedRide.switchTrackMinSize, getMaximumSize() + (track.TrackedRide.switchTrackMinSize - 1));
    }

    protected override int getMinimumSize()
    {
        return 2 + track.TrackedRide.switchTrackMinSize;
    }

    public override int getMaximumSize()
    {
        // For example, m = 2 gives a maximum size of 8.
        return 9 - (track.TrackedRide.switchTrackMinSize - 1);
    }

    public bool requiresFrictionWheels()
    {
        return true;
    }

    protected override bool canUseMeshChunk()
    {
        return false;
    }

    /// <summary>
    /// Distance from the braking point to the segment end, plus a 0.3 margin.
    /// </summary>
    public virtual float getBrakeDistance(Train train)
    {
        float brakingStart = getDistanceForT(calculateBrakingPointT());
        return 0.3f + (getLength() - brakingStart);
    }

    public override float getBrakedPositionT(Train train)
    {
        // Equals the braking point's distance minus 0.3, so a train comes to rest just before the
        // braking point.
        return getTForDistance(getLength() - getBrakeDistance(train));
    }

    public override float getBrakeSpeed(float brakeEnterSpeed, float brakeExitSpeed, float brakeProgress)
    {
        if (state == State.WAITING_FOR_TRAIN_ENTER && caughtTrain != null)
        {
            getTrainMaxSpeed(caughtTrain, index);
        }
        // While waiting to enter, speed falls with the fourth power of progress. For example,
        // progress 0.5 gives 0.0625 of the way to 0, so 93.75% of the entry speed remains.
        return state switch
        {
            State.WAITING_FOR_TRAIN_ENTER => Mathf.Lerp(brakeEnterSpeed, 0f, Mathf.Clamp01(brakeProgress * brakeProgress * brakeProgress * brakeProgress)),
            _ => base.getBrakeSpeed(brakeEnterSpeed, brakeExitSpeed, brakeProgress),
        };
    }

    public override float getAcceleration(Train train)
    {
        // Here the returned value is the ride's liftSpeed, used as acceleration while a waiting
        // train is below that speed.
        if (state == State.WAITING_FOR_TRAIN_LEAVE && train.isVelocityBelow(track.TrackedRide.liftSpeed))
        {
            return track.TrackedRide.liftSpeed;
        }

        return base.getAcceleration(train);
    }

    public override void onCarEnters(Train train, int carNumber)
    {
        base.onCarEnters(train, carNumber);
        // Only the leading car in the driving direction marks the train as caught.
        if (train.isFrontCarInDrivingDirection(carNumber))
        {
            caughtTrain = train;
        }
    }

    public override bool canAcceptTrain(Train train)
    {
        if (!base.canAcceptTrain(train))
        {
            return false;
        }

        // Stopped or forward trains may enter while waiting; while the train is waiting to leave,
        // only the caught train may come back, and only when moving backward.
        if (state == State.WAITING_FOR_TRAIN_ENTER && train.velocity >= 0f)
        {
            return true;
        }

        return state == State.WAITING_FOR_TRAIN_LEAVE && caughtTrain == train && train.velocity < 0f;
    }

    private float getTrainMaxSpeed(Train train, int trackSegmentIndex)
    {
        if (train == caughtTrain)
        {
            // The caught train crawls at 0.2 until its back reaches this segment, then it is held
            // at 0.
            if (trackSegmentIndex != (int)train.currentBackTrackPosition)
            {
                return 0.2f;
            }

            return 0f;
        }

        return 0f;
    }

    public override float getMaxSpeed(Train train, int trackSegmentIndex)
    {
        // The caught train is held at 0 while the segment moves, and in the waiting-to-leave state
        // it gets the base limit.
        if (train == caughtTrain)
        {
            if (state == State.RETURNING)
            {
                return 0f;
            }

            if (state == State.SWITCHING)
            {
                return 0f;
            }

            if (state == State.WAITING_FOR_TRAIN_ENTER)
            {
                return getTrainMaxSpeed(train, trackSegmentIndex);
            }
        }
        return base.getMaxSpeed(train, trackSegmentIndex);
    }

    public override bool isBlockSegment()
    {
        return true;
    }

    public override bool enforcesBlockSectionedMode()
    {
        return true;
    }

    public override bool isSpawnSegment()
    {
        return true;
    }

    public override bool canBeBanked()
    {
        return false;
    }

    public override bool isReversing()
    {
        return true;
    }

    public override bool isReversingAtSpawn()
    {
        return false;
    }

    public float calculateAdditionalBrakingDistance()
    {
        // Front and back vehicle prefabs fall back to the general vehicle when unset.
        CoasterCarInstantiator coasterCarInstantiator = track.TrackedRide.getVehicleInstantiator();
        Vehicle vehicle = coasterCarInstantiator.frontVehicleGO;
        if (vehicle == null)
        {
            vehicle = coasterCarInstantiator.vehicleGO;
        }

        Vehicle vehicleGO = coasterCarInstantiator.backVehicleGO;
        if (vehicleGO == null)
        {
            vehicleGO = coasterCarInstantiator.vehicleGO;
        }

        float brakingStart = getDistanceForT(calculateBrakingPointT());
        float brakeDistance = getLength() - brakingStart;
        float brakeDistanceAdditionalMargin = 0.3f;
        // The largest front or back offset of those vehicles, added to the brake run and its 0.3
        // margin.
        float length = Mathf.Max(vehicle.offsetFront, vehicle.offsetBack, vehicleGO.offsetFront, vehicleGO.offsetBack);
        return length + brakeDistance + brakeDistanceAdditionalMargin;
    }

    public float calculateAdditionalEmptyDistance()
    {
        return entranceCurveLength - parkingCurveLength;
    }

    protected override void initiate(TrackSegment4 previousSegment)
    {
        int frontSize = getRealSize();
        int parkingSize = getParkingSize();
        Vector3 dir = previousSegment.getHorizontalDirection();
        // Horizontal perpendicular to the incoming direction, signed by sideDirection.
        Vector3 zDir = Vector3.Cross(Vector3.up, dir).normalized * sideDirection;
        Vector3 offsetDir = (-dir + zDir).normalized;
        float scaling = previousSegment.getLengthMultiplicator();
        // A length multiplier other than 1 shifts the parking end by half a scaled unit and uses a
        // different exit end.
        bool ignoreNormize = scaling != 1f;
        CubicBezier cubicBezier = new CubicBezier();
        cubicBezier.p0 = previousSegment.getEndpoint().RoundToValidTracksegmentEndpointPosition();
        cubicBezier.p1 = cubicBezier.p0 + dir;
        // Entrance curve: straight ahead for frontSize scaled units, ending on a valid endpoint
        // grid position.
        cubicBezier.p3 = (cubicBezier.p0 + dir * frontSize * scaling).RoundToValidTracksegmentEndpointPosition();
        cubicBezier.p2 = cubicBezier.p3 - dir;
        CubicBezier cubicBezier2 = new CubicBezier();
        cubicBezier2.p0 = cubicBezier.p3;
        cubicBezier2.p1 = cubicBezier2.p0 - dir * 0.5f;
        // Parking curve: doubles back from the entrance end by parkingSize scaled units.
        cubicBezier2.p3 = cubicBezier2.p0 - dir * parkingSize * scaling;
        if (ignoreNormize)
        {
            cubicBezier2.p3 -= dir * scaling / 2f;
        }

        cubicBezier2.p2 = cubicBezier2.p3 + dir * 0.5f;
        CubicBezier cubicBezier3 = new CubicBezier();
        cubicBezier3.p0 = cubicBezier2.p3;
        // Exit curve: continues backward and bends toward the zDir side.
        cubicBezier3.p1 = cubicBezier3.p0 - dir * 0.6f;
        if (ignoreNormize)
        {
            cubicBezier3.p3 = (cubicBezier3.p0 - dir * scaling / 2f + offsetDir * 1.5f).RoundToValidTracksegmentEndpointPosition();
        }
        else
        {
            cubicBezier3.p3 = (cubicBezier3.p0 - dir * 1.5f + zDir * scaling).RoundToValidTracksegmentEndpointPosition();
        }

        cubicBezier3.p2 = cubicBezier3.p3 - (offsetDir * 0.6f);
        addCurve(cubicBezier);
        addCurve(cubicBezier2);
        addCurve(cubicBezier3);
    }

    public override TrackOptionAvailability checkValidBuildOption(TrackSegment4 previousSegment)
    {
        TrackOptionAvailability trackOptionAvailability = new TrackOptionAvailability();
        // Rejects slopes whose vertical direction component exceeds 0.05, and banking more than 1
        // degree from level.
        if (Mathf.Abs(previousSegment.getDirection().y) > 0.05f)
        {
            trackOptionAvailability.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPES);
        }

        if (Mathf.Abs(Mathf.DeltaAngle(previousSegment.totalRotation, 0f)) > 1f)
        {
            trackOptionAvailability.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_BANKED);
        }

        return base.checkValidBuildOption(previousSegment).merge(trackOptionAvailability);
    }

    public void setSideDirection(int sideDirection)
    {
        this.sideDirection = sideDirection;
    }

    public int getSideDirection()
    {
        return sideDirection;
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);
        // Saves older than version 43 stored a signed "direction"; only its sign is kept, and
        // Mathf.Sign maps 0 to 1.
        if (context.header.savegameVersion < 43 && values.ContainsKey("direction"))
        {
            sideDirection = (int)Mathf.Sign((int)(long)values["direction"]);
        }
    }
}
