/*
 * Moves one boat of a boat ride through a cycle of states (entering the station, waiting for
 * passengers, leaving, driving at random over the ride's navmesh, and returning). eventFixedUpdate
 * advances that cycle on a simulated position and rotation. eventUpdate interpolates the transform
 * between the last two fixed steps, and eventLateUpdate floats and tilts the hull on the waves.
 * Paths come from a DotRecast query against the ride's navmesh and are stored as corner lists that
 * stateDrive follows one corner at a time. When the drive time runs out, boats negotiate through
 * the ride's boat list so that one returns at a time. The station controller is then told when the
 * boat enters, reaches the front of the station and unloads. Boats that come within their
 * collision radii push each other apart and wobble.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Vector3 = UnityEngine.Vector3;
using DotRecast.Core.Numerics;
using DotRecast.Detour;
using Quaternion = UnityEngine.Quaternion;
using Unity.Mathematics;

public class Boat : Vehicle, IUpdateEvent, IFixedUpdateEvent, ILateUpdateEvent
{
    public CaldavoEvent runLoopSound;
    public string drivingSeatName;
    /// <summary>
    /// Owning ride; Initialize registers the boat with it and onKill removes it again.
    /// </summary>
    [NonSerialized, Serialized] public BoatRide boatRide;

    /// <summary>
    /// Occupants of the driving seats, filled by onDrivingSeatOccupiedChanged and cleared when the
    /// boat reaches the front of the station; entries may be null and are checked before use.
    /// </summary>
    protected List<Person> drivingPeople = new List<Person>();

    public PooledLinkedListNode<IUpdateEvent> updateListNode { get; set; }
    public PooledLinkedListNode<ILateUpdateEvent> lateUpdateListNode { get; set; }
    public PooledLinkedListNode<IFixedUpdateEvent> fixedUpdateListNode { get; set; }
    
    /// Used for building the navmesh, i.e. distance to terrain/deco/paths...
    [Tooltip("Used for building the navmesh, i.e. distance to terrain/deco/paths...")]
    public float obstacleCollisionRadius = 0.5f;

    public float height = 1.0f;
    /// Used for collisions with other boats
    [Tooltip("Used for collisions with other boats")]
    public float boatCollisionRadius = 0.5f;
    public float bounciness = 1.0f;
    public float angularSpeed = 10.0f;
    public float width = 0.2f;

    [Velocity]
    public float speed = 1.388889f; // max. speed in meters/second
    [Velocity]
    public float acceleration = 0.2777778f;
    /// <summary>
    /// Speed factor used when only one driving seat is occupied; getMaxDrivingSpeedPercentage rises
    /// from it to 1.0 as more driving seats fill.
    /// </summary>
    private float minDrivingSpeedPercentageIfNotFull = 0.75f;

    protected static readonly int animationParamDrivingSpeed = Animator.StringToHash("DrivingSpeed");
    protected static readonly int animationDriving = Animator.StringToHash("Driving");
    protected Renderer meshRenderer { get; private set; }

    public enum State
    {
        ENTERING_STATION,
        WAITING_FOR_PASSENGERS,
        LEAVING_STATION,
        DRIVING,
        RETURNING_TO_STATION
    };

    /// <summary>
    /// New boats start as DRIVING, but onFinishedLoading sends non-deserialized boats straight into
    /// ENTERING_STATION.
    /// </summary>
    [NonSerialized, Serialized] protected State state = State.DRIVING;

    [Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    protected Vector3 currentVelocity { get; private set; }
    [Serialized]
    public Vector3 currentPosition
    {
        get => _currentPosition;
        set => _currentPosition = value;
    }

    [Serialized]
    public Quaternion currentRotation
    {
        get => _currentRotation;
        set => _currentRotation = value;
    }
    public Vector3 currentForward => currentRotation * Vector3.forward;

    private float waterHeight;
    protected Animator animator;
    /// <summary>
    /// Number of seats named drivingSeatName, counted once in Awake; it is the upper bound of the
    /// occupancy interpolation.
    /// </summary>
    private int drivingSeatCount;

    /// <summary>
    /// Seconds of ride left, set when leaving the station and decremented while driving; once
    /// negative, pickNewRandomDestination starts trying to return.
    /// </summary>
    [Serialized] private float remainingTime;
    [NonSerialized] public int boatNumber;

    [Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer), DontInstantiateNewWhenDeserializing]
    private List<Vector3> pathCorners = new List<Vector3>();

    /// <summary>
    /// Set once the boat is within 0.05 of its stop position in the station; gates unloading in
    /// isReadyForLettingGuestsInAndOut.
    /// </summary>
    [Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private bool stoppedInStation;
    private Vector3 _currentPosition;
    private Quaternion _currentRotation;

    [Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private Vector3 lastStuckCheckPosition;
    [Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private float stuckCheckCountDown;
    [Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private float nextUpdateDestinationCooldown;
    [Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private bool canMove;
    [Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private float currentMaxSpeed;
    [Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private float currentAcceleration;
    [Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private Vector3 currentDestination;

    // The position and rotation of the boat in the previous fixed frame.
    // Used for interpolating between the previous and current position/rotation.
    private Vector3 previousPosition;
    private Quaternion previousRotation;
    /// <summary>
    /// Time of the last fixed step, from which eventUpdate derives how far between previousPosition
    /// and currentPosition to draw.
    /// </summary>
    private float lastPositionRotationChange;

    protected override void Awake()
    {
        base.Awake();
        animator = GetComponent<Animator>();
        meshRenderer = GetComponent<MeshRenderer>();

        // Subscribes to every driving seat so occupants are tracked for speed and animation.
        foreach (var seat in seats.getSeats(drivingSeatName))
        {
            drivingSeatCount++;
            seat.OnOccupiedChanged += onDrivingSeatOccupiedChanged;
        }
    }

    protected override void Reset()
    {
        base.Reset();
        // Set reasonable defaults
        var navMeshAgent = GetComponent<NavMeshAgent>();
        canMove = false;
        navMeshAgent.autoTraverseOffMeshLink = false;
        navMeshAgent.autoRepath = true;
    }

    public override void Initialize()
    {
        if (!isPreview)
        {
            path = new List<DtStraightPath>(10);
            boatRide.addBoat(this);
        }

        if (!isDeserialized)
        {
            // Fresh boats take their simulated pose from the placed transform; deserialized ones
            // already hold it from deserialize.
            currentPosition = previousPosition = transform.position;
            currentRotation = previousRotation = transform.rotation;
        }

        base.Initialize();

        if (isDeserialized)
        {
            // Water height is read here as well as in onFinishedLoading so a loaded boat floats
            // correctly before loading finishes.
            LandPatch terrain = GameController.Instance.park.getTerrain(transform.position);
            waterHeight = terrain.WaterHeight;
        }
    }

    public void onFinishedLoading()
    {
        if (isPreview)
        {
            return;
        }

        // Multiplayer saves carry currentMaxSpeed and currentAcceleration, so they are only
        // recomputed from occupancy for new boats or single-player loads.
        if (!isDeserialized ||
            !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
        {
            setMaxDrivingSpeed();
        }

        LandPatch patch = GameController.Instance.park.getTerrain(currentPosition);
        waterHeight = patch.WaterHeight;

        // A boat off water is moved to the station entry and the water height is sampled again
        // there.
        if (!patch.hasWater())
        {
            Debug.LogWarning(
                $"Boat #{boatNumber} of {boatRide} isn't placed on water; teleporting to end of station.",
                gameObject);
            currentPosition = boatRide.enterPosition;
            patch = GameController.Instance.park.getTerrain(currentPosition);
            waterHeight = patch.WaterHeight;
        }

        if (!isDeserialized)
        {
            // Newly placed boats begin by entering the station rather than driving.
            onReachedStation();
        }
        else
        {
            // Restores the sitting pose for loaded drivers, since animators are not part of the
            // saved state.
            foreach (var person in drivingPeople)
            {
                if (person != null)
                {
                    person.cullOffscreenAnimation = false;
                    person.animator.enabled = true;
                    person.animator.Play(Person.animationSit, -1, 0);
                }
            }

            if (!deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
            {
                // Outside multiplayer the path and corner fields are not saved, so
                // prepareStartDriving resets them and a boat that was driving needs a fresh
                // destination.
                if (state == State.DRIVING || state == State.RETURNING_TO_STATION)
                {
                    prepareStartDriving();
                }

                if (state == State.DRIVING)
                {
                    pickNewRandomDestination();
                }
            }
            else
            {
                // Multiplayer loads keep their serialized path and movement state; only the
                // animation has to be restarted.
                if (state == State.DRIVING || state == State.RETURNING_TO_STATION)
                {
                    updateAnimationStateToDriving();
                }
            }
        }
    }

    public void eventFixedUpdate()
    {
        if (isPreview || !boatRide.isUsable)
        {
            return;
        }
        
        // Previous pose is captured before the state step so eventUpdate can interpolate from it
        // toward the new pose.
        previousPosition = currentPosition;
        previousRotation = currentRotation;
        lastPositionRotationChange = Time.time;
        
        if (state == State.DRIVING || state == State.RETURNING_TO_STATION)
        {
            stateDrive();
        }
        else if (state == State.LEAVING_STATION)
        {
            stateLeavingStation();
        }
        else
        {
            stateMoveInStation();
        }
    }
    
    public void eventUpdate()
    {
        if (isPreview)
        {
            return;
        }

        // Fraction of a fixed step elapsed since the last simulation step, clamped to 0..1; for
        // example 0.01 s after a 0.02 s step draws the boat halfway between the two poses.
        float lerpFactor = Mathf.Clamp01((Time.time - lastPositionRotationChange) / Time.fixedDeltaTime);
        transform.SetPositionAndRotation(
            Vector3.Lerp(previousPosition, currentPosition, lerpFactor),
            Quaternion.Lerp(previousRotation, currentRotation, lerpFactor));
    }
    
    public void eventLateUpdate()
    {
        // Floating and tilting are cosmetic and skipped for boats no renderer currently shows.
        if (!meshRenderer.isVisible)
        {
            return;
        }

        Vector3 pos = transform.position;
        // Tiny offset above the wave height keeps the hull from sitting exactly on the water
        // surface.
        pos.y = waterHeight + Utility.getWaveOffset(pos) + 0.0001f;
        transform.position = pos;

        // Target wobble decays by 0.5 per second and the applied wobble follows it at up to 4 per
        // second, so a bump fades in quickly and out slowly.
        targetExtraWobbleStrength = Mathf.Max(0.0f, targetExtraWobbleStrength - Time.deltaTime / 2.0f);
        extraWobbleStrength =
            Mathf.MoveTowards(extraWobbleStrength, targetExtraWobbleStrength, Time.deltaTime * 4.0f);
        // Samples the wave height under three hull corners; extra wobble amplifies their wave
        // offsets so bumps rock the boat harder.
        Vector3 frontLeft = transform.TransformPoint(Vector3.forward * offsetFront - Vector3.right * (width / 2.0f));
        frontLeft.y = waterHeight + Utility.getWaveOffset(frontLeft) * (1.0f + extraWobbleStrength);
        Vector3 frontRight = transform.TransformPoint(Vector3.forward * offsetFront + Vector3.right * (width / 2.0f));
        frontRight.y = waterHeight + Utility.getWaveOffset(frontRight) * (1.0f + extraWobbleStrength);
        Vector3 backLeft = transform.TransformPoint(-Vector3.forward * offsetBack - Vector3.right * (width / 2.0f));
        backLeft.y = waterHeight + Utility.getWaveOffset(backLeft) * (1.0f + extraWobbleStrength);
        // Cross product of the left-to-right edge and the front-to-back edge gives the hull
        // normal, which LookRotation uses as up with the hull's back-to-front line as forward.
        Vector3 up = Vector3.Cross(frontRight - frontLeft, backLeft - frontLeft);
        transform.rotation = Quaternion.LookRotation(frontLeft - backLeft, up);
    }

    private float getMaxDrivingSpeedPercentage()
    {
        // Occupancy interpolation: with 2 driving seats, 1 occupant maps to 0.75 and 2 occupants
        // map to 1.0.
        return Mathf.Lerp(minDrivingSpeedPercentageIfNotFull, 1.0f,
            Mathf.InverseLerp(1.0f, drivingSeatCount, drivingPeople.Count));
    }

    protected void prepareStartDriving()
    {
        // Clears any old path so stateDrive idles in place until a destination is chosen; the zero
        // cooldown lets that choice happen immediately.
        canMove = true;
        pathCornerCount = 0;
        currentPathCornerIndex = 0;
        currentAngularSpeed = 0;

        updateAnimationStateToDriving();

        nextUpdateDestinationCooldown = 0;
    }

    protected virtual void updateAnimationStateToDriving()
    {
        if (animator != null)
        {
            animator.Play(animationDriving, -1, 0);
        }
    }

    private void setMaxDrivingSpeed()
    {
        float percentage = getMaxDrivingSpeedPercentage();
        // Scales the configured speed by occupancy and a third; speed 1.388889 with a 0.75 factor
        // gives about 0.347 m/s.
        currentMaxSpeed = speed * percentage * 0.33333334f;
        currentAcceleration = acceleration * percentage * 0.33333334f;
    }

    private void stateDrive()
    {
        if (!canMove) return;

        // set currentPos to valid position
        if (boatRide.sampleNavMeshPosition(currentPosition, out Vector3 samplePosition, obstacleCollisionRadius))
        {
            currentPosition = samplePosition;
            isOnNavMesh = true;
        }
        else
        {
            if (!isOnNavMesh)
            {
                currentPosition = boatRide.enterPosition;
                Debug.LogWarning(
                    $"Boat #{boatNumber} of {boatRide} was stuck off navmesh; teleporting to end of station.",
                    gameObject);
            }
            
            isOnNavMesh = false;
        }

        // Movement and timers pause while the position could not be snapped.
        if (!isOnNavMesh) return;

        Vector3 destination;
        // Without a usable corner the boat targets its own position, which makes
        // distToDestMagnitude zero and soon triggers a new destination.
        if (pathCornerCount == 0 || currentPathCornerIndex >= pathCorners.Count ||
            currentPathCornerIndex >= pathCornerCount)
        {
            destination = currentPosition;
            currentDestination = currentPosition;
        }
        else
        {
            destination = pathCorners[currentPathCornerIndex];
        }

        Vector3 dirToNextCorner = (destination - currentPosition).normalized;

        Vector3 curPos = currentPosition - destination;
        curPos.y = 0.0f;
        float mag = Vector3.Magnitude(curPos);

        // Moves on to the next corner once within obstacleCollisionRadius horizontally, but never
        // past the last one.
        if (mag < obstacleCollisionRadius && currentPathCornerIndex < pathCornerCount - 1)
        {
            currentPathCornerIndex++;
        }

        // find out distance to destination
        Vector3 distToDest = currentPosition - currentDestination;
        distToDest.y = 0.0f;
        float distToDestMagnitude = Vector3.Magnitude(distToDest);
        
        // Rotate the boat
        if (distToDestMagnitude > obstacleCollisionRadius)
        {
            if (dirToNextCorner.sqrMagnitude > 0.0f)
            {
                Quaternion wantedRot = Quaternion.LookRotation(dirToNextCorner, Vector3.up);
                float angleDifference = ExtensionMethods.Angle(currentRotation, wantedRot);

                // Angular speed ramps up by at most angularSpeed per second and is capped both by
                // angularSpeed and by the remaining angle, so the turn eases out without
                // overshooting.
                currentAngularSpeed += Mathf.Min(angleDifference, angularSpeed) * Time.deltaTime;
                currentAngularSpeed = Mathf.Min(currentAngularSpeed, angularSpeed);
                
                // limit rotation speed
                currentAngularSpeed = Mathf.Min(currentAngularSpeed, angleDifference);
                currentRotation = ExtensionMethods.RotateTowards(currentRotation, wantedRot,
                    Mathf.Min(currentAngularSpeed, angleDifference) * Time.deltaTime);
            }
        }
        else
        {
            // Near the destination the boat stops turning and its angular speed resets for the
            // next turn.
            currentAngularSpeed = 0;
        }

        // move boats in the direction they are looking
        currentVelocity = Vector3.MoveTowards(currentVelocity,
            dirToNextCorner * Mathf.Min(currentMaxSpeed, distToDestMagnitude),
            currentAcceleration * Time.deltaTime);
        currentPosition += currentVelocity * Time.deltaTime;

        // count down the remaining ride duration
        remainingTime -= Time.deltaTime;
        
        // Checks whether the boat got stuck: remember where the boat is after some time and if it
        // has barely moved since then, try up to 10 random nearby positions.
        stuckCheckCountDown -= Time.deltaTime;
        nextUpdateDestinationCooldown -= Time.deltaTime;

        // Returning boats must get within 0.05 of their destination to dock; while wandering,
        // being within 1 is enough to pick the next point.
        float reachedThreshold = 1;
        if (state == State.RETURNING_TO_STATION)
        {
            reachedThreshold = 0.05f;
        }

        // Checks run every 8 to 11 seconds, offset by boatNumber % 4, so boats of one ride do not
        // all check in the same step.
        if (stuckCheckCountDown < 0.0f)
        {
            // don't count as stuck if we are already returning to station and close to it
            if (state != State.RETURNING_TO_STATION ||
                distToDestMagnitude > reachedThreshold * 2.0f)
            {
                // check whether we need to get unstuck
                if (Vector3.Distance(currentPosition, lastStuckCheckPosition) < 0.25f)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        float maxRadius = 3;
                        Vector2 dirVec = RandomGenerator.Instance().insideUnitCircle * maxRadius;
                        Vector3 unstuckPos = currentPosition;
                        unstuckPos.x += dirVec.x;
                        unstuckPos.z += dirVec.y;
                        if (setTargetPosition(unstuckPos)) break;
                    }
                }

                // The timer is reset only when a check actually ran; near the station it stays
                // negative and the check is retried each step.
                stuckCheckCountDown = 8.0f + boatNumber % 4;
                lastStuckCheckPosition = currentPosition;
            }
        }

        foreach (Person drivingPerson in drivingPeople)
        {
            if (drivingPerson != null)
            {
                // With the park setting at 0.5 the Lerp gives 1.0, so a driver gains 1/2100
                // tiredness per second (one unit per 35 minutes) times the global multiplier.
                drivingPerson.Tiredness += Time.deltaTime * (1.0f / (35 * 60)) * Global.PERSON_TIREDNESS_MULTIPLICATOR *
                                           Mathf.Lerp(0.4f, 1.6f,
                                               GameController.Instance.park.settings.tirednessMultiplicator);
            }
        }

        if (distToDestMagnitude < reachedThreshold)
        {
            // Docks only when the reached destination is the station entry; other arrivals while
            // returning fall through and pick a destination again.
            if (state == State.RETURNING_TO_STATION &&
                Vector3.Distance(currentDestination, boatRide.enterPosition) < reachedThreshold)
            {
                // we are close to the station; slow down and then stop

                updateAnimationSpeeds(1.0f);

                currentRotation = ExtensionMethods.RotateTowards(
                    currentRotation, boatRide.transform.rotation, angularSpeed * Time.deltaTime);
                // Within one degree of the ride's rotation the boat snaps to it exactly and hands
                // over to the station logic.
                if (ExtensionMethods.Angle(currentRotation, boatRide.transform.rotation) < 1.0f)
                {
                    currentRotation = boatRide.transform.rotation;
                    onReachedStation();
                }
            }
            else
            {
                // pick new path corners for new random destination
                pickNewRandomDestination();
            }
        }
        else
        {
            // Animation and sound speed follow the current velocity as a fraction of the allowed
            // maximum.
            updateAnimationSpeeds(currentVelocity.magnitude / currentMaxSpeed);
        }
    }

    protected virtual void stateMoveInStation()
    {
        // Waiting boats stay put until leaveStation is called.
        if (state == State.WAITING_FOR_PASSENGERS) return;
        if (restraintsOpeningOrClosing())
        {
            return;
        }

        stoppedInStation = false;

        // Front boat stops with its front at the ride's stopping position; queued boats stop with
        // their front just behind the back of the boat ahead.
        Vector3 stopPosition = boatRide.getBoatStoppingPosition() - boatRide.transform.forward * offsetFront;
        stopPosition.y = currentPosition.y;

        Boat boatInStationBefore =
            ((BoatRideStationController) boatRide.getStationControllers()[0]).getBoatInStationBefore(this);
        if (boatInStationBefore != null)
        {
            stopPosition = boatInStationBefore.currentPosition -
                           boatInStationBefore.currentForward *
                           (boatInStationBefore.offsetBack + offsetFront);
        }

        currentPosition = Vector3.MoveTowards(currentPosition, stopPosition, Time.deltaTime * currentMaxSpeed);
        if (Vector3.Distance(currentPosition, stopPosition) < 0.05f)
        {
            stoppedInStation = true;
            // Only the boat with nobody ahead of it finishes the return: it notifies ride and
            // station, forgets its drivers and waits for passengers.
            if (boatInStationBefore == null)
            {
                boatRide.onBoatReturnedToStation(this);
                ((BoatRideStationController) boatRide.getStationControllers()[0]).onBoatReachedFrontOfStation(this);

                drivingPeople.Clear();

                changeState(State.WAITING_FOR_PASSENGERS);
            }
        }

        // Unloading happens as soon as the boat is in position, even while it still creeps forward
        // in the queue.
        if (isReadyForLettingGuestsInAndOut())
        {
            StationController stationController = boatRide.getStationControllers()[0];
            if (stationController.getExit() != null)
            {
                if (restraintsOpened() && hasOccupiedSeats())
                {
                    setPositionsOnLetGuestsInOrOut();
                    readSeatPositions();

                    letGuestsOut(stationController);
                }
            }
        }
    }

    private void stateLeavingStation()
    {
        // Moves straight to the ride's leave position without path finding; arriving within 0.05
        // starts the free drive.
        currentPosition = Vector3.MoveTowards(currentPosition, boatRide.leavePosition,
            Time.deltaTime * currentMaxSpeed);
        if (Vector3.Distance(currentPosition, boatRide.leavePosition) < 0.05f)
        {
            changeState(State.DRIVING);
            prepareStartDriving();

            // Starts at full speed along the boat's heading so it pulls away from the station
            // without accelerating from rest.
            currentVelocity = currentForward * currentMaxSpeed;

            // Drive time is the ride duration plus or minus 10 percent; a 120 s duration gives 108
            // to 132 s.
            remainingTime = boatRide.getDuration() + RandomGenerator.Instance()
                .Range(-boatRide.getDuration() * 0.1f, boatRide.getDuration() * 0.1f);
        }
    }

    public virtual void leaveStation(StationController stationController)
    {
        changeState(State.LEAVING_STATION);
        // Speed is fixed here from how many drivers boarded and stays the same for the whole trip.
        setMaxDrivingSpeed();
    }

    public virtual void setPositionsOnLetGuestsInOrOut()
    {
        // Copies the simulated pose onto the transform so seat positions read afterwards match
        // where the boat really is.
        transform.SetPositionAndRotation(currentPosition, currentRotation);
    }

    public void readSeatPositions()
    {
        foreach (Seat seat in seats)
        {
            seat.cachedTransform.syncRead();
        }
    }

    private void onDrivingSeatOccupiedChanged(Seat seat)
    {
        // Only newly occupied seats are handled; drivers are removed in bulk when the boat returns
        // to the front of the station.
        if (seat.occupiedByPerson != null)
        {
            // Request in the animator that we want to get into the driving animation state
            // If the animator doesn't support this parameter then the boat needs to take care
            // of moving people around on its own and requiring the sit animation
            ExecuteOnMainThread.add<ActionSetAnimatorFloat>().set(seat.occupiedByPerson.animator, Person.animationParamDrivingSpeed, 0.0f);
            seat.occupiedByPerson.cullOffscreenAnimation = false;
            drivingPeople.Add(seat.occupiedByPerson);
        }
    }

    protected virtual void onReachedStation()
    {
        // Stops free driving and hands the boat to the station controller, which queues it via
        // getBoatInStationBefore.
        changeState(State.ENTERING_STATION);

        stoppedInStation = false;
        canMove = false;

        ((BoatRideStationController) boatRide.getStationControllers()[0]).onBoatEnteredStation(this);
    }

    public bool isWaitingForPassengers()
    {
        return state == State.WAITING_FOR_PASSENGERS;
    }

    private void pickNewRandomDestination()
    {
        // The cooldown keeps the boat from re-planning more than once every 1.5 s after a random
        // destination was picked.
        if (!isOnNavMesh || nextUpdateDestinationCooldown > 0.0f)
            return;

        if (remainingTime < 0.0f)
        {
            bool startReturning = false;
            int numberReturningBoats = 0;
            // Boats that are already returning skip the counting and simply re-plan the path to
            // the station entry.
            if (state != State.RETURNING_TO_STATION)
            {
                foreach (Boat boat in boatRide.boats)
                {
                    if (boat.state == State.RETURNING_TO_STATION)
                    {
                        numberReturningBoats += 1;
                    }

                    // Another boat whose remainingTime is more than 30 s lower goes first; for
                    // example at -5 s, a boat at -40 s makes this one keep wandering. Boats
                    // overdue by 300 s or more skip this yield.
                    if ((boat.remainingTime + 30) < remainingTime && remainingTime > -300.0f)
                    {
                        startReturning = true;
                    }
                }
            }

            // Only one boat returns at a time; if the path to the entry fails, the boat keeps
            // wandering and tries again later.
            if ((numberReturningBoats < 1 && !startReturning) &&
                updateDestination(boatRide.enterPosition))
            {
                changeState(State.RETURNING_TO_STATION);
                return;
            }
        }

        // Up to 10 random points are tried; the station end area is excluded so wandering boats
        // never drive into the station.
        for (int i = 0; i < 10; i++)
        {
            Vector3 wantedPos = pickRandomPosition();
            if (setTargetPosition(wantedPos, true))
            {
                nextUpdateDestinationCooldown = 1.5f;
                return;
            }
        }
    }

    protected virtual Vector3 pickRandomPosition()
    {
        // Target lies 2 to 5 m ahead along the current heading, jittered by up to 95 percent of
        // that distance, so boats mostly keep going forward.
        float maxRadius = RandomGenerator.Instance().Range(2.0f, 5.0f);
        Vector2 dirVec = RandomGenerator.Instance().insideUnitCircle * (maxRadius * 0.95f);

        Vector3 wantedPos = currentPosition + currentForward * maxRadius;
        wantedPos.x += dirVec.x;
        wantedPos.z += dirVec.y;

        return wantedPos;
    }

    private bool setTargetPosition(Vector3 position, bool excludeStationEnd = false)
    {
        if (!isOnNavMesh) return false;

        // Targets outside navigationRadius around the ride are pulled onto that circle.
        Vector3 offsetVec = position - boatRide.transform.position;
        if (offsetVec.magnitude > boatRide.navigationRadius)
        {
            position = boatRide.transform.position + offsetVec.normalized * boatRide.navigationRadius;
        }

        // All bits set allows every area; clearing the StationEnd bit removes just that area from
        // sampling.
        int walkableAreaMask = -1;
        if (excludeStationEnd)
        {
            int stationEndMask = 1 << NavMesh.GetAreaFromName("StationEnd");
            walkableAreaMask &= ~stationEndMask;
        }

        if (!boatRide.sampleNavMeshPosition(position, out Vector3 samplePosition, 1.0f, walkableAreaMask))
        {
            return false;
        }

        return updateDestination(samplePosition);
    }

    private bool updateDestination(Vector3 destination)
    {
        // Old path is cleared first, so any failure below leaves pathCornerCount at zero and
        // stateDrive holds position.
        pathCornerCount = 0;
        pathCorners.Clear();
        currentPathCornerIndex = 0;

        DtNavMeshQuery queryFromBoats = new DtNavMeshQuery(boatRide.navMesh);
        RcVec3f startPoint = new RcVec3f(currentPosition.x, currentPosition.y, currentPosition.z);
        RcVec3f endPoint = new RcVec3f(destination.x, destination.y, destination.z);
        List<long> skipped = new List<long>();
        // Nearest polygon is searched within 0.5 m on every axis; a zero reference means no
        // polygon was found.
        queryFromBoats.FindNearestPoly(startPoint, new RcVec3f(0.5f, 0.5f, 0.5f), BoatRide.navMeshQueryFilter,
            out long startPoly, out RcVec3f aStartPos, out _);
        if (startPoly == 0)
        {
            return false;
        }

        queryFromBoats.FindNearestPoly(endPoint, new RcVec3f(0.5f, 0.5f, 0.5f), BoatRide.navMeshQueryFilter,
            out long endPoly, out RcVec3f bEndPos, out _);
        if (endPoly == 0)
        {
            return false;
        }

        // Any-angle search with unlimited raycast distance; the visited polygon corridor it
        // returns is then turned into straight corners.
        var status = queryFromBoats.FindPath(startPoly, endPoly, aStartPos, bEndPos, BoatRide.navMeshQueryFilter,
            out skipped, new DtFindPathOption(DtFindPathOptions.DT_FINDPATH_ANY_ANGLE, float.MaxValue));

        if (status.Failed()) return false;

        status = queryFromBoats.FindStraightPath(aStartPos, bEndPos, skipped, out path, int.MaxValue, 0);
        if (status.Failed()) return false;

        pathCornerCount = path.Count;
        foreach (DtStraightPath dtStraightPath in path)
        {
            pathCorners.Add(dtStraightPath.pos);
        }

        // Final corner becomes the destination, which can differ slightly from the requested
        // point.
        currentDestination = path[path.Count - 1].pos;

        return true;
    }

    private List<DtStraightPath> path;

    protected virtual void changeState(State state)
    {
        this.state = state;
        // Engine loop sound runs from leaving the station until the boat waits for passengers
        // again.
        if (state == State.LEAVING_STATION)
        {
            runLoopSound.playFlat(transform, true);
        }
        else if (state == State.WAITING_FOR_PASSENGERS)
        {
            runLoopSound.stop(-1);
        }
    }

    public virtual bool letGuestsOut(StationController stationController)
    {
        if (stationController.getExit() != null)
        {
            stationController.getExit().attractionGate.openWhileGuestsAreLeaving(stationController);
            removePassengers(stationController);
        }

        return true;
    }

    protected override int getCarIndex()
    {
        return 0;
    }

    protected override int getTrainIndex()
    {
        return boatNumber;
    }

    public override VehicleRide getAttraction()
    {
        return boatRide;
    }

    public override bool isMoving()
    {
        return state == State.LEAVING_STATION || state == State.DRIVING || state == State.RETURNING_TO_STATION;
    }

    public bool isReadyForLettingGuestsIn()
    {
        return state == State.WAITING_FOR_PASSENGERS;
    }

    public override bool isReadyForLettingGuestsInAndOut()
    {
        // Needs the boat to be entering or waiting, and either stopped in the station or already
        // waiting; then its back must lie within the station.
        if ((!isReadyForLettingGuestsIn() &&
             state != State.ENTERING_STATION) ||
            (!stoppedInStation && state != State.WAITING_FOR_PASSENGERS))
        {
            return false;
        }

        return isFullyInStation();
    }

    private bool isFullyInStation()
    {
        // Station extent is compared along the single world axis closest to the ride's forward
        // direction.
        int axisIndex = 0; // X-axis by default (east/west orientation)
        if (Mathf.Abs(boatRide.transform.forward.z) > 0.5f)
        {
            axisIndex = 2; // Z-axis (north/south orientation)
        }

        // Back end of the boat along that axis must lie strictly between the stopping position and
        // the far end of the station.
        var boatPosition = (currentPosition - currentForward * offsetBack)[axisIndex];
        var stationMin = boatRide.getBoatStoppingPosition()[axisIndex];
        var stationMax = (boatRide.getBoatStoppingPosition() -
                          boatRide.transform.forward * boatRide.stationLength)[axisIndex];

        // Swaps so stationMin holds the larger coordinate, whichever way the station faces.
        if (stationMax > stationMin)
        {
            // Ensure correct order
            (stationMin, stationMax) = (stationMax, stationMin);
        }

        return boatPosition > stationMax && boatPosition < stationMin;
    }

    public virtual bool needsToWaitForMoreGuests()
    {
        return getFillAmountPercentage() < boatRide.getFillAmountWaitPercentage();
    }

    public float getLength()
    {
        return offsetFront + offsetBack;
    }

    protected override void onKill()
    {
        base.onKill();

        if (boatRide != null)
        {
            boatRide.removeBoat(this);
        }
    }

    protected void updateAnimationSpeeds(float drivingSpeed)
    {
        drivingSpeed *= getMaxDrivingSpeedPercentage();

        if (animator != null)
        {
            animator.SetFloat(animationParamDrivingSpeed, drivingSpeed);
        }

        runLoopSound.setParameter(drivingSpeed);

        foreach (Person drivingPerson in drivingPeople)
        {
            if (drivingPerson == null) continue;
            if (!(drivingPerson.currentBehaviour is OnAttractionBehaviour behaviour)) continue;
            if (behaviour.attraction != boatRide) continue;
            drivingPerson.animator.SetFloat(Person.animationParamDrivingSpeed, drivingSpeed);
        }
    }

    [Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private int pathCornerCount;
    [Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private int currentPathCornerIndex;
    [Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private float currentAngularSpeed;
    [Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    private bool isOnNavMesh;

    protected bool isDriving()
    {
        return state == State.DRIVING;
    }

    protected Vector3 getDestination()
    {
        return currentDestination;
    }

    public void checkCollision(Boat boat)
    {
        // Boats in or entering the station are never pushed.
        if (state == State.WAITING_FOR_PASSENGERS || boat.state == State.WAITING_FOR_PASSENGERS ||
            state == State.ENTERING_STATION || boat.state == State.ENTERING_STATION)
        {
            return;
        }

        float collisionDist = boatCollisionRadius + boat.boatCollisionRadius;
        // Squared distances avoid a square root; two 0.5 radius boats collide when closer than
        // 1.0.
        if (Vector3.SqrMagnitude(currentPosition - boat.currentPosition) < collisionDist * collisionDist)
        {
            // collison!
            onCollide(boat);
        }
    }

    protected virtual void onCollide(Boat boat)
    {
        // Unit direction from this boat to the other; boatSpeed is their closing speed along it.
        Vector3 boatVelocity = boat.currentPosition - currentPosition;
        float boatVelMagnitude = boatVelocity.magnitude;

        Vector3 boatVelDir = boatVelocity.normalized;
        float boatSpeed = Vector3.Dot(currentVelocity, boatVelDir) - Vector3.Dot(boat.currentVelocity, boatVelDir);
        Vector3 impulse = boatVelDir * boatSpeed;

        // Each boat loses or gains that closing velocity scaled by its own bounciness, so at 1.0
        // they trade motion along the contact line.
        currentVelocity -= impulse * bounciness;
        boat.currentVelocity += impulse * boat.bounciness;

        // Overlap is split between both boats; radii 0.5 and 0.5 at distance 0.8 overlap by 0.2
        // and each moves 0.1 apart.
        Vector3 totalDist = boatVelDir * (boatVelMagnitude - boatCollisionRadius - boat.boatCollisionRadius) / 2.0f;
        currentPosition += totalDist;
        boat.currentPosition -= totalDist;

        onBump(boatSpeed);
        boat.onBump(boatSpeed);
    }

    protected virtual void onBump(float bumpStrength)
    {
        // Each unit of bump strength adds 5 to the target wobble, capped at 5.
        targetExtraWobbleStrength = Mathf.Min(5.0f, targetExtraWobbleStrength + bumpStrength * 5.0f);
    }

    private float extraWobbleStrength;
    private float targetExtraWobbleStrength;

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        // Saves below version 49 store the pose under the keys "pos" and "rot" instead of the
        // serialized properties.
        if (context.header.savegameVersion < 49)
        {
            if (values.TryGetValue("pos", out object positionData))
            {
                currentPosition = Serializer.deserializeVector3(positionData);
            }
            
            if (values.TryGetValue("rot", out object rotationData))
            {
                currentRotation = Serializer.deserializeQuaternion(rotationData);
            }
        }
        
        // Setting previous pose equal to current keeps the first interpolated frame from sliding
        // from a stale position.
        transform.position = previousPosition = currentPosition;
        transform.rotation = previousRotation = currentRotation;
    }
}
