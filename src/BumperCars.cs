/*
 * Runs a bumper car floor whose cars collide through their own flat capsule physics rather than
 * engine collisions between cars. Awake builds the cars. Initialize gives each car a capsule,
 * either random on first spawn or kept from the serialized list, and pushes apart any overlaps.
 * While the station is active, each tick runs collideCars and then constrainCars on the shared
 * capsule list, so cars pushed by each other are then held inside the walls. carCollisions and
 * carWallCollisions remember ongoing contacts, so cars hear collisionEnter once per contact and
 * collisionStay on every pass. An optional football mode adds three balls and raises excitement
 * and interest.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class BumperCars : FlatRide
{
    public struct BumperCarCollision
    {
        public Vector2 point;

        public Vector2 normal;

        public float depth;

        public BumperCar.BumperCarCapsule capsuleA;

        public BumperCar.BumperCarCapsule capsuleB;
    }

    /// <summary>
    /// The short bitmasks in carCollisions hold one bit per other car, so the car count must stay
    /// at or below 16.
    /// </summary>
    private const int numCars = 12;

    private const int numBalls = 3;

    /// <summary>
    /// Inset from the walls used when picking random spawn centres in Initialize.
    /// </summary>
    private const float sizeSpawnBuffer = 0.5f;

    public const float sizeTargetBuffer = 0.5f;

    /// <summary>
    /// Inset from each wall used in constrainCars; a car's outer edge is held this far inside the
    /// ride's half-size.
    /// </summary>
    private const float sizeCollisionBuffer = 0.13f;

    /// <summary>
    /// Filled in Awake in the same order as bumperCarCapsules, so index i names the same car in
    /// cars, bumperCarCapsules and both contact masks.
    /// </summary>
    private List<BumperCar> cars = new List<BumperCar>();

    /// <summary>
    /// Seconds since startCycle, advanced only while the station is active; it decides both when
    /// cars stop driving and when guests may leave.
    /// </summary>
    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float runningForSeconds;

    /// <summary>
    /// True while cars may drive. tick turns it off five seconds before the set duration, and a
    /// change between ticks starts or stops each car.
    /// </summary>
    [Serialized]
    public bool carsRunning { get; private set; }

    /// <summary>
    /// Prefabs are cycled by index, so 12 cars from 3 prefabs use each prefab four times; the first
    /// prefab also sets every capsule's size.
    /// </summary>
    [UnityEngine.SerializeField]
    private BumperCar[] bumperCarGOs;

    [UnityEngine.SerializeField]
    private CaldavoEvent[] runLoopSounds;

    [UnityEngine.SerializeField]
    private BumperCarBall bumperCarBallGO;

    [UnityEngine.SerializeField]
    private Collider floorCollider;

    /// <summary>
    /// Holds live balls only while football mode is on; spawnDespawnFootball keeps the slots in
    /// step with the toggle.
    /// </summary>
    private BumperCarBall[] bumperCarBalls = new BumperCarBall[numBalls];

    [Serialized]
    [DontInstantiateNewWhenDeserializing]
    private AttractionSettingDuration durationSettings = new AttractionSettingDuration(60);

    [Serialized]
    [DontInstantiateNewWhenDeserializing]
    private AttractionSettingToggle footballModeSettings = new AttractionSettingToggle(defaultValue: false, I18N.GetString("Football Mode"));

    /// <summary>
    /// Per-car flat state as objects that the car, pair and wall code all change in place; center.x
    /// maps to the ride's x size and center.y to its z size.
    /// </summary>
    [Serialized]
    private List<BumperCar.BumperCarCapsule> bumperCarCapsules = new List<BumperCar.BumperCarCapsule>(numCars);

    /// <summary>
    /// Bit k of entry i is set while car i is known to touch car k; it is serialized so an ongoing
    /// contact does not fire collisionEnter again after loading.
    /// </summary>
    [Serialized]
    private short[] carCollisions = new short[numCars];

    /// <summary>
    /// Rebuilt on each collideCars pass from the contacts seen in that pass, then ANDed into
    /// carCollisions to drop contacts that ended.
    /// </summary>
    private short[] currentCarCollisions = new short[numCars];

    /// <summary>
    /// Same scheme as carCollisions for walls, using bits 1 to 4 for left, right, down and up.
    /// </summary>
    [Serialized]
    private byte[] carWallCollisions = new byte[numCars];

    private byte[] currentCarWallCollisions = new byte[numCars];

    /// <summary>
    /// Contacts found by the latest collideCars pass; Initialize reads its count to decide whether
    /// to keep separating cars.
    /// </summary>
    private List<BumperCarCollision> capsuleCollisions = new List<BumperCarCollision>(12);

    protected override void Awake()
    {
        for (int i = 0; i < numCars; i++)
        {
            // Cars are created before base.Awake runs, and each one is parented to the ride so it
            // moves with it.
            BumperCar bumperCar = UnityEngine.Object.Instantiate(bumperCarGOs[i % bumperCarGOs.Length]);
            bumperCar.bumperCars = this;
            bumperCar.transform.parent = base.transform;
            cars.Add(bumperCar);
        }
        base.Awake();
        durationSettings.OnValueChanged += onDurationChanged;
        footballModeSettings.OnValueChanged += onFootballModeChanged;
        addAttractionSetting(durationSettings);
        addAttractionSetting(footballModeSettings);
    }

    public override void Initialize()
    {
        base.Initialize();
        // Previews return before any capsule is created, so a preview ride has no car physics
        // state.
        if (isPreview)
        {
            return;
        }
        // The centre's height is dropped because the simulation is flat in x and z.
        CapsuleCollider carCollider = bumperCarGOs[0].GetComponent<CapsuleCollider>();
        Vector3 center = carCollider.center;
        center.y = 0f;
        bool spawnedNewCars = false;
        for (int i = 0; i < cars.Count; i++)
        {
            BumperCar bumperCar = cars[i];
            // A capsule is made only for indexes the list lacks, so a loaded ride keeps its saved
            // positions and angles, while a new one spawns at random inside the floor inset by
            // sizeSpawnBuffer.
            if (bumperCarCapsules.Count <= i)
            {
                bumperCarCapsules.Add(new BumperCar.BumperCarCapsule
                {
                    angle = RandomGenerator.Instance().Range(0, 360),
                    angularDrag = 0.8f,
                    backupStart = RandomGenerator.Instance().Range(1.5f, 3f),
                    center = new Vector2(RandomGenerator.Instance().Range((0f - xSize) / 2f + sizeSpawnBuffer, xSize / 2f - sizeSpawnBuffer), RandomGenerator.Instance().Range((0f - zSize) / 2f + sizeSpawnBuffer, zSize / 2f - sizeSpawnBuffer)),
                    mass = 3f
                });
                spawnedNewCars = true;
            }
            bumperCar.Initialize(bumperCarCapsules[i], carsRunning, center);
        }
        // Height is the segment length between the end-circle centres: a collider of height 2 and
        // radius 0.5 gives 1. These sizes are set after car.Initialize, on the capsule objects
        // already handed to the cars.
        foreach (BumperCar.BumperCarCapsule bumperCarCapsule in bumperCarCapsules)
        {
            bumperCarCapsule.height = carCollider.height - carCollider.radius * 2f;
            bumperCarCapsule.radius = carCollider.radius;
        }
        // Random spawns may overlap, so up to five passes push overlapping cars apart with an
        // extra 0.01 gap and clamp them to the walls. The loop stops early once a collideCars pass
        // finds no overlapping pair.
        if (spawnedNewCars)
        {
            int attemptsLeft = 5;
            do
            {
                collideCars(0.01f);
                constrainCars();
                attemptsLeft--;
            }
            while (attemptsLeft > 0 && capsuleCollisions.Count > 0);
        }
        // Car rigidbodies and seats are synced only after the capsules have been placed and
        // separated.
        setPositionsOnLetGuestsInOrOut();
        readSeatPositions();
    }

    public override void setPositionsOnLetGuestsInOrOut()
    {
        base.setPositionsOnLetGuestsInOrOut();
        foreach (BumperCar car in cars)
        {
            if (car.initialized)
            {
                // A hard update snaps each car's rigidbody to its capsule; cars not yet
                // initialized are skipped.
                car.updateRigidbody(hard: true);
            }
        }
    }

    public override void eventFixedStart()
    {
        base.eventFixedStart();
        // Preview rides hide their cars; real rides create or remove balls to match the saved
        // football toggle.
        if (isPreview)
        {
            for (int i = 0; i < cars.Count; i++)
            {
                cars[i].gameObject.SetActive(value: false);
            }
        }
        else
        {
            spawnDespawnFootball();
        }
    }

    public override void eventStart()
    {
        base.eventStart();
        // Each car ignores the floor and every collider of every other car, so engine physics
        // never pushes cars against each other and car contacts come only from collideCars. The j
        // loop starts after i so each pair is set once. Nothing is ignored when floorCollider is
        // missing.
        if (floorCollider != null)
        {
            for (int i = 0; i < cars.Count; i++)
            {
                foreach (Collider collider in cars[i].GetComponents<Collider>())
                {
                    Physics.IgnoreCollision(floorCollider, collider);
                    for (int j = i + 1; j < cars.Count; j++)
                    {
                        foreach (Collider other in cars[j].GetComponents<Collider>())
                        {
                            Physics.IgnoreCollision(other, collider);
                        }
                    }
                }
            }
        }
        else
        {
            Debug.LogError("floorCollider has not been assigned to BumperCars!");
        }
    }

    protected override bool startCycle()
    {
        // Resets the clock that tick compares with the duration. Each car gets a looping sound,
        // cycled over runLoopSounds, that starts at parameter 0.
        runningForSeconds = 0f;
        for (int i = 0; i < cars.Count; i++)
        {
            cars[i].onStartRide();
            runLoopSounds[i % runLoopSounds.Length].playFlat(cars[i].transform, true);
            runLoopSounds[i % runLoopSounds.Length].setParameter(0f);
        }
        return true;
    }

    public override void tick(StationController stationController)
    {
        // Driving, collisions and the clock advance only while the station is active; car.tick
        // below runs regardless.
        if (stationController != null && stationController.getState() == StationController.State.ACTIVE)
        {
            bool wasRunning = carsRunning;
            // With a 60 second duration, cars drive while the clock is under 55 seconds, then
            // coast for 5 seconds until shouldLetGuestsOut allows exit at 60.
            carsRunning = runningForSeconds < (float)durationSettings.duration - 5f;
            for (int i = 0; i < cars.Count; i++)
            {
                runLoopSounds[i % runLoopSounds.Length].setParameter(cars[i].getVelocityPercentage());
                // Comparing with the previous value sends stop or start once at the switch, not on
                // every tick.
                if (wasRunning && !carsRunning)
                {
                    runLoopSounds[i % runLoopSounds.Length].stop();
                    cars[i].stop();
                }
                else if (!wasRunning && carsRunning)
                {
                    cars[i].start();
                }
            }
            // Car pushes run before wall clamping, so a car shoved into a wall is pulled back
            // inside the floor in the same tick.
            collideCars();
            constrainCars();
            runningForSeconds += Time.deltaTime;
        }
        foreach (BumperCar car in cars)
        {
            car.tick();
        }
    }

    /// <summary>
    /// collisionBuffer adds separation beyond the overlap: Initialize passes 0.01 and tick passes
    /// 0.
    /// </summary>
    private void collideCars(float collisionBuffer = 0f)
    {
        capsuleCollisions.Clear();
        for (int i = 0; i < numCars; i++)
        {
            currentCarCollisions[i] = 0;
        }
        // Broad phase: pairs whose centres are more than twice (height + radius) apart are
        // skipped. Capsules can touch only within height + 2×radius, so with height 1 and radius
        // 0.5 the test allows 3 while contact needs 2 or less. The first capsule's size stands for
        // all.
        float broadPhaseSqrDistance = Mathf.Pow((bumperCarCapsules[0].height + bumperCarCapsules[0].radius) * 2f, 2f);
        for (int j = 0; j < numCars; j++)
        {
            for (int k = j + 1; k < numCars; k++)
            {
                if (Vector2.SqrMagnitude(bumperCarCapsules[j].center - bumperCarCapsules[k].center) > broadPhaseSqrDistance)
                {
                    continue;
                }
                BumperCarCollision collisionJK;
                // testCollision checks only one end of its first capsule against the second
                // capsule's segment, so both orders are tried. At most one collision per pair is
                // kept, the deeper one when both hit.
                bool hitJK = testCollision(bumperCarCapsules[j], bumperCarCapsules[k], out collisionJK);
                BumperCarCollision collisionKJ;
                bool hitKJ = testCollision(bumperCarCapsules[k], bumperCarCapsules[j], out collisionKJ);
                if (hitJK && !hitKJ)
                {
                    capsuleCollisions.Add(collisionJK);
                }
                else if (hitKJ && !hitJK)
                {
                    capsuleCollisions.Add(collisionKJ);
                }
                else if (hitJK & hitKJ)
                {
                    if (collisionJK.depth >= collisionKJ.depth)
                    {
                        capsuleCollisions.Add(collisionJK);
                    }
                    else
                    {
                        capsuleCollisions.Add(collisionKJ);
                    }
                }
            }
        }
        // Collisions are resolved in list order after all are found, so later pushes act on
        // centres already moved by earlier ones.
        foreach (BumperCarCollision capsuleCollision in capsuleCollisions)
        {
            // The normal points from B to A, so A moves along it and B against it, each by a share
            // of the gap set by the other's mass. With both masses 3, each car moves half of depth
            // plus buffer.
            float totalMass = capsuleCollision.capsuleA.mass + capsuleCollision.capsuleB.mass;
            float separation = capsuleCollision.depth + collisionBuffer;
            capsuleCollision.capsuleA.center += capsuleCollision.normal * separation * (1f - capsuleCollision.capsuleA.mass / totalMass);
            capsuleCollision.capsuleB.center -= capsuleCollision.normal * separation * (1f - capsuleCollision.capsuleB.mass / totalMass);
            Vector2 velocityAtPointA = capsuleCollision.capsuleA.getVelocityAtPoint(capsuleCollision.point);
            Vector2 velocityAtPointB = capsuleCollision.capsuleB.getVelocityAtPoint(capsuleCollision.point);
            // The normal and the velocity are multiplied component by component, and the length of
            // that product, signed by its dot with the normal, is used as the speed along the
            // normal.
            Vector2 normalVelocityA = Vector2.Scale(capsuleCollision.normal, velocityAtPointA);
            Vector2 normalVelocityB = Vector2.Scale(capsuleCollision.normal, velocityAtPointB);
            float speedA = normalVelocityA.magnitude * Mathf.Sign(Vector2.Dot(normalVelocityA, capsuleCollision.normal));
            float speedB = normalVelocityB.magnitude * Mathf.Sign(Vector2.Dot(normalVelocityB, capsuleCollision.normal));
            // These are exchange formulas on those speeds. With both masses 3, the first term of
            // newSpeedA and the second of newSpeedB vanish, so A takes B's speed and B takes A's.
            float newSpeedA = (capsuleCollision.capsuleA.mass - capsuleCollision.capsuleB.mass) / totalMass * speedA + 2f * capsuleCollision.capsuleB.mass / totalMass * speedB;
            float newSpeedB = 2f * capsuleCollision.capsuleB.mass / totalMass * speedA + (capsuleCollision.capsuleB.mass - capsuleCollision.capsuleA.mass) / totalMass * speedB;
            // Each new speed, doubled, is applied as a force along the normal at the contact
            // point.
            capsuleCollision.capsuleA.applyForceAtPoint(capsuleCollision.point, capsuleCollision.normal, newSpeedA * 2f);
            capsuleCollision.capsuleB.applyForceAtPoint(capsuleCollision.point, capsuleCollision.normal, newSpeedB * 2f);
            float relativeVelocityMagnitude = (velocityAtPointA - velocityAtPointB).magnitude;
            // List indexes map each capsule back to its car and mask bits; both cars are told,
            // each with the other's index.
            int carNumberA = bumperCarCapsules.IndexOf(capsuleCollision.capsuleA);
            int carNumberB = bumperCarCapsules.IndexOf(capsuleCollision.capsuleB);
            onCarCollision(carNumberA, carNumberB, relativeVelocityMagnitude);
            onCarCollision(carNumberB, carNumberA, relativeVelocityMagnitude);
        }
        // Clearing bits not seen in this pass ends those contacts, so the next touch between those
        // cars fires collisionEnter again.
        for (int l = 0; l < numCars; l++)
        {
            carCollisions[l] &= currentCarCollisions[l];
        }
    }

    private void onCarCollision(int carNumberA, int carNumberB, float relativeVelocityMagnitude)
    {
        // collisionEnter, carrying the relative speed, fires only on the first pass in which a
        // pair touches; collisionStay fires on every pass.
        if ((carCollisions[carNumberA] & (1 << carNumberB)) == 0)
        {
            carCollisions[carNumberA] |= (short)(1 << carNumberB);
            cars[carNumberA].collisionEnter(relativeVelocityMagnitude);
        }
        cars[carNumberA].collisionStay();
        currentCarCollisions[carNumberA] |= (short)(1 << carNumberB);
    }

    private bool testCollision(BumperCar.BumperCarCapsule a, BumperCar.BumperCarCapsule b, out BumperCarCollision collision)
    {
        Vector2 offsetAA = b.pointA - a.pointA;
        Vector2 offsetAB = b.pointB - a.pointA;
        Vector2 offsetBA = b.pointA - a.pointB;
        Vector2 offsetBB = b.pointB - a.pointB;
        float sqrDistanceAA = offsetAA.sqrMagnitude;
        float sqrDistanceAB = offsetAB.sqrMagnitude;
        float sqrDistanceBA = offsetBA.sqrMagnitude;
        float sqrDistanceBB = offsetBB.sqrMagnitude;
        // Picks a.pointB when any distance from it to an end of b is shorter than any distance
        // from a.pointA to an end of b; otherwise, ties included, it picks a.pointA. Only that end
        // is tested against b's segment.
        Vector2 nearEnd = ((!(sqrDistanceBA < sqrDistanceAA) && !(sqrDistanceBA < sqrDistanceAB) && !(sqrDistanceBB < sqrDistanceAA) && !(sqrDistanceBB < sqrDistanceAB)) ? a.pointA : a.pointB);
        Vector2 closestPoint = ClosestPointOnLineSegment(b.pointA, b.pointB, nearEnd);
        Vector2 endOffset = nearEnd - closestPoint;
        float sqrDistance = endOffset.sqrMagnitude;
        // Touching at exactly the sum of the radii still counts as a hit.
        if (sqrDistance > Mathf.Pow(a.radius + b.radius, 2f))
        {
            collision = default(BumperCarCollision);
            return false;
        }
        // With radii 0.5 and 0.5 and a distance of 0.8, depth is 0.2. The contact point lies
        // midway between the tested end and its closest point on b.
        float penetration = 0f - (Mathf.Sqrt(sqrDistance) - a.radius - b.radius);
        collision = new BumperCarCollision
        {
            depth = penetration,
            normal = endOffset.normalized,
            point = (nearEnd + closestPoint) / 2f,
            capsuleA = a,
            capsuleB = b
        };
        return true;
    }

    private Vector2 ClosestPointOnLineSegment(Vector2 a, Vector2 b, Vector2 point)
    {
        Vector2 segment = b - a;
        // t is the point's projection onto the segment as a fraction of its length, clamped to
        // 0..1. For a=(0,0), b=(2,0) and point=(3,1), t=1.5 clamps to 1 and the result is (2,0).
        float t = Vector2.Dot(point - a, segment) / Vector2.Dot(segment, segment);
        return a + Mathf.Clamp01(t) * segment;
    }

    private void constrainCars()
    {
        for (int i = 0; i < numCars; i++)
        {
            currentCarWallCollisions[i] = 0;
        }
        // halfLength is the reach from a capsule's centre to its far edge. A car is checked
        // against a wall only when its centre lies within that reach of the inset wall, and a car
        // in a corner can hit two walls.
        float halfLength = bumperCarCapsules[0].height / 2f + bumperCarCapsules[0].radius;
        for (int j = 0; j < numCars; j++)
        {
            BumperCar.BumperCarCapsule capsule = bumperCarCapsules[j];
            if (capsule.center.x < (0f - xSize) / 2f + sizeCollisionBuffer + halfLength)
            {
                constrainCarSide(j, capsule, Vector2.left * (xSize / 2f - sizeCollisionBuffer), 1);
            }
            if (capsule.center.x > xSize / 2f - sizeCollisionBuffer - halfLength)
            {
                constrainCarSide(j, capsule, Vector2.right * (xSize / 2f - sizeCollisionBuffer), 2);
            }
            if (capsule.center.y < (0f - zSize) / 2f + sizeCollisionBuffer + halfLength)
            {
                constrainCarSide(j, capsule, Vector2.down * (zSize / 2f - sizeCollisionBuffer), 3);
            }
            if (capsule.center.y > zSize / 2f - sizeCollisionBuffer - halfLength)
            {
                constrainCarSide(j, capsule, Vector2.up * (zSize / 2f - sizeCollisionBuffer), 4);
            }
        }
        // Clearing wall bits not seen in this pass lets the next touch of that wall fire
        // collisionEnter again.
        for (int k = 0; k < numCars; k++)
        {
            carWallCollisions[k] &= currentCarWallCollisions[k];
        }
    }

    /// <summary>
    /// side points from the ride centre to a wall, with length equal to the wall's distance inset
    /// by the collision buffer. penetration is how far the farther capsule end, plus radius, pokes past
    /// that wall.
    /// </summary>
    private void constrainCarSide(int carIndex, BumperCar.BumperCarCapsule capsule, Vector2 side, int wallIndex)
    {
        Vector2 pointA = capsule.pointA;
        Vector2 pointB = capsule.pointB;
        // side is axis aligned, so wallDistance is its single non-zero coordinate.
        float wallDistance = Mathf.Max(Mathf.Abs(side.x), Mathf.Abs(side.y));
        // Scaling by the unit side keeps only each end's coordinate on that axis. The larger
        // square picks the end that reaches farther from the centre along that axis, in either
        // direction.
        float sqrAlongA = Vector2.Scale(pointA, side.normalized).sqrMagnitude;
        float sqrAlongB = Vector2.Scale(pointB, side.normalized).sqrMagnitude;
        // With xSize 10 the right wall sits at 4.87; an end at x 4.6 with radius 0.5 gives 0.23,
        // and the centre moves back by 0.23.
        float penetration = Mathf.Sqrt(Mathf.Max(sqrAlongA, sqrAlongB)) + capsule.radius - wallDistance;
        if (!(penetration <= 0f))
        {
            capsule.center -= side.normalized * penetration;
            // The contact point uses the ends read before the centre moved. The force pushes back
            // toward the ride centre with twice the capsule's unsigned speed along the wall axis.
            Vector2 contactPoint = ((!(sqrAlongA >= sqrAlongB)) ? (pointB + side.normalized * capsule.radius) : (pointA + side.normalized * capsule.radius));
            float wallSpeed = Vector2.Scale(capsule.getVelocityAtPoint(contactPoint), side.normalized).magnitude;
            capsule.applyForceAtPoint(contactPoint, 0f - side.normalized, wallSpeed * 2f);
            // As with car pairs, collisionEnter fires on the first pass touching this wall and
            // collisionStay fires on every pass.
            if ((carWallCollisions[carIndex] & (1 << wallIndex)) == 0)
            {
                carWallCollisions[carIndex] |= (byte)(1 << wallIndex);
                cars[carIndex].collisionEnter(wallSpeed);
            }
            cars[carIndex].collisionStay();
            currentCarWallCollisions[carIndex] |= (byte)(1 << wallIndex);
        }
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        // Guests leave at the full duration, five seconds after tick stopped the cars.
        return runningForSeconds >= (float)durationSettings.duration;
    }

    public override float getExcitementRating()
    {
        float rating = base.getExcitementRating();
        if (footballModeSettings.value)
        {
            rating += 0.05f;
        }
        return rating;
    }

    protected override void OnDestroy()
    {
        durationSettings.OnValueChanged -= onDurationChanged;
        base.OnDestroy();
    }

    private void onDurationChanged()
    {
        // Copies the setting into the base ride's duration.
        duration = durationSettings.duration;
    }

    private void onFootballModeChanged()
    {
        spawnDespawnFootball();
    }

    public bool isInFootballMode()
    {
        return footballModeSettings.value;
    }

    public Vector3 getRandomFootballPosition()
    {
        // Reads a slot of bumperCarBalls, which spawnDespawnFootball fills only while football
        // mode is on.
        return bumperCarBalls[RandomGenerator.Instance().Range(0, numBalls)].transform.localPosition;
    }

    private void spawnDespawnFootball()
    {
        for (int i = 0; i < numBalls; i++)
        {
            // Slots already in step with the toggle are left alone, so repeated calls change
            // nothing.
            if (!footballModeSettings.value && bumperCarBalls[i] != null)
            {
                DestroyPart(bumperCarBalls[i].gameObject);
                bumperCarBalls[i] = null;
            }
            else if (footballModeSettings.value && bumperCarBalls[i] == null)
            {
                bumperCarBalls[i] = UnityEngine.Object.Instantiate(bumperCarBallGO, base.transform);
                bumperCarBalls[i].bumperCars = this;
                // Balls are stacked one radius per slot above the ride's centre, with the third at
                // three radii. Each gets a random x and z offset from 0.01 to 0.3.
                bumperCarBalls[i].transform.position = base.transform.position + Vector3.up * bumperCarBalls[i].getRadius() * (float)(i + 1) + Vector3.right * UnityEngine.Random.Range(0.01f, 0.3f) + Vector3.forward * UnityEngine.Random.Range(0.01f, 0.3f);
            }
        }
    }

    public override float gaugeInterest(IAttractionRider attractionRider)
    {
        float interest = base.gaugeInterest(attractionRider);
        if (footballModeSettings.value)
        {
            // Football mode scales interest by 5%, unlike the flat 0.05 it adds to excitement.
            interest *= 1.05f;
        }
        return interest;
    }
}
