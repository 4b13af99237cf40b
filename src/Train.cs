/*
 * Simulates one train on a tracked ride as a chain of cars that share a single fractional track
 * position, whose integer part indexes track.trackSegments and whose fraction is the offset inside
 * that segment. Each physics tick, tick turns car forces, powered drive, rolling and air
 * resistance, segment speed overrides and brake limits into a signed velocity. It then advances
 * the position, resolves collisions with other trains, lays the cars out one behind another and
 * updates sounds and the ride statistics (G-forces, airtime, drops, inversions). A station state
 * machine runs through DRIVING, ENTERING_STATION and WAITING_FOR_PASSENGERS, and an outside call
 * to leaveStation moves the train to LEAVING_STATION. Derailment hands cars over to rigidbody
 * physics and removes them from the list until none remain. Initialize must run before
 * eventFixedStart and tick, and after deserialization the cars are rebound from stored ids.
 */
using I2.Loc;
using Parkitect.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static MathUtility;

/// <summary>
/// Subclasses change behaviour through the virtual hooks (applyBrakes, beforePhysicsUpdate,
/// afterPhysicsUpdate, getModifiedDistanceToTravel, onUndergroundChanged and others), which do
/// nothing or pass values through unchanged here.
/// </summary>
public class Train : SerializedMonoBehaviour, IFixedStartEvent, IEventedObject
{
    /// <summary>
    /// Every position field below is measured along this track's segment list, so the train is
    /// unusable without it; Initialize kills the train when it is missing.
    /// </summary>
    [NonSerialized]
    [Serialized]
    public Track4 track;

    /// <summary>
    /// The integer part is the segment index and the fraction is the progress inside that segment,
    /// so 3.25 means a quarter of the way into trackSegments[3]; this is the leading end of
    /// cars[0].
    /// </summary>
    [NonSerialized]
    [Serialized]
    public float currentTrackPosition = 0.1f;

    /// <summary>
    /// Used with track.getTrainAhead to find the one train checked for collisions outside races;
    /// train 0 also starts a new tracking run when it leaves the first station.
    /// </summary>
    [NonSerialized]
    public int trainNumber = 0;

    /// <summary>
    /// Only changeState writes this, so every change plays the matching sound and raises
    /// OnChangedState.
    /// </summary>
    [Serialized]
    public State state { get; protected set; } = State.DRIVING;
    
    /**
    * bitmask
    * false = 0
    * true = 1
    */
    [Serialized]
    private int specials = 0;

    /// <summary>
    /// Signed: positive moves toward higher track positions and negative toward lower ones. Each
    /// tick moves the train velocity / 3 * deltaTime along the track.
    /// </summary>
    [NonSerialized]
    [Serialized]
    public float velocity = 0f;

    /// <summary>
    /// Set to LEAVING when the train enters a station, so guests are let out once it stops;
    /// letGuestsOut sets it back to ENTERING.
    /// </summary>
    [NonSerialized]
    [Serialized]
    protected PassengerState passengerState = PassengerState.ENTERING;

    /// <summary>
    /// Fraction of the velocity lost per second, recomputed from the current load by
    /// calculateRollingResistanceCoefficient whenever the train leaves a station.
    /// </summary>
    [Serialized]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private float rollingResistanceCoefficient;

    [NonSerialized]
    public List<Car> cars = new List<Car>();
    
    /// <summary>
    /// Scales the quadratic air-drag term in tick together with the park's air resistance
    /// multiplier.
    /// </summary>
    private const float airResistanceLoss = 0.035f;

    /// <summary>
    /// Back end of the last car, copied from it by updateCarPositionInfo after each layout.
    /// </summary>
    [NonSerialized]
    public float currentBackTrackPosition;
    /// <summary>
    /// The frame positions extend the track positions by the outer car offsets and are the spans
    /// used by the collision checks.
    /// </summary>
    [NonSerialized]
    public float currentBackFramePosition;
    [NonSerialized]
    public float currentFramePosition;

    /// <summary>
    /// Either 1 or -1; turnAround flips it, and every target velocity is multiplied by it, so a
    /// train going backwards aims for a negative speed.
    /// </summary>
    [Serialized]
    [DontSerializeIfValue(1)]
    protected int drivingDirection = 1;
    
    /// <summary>
    /// Collision checks ignore trains on a different lane, and all distance conversions along the
    /// track use this lane.
    /// </summary>
    [NonSerialized]
    [Serialized]
    [DontSerializeIfValue(0)]
    public int lane = 0;

    /// <summary>
    /// Incremented each time a driving train enters a station; a race ends for this train when it
    /// reaches the ride's lap count.
    /// </summary>
    [NonSerialized]
    [Serialized]
    [DontSerializeIfValue(0)]
    public int lap = 0;

    /// <summary>
    /// Finishing order in a race (1 for the first train to finish), set in onFinishedRace; zero
    /// means not finished and is reset on leaving a station.
    /// </summary>
    [NonSerialized]
    [Serialized]
    [DontSerializeIfValue(0)]
    public int place = 0;

    /// <summary>
    /// Written in tick's speed-limit block; the stop sound plays only on the switch to BRAKED.
    /// </summary>
    [Serialized]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    protected BrakeState brakeState = BrakeState.ENTERING_BRAKE;

    [Serialized]
    [DontSerializeIfValue(false)]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private bool derailed = false;

    [Serialized]
    [DontSerializeIfValue(false)]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private bool derailedFromCollision = false;

    [Serialized]
    [DontSerializeIfValue(false)]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private bool derailedBySegmentRejection = false;

    /// <summary>
    /// Sign of the velocity at the moment of derailing; a later sign change makes updateDerailing
    /// detach every remaining car.
    /// </summary>
    [Serialized]
    [DontSerializeIfValue(0f)]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private float derailDirection = 0;

    /// <summary>
    /// Seconds since derailing; once past 10, updateDerailing detaches every remaining car.
    /// </summary>
    [Serialized]
    [DontSerializeIfValue(0f)]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private float derailTime = 0f;

    /// <summary>
    /// Non-null only between leaving the first station and returning to it; updateRideStats then
    /// computes the ratings and clears it.
    /// </summary>
    [Serialized]
    [DontSerializeIfValue(null)]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    public TrackedRideStats statsTracker;

    /// <summary>
    /// Segment indices under the front and the back before the last move, compared with the new
    /// ones to detect crossing into a new segment.
    /// </summary>
    [Serialized]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private int lastSegmentIndex = -1;

    [Serialized]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private int lastSegmentIndexBackside = -1;

    /// <summary>
    /// Segment whose speed limit the train last entered above the limit, or -1 while no limit is
    /// active; it lets brakeEnterVelocity be captured once per segment.
    /// </summary>
    [Serialized]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private int lastBrakeEnteredSegmentIndex = -1;

    /// <summary>
    /// Velocity at the start of the tick, used to start the run-loop sounds on the move from zero
    /// and stop them on the return to zero.
    /// </summary>
    [Serialized]
    [DontSerializeIfValue(0f)]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private float previousVelocity = 0f;

    /// <summary>
    /// Velocity vector of the previous tick, with gravity folded in during the next tick, from
    /// which the G-forces are derived; leaveStation zeroes it.
    /// </summary>
    [Serialized]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private Vector3 previousVelocityVector;

    /// <summary>
    /// Set by turnAround so the next tick also skips statistics, since a flipped velocity would
    /// register as a huge acceleration.
    /// </summary>
    [Serialized]
    [DontSerializeIfValue(false)]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private bool changedDrivingDirectionOnPreviousFrame;

    /// <summary>
    /// Per-train target speed, used only when the ride can change target velocity per segment;
    /// otherwise getTargetVelocity reads the ride's value.
    /// </summary>
    [Serialized]
    [DontSerializeIfValue(0f)]
    protected float targetVelocity;

    /// <summary>
    /// Velocity when the current speed-limited segment was entered; getBrakeSpeed eases from it
    /// down to the segment limit.
    /// </summary>
    [Serialized]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private float brakeEnterVelocity;

    /// <summary>
    /// False until the first tick after creation or resetAtPosition completes, so no statistics are
    /// recorded from a stale previous velocity vector.
    /// </summary>
    [Serialized]
    [DontSerializeIfValue(false)]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private bool warmedUp;

    /// <summary>
    /// Current loudness factor from 0 to 1 for the run-loop, air and lift sounds, animated by
    /// fadeVolumeTo.
    /// </summary>
    protected float volume = 1;

    /// <summary>
    /// Decides which end-car offsets mark the ends of the train in the frame-position, station-stop
    /// and collision code.
    /// </summary>
    public bool isReversed
    {
        get { return this.hasSpecial(SpecialFlags.REVERSED); }

        set { this.setSpecial(SpecialFlags.REVERSED, value); }
    }

    public delegate void OnReachedStationHandler(Station station);

    /// <summary>
    /// Raised from onReachedStation only when the station has a controller.
    /// </summary>
    public event OnReachedStationHandler OnReachedStation;

    public delegate void OnChangedStateHandler();

    /// <summary>
    /// Raised on every changeState call, including the replay of the restored state in Initialize.
    /// </summary>
    public event OnChangedStateHandler OnChangedState;
    
    public delegate void OnDerailedHandler();

    /// <summary>
    /// Raised once per derailment, from the first onDerail call that sets derailed.
    /// </summary>
    public event OnDerailedHandler OnDerailed;

    /// <summary>
    /// When true, a forward-moving train that hits the train ahead is placed directly behind that
    /// train's back frame position rather than overlapping it.
    /// </summary>
    protected bool setTrainToExactCollisionPosition = true;
    
    /// <summary>
    /// Counts the occupied seats across all cars on every read; nothing is cached.
    /// </summary>
    public int guestCount
    {
        get
        {
            int sum = 0;
            foreach (Car car in cars)
            {
                foreach (Seat seat in car.seats)
                {
                    if (seat.isOccupied)
                    {
                        sum++;
                    }
                }
            }

            return sum;
        }
    }

    /// <summary>
    /// Recomputed by every repositionCars call as true when any car mesh is visible; it gates most
    /// one-shot sounds and the screaming.
    /// </summary>
    protected bool isVisible = false;
    /// <summary>
    /// Set from the segment's underground length in setToPosition and from terrain height in tick;
    /// a change triggers a volume fade.
    /// </summary>
    protected bool isUnderground = false;
    /// <summary>
    /// The running fade is stopped before a new one starts, so two fades never fight over volume.
    /// </summary>
    private Coroutine fadeVolumeCoroutine;
    
    private ScreamController screamController = new ScreamController();

    /// <summary>
    /// Tracked so that the sounds restart only when the train moves onto or off a lift hill or an
    /// LSM launch segment.
    /// </summary>
    private bool isOnLift = false;
    private bool isOnLSMLaunch = false;

    /// <summary>
    /// These handles are null when nothing is playing; stopRunloopSounds nulls them, and every user
    /// checks for null first.
    /// </summary>
    protected MHandle runloopSound;
    protected MHandle airSound;
    protected MHandle liftSound;

    /// <summary>
    /// Position before the latest move; tick restores it when the train derails on an unconnected
    /// segment.
    /// </summary>
    public float previousTrackPosition { get; private set; }

    [Serialized]
    [DontSerializeIfValue(false)]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    public bool cantMove { get; protected set; } = false;

    /// <summary>
    /// True only while setPositionsOnLetGuestsInOrOut is repositioning cars and restraints.
    /// </summary>
    public bool isPositioningForLettingGuestsInOrOut { get; private set; }
    
    /// <summary>
    /// Computed at the start of each tick and cleared while waiting in a station or after
    /// turnAround, so those ticks add nothing to the statistics.
    /// </summary>
    [Serialized]
    [DontSerializeIfValue(false)]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private bool trackStatsForThisFrame;

    /// <summary>
    /// Teleports the train: the front and back start at the same point, every car is laid out again
    /// from there, the previous positions are made equal to the new ones, and the transforms and
    /// underground volume are updated.
    /// </summary>
    public void setToPosition(float position)
    {
        this.currentTrackPosition = position;
        this.currentBackTrackPosition = this.currentTrackPosition;

        //first set all 'back' positions of cars to match train's position
        for (int i = 0; i < cars.Count; i++)
        {
            cars[i].currentTrackPosition = 1e6f;
        }

        // Uses the span of one ride physics update (fixed step × ride tick interval) as the layout
        // delta, matching what tick would pass.
        repositionCars(Time.fixedDeltaTime * this.track.TrackedRide.physicsFixedUpdateTicksInterval);

        for (int i = 0; i < cars.Count; i++)
        {
            // Copying the fresh positions into previousTrackPosition keeps each car's previous and
            // current positions equal right after the teleport.
            cars[i].previousTrackPosition = cars[i].currentTrackPosition;
        }

        repositionCarsInWorld();

        // Positions outside the segment range skip the volume update rather than index past the
        // list.
        int t = (int)this.currentTrackPosition;
        if (t >= 0 && t < this.track.trackSegments.Count)
        {
            TrackSegment4 newSegment = this.track.trackSegments[t];
            this.isUnderground = (newSegment.undergroundLength > 0);
            // Starting underground means starting silent; tick later fades the volume when this
            // changes.
            this.volume = this.isUnderground ? 0 : 1;
        }
    }

    public override void Initialize()
    {
        // A train without a track or ride cannot compute any position, so it removes itself before
        // touching the track.
        if (this.track == null || this.track.TrackedRide == null)
        {
            Debug.LogWarning("Train (" + getDebugData() + ") doesn't belong to any track/tracked ride! Killing.");
            Kill();
            return;
        }

        // Parenting to the track with an identity local transform means the cars' placement fully
        // determines where the train appears.
        this.transform.parent = this.track.transform;

        this.transform.localPosition = Vector3.zero;
        this.transform.localRotation = Quaternion.identity;

        if (this.randomGenerator == null)
        {
            this.randomGenerator = RandomGenerator.Instance();
        }

        // Registers with the track before base.Initialize and before car creation, so track
        // lookups such as getTrainAhead can find this train.
        this.track.addTrain(this);

        base.Initialize();

        // New trains build their cars and get a starting position here; deserialized trains
        // receive their cars in the after-deserialization handler registered by deserialize.
        if (!isDeserialized)
        {
            this.instantiateCars(this.getTrainLength());
            this.track.setTrainToStartingPosition(this);

            if (track.TrackedRide.canChangeTargetVelocityPerSegment)
            {
                this.targetVelocity = track.TrackedRide.targetVelocity * drivingDirection;
            }
        }

        // A train with no cars would index cars[0] in tick and the sound code, so it is killed
        // here.
        if (this.cars.Count == 0)
        {
            Debug.LogWarning("Train (" + getDebugData() + ") has no cars! Killing.");
            Kill();
            return;
        }

        // A loaded train that was moving resumes its run-loop sounds at once instead of waiting
        // for a velocity change from zero.
        if (isDeserialized && this.velocity != 0f)
        {
            restartRunloopSounds();
        }
        
        // Guests only count toward screaming once the train is no longer loading; leaveStation
        // refreshes the count.
        if (state != State.WAITING_FOR_PASSENGERS && !isPreview)
        {
            this.screamController.people = guestCount;
        }

        // Replays the current state so that its sound and the OnChangedState listeners run for a
        // newly created or loaded train.
        changeState(state);

        if (cars.Count > 0)
        {
            screamController.transform = cars[0].transform;
        }
    }

    public void eventFixedStart()
    {
        // In a multiplayer load the serialized coefficient and positions are authoritative, so
        // only local and fresh trains recompute them and lay out their cars.
        if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
        {
            this.calculateRollingResistanceCoefficient();
            setToPosition(currentTrackPosition);
        }

        // Starts the previous position equal to the current one so the first move has a valid
        // origin.
        this.previousTrackPosition = currentTrackPosition;
    }

    public RandomState randomGenerator { get; private set; }

    public void setRandomGenerator(RandomState randomGenerator)
    {
        this.randomGenerator = randomGenerator;
    }
    
    /// <param name="colors">A color of 0 channel means channel is unused.</param>
    public void applyCustomColors(Color[] colors)
    {
        // A null array leaves colours unchanged; cars without a customColors component are
        // skipped.
        if (colors == null)
        {
            return;
        }

        for (int i = 0; i < this.cars.Count; i++)
        {
            Car car = this.cars[i];
            if (car.customColors != null)
            {
                car.customColors.setColors(colors);
            }
        }
    }

    private void addCar(Car car)
    {
        // Gives the car the same track and makes it a child of the train, so killing or moving the
        // train affects it, then notifies the car before appending it to the end of the list.
        car.track = this.track;
        car.transform.parent = this.transform;
        car.transform.localRotation = Quaternion.identity;
        car.onAddToTrain(this);
        this.cars.Add(car);
    }

    public void reverse()
    {
        // Flips the flag and the car order together, so cars[0] is always the car at
        // currentTrackPosition and the flag picks which car offsets face the ends.
        this.isReversed = !this.isReversed;

        this.cars.Reverse();

        repositionCarsInWorld();
    }

    protected override void onKill()
    {
        // Unregisters from the track first so other trains stop seeing it, then kills every car,
        // since they are separate objects.
        base.onKill();

        if (this.track != null)
        {
            this.track.removeTrain(this);
        }

        for (int i = 0; i < this.cars.Count; i++)
        {
            this.cars[i].Kill();
        }
    }

    public virtual void beforePhysicsUpdate(float deltaTime)
    {
    }

    public virtual void afterPhysicsUpdate(float deltaTime)
    {
    }

    public enum State
    {
        ENTERING_STATION,
        WAITING_FOR_PASSENGERS,
        LEAVING_STATION,
        DRIVING
    }

    /// <summary>
    /// One physics step: integrate velocity, run the station state machine, move and collide, lay
    /// out cars, then update underground state, sounds and statistics. Returns early on derailment
    /// or an out-of-range position.
    /// </summary>
    public virtual void tick(float deltaTime)
    {
        previousVelocity = velocity;

        // A turnaround on the previous tick suppresses statistics for this tick as well as for the
        // tick of the turnaround itself.
        trackStatsForThisFrame = !changedDrivingDirectionOnPreviousFrame;
        changedDrivingDirectionOnPreviousFrame = false;

        // A derailed train keeps its still-attached cars on the track; updateDerailing may detach
        // them all and kill the train, which ends the tick.
        if (derailed)
        {
            updateDerailing(deltaTime);
            if (cars.Count <= 0)
            {
                return;
            }
        }

        // Truncation gives the segment under the front and under the back; if either lies outside
        // the list, the train is derailed instead of indexing past it.
        int trackPosIndex = (int)this.currentTrackPosition;
        int trackBackPosIndex = (int)this.currentBackTrackPosition;
        if (trackPosIndex < 0 || trackPosIndex >= this.track.trackSegments.Count ||
            trackBackPosIndex < 0 || trackBackPosIndex >= this.track.trackSegments.Count)
        {
            onDerail(deltaTime);
            return;
        }
        TrackSegment4 currentTrackSegment = this.track.trackSegments[trackPosIndex];
        TrackSegment4 oppositeTrackSegment = this.track.trackSegments[trackBackPosIndex];

        // previousTrackSegment and backTrackSegment start as the segment under the end that leads
        // in the direction of travel: the front for zero or positive velocity, the back when
        // reversing.
        TrackSegment4 previousTrackSegment = currentTrackSegment;
        TrackSegment4 backTrackSegment = currentTrackSegment;

        if (velocity < 0)
        {
            previousTrackSegment = oppositeTrackSegment;
            backTrackSegment = oppositeTrackSegment;
        }
        // The segment under the front gets a callback every tick before any physics is applied.
        currentTrackSegment.onTrainTick(this, deltaTime);

        float acceleration = 0f;
        // A loading train skips all movement physics; a train marked cantMove also skips the
        // velocity update but still runs the station logic.
        if (this.state != State.WAITING_FOR_PASSENGERS)
        {
            if (!this.cantMove)
            {
                float totalForce = 0;
                float accFromCar = 0f;

                // A self-powered ride that is still below its target speed ignores car forces
                // entirely. Example: target 8, velocity 5, so isVelocityBelow is true,
                // checkPowerForce is false and totalForce stays 0.
                bool checkPowerForce = !track.TrackedRide.isSelfPowered || 
                                        !isVelocityBelow(velocity, getTargetVelocity());
                                        
                for (int i = 0; i < cars.Count; i++)
                {
                    Car car = cars[i];
                    
                    if(checkPowerForce)
                    {
                        totalForce += car.calculateForce(this);
                    }
                    
                    // The acceleration a car reports from its track piece is combined across cars
                    // with maxByAbs; any nonzero result replaces the force-based acceleration and
                    // the powered drive below.
                    accFromCar = maxByAbs(accFromCar, car.getTrackAcceleration());
                }
                
                if(accFromCar != 0f)
                {
                    acceleration = accFromCar;
                }
                else 
                {
                    acceleration = totalForce / this.cars.Count; //Physics equation for force: Force = mass * acceleration. This is acceleration.
                    
                    // The powered drive is added on top of the force term, pushing toward the
                    // target speed or braking back down to it.
                    if (shouldAddPoweredAcceleration())
                    {
                        acceleration += getPoweredAcceleration();
                    }
                }

                if (trackPosIndex >= this.track.trackSegments.Count)
                {
                    onDerail(deltaTime);
                    return;
                }

                // Acceleration first, then rolling loss, then air drag proportional to velocity
                // squared. Example: velocity 20, coefficient 0.0002, dt 0.02 loses 0.00008; drag
                // is 20*20*0.035/771.605 ≈ 0.0181 with multiplier 1, so 20*0.0181*0.02 ≈ 0.0073
                // more.
                this.velocity += acceleration * deltaTime;
                this.velocity -= this.velocity * this.rollingResistanceCoefficient * deltaTime;
                float airResistance = this.velocity * this.velocity * airResistanceLoss / 771.605f * gameController.park.settings.trackedRideAirResistanceMultiplicator;
                this.velocity -= this.velocity * airResistance * deltaTime;

                // A segment that overrides speed sets the velocity outright, discarding everything
                // computed above this tick.
                if (currentTrackSegment.overrideSpeed(this, trackPosIndex))
                {
                    float speed = currentTrackSegment.getOverrideSpeed(this, trackPosIndex);
                    this.velocity = speed;
                }

                //apply brakes
                this.applyBrakes(deltaTime);

                // The ride-wide limit clamps both directions symmetrically, so reversing trains
                // are limited too.
                if (currentTrackSegment.track.TrackedRide.isSpeedLimited)
                {
                    this.velocity =
                        Mathf.Clamp(this.velocity, -currentTrackSegment.track.TrackedRide.maximumVelocity,
                            currentTrackSegment.track.TrackedRide.maximumVelocity);
                }

                // An infinite segment limit means no limit; otherwise a train at or above the
                // limit is slowed along a brake curve.
                float trackSegmentMaxSpeed = currentTrackSegment.getMaxSpeed(this, trackPosIndex);
                if (!this.isVelocityBelow(this.velocity, trackSegmentMaxSpeed) &&
                    trackSegmentMaxSpeed < Single.PositiveInfinity)
                {
                    // The entry speed is captured only on the first tick in a new limited segment,
                    // so the brake curve has a fixed starting point.
                    if (trackPosIndex != this.lastBrakeEnteredSegmentIndex)
                    {
                        this.lastBrakeEnteredSegmentIndex = trackPosIndex;
                        this.brakeEnterVelocity = this.velocity;
                        this.brakeState = BrakeState.ENTERING_BRAKE;
                    }

                    // The fraction inside the segment is mapped to 0–1 progress through the brake
                    // zone. Example: brakedPositionT 0.5 and fraction 0.25 give 0.5; fractions
                    // past 0.5 clamp to 1.
                    float positionInTrackSegment = this.currentTrackPosition - trackPosIndex;
                    float brakedPositionT = currentTrackSegment.getBrakedPositionT(this);

                    this.velocity = currentTrackSegment.getBrakeSpeed(this.brakeEnterVelocity, trackSegmentMaxSpeed,
                        Mathf.InverseLerp(0f, brakedPositionT, positionInTrackSegment));

                    // For a segment limit near zero, the first tick of stopping plays the stop
                    // sound and marks BRAKED; later ticks hold the velocity at the limit value.
                    if (Mathf.Abs(this.velocity) < 0.1f && trackSegmentMaxSpeed < 0.1f)
                    {
                        if (this.brakeState != BrakeState.BRAKED)
                        {
                            if (!isPreview && isVisible)
                            {
                                this.track.TrackedRide.stopSound.playFlat(cars[0].transform, false);
                            }

                            this.brakeState = BrakeState.BRAKED;
                        }
                        else
                        {
                            this.velocity = trackSegmentMaxSpeed;
                        }
                    }
                }
                else
                {
                    // Leaving the limited zone clears the marker, so re-entering the same segment
                    // captures a new entry speed.
                    this.lastBrakeEnteredSegmentIndex = -1;
                }

                // A change of lift state restarts the sounds so the lift loop and the normal run
                // loop swap.
                bool isLift = currentTrackSegment.isLifthill;
                if(isLift != isOnLift)
                {
                    isOnLift = isLift;
                    if (!isPreview)
                    {
                        restartRunloopSounds();
                    }
                }

                bool isLaunch = currentTrackSegment.isLaunch;
                if (isLaunch != isOnLSMLaunch)
                {
                    isOnLSMLaunch = isLaunch;
                    // The launch sound plays only on entering a launch segment while accelerating
                    // and visible.
                    if (!isPreview && isVisible && isOnLSMLaunch && acceleration > 0f)
                    {
                        SoundAssetManager.Instance.rideLSMLaunch.playFlat(cars[0].transform, false);
                    }
                }
            }

            // A driving train whose leading end reaches a station starts entering it, counts a lap
            // and marks its guests to leave.
            if (this.state == State.DRIVING && previousTrackSegment is Station)
            {
                this.changeState(State.ENTERING_STATION);
                this.passengerState = PassengerState.LEAVING;

                this.lap += 1;
                if (track.TrackedRide.isRace && lap >= track.TrackedRide.laps)
                {
                    // A race train finishes on reaching the ride's lap count; onFinishedRace
                    // records its place.
                    Station station = currentTrackSegment as Station;
                    onFinishedRace(station);
                }

                if (!isPreview && isVisible)
                { 
                    playStationEnterSound();
                }
            }

            if (this.state == State.ENTERING_STATION || this.state == State.LEAVING_STATION)
            {
                // Once the leading end is outside a station, entering or leaving is over and the
                // train is driving again, which is also how a train passes through a station
                // without stopping.
                if (!(previousTrackSegment is Station))
                {
                    this.changeState(State.DRIVING);
                }
            }

            if (this.state == State.ENTERING_STATION)
            {
                // Station brakes stay off while laps remain in multi-lap mode (unless a race
                // already has a finisher) or while the ride is broken with a station brake
                // failure.
                if (track.TrackedRide.isInMultiLapMode() && lap < track.TrackedRide.laps && !(track.TrackedRide.isRace && track.TrackedRide.finishedRacers > 0)
                    || track.TrackedRide.isBroken(Attraction.BreakReason.STATION_BRAKE_FAILURE))
                {
                    //don't activiate brakes
                }
                else
                {
                    // The station segment supplies the target speed. Above it the train loses 2.5
                    // × dt of its velocity per tick and is clamped to the target, e.g. 10 at dt
                    // 0.02 becomes 9.5.
                    float targetVelocity = previousTrackSegment.getAcceleration(this);
                    bool shouldUseNormalBreaking = this.isVelocityBelow(this.velocity, targetVelocity);
                    if (!shouldUseNormalBreaking)
                    {
                        this.velocity -= this.velocity * deltaTime * 2.5f;
                        if (this.isVelocityBelow(this.velocity, targetVelocity))
                        {
                            this.velocity = targetVelocity;
                        }
                    }

                    if (currentTrackSegment is Station)
                    {
                        Station station = currentTrackSegment as Station;
                        // Stopping at a station needs an entrance or exit, except in preview.
                        if (station.stationController.hasEntranceOrExit() || isPreview)
                        {
                            // Ratings are finalized here only once the train is already at or
                            // below the station's target speed.
                            if (shouldUseNormalBreaking)
                            {
                                updateRideStats(station);
                            }

                            // The stop point lies 0.05 plus the ride's offset plus the leading
                            // car's offset short of the segment end.
                            float brakePositionOffset = 0.05f + this.track.TrackedRide.stationStopPositionOffset;
                            float carOffsetOnFront = isReversed ? cars[cars.Count - 1].offsetBack : cars[0].offsetFront;
                            brakePositionOffset += carOffsetOnFront;

                            float nextTrackPosition = brakePositionOffset;
                            if (velocity < 0)
                            {
                                // When reversing, the offset is measured from the other end of the
                                // segment. Example: offset 0.3 becomes -0.7.
                                nextTrackPosition = -(1f - nextTrackPosition);
                            }

                            float distToTravel = velocity * (1 / 3f) * deltaTime;

                            // Predicts the segment index after this tick's travel plus the stop
                            // offset, wrapped modulo the segment count, to see whether the stop
                            // point would be passed.
                            int newTrackPosIndex = (int)track.getTForDistance(currentTrackPosition,
                                distToTravel + nextTrackPosition, lane) % track.trackSegments.Count;

                            // The train stops when the prediction leaves the current segment going
                            // forward into a non-station or past an unconnected end, whenever it
                            // leaves while reversing, or when a blocked race train is already in
                            // the station.
                            if (newTrackPosIndex != trackPosIndex
                                && (velocity > 0 && (!(track.trackSegments[newTrackPosIndex] is Station) ||
                                                    !currentTrackSegment.isConnectedToNextSegment) ||
                                    velocity < 0)
                                || track.TrackedRide.isRace && cantMove)
                            {
                                this.onReachedStation(station);

                                if (!track.TrackedRide.isRace)
                                {
                                    // Outside races, the front is snapped to exactly
                                    // brakePositionOffset before the end of the current segment so
                                    // that every train stops at the same place.
                                    currentTrackPosition =
                                        track.getTForDistance(trackPosIndex + 1, -brakePositionOffset, lane);
                                }
                            }
                        }
                    }
                }
            }

            // Guests leave only from a train at rest, flagged LEAVING and fully inside one station
            // whose exit exists and whose restraints are open.
            if (isReadyForLettingGuestsInAndOut())
            {
                if(passengerState == PassengerState.LEAVING && velocity <= 0 && isFullyInStation())
                {
                    Station station = currentTrackSegment as Station;
                    if (station.stationController.getExit() != null && restraintsOpened())
                    {
                        // Cars and restraints are placed in their unloading pose and the seat
                        // transforms are read before guests are removed, so guests leave from the
                        // final seat positions.
                        this.setPositionsOnLetGuestsInOrOut();
                        this.readSeatPositions();

                        this.letGuestsOut(station.stationController);
                    }
                }
                
                // While restraints are moving, the train is held at zero velocity.
                if(restraintsOpeningOrClosing())
                {
                    velocity = 0f;
                }
            }
        }

        // A loading train never moves and adds nothing to the statistics, whatever the physics
        // above produced.
        if (state == State.WAITING_FOR_PASSENGERS)
        {
            this.velocity = 0;
            trackStatsForThisFrame = false;
        }

        // Tiny drift with almost no acceleration is snapped to rest, which lets the rest-dependent
        // station and sound logic trigger.
        if (Mathf.Abs(acceleration) < 0.001f && Mathf.Abs(velocity) < 0.01f)
        {
            this.velocity = 0;
        }

        // Velocity is divided by 3 to give track distance per second, and subclasses may adjust
        // the result.
        float distanceToTravel = getModifiedDistanceToTravel((velocity * (1 / 3f) * deltaTime));
        bool hasCollided = false;
        
        // A blocked train checks each tick whether the train ahead is still in front of it; the
        // flag clears once no train is found.
        if(this.cantMove)
        {
            Train collidingTrain;
            this.cantMove = !canMoveOnLane(out collidingTrain, this.lane);
        }
        
        bool travelsDistance = (distanceToTravel != 0);

        if (travelsDistance)
        {
            previousTrackPosition = currentTrackPosition;
            // Stores the old position before moving; collisions may move the train again and a
            // derail may restore the old position.
            currentTrackPosition = track.getTForDistance(currentTrackPosition, distanceToTravel, this.lane);

            // Collision handling needs another train on the track; a collision may derail this
            // train, which ends the tick.
            if (track.trains.Count > 1)
            {
                hasCollided = handleTrainCollisionsOnMoved(deltaTime);
                if (derailed)
                {
                    return;
                }
            }

            // The old segment indices are kept for the crossing checks and the stored fields.
            lastSegmentIndex = trackPosIndex;
            lastSegmentIndexBackside = trackBackPosIndex;

            trackPosIndex = (int)this.currentTrackPosition;
            
            bool rejectedBySegment;
            // Only forward moves that crossed into a new segment are checked; backTrackSegment is
            // the segment the front left.
            if (velocity > 0 && lastSegmentIndex != trackPosIndex && checkIsDerailed(backTrackSegment, out rejectedBySegment))
            {
                // An unconnected end puts the train back to its old position, while a segment
                // rejection keeps the advanced position and records the reason for
                // updateDerailing.
                if (!rejectedBySegment)
                {
                    currentTrackPosition = previousTrackPosition; //derail immediatly
                }
                onDerail(deltaTime, rejectedBySegment);
                return;
            }
        }

        //calc new world position of train
        repositionCars(deltaTime);

        if (travelsDistance)
        {
            if (derailed)
            {
                return;
            }
            
            // The back index is read again because repositionCars has just updated
            // currentBackTrackPosition.
            trackBackPosIndex = (int) currentBackTrackPosition;

            int backLastSegmentIndex = lastSegmentIndex;
            int backTrackPosIndex = trackPosIndex;

            // Segment crossings are judged at the leading end: the front when moving forward, the
            // back when reversing.
            if (velocity < 0)
            {
                backLastSegmentIndex = lastSegmentIndexBackside;
                backTrackPosIndex = trackBackPosIndex;
            }

            if (backLastSegmentIndex != backTrackPosIndex)
            {
                //sanity check
                if (backTrackPosIndex < 0 || backTrackPosIndex >= track.trackSegments.Count)
                {
                    onDerail(deltaTime);
                    return;
                }

                // Segments are looked up again at the new positions before
                // onReachedNewTrackSegment is told about the crossing.
                currentTrackSegment = track.trackSegments[trackPosIndex];
                oppositeTrackSegment = track.trackSegments[trackBackPosIndex];
                previousTrackSegment = track.trackSegments[backTrackPosIndex];

                onReachedNewTrackSegment(backTrackSegment, previousTrackSegment);
            }

            // The train counts as underground only when the front of the first car is below the
            // terrain and, with several cars, the front of the last car is too.
            bool underground = gameController.park.getHeightAt(cars[0].currentFrontWorldPosition) >
                               cars[0].currentFrontWorldPosition.y;
            if (cars.Count > 1)
            {
                underground = underground && (gameController.park.getHeightAt(
                                                  cars[cars.Count - 1].currentFrontWorldPosition) >
                                              cars[cars.Count - 1].currentFrontWorldPosition.y);
            }

            if (underground != isUnderground)
            {
                isUnderground = underground;
                onUndergroundChanged();
                if (fadeVolumeCoroutine != null)
                {
                    StopCoroutine(fadeVolumeCoroutine);
                }
                // Fades to silence only when underground and the park is not in underground mode;
                // otherwise it fades back to full volume.
                fadeVolumeCoroutine = StartCoroutine(fadeVolumeTo(isUnderground && !gameController.park.isInUndergroundMode() ? 0 : 1));
            }
        }

        if (!isPreview)
        {
            // Sounds start on the tick the train leaves rest and stop on the tick it returns to
            // rest; the pitch input is updated every tick.
            if (previousVelocity == 0f && velocity != 0f)
            {
                this.restartRunloopSounds();
            }
            else if (velocity == 0f && previousVelocity != 0f)
            {
                this.stopRunloopSounds();
            }
            
            this.updateRunloopSounds();
        }

        // Statistics need a tracker, a warmed-up previous vector, no derail and a tick not
        // suppressed by a turnaround or loading.
        bool trackStats = trackStatsForThisFrame && statsTracker != null && warmedUp && !derailed;
        bool isScreaming = isVisible && track.TrackedRide.guestsCanScream;

        // The G-force calculation is shared by screaming and statistics, so it runs when either
        // one is needed.
        if ((statsTracker != null || isScreaming) && !derailed)
        {
            Vector3 tangentPoint = track.getTangentPoint(currentTrackPosition);
            Vector3 normalPoint = track.getNormalPoint(currentTrackPosition);

            float delta = deltaTime;

            // World velocity is the track tangent times velocity divided by the same factor 3 that
            // converts velocity to distance.
            Vector3 projectedVelocity = tangentPoint * this.velocity;
            float gravity = 9.81f;

            projectedVelocity /= 3f;
            previousVelocityVector.y -= gravity * delta; //local gravity direction component - emulate local space
            // The gravity folded into the previous vector adds g upward here, so steady motion on
            // an upright, level piece gives vertG = 1, because the inversion test below treats an
            // upward normal as upside down.
            Vector3 accelerationVector = (projectedVelocity - previousVelocityVector) / delta;

            // Vertical, lateral and longitudinal components are taken against the negated normal,
            // the normal × tangent axis and the tangent, each divided by g.
            float vertG = Vector3.Dot(accelerationVector, -normalPoint) / gravity;
            float latG = Vector3.Dot(accelerationVector, Vector3.Cross(normalPoint, tangentPoint)) / gravity;
            float longG = Vector3.Dot(accelerationVector, tangentPoint) / gravity;
            if (hasCollided)
            {
                //when colliding with another train, we ignore origin train's longitudal g's,
                //because those are caused by the collision, and not the origin train.
                longG = 0f;
            }

            float absVelocity = Mathf.Abs(velocity);
            // Airtime means vertical and longitudinal G both within (-1, 0.5) at more than 20/3.6
            // ≈ 5.6 velocity units.
            bool isZeroG = vertG < 0.5f && vertG > -1f && longG < 0.5f && longG > -1f && absVelocity > 20 / 3.6f;

            this.previousVelocityVector = projectedVelocity;

            if (isScreaming)
            {
                // Screaming happens above 80/3.6 ≈ 22.2, in airtime, or above 25/3.6 off lift
                // hills with strong lateral G, a steep drop above 45/3.6, or the normal tilted
                // away from pointing down.
                screamController.shouldBeScreaming = (absVelocity > 80 / 3.6f || isZeroG)
                                                     || (absVelocity > 25 / 3.6f && !currentTrackSegment.isLifthill &&
                                                         (Mathf.Abs(latG) > 1.5f || (Vector3.Dot(tangentPoint, Vector3.down) > 0.5f && absVelocity > 45 / 3.6f)
                                                         || Vector3.Dot(normalPoint, Vector3.down) < 0.15f));

                screamController.update(deltaTime);
            }

            //update stats
            if (trackStats)
            {
                // The time before this tick is kept so the first airtime tick can add nothing.
                float previousTime = statsTracker.time;
                statsTracker.time = statsTracker.time + deltaTime;

                // Station pieces and collisions do not count toward longitudinal extremes.
                if((currentTrackSegment is Station) || hasCollided)
                {
                    longG = 0f; //when colliding, it's not process of train itself, but another's force.
                }

                // An inversion is counted once on becoming upside down, not for every inverted
                // tick.
                bool isInverting = normalPoint.y > 0f;
                if (isInverting && !statsTracker.isInverted)
                {
                    statsTracker.inversions++;
                }

                statsTracker.isInverted = isInverting;

                // Dropping means the tangent points downward in the direction of travel, with a
                // 0.01 dead zone around level.
                bool isDropping;
                if(velocity >= 0)
                {
                    isDropping = tangentPoint.y < -0.01f;
                }
                else 
                {
                    isDropping = tangentPoint.y > 0.01f;
                }

                if (isDropping && !statsTracker.isDropping)
                {
                    statsTracker.currentDropStartT = currentTrackPosition;
                    statsTracker.currentDropStartHeight = cars[0].currentFrontWorldPosition.y;
                }

                // When a drop ends, its height is scaled by 3. Example: a start at y 30 and an end
                // at y 10 record 60.
                if (!isDropping && statsTracker.isDropping)
                {
                    float dropHeight =
                        (statsTracker.currentDropStartHeight - cars[0].currentFrontWorldPosition.y) * 3f;

                    if (dropHeight > statsTracker.biggestDrop)
                    {
                        statsTracker.biggestDrop = dropHeight;
                        statsTracker.biggestDropStartT = statsTracker.currentDropStartT;
                    }

                    statsTracker.totalDropHeight += dropHeight;
                    statsTracker.drops++;
                }

                statsTracker.isDropping = isDropping;

                bool isInHeadChopper = currentTrackSegment.isHeadChopper;
                if (isInHeadChopper && !statsTracker.isInHeadChopper)
                {
                    statsTracker.headChoppers++;
                }

                statsTracker.isInHeadChopper = isInHeadChopper;

                // The first zero-G tick adds no time because its start equals the current time;
                // later ticks each add the tick's delta.
                if (isZeroG)
                {
                    float airtimeStartTime = previousTime;
                    bool wasZeroG = statsTracker.isZeroG;
                    if (!wasZeroG)
                    {
                        airtimeStartTime = statsTracker.time;
                    }

                    statsTracker.isZeroG = true;
                    float addition = (statsTracker.time - airtimeStartTime);
                    statsTracker.airTime += addition;
                    statsTracker.currentSegmentAirtime += addition;
                    track.TrackedRide.statsForUI.airTime = Mathf.Max(track.TrackedRide.statsForUI.airTime,
                        statsTracker.airTime);
                }
                else
                {
                    statsTracker.isZeroG = false;
                }

                if (vertG < statsTracker.minVertG)
                {
                    statsTracker.minVertG = vertG;
                    track.TrackedRide.statsForUI.minVertG = Mathf.Min(track.TrackedRide.statsForUI.minVertG,
                        statsTracker.minVertG);
                }

                if (vertG > statsTracker.maxVertG)
                {
                    statsTracker.maxVertG = vertG;
                    track.TrackedRide.statsForUI.maxVertG = Mathf.Max(track.TrackedRide.statsForUI.maxVertG,
                        statsTracker.maxVertG);
                }

                // Keeps the signed vertical G with the largest magnitude seen in this segment.
                if (Mathf.Abs(vertG) > Mathf.Abs(statsTracker.currentSegmentMaxG))
                {
                    statsTracker.currentSegmentMaxG = vertG;
                }

                if (Mathf.Abs(this.velocity) > statsTracker.currentSegmentMaxVelocity)
                {
                    statsTracker.currentSegmentMaxVelocity = Mathf.Abs(this.velocity);
                }

                // On a new segment the per-segment maxima and that segment's data points are
                // reset; while in the same segment, its airtime is stored on the segment.
                if (trackPosIndex != statsTracker.currentTrackSegmentIndex)
                {
                    statsTracker.currentSegmentMaxG = 0f;
                    statsTracker.currentSegmentAirtime = 0f;
                    statsTracker.currentSegmentMaxVelocity = 0f;

                    currentTrackSegment.statsDataPoints.Clear();
                }
                else
                {
                    currentTrackSegment.airtime = statsTracker.currentSegmentAirtime;

                    if (statsTracker.currentSegmentAirtime > statsTracker.maxSegmentAirtime)
                    {
                        statsTracker.maxSegmentAirtime = statsTracker.currentSegmentAirtime;
                        track.TrackedRide.statsForUI.maxSegmentAirtime = Mathf.Max(
                            track.TrackedRide.statsForUI.maxSegmentAirtime, statsTracker.maxSegmentAirtime);
                    }
                }

                // A direction change counts when lateral G above 0.1 has a different sign from the
                // last recorded change; that value then becomes the reference.
                if (Mathf.Abs(latG) > 0.1f && Mathf.Sign(latG) != Mathf.Sign(statsTracker.previousDirectionLatG))
                {
                    statsTracker.previousDirectionLatG = latG;
                    statsTracker.directionChanges++;
                    statsTracker.previousDirectionChangeTime = statsTracker.time;
                }

                // Uses the segment's underground length rather than the terrain test above, and
                // counts every switch in either direction.
                bool isSegmentUnderground = (currentTrackSegment.undergroundLength != 0);
                if (isSegmentUnderground != statsTracker.isUnderground)
                {
                    statsTracker.undergroundOvergroundChanges++;
                }

                statsTracker.isUnderground = isSegmentUnderground;

                // Any tick with lateral G above 0.1 counts as nauseating time.
                if (Mathf.Abs(latG) > 0.1f)
                {
                    statsTracker.isInNauseatingDirectionChange = true;
                    statsTracker.latGTime += delta;
                }
                else
                {
                    statsTracker.isInNauseatingDirectionChange = false;
                }

                // Lateral G values above 0.01 go into the running sum and count for an average.
                if (Mathf.Abs(latG) > 0.01f)
                {
                    statsTracker.latGMeasurementsSum += Mathf.Abs(latG);
                    statsTracker.latGMeasurementsCount++;
                }

                if (latG < statsTracker.minLatG)
                {
                    statsTracker.minLatG = latG;
                    track.TrackedRide.statsForUI.minLatG = Mathf.Min(track.TrackedRide.statsForUI.minLatG,
                        statsTracker.minLatG);
                }

                if (latG > statsTracker.maxLatG)
                {
                    statsTracker.maxLatG = latG;
                    track.TrackedRide.statsForUI.maxLatG = Mathf.Max(track.TrackedRide.statsForUI.maxLatG,
                        statsTracker.maxLatG);
                }

                if (longG < statsTracker.minLongG)
                {
                    statsTracker.minLongG = longG;
                    track.TrackedRide.statsForUI.minLongG = Mathf.Min(track.TrackedRide.statsForUI.minLongG,
                        statsTracker.minLongG);
                }

                if (longG > statsTracker.maxLongG)
                {
                    statsTracker.maxLongG = longG;
                    track.TrackedRide.statsForUI.maxLongG = Mathf.Max(track.TrackedRide.statsForUI.maxLongG,
                        statsTracker.maxLongG);
                }

                if (Mathf.Abs(this.velocity) > statsTracker.maxVelocity)
                {
                    statsTracker.maxVelocity = Mathf.Abs(this.velocity);
                    statsTracker.maxVelocityT = currentTrackPosition;
                    track.TrackedRide.statsForUI.maxVelocity = Mathf.Max(track.TrackedRide.statsForUI.maxVelocity,
                        statsTracker.maxVelocity);
                }

                // Summed world speed and a sample count, from which an average speed can be
                // derived.
                statsTracker.velocitySum += projectedVelocity.magnitude;
                statsTracker.measurementsCount++;

                statsTracker.currentTrackSegmentIndex = trackPosIndex;

                TrackedRide.DataPoint dataPoint = default(TrackedRide.DataPoint);
                dataPoint.time = statsTracker.time;
                dataPoint.t = currentTrackPosition;
                dataPoint.velocity = velocity;
                dataPoint.vertG = vertG;
                dataPoint.latG = latG;
                dataPoint.longG = longG;
                dataPoint.sumAirtime = statsTracker.airTime;
                dataPoint.hasAirtime = statsTracker.isZeroG;
                dataPoint.isNauseating = statsTracker.isInNauseatingDirectionChange;
                dataPoint.trackSegment = currentTrackSegment;
                
                // Ride-wide data points are recorded at most once per 1/3 second, while the
                // segment receives every tick's point.
                if (statsTracker.time - statsTracker.lastRecordedStatsDataPointTime > 1f / 3f)
                {
                    statsTracker.lastRecordedStatsDataPointTime = statsTracker.time;
                    track.TrackedRide.statsDataPoints.Add(dataPoint);
                }
                
                currentTrackSegment.statsDataPoints.Add(dataPoint);
            }
        }

        // Set at the end of any tick that runs to completion, so statistics start on the following
        // tick.
        warmedUp = true;
    }

    /// <summary>
    /// Handles the train ahead in this lane after a move: it snaps position, may derail both
    /// trains, plays an impact sound, blocks trains and shares velocity. Returns true when a
    /// collision happened.
    /// </summary>
    protected virtual bool handleTrainCollisionsOnMoved(float deltaTime)
    {
        Train collidingTrain = null;
        collidingTrain = getCollidingTrainFrontCheckOnly(lane);
        
        if (collidingTrain == null)
        {
            return false;
        }

        // Only a forward-moving train is snapped, to sit its leading car offset behind the other
        // train's back frame position.
        if (velocity > 0 && setTrainToExactCollisionPosition)
        {
            float offset = isReversed ? cars[cars.Count - 1].offsetBack : cars[0].offsetFront;
            currentTrackPosition = track.getTForDistance(collidingTrain.currentBackFramePosition, -offset, lane);
        }

        float differenceOfVelocities = Mathf.Abs(velocity - collidingTrain.velocity);

        // A difference above 30/3.6 ≈ 8.3 velocity units derails both trains when the ride allows
        // crashes.
        if (track.TrackedRide.canCrashFromCollisions && differenceOfVelocities > 30 / 3.6f)
        {
            this.derailedFromCollision = true;
            collidingTrain.derailedFromCollision = true;

            this.onDerail(deltaTime);
            collidingTrain.onDerail(deltaTime);
        }

        // Impact sound by severity: hard on derail, medium above 15/3.6 ≈ 4.2, light above 5/3.6 ≈
        // 1.4, none otherwise.
        if (derailed)
        {
            if (cars.Count > 0)
            {
                SoundAssetManager.Instance.rideImpactHard.playFlat(cars[0].transform, false);
            }
        }
        else if (differenceOfVelocities > 15 / 3.6f)
        {
            SoundAssetManager.Instance.rideImpactMed.playFlat(cars[0].transform, false);
        }
        else if (differenceOfVelocities > 5 / 3.6f)
        {
            SoundAssetManager.Instance.rideImpactLight.playFlat(cars[0].transform, false);
        }

        // When this train is at rest and the other is moving backward into it while this one is
        // parked or blocked, the other stops and this one stays blocked.
        if (this.velocity == 0f && collidingTrain.velocity < 0) //colliding train is approaching too fast.
        {
            if (this.state != State.DRIVING || this.cantMove)
            {
                collidingTrain.velocity = 0f;
                this.cantMove = true;
            }
        }

        // Running into a stopped train that is parked in a station state or blocked stops this
        // train and marks it blocked.
        if (collidingTrain.velocity == 0)
        {
            if (collidingTrain.state != State.DRIVING || collidingTrain.cantMove)
            {
                this.onCollisionWithCantMoveTrain(collidingTrain);
            }
        }

        // Velocities are exchanged after the checks above, so a train stopped by them is not sped
        // up again.
        handleCollisionVelocityTransfer(collidingTrain);

        return true;
    }

    protected virtual bool canMoveOnLane(out Train collidingTrain, int lane = 0)
    {
        // Uses the front-only test, so a blocked train is released as soon as its front is no
        // longer inside another train's span.
        collidingTrain = this.getCollidingTrainFrontCheckOnly(lane);
        return collidingTrain == null;
    }

    protected virtual void onCollisionWithCantMoveTrain(Train collidingTrain)
    {
        this.velocity = 0f;
        this.cantMove = true;
    }

    private float getFillAmountPercentage()
    {
        // Average fill fraction across cars, used by needsToWaitForMoreGuests.
        float sum = 0f;
        for (int i = 0; i < cars.Count; i++)
        {
            sum += cars[i].getFillAmountPercentage();
        }

        return sum / cars.Count;
    }

    public virtual void repositionCars(float deltaTime)
    {
        this.isVisible = false;
        Car previousCar = null;
        
        // Each car is placed starting where the previous car's back ended, so the cars form a
        // chain from the train's front position.
        float currentCarTrackPosition = this.currentTrackPosition;
        for (int i = 0; i < cars.Count; i++)
        {
            Car car = this.cars[i];
            
            car.reposition(deltaTime, currentCarTrackPosition, lane, previousCar);
            
            currentCarTrackPosition = car.currentBackTrackPosition;
            previousCar = car;
            
            // The train is visible when any car mesh is visible.
            this.isVisible |= car.meshRenderer.isVisible;
        }

        updateCarPositionInfo();
    }

    public void updateCarPositionInfo()
    {
        // The back position comes from the last car; the frame positions push both ends outward by
        // the end cars' offsets along the lane, using the other offsets when reversed.
        if(cars.Count > 0)
        {
            Car lastCar = this.cars[this.cars.Count - 1];
            this.currentBackTrackPosition = lastCar.currentBackTrackPosition;

            if(isReversed)
            {
                this.currentBackFramePosition = this.track.getTForDistance(currentBackTrackPosition, -lastCar.offsetFront, lane);
                this.currentFramePosition = this.track.getTForDistance(currentTrackPosition, cars[0].offsetBack, lane);
            }
            else
            {
                this.currentBackFramePosition = this.track.getTForDistance(currentBackTrackPosition, -lastCar.offsetBack, lane);
                this.currentFramePosition = this.track.getTForDistance(currentTrackPosition, cars[0].offsetFront, lane);
            }
        }
    }

    public void repositionCarsInWorld()
    {
        // Updates only the car transforms from their current track positions; track positions do
        // not change.
        for (int i = 0; i < this.cars.Count; i++)
        {
            this.cars[i].repositionInWorld();
        }
    }

    public void resetVelocity()
    {
        // Cars implementing IResetCar also reset their own state.
        this.velocity = 0f;
        for (int i = 0; i < cars.Count; i++)
        {
            if (cars[i] is IResetCar)
            {
                ((IResetCar)cars[i]).reset();
            }
        }
    }

    /**
     * To be overridden -> calls car method -> call should be deterministic.
     * true if all cars are at station position
     */
    public virtual bool isReadyForLettingGuestsInAndOut()
    {
        // Requires rest in a loading or entering state, every car ready and both ends inside the
        // same station.
        if ((this.state != State.WAITING_FOR_PASSENGERS && this.state != State.ENTERING_STATION) || this.velocity != 0)
        {
            return false;
        }

        for (int i = 0; i < this.cars.Count; i++)
        {
            if (!this.cars[i].isReadyForLettingGuestsInAndOut())
            {
                return false;
            }
        }

        return isFullyInStation();
    }

    private bool isFullyInStation()
    {
        // A loading train counts as in the station without a position check.
        if(this.state == State.WAITING_FOR_PASSENGERS)
        {
            return true;
        }

        int currentTrackPositionIndex = (int)this.currentTrackPosition;
        TrackSegment4 trackSegment;
        // Out-of-range indices count as outside the station.
        if (currentTrackPositionIndex < 0 || currentTrackPositionIndex >= this.track.trackSegments.Count)
        {
            return false;
        }

        trackSegment = this.track.trackSegments[currentTrackPositionIndex];

        int currentTrackPositionBackIndex = (int)this.currentBackTrackPosition;
        TrackSegment4 trackSegmentBack;
        if (currentTrackPositionBackIndex < 0 || currentTrackPositionBackIndex >= this.track.trackSegments.Count)
        {
            return false;
        }

        trackSegmentBack = this.track.trackSegments[currentTrackPositionBackIndex];

        if (!(trackSegment is Station) || !(trackSegmentBack is Station))
        {
            return false;
        }

        // Both ends must be on station segments that belong to the same station controller, so a
        // train straddling two stations does not qualify.
        return (((Station)trackSegment).stationController == ((Station)trackSegmentBack).stationController);
    }

    public virtual bool letGuestsOut(StationController stationController)
    {
        // In races, every guest in the train's hierarchy gets a thought by finishing place, and
        // the winners also receive a medal item.
        if (track.TrackedRide.isRace)
        {
            if (place == 1)
            {
                var guests = GetComponentsInChildren<Guest>();
                foreach (Guest t in guests)
                {
                    t.think(new Thought(I18N.GetString("First place!"),
                        Thought.Emotion.HAPPY));
                    Item medalPrefab =
                        AssetManager.Instance.instantiatePrefab<Item>(Prefabs.KartMedal);
                    medalPrefab.Initialize();
                    t.addToInventory(medalPrefab, true);
                }
            }
            else if (place == track.trains.Count - 1)
            {
                var guests = GetComponentsInChildren<Guest>();
                foreach (Guest t in guests)
                {
                    t.think(new Thought(I18N.GetString("Aww, last place..."),
                        Thought.Emotion.SAD));
                }
            }
        }

        // Passengers are removed and the exit gate opened only when the station has an exit; the
        // passenger state resets regardless.
        if (stationController.getExit() != null)
        {
            for (int i = 0; i < cars.Count; i++)
            {
                cars[i].removePassengers(stationController);
            }

            stationController.getExit().attractionGate.openWhileGuestsAreLeaving(stationController);
        }

        passengerState = PassengerState.ENTERING;
        return true;
    }

    public virtual void setPositionsOnLetGuestsInOrOut()
    {
        // The flag is true only while the cars are repositioned and their restraints placed for
        // loading.
        this.isPositioningForLettingGuestsInOrOut = true;
        repositionCarsInWorld();
        foreach (Car car in this.cars)
        {
            car.setRestraintPositionsOnLetGuestsInOrOut();
        }
        this.isPositioningForLettingGuestsInOrOut = false;
    }

    public void readSeatPositions()
    {
        foreach (Car car in this.cars)
        {
            foreach (Seat seat in car.seats)
            {
                // Called right after the unloading pose is set, so each seat's cached transform
                // reflects the final pose.
                seat.cachedTransform.syncRead(false);
            }
        }
    }

    public virtual bool needsToWaitForMoreGuests()
    {
        // The train waits while its average fill is below the ride's configured fraction.
        return this.getFillAmountPercentage() < this.track.TrackedRide.getFillAmountWaitPercentage();
    }

    public void setRestraintsClosed()
    {
        foreach (Car car in this.cars)
        {
            car.setRestraintsClosed();
        }
    }

    public virtual bool restraintsClosed()
    {
        // All cars are checked without stopping early; the result is true only when every car
        // reports closed restraints.
        bool allRestraintsClosed = true;
        for (int i = 0; i < this.cars.Count; i++)
        {
            if (!this.cars[i].restraintsClosed())
            {
                allRestraintsClosed = false;
            }
        }

        return allRestraintsClosed;
    }

    public virtual bool restraintsOpened()
    {
        // True only when every car reports open restraints; a train with no cars counts as open.
        bool allRestraintsOpened = true;
        for (int i = 0; i < this.cars.Count; i++)
        {
            if (!this.cars[i].restraintsOpened())
            {
                allRestraintsOpened = false;
            }
        }

        return allRestraintsOpened;
    }

    public virtual bool restraintsOpeningOrClosing()
    {
        // Stops at the first car whose restraints are moving.
        for (int i = 0; i < this.cars.Count; i++)
        {
            if (this.cars[i].restraintsOpeningOrClosing())
            {
                return true;
            }
        }

        return false;
    }

    public enum PassengerState
    {
        LEAVING,
        ENTERING
    }

    protected virtual void changeState(State newState)
    {
        // The sound runs before the listeners, and both see the new state.
        this.state = newState;
        this.setRunningSound();

        if (OnChangedState != null)
        {
            OnChangedState();
        }
    }

    protected virtual void onReachedNewTrackSegment(TrackSegment4 oldSegment, TrackSegment4 newSegment)
    {
        // A marked segment sets a new target speed, signed by the driving direction. Example: 12
        // while driving backward gives -12.
        if (track.TrackedRide.canChangeTargetVelocityPerSegment && newSegment.isChangeTrainTargetVelocity)
        {
            targetVelocity = newSegment.specialValueTrainTargetVelocity * drivingDirection;
        }
    }

    protected virtual void onUndergroundChanged()
    {
    }


    protected virtual void handleCollisionVelocityTransfer(Train collidingTrain)
    {
        //transfer velocity from this train to the following train. otherwise we would be faster than the train
        //before us.
        //keep in mind that first train in this method, is NOT the first train in the same lane.
        if (!this.cantMove)
        {
            // The follower takes the average and the leader takes the follower's result, unless
            // blocked. Example: 10 and 4 both become 7.
            this.velocity = (this.velocity + collidingTrain.velocity) / 2;
        }

        if (!collidingTrain.cantMove)
        {
            collidingTrain.velocity = this.velocity;
        }
    }

    private IEnumerator fadeVolumeTo(float targetVolume)
    {
        // Interpolates from the current volume to the target over 0.5 seconds of frame time, since
        // t grows by 2 per second, and applies it to every live sound and the screams.
        float startVolume = volume;
        float t = 0f;
        while (t < 1)
        {
            t = Mathf.Clamp01(t + Time.deltaTime * 2f);
            volume = Mathfx.Hermite(startVolume, targetVolume, t);
            if (runloopSound != null)
            {
                runloopSound.SetVolume(volume);
            }

            if (airSound != null)
            {
                airSound.SetVolume(volume * track.TrackedRide.airSoundVolume);
            }

            if (liftSound != null)
            {
                liftSound.SetVolume(volume);
            }

            screamController.setVolume(volume);
            
            yield return null;
        }
    }


    protected virtual void setRunningSound()
    {
        // Preview trains are silent; only loading and leaving a station play a state sound.
        if(isPreview)
        {
            return;
        }

        switch(this.state)
        {
            case Train.State.WAITING_FOR_PASSENGERS:
                this.track.TrackedRide.stopSound.playFlat(this.cars[0].transform, false);
                break;

            case Train.State.LEAVING_STATION:
                this.track.TrackedRide.startSound.playFlat(this.cars[0].transform, false);
                break;
        }
    }

    protected virtual float getModifiedDistanceToTravel(float distanceToTravel)
    {
        // Hook for subclasses; the base train travels exactly the physical distance.
        return distanceToTravel;
    }

    private Train getCollidingTrainFrontCheckOnly(int lane = 0)
    {
        // In races every train on the track is tested, since trains can overtake; otherwise only
        // the train ahead by number is tested.
        if (track.TrackedRide.isRace)
        {
            for (int i = 0; i < track.trains.Count; i++)
            {
                if (collidesWithFrontCheckOnly(track.trains[i], lane))
                {
                    return track.trains[i];
                }
            }
        }
        else
        {
            Train t = track.getTrainAhead(this.trainNumber);
            if (collidesWithFrontCheckOnly(t, lane))
            {
                return t;
            }
        }

        return null;
    }

    public virtual bool collidesWithFrontCheckOnly(Train otherTrain, int lane, float safetyDistance = 0)
    {
        // A train never collides with itself, with another lane or when it has no cars.
        if (otherTrain == this || otherTrain.lane != lane || cars.Count <= 0)
        {
            return false;
        }

        // Only this train's front is tested against the other's span, widened by 0.0001 on both
        // sides.
        float posRef = this.currentFramePosition;
        float posOtherFront = otherTrain.currentFramePosition + 0.0001f;
        float posOtherEnd = otherTrain.currentBackFramePosition - 0.0001f;

        if (safetyDistance > 0)
        {
            posOtherFront = track.getTForDistance(posOtherFront, safetyDistance, lane);
            posOtherEnd = track.getTForDistance(posOtherEnd, -safetyDistance, lane);
        }

        // interval crosses the 0 point
        if (posOtherFront < posOtherEnd)
        {
            // A wrapped span is tested in two shifted copies. Example: 10 segments, other front
            // 0.5, other back 9.2 and a front at 9.5 lies between 9.2 and 10.5, so it collides.
            float backFront = posOtherFront + track.trackSegments.Count;
            float backEnd = posOtherEnd - track.trackSegments.Count;
            return (posRef <= backFront && posRef >= posOtherEnd) || (posRef >= backEnd && posRef <= posOtherFront);
        }
        else
        {
            return (posRef <= posOtherFront && posRef >= posOtherEnd);
        }
    }

    protected Train getCollidingTrain(int lane = 0, float safetyDistance = 0)
    {
        // Same selection as getCollidingTrainFrontCheckOnly, but uses the full two-ended test with
        // a safety distance.
        if (track.TrackedRide.isRace)
        {
            for (int i = 0; i < track.trains.Count; i++)
            {
                if (collidesWith(track.trains[i], lane, safetyDistance))
                {
                    return track.trains[i];
                }
            }
        }
        else
        {
            Train t = track.getTrainAhead(this.trainNumber);

            if (collidesWith(t, lane, safetyDistance))
            {
                return t;
            }
        }

        return null;
    }

    /// <summary>
    /// Evaluates wether the train collides with another train with the given safety distance.
    /// </summary>
    /// <param name="otherTrain"></param>
    /// <param name="lane"></param>
    /// <param name="safetyDistance">Positive values mean it extends collider.</param>
    /// <returns></returns>
    protected virtual bool collidesWith(Train otherTrain, int lane, float safetyDistance = 0f)
    {
        // Either end of this train inside the other's padded span counts as a collision; when that
        // span wraps past 0, the bounds are shifted by the segment count.
        if (otherTrain == this || otherTrain.lane != lane || cars.Count <= 0)
        {
            return false;
        }

        float posOtherFront = otherTrain.currentFramePosition;
        float posOtherEnd = otherTrain.currentBackFramePosition;

        if (safetyDistance > 0)
        {
            posOtherFront = track.getTForDistance(posOtherFront, safetyDistance, lane);
            posOtherEnd = track.getTForDistance(posOtherEnd, -safetyDistance, lane);
        }

        float frontTrainFront = posOtherFront + 0.0001f;
        float frontTrainEnd = posOtherEnd - 0.0001f;

        float posFront = this.currentFramePosition;
        float posEnd = this.currentBackFramePosition;

        // interval crosses the 0 point
        if (frontTrainFront < frontTrainEnd)
        {
            frontTrainFront += track.trackSegments.Count;
            frontTrainEnd -= track.trackSegments.Count;
        }

        if ((posFront <= frontTrainFront && posFront >= posOtherEnd)
            || (posEnd <= frontTrainFront && posEnd >= posOtherEnd)
            || (posFront <= posOtherFront && posFront >= frontTrainEnd)
            || (posEnd <= posOtherFront && posEnd >= frontTrainEnd))
        {
            return true;
        }

        return false;
    }

    protected virtual void onFinishedRace(Station station)
    {
        // The finishing counter gives the place; only the first finisher finalizes ratings.
        track.TrackedRide.finishedRacers++;
        place = track.TrackedRide.finishedRacers;

        if (place == 1)
        {
            this.updateRideStats(station);
        }
    }

    protected virtual void onReachedStation(Station station)
    {
        // Ratings are checked before the controller lookup, so reaching a station without a
        // controller still finalizes them.
        this.updateRideStats(station);
        TrackedRideStationController stationController = station.stationController;

        if (stationController != null)
        {
            this.changeState(State.WAITING_FOR_PASSENGERS);
            stationController.onTrainEnteredStation(this);

            if (this.OnReachedStation != null)
            {
                this.OnReachedStation(station);
            }
        }
        else
        {
            // only for legacy trains still using a 'Train' component which instead should be using a 'FlatTrain' component
            this.leaveStation(null);
        }
    }

    private void updateRideStats(Station station)
    {
        // Ratings are computed only at the first station in the ride's list, and the tracker is
        // dropped so each run is rated once.
        if (statsTracker != null && track.TrackedRide.getStationControllers().IndexOf(station.stationController) == 0) //first station
        {
            statsTracker.calculateRatings(track.TrackedRide);
            statsTracker = null;
        }
    }

    public bool checkIsDerailed(TrackSegment4 currentTrackSegment, out bool rejectedBySegment)
    {
        // Moving forward, derails at an unconnected end or when the next segment, wrapping to 0
        // after the last, refuses the train; moving backward, checks the previous segment,
        // wrapping to the last.
        rejectedBySegment = false;

        if (this.velocity > 0)
        {
            if (!currentTrackSegment.isConnectedToNextSegment)
            {
                return true;
            }
            else
            {
                // Wrap example: with 10 segments, index 9 gives (9+1) % 10 = 0.
                int nextTrackSegmentIndex = this.track.trackSegments.IndexOf(currentTrackSegment) + 1;
                nextTrackSegmentIndex = nextTrackSegmentIndex % this.track.trackSegments.Count;

                TrackSegment4 nextTrackSegment = this.track.trackSegments[nextTrackSegmentIndex];
                if (!nextTrackSegment.canAcceptTrain(this))
                {
                    rejectedBySegment = true;
                    return true;
                }
            }
        }
        else
        {
            if (!currentTrackSegment.isConnectedToPreviousSegment)
            {
                return true;
            }
            else
            {
                int previousTrackSegmentIndex = this.track.trackSegments.IndexOf(currentTrackSegment) - 1;
                if (previousTrackSegmentIndex < 0)
                {
                    previousTrackSegmentIndex = this.track.trackSegments.Count - 1;
                }

                TrackSegment4 previousTrackSegment = this.track.trackSegments[previousTrackSegmentIndex];
                if (!previousTrackSegment.canAcceptTrain(this))
                {
                    rejectedBySegment = true;
                    return true;
                }
            }
        }

        return false;
    }

    public virtual void onDerail(float deltaTime, bool rejectedBySegment = false)
    {
        // Shuttle rides turn around at track ends instead of crashing.
        if (track.TrackedRide.canRunInShuttleMode)
        {
            this.turnAround();
            return;
        }

        // Only the first call acts: marks the derail and its direction, makes the cars kinematic
        // rigidbodies, kills the passengers, notifies, breaks and closes an open ride, and begins
        // updateDerailing.
        if (!this.derailed)
        {
            this.derailedBySegmentRejection |= rejectedBySegment;
            this.derailed = true;
            this.derailDirection = Mathf.Sign(velocity);
            
            //dont serialize if not in multiplayer mode (because on load the train will be restored to it's intact state.)
            if(!CommandController.Instance.isInMultiplayerMode())
            {
                this.dontSerialize = true;
            }

            this.stopRunloopSounds();

            // Read before the passengers die, since guestCount counts occupied seats.
            int numPersonsOnTrain = this.guestCount;

            foreach (Car car in this.cars)
            {
                // Kinematic bodies keep the cars on the track until updateDerailing releases them.
                if (car.GetComponent<Rigidbody>() == null)
                {
                    Rigidbody rb = car.gameObject.AddComponent<Rigidbody>();
                    rb.isKinematic = true;
                }

                if(!CommandController.Instance.isInMultiplayerMode())
                {
                    car.dontSerialize = true;
                }

                foreach (Seat seat in car.seats)
                {
                    if (seat.occupiedByPerson != null)
                    {
                        seat.occupiedByPerson.die(DeathReason.COASTER_CRASHED, true);
                    }
                }
            }

            if (numPersonsOnTrain > 0)
            {
                NotificationBar.Instance.addNotification(
                    new Notification(
                        I18N.GetPluralString("1 person died in a crash on {1}!",
                            "{0} people died in a crash on {1}!", numPersonsOnTrain,
                            numPersonsOnTrain, track.TrackedRide.getCustomizedColorizedName()),
                        Notification.Type.PERSON_DEATH, cars[0].currentFrontWorldPosition));
            }
            else if (track.TrackedRide.state == Attraction.State.OPENED &&
                     track.TrackedRide.getCondition() != Attraction.Condition.CRASHED)
            {
                NotificationBar.Instance.addNotification(
                    new Notification(
                        I18N.GetString("{0} crashed!", track.TrackedRide.getCustomizedColorizedName()),
                        Notification.Type.PERSON_DEATH, cars[0].currentFrontWorldPosition));
            }

            if (track.TrackedRide.state == Attraction.State.OPENED)
            {
                // The camera is centered only while no mouse button is held.
                if (!Input.GetMouseButton(0) && !Input.GetMouseButton(1) && !Input.GetMouseButton(2))
                {
                    //Center on first car
                    gameController.cameraController.centerOnIfOutsideScreenBounds(cars[0].currentFrontWorldPosition);
                }

                //>> BEGIN OF NETWORKED FUNCTION CALLS
                track.TrackedRide.setBroken(Attraction.BreakReason.CRASHED);
                //>> END OF NETWORKED FUNCTION CALLS

                track.TrackedRide.setState(Attraction.State.CLOSED);
            }

            if (OnDerailed != null)
            {
                OnDerailed();
            }

            if (!isPreview)
            {
                updateDerailing(deltaTime);
            }
        }
    }

    private void turnAround()
    {
        // Statistics are suppressed this tick and, through the flag, on the next tick as well.
        trackStatsForThisFrame = false;
        changedDrivingDirectionOnPreviousFrame = true;

        this.velocity *= -1;
        this.drivingDirection *= -1;
    }

    private void calculateRollingResistanceCoefficient()
    {
        // Per car, 55 + 65 × fill × (weight ÷ occupied seats), with ratio 1 for empty cars; the
        // coefficient is 1 ÷ the sum. Example: weight 300, 2 occupied, fill 0.5 gives 55 + 4875 =
        // 4930, so ≈ 0.000203.
        float sum = 0;
        for (int i = 0; i < cars.Count; i++)
        {
            float weightRatio = 1f;
            int seatsOccupied = cars[i].getOccupiedSeatsCount();
            if (seatsOccupied > 0)
            {
                weightRatio = cars[i].getWeight() / seatsOccupied;
            }
            sum += 55 + 65 * cars[i].getFillAmountPercentage() * weightRatio;
        }

        rollingResistanceCoefficient = 1f / sum;

        // Rain lowers the coefficient by 10% on coasters, before the park multiplier is applied.
        if(track.TrackedRide is Coaster && GameController.Instance.park.weatherController.IsRaining)
        {
            rollingResistanceCoefficient -= rollingResistanceCoefficient * 0.1f;
        }
        
        rollingResistanceCoefficient *= gameController.park.settings.trackedRideRollingResistanceMultiplicator;
    }

    public virtual void leaveStation(StationController stationController)
    {
        // Clears race progress and reloads load-dependent values for the new run.
        lap = 0;
        place = 0;

        this.calculateRollingResistanceCoefficient();

        this.screamController.people = guestCount;

        // A zero previous vector makes the G calculation start from rest.
        this.previousVelocityVector = Vector3.zero;

        this.changeState(State.LEAVING_STATION);
        
        if (!isPreview && isVisible)
        {
            track.TrackedRide.brakeReleaseSound.playFlat(this.cars[0].transform, false);
        }

        // Only train 0 or race trains leaving the first station start statistics; only train 0
        // starts a ride-wide tracking run.
        if (this.trainNumber == 0 || track.TrackedRide.isRace)
        {
            if (track.TrackedRide.getStationControllers().IndexOf(stationController) == 0)
            {
                statsTracker = new TrackedRideStats();
                statsTracker.startTracking(track.TrackedRide);
                if (trainNumber == 0)
                {
                    track.TrackedRide.startNewTrackingRun();
                }
            }
        }
        
        if (track.TrackedRide.canChangeTargetVelocityPerSegment)
        {
            targetVelocity = track.TrackedRide.targetVelocity * drivingDirection;
        }
    }

    private void updateDerailing(float deltaTime)
    {
        Car previouscar = null;

        this.derailTime += deltaTime;

        // Walks from the last car forward; cars already derailed are skipped.
        for (int i = cars.Count - 1; i >= 0; i--)
        {
            Car car = this.cars[i];
            if (car.derailed)
            {

            }
            else
            {
                int currentTrackSegmentIndex = (int)car.currentTrackPosition;
                TrackSegment4 newTrackSegment = null;

                if (currentTrackSegmentIndex < track.trackSegments.Count)
                {
                    newTrackSegment = track.trackSegments[currentTrackSegmentIndex];
                }

                // Predicts the car's position after this tick at the full train velocity to see
                // whether it would leave an unconnected segment.
                float nextTrackPosition = car.currentTrackPosition + this.velocity * 1f * deltaTime;

                // A car is released on collision, rejection, after 10 seconds, on a direction
                // change, off the track, or when crossing an unconnected segment's boundary.
                if (derailedFromCollision || derailedBySegmentRejection || derailTime > 10f ||
                    Mathf.Sign(this.velocity) != this.derailDirection || newTrackSegment == null
                    || ((!newTrackSegment.isConnectedToNextSegment || !newTrackSegment.isConnectedToPreviousSegment) &&
                        ((int)nextTrackPosition) != currentTrackSegmentIndex))
                {
                    Rigidbody rigidbody = car.GetComponent<Rigidbody>();

                    if (rigidbody == null)
                    {
                        rigidbody = car.gameObject.AddComponent<Rigidbody>();
                    }

                    rigidbody.isKinematic = false;

                    // The release velocity follows the segment's end tangent with the same 1/3
                    // scale used for movement.
                    if (newTrackSegment != null)
                        rigidbody.velocity = newTrackSegment.getTangentPoint(1f) * this.velocity * 1 / 3f;

                    if (previouscar != null)
                    {
                        // The spring joint ties the released car to the car processed just before
                        // it, the one behind, holding them at their current distance.
                        var joint = car.gameObject.AddComponent<SpringJoint>();
                        joint.connectedBody = previouscar.GetComponent<Rigidbody>();
                        joint.anchor = -car.lengthAxis * Vector3.forward;
                        joint.autoConfigureConnectedAnchor = false;
                        joint.connectedAnchor = Vector3.zero;
                        joint.maxDistance = Vector3.Distance(
                            car.transform.TransformPoint(joint.anchor),
                            previouscar.transform.position);
                        joint.enableCollision = true;
                        joint.spring = 80f;
                    }

                    car.onDerail();
                    this.cars.RemoveAt(i);
                }

                // previouscar is updated for every car still on the track, released this tick or
                // not.
                previouscar = car;
            }
        }

        // The remaining train follows its first car; once every car is gone, the train is killed.
        if (cars.Count > 0)
        {
            currentTrackPosition = cars[0].currentTrackPosition;
        }
        else
        {
            this.Kill();
        }
    }

    protected virtual void instantiateCars(int trainLength)
    {
        //if already instantiated, kill previous cars.
        for (int i = 0; i < this.cars.Count; i++)
        {
            // Rebuilding kills existing cars first, so setTrainLength can grow or shrink the
            // train.
            this.cars[i].Kill();
        }

        this.cars.Clear();

        CoasterCarInstantiator instantiator = track.TrackedRide.getVehicleInstantiator();

        for (int i = 0; i < trainLength; i++)
        {
            // The instantiator receives the index and length so it can pick front, middle or end
            // vehicles.
            Car car = instantiator.instantiateVehicle(i, trainLength) as Car;

            this.addCar(car);

            car.isPreview = this.isPreview;
            car.dontSerialize = this.dontSerialize;
            car.Initialize();
        }
    }

    protected virtual int getTrainLength()
    {
        // Hook for subclasses; the base train uses the ride's configured length.
        return this.track.TrackedRide.trainLength;
    }

    public void setTrainLength(int length)
    {
        // Rebuilds the cars only when the requested length differs from the current count.
        if (length != cars.Count)
        {
            instantiateCars(length);
        }
    }

    protected virtual float getTargetVelocity()
    {

        // The ride's value is used unless per-segment targets are enabled; the result is signed by
        // the driving direction. Example: target 10 backward gives -10.
        float targetVel = track.TrackedRide.targetVelocity;
        if (track.TrackedRide.canChangeTargetVelocityPerSegment)
        {
            targetVel = this.targetVelocity;
        }

        return targetVel * drivingDirection;
    }

    protected virtual bool shouldAddPoweredAcceleration()
    {
        return track.TrackedRide.isPowered;
    }

    protected virtual float getPoweredAcceleration()
    {
        // Accelerates toward the target; otherwise decelerates proportionally or by the fixed
        // rate. Example: velocity 12, percentage 0.5 gives -6.
        float targetVelocity = getTargetVelocity();
        if (isVelocityBelow(velocity, targetVelocity))
        {
            return track.TrackedRide.accelerationVelocity * this.drivingDirection;
        }
        else if (track.TrackedRide.decelerateBasedOnVelocityPercentage)
        {
            return -velocity * track.TrackedRide.decelerationPercentageOfVelocity;
        }

        return -track.TrackedRide.accelerationVelocity * this.drivingDirection;
    }

    public bool isVelocityBelow(float targetVelocity)
    {
        // Compares the train's own velocity.
        return isVelocityBelow(velocity, targetVelocity);
    }

    /**
     * is going to a certain direction, the `velocity` is not a magnitude!
     * `targetVelocity` can be negative as well.
     */
    public bool isVelocityBelow(float velocity, float targetVelocity)
    {
        // A zero target is never counted as exceeded, and negative targets compare the other way.
        // Example: target -5, velocity -3 gives true; velocity -6 gives false.
        if (targetVelocity == 0)
        {
            return false;
        }

        return targetVelocity < 0 ? velocity > targetVelocity : velocity < targetVelocity;
    }

    public bool hasFreeSeat()
    {
        // True as soon as any car has a free seat.
        for (int i = 0; i < cars.Count; i++)
        {
            if (cars[i].hasFreeSeat())
            {
                return true;
            }
        }

        return false;
    }

    public Seat getFreeSeat()
    {
        // Returns the first free seat from the front of the car list, or null when every seat is
        // taken.
        for (int i = 0; i < cars.Count; i++)
        {
            Seat seat = cars[i].getFreeSeat();
            if (seat != null)
            {
                return seat;
            }
        }

        return null;
    }

    protected virtual void applyBrakes(float deltaTime)
    {
    }

    public enum BrakeState
    {
        ENTERING_BRAKE,
        BRAKED
    }

    public void resetAtPosition(float position)
    {
        // Clears the derail and warm-up flags and lets each car reset before teleporting.
        this.derailed = false;
        this.warmedUp = false;

        for (int i = 0; i < cars.Count; i++)
        {
            cars[i].onBeforeResetTrain();
        }

        setToPosition(position);
    }

    #region drivingdirection

    public int getDrivingDirection()
    {
        return this.drivingDirection;
    }

    public bool isFrontCarInDrivingDirection(int carNumber)
    {
        // The front car is the last one in the list when the train is reversed.
        return carNumber == (isReversed ? (this.cars.Count - 1) : 0);
    }

    #endregion

    private enum SpecialFlags
    {
        REVERSED
    }

    /**
     * bitmask
     * 0 = false
     * 1 = true
     */
    private bool hasSpecial(SpecialFlags specialFlag)
    {
        // With REVERSED at 0, the mask is 1 << 0 = 1.
        return (specials & (1 << (int)specialFlag)) > 0;
    }

    private void setSpecial(SpecialFlags specialFlag, bool value)
    {
        // Setting ORs the bit in; clearing ANDs with its complement, leaving other bits unchanged.
        if (value)
        {
            specials |= (1 << (int)specialFlag);
        }
        else
        {
            specials &= ~(1 << (int)specialFlag);
        }
    }

    protected virtual bool shouldBePlayingRunloopSounds()
    {
        // Hook for subclasses to silence the run-loop sounds.
        return true;
    }
    
    protected void restartRunloopSounds()
    {
        // Stopping first prevents two loops from playing at once.
        stopRunloopSounds();
        startRunloopSounds();
    }

    protected virtual void startRunloopSounds()
    {
        if(!shouldBePlayingRunloopSounds())
        {
            return;
        }

        // On a lift only the lift loop plays; otherwise the run loop plays, plus the air loop when
        // the ride's air volume is above zero.
        if(isOnLift)
        {
            liftSound = track.TrackedRide.liftSound.playFlat(cars[0].transform, true);
            if (liftSound != null)
            {
                liftSound.SetVolume(this.volume);
            }
        }
        else
        {
            runloopSound = track.TrackedRide.runloopSound.playFlat(cars[0].transform, true);
            if (runloopSound != null)
            {
                runloopSound.SetVolume(this.volume);
            }

            if (track.TrackedRide.airSoundVolume > 0)
            {
                airSound = SoundAssetManager.Instance.trackedRideAir.playFlat(
                    cars[0].transform, true);
                airSound.SetVolume(this.volume * track.TrackedRide.airSoundVolume);
            }
        }
    }

    protected virtual void updateRunloopSounds()
    {
        // Speed is normalized to 140/3.6 ≈ 38.9. Example: 70/3.6 gives an input of 0.5.
        float refVelocity = 140f / 3.6f;
        float inputVelocity = Mathf.Abs(this.velocity) / refVelocity;

        if (runloopSound != null)
        {
            runloopSound.SetInputParameter(inputVelocity);
        }

        if (airSound != null)
        {
            airSound.SetInputParameter(inputVelocity);
        }
    }

    protected void stopRunloopSounds()
    {
        // Each handle is nulled after stopping so that fades and updates skip it.
        if (liftSound != null)
        {
            liftSound.Stop();
            liftSound = null;
        }

        if (runloopSound != null)
        {
            runloopSound.Stop();
            runloopSound = null;
        }

        if (airSound != null)
        {
            airSound.Stop();
            airSound = null;
        }
    }

    protected virtual void playStationEnterSound()
    {
        track.TrackedRide.stationEnterSound.playFlat(cars[0].transform, false);
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);

        // Cars are stored as an array of their ids rather than as nested data.
        values.Add("cars", cars.Select(car => car.getId()).ToArray());
    }
    

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);
        // The cars are resolved after all objects are loaded, since car references may not exist
        // yet; ids that do not resolve are skipped.
        Deserializer.Instance.addAfterDeserializationHandler(delegate {
            foreach (string carId in (List<object>)values["cars"])
            {
                Car car = Deserializer.Instance.resolveReference<Car>(carId);
                if (car != null)
                {
                    addCar(car);
                }
            }

            // Multiplayer keeps the saved positions and only refreshes the end and frame
            // positions.
            if (context.isContext(SerializationContext.Context.Multiplayer))
            {
                updateCarPositionInfo();
            }
            else
            {
                //when deserializing these trains should be repositioned.
                try
                {
                    if (this.track.trackSegments.Count > 0)
                    {
                        // Wraps a stale position back onto the track. Example: 12.3 with 10
                        // segments gives 2.3.
                        currentTrackPosition = currentTrackPosition % this.track.trackSegments.Count;
                    }

                    // Lays out the cars with a fixed delta of 0.02; any exception is logged rather
                    // than failing the load.
                    repositionCars(0.02f);
                }
                catch (Exception e)
                {
                    Debug.LogError("Problem repositioning train after deserialization (" + getDebugData() + "): " + e.ToString());
                }
            }
        });
    }
}
