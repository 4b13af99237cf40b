using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Bumper car ride: runs for the duration setting, then coasts for five seconds before guests
/// leave. Car motion is simulated here as 2D capsules (x maps to world x, y to world z) that push
/// apart from each other and from the four walls.
/// </summary>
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
    /// at or below 16; the loops below also hardcode 12 rather than reading this constant.
    /// </summary>
    private const int numCars = 12;

    private const int numBalls = 3;

    /// <summary>
    /// Matches the 0.5 inset used when picking random spawn centres in Initialize.
    /// </summary>
    private const float sizeSpawnBuffer = 0.5f;

    public const float sizeTargetBuffer = 0.5f;

    /// <summary>
    /// Gap kept between the capsule ends and the outer walls in constrainCars.
    /// </summary>
    private const float sizeCollisionBuffer = 0.13f;

    private List<BumperCar> cars = new List<BumperCar>();

    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float runningForSeconds;

    [Serialized]
    public bool carsRunning { get; private set; }

    [UnityEngine.SerializeField]
    private BumperCar[] bumperCarGOs;

    [UnityEngine.SerializeField]
    private CaldavoEvent[] runLoopSounds;

    [UnityEngine.SerializeField]
    private BumperCarBall bumperCarBallGO;

    [UnityEngine.SerializeField]
    private Collider floorCollider;

    private BumperCarBall[] bumperCarBalls = new BumperCarBall[3];

    [Serialized]
    [DontInstantiateNewWhenDeserializing]
    private AttractionSettingDuration durationSettings = new AttractionSettingDuration(60);

    [Serialized]
    [DontInstantiateNewWhenDeserializing]
    private AttractionSettingToggle footballModeSettings = new AttractionSettingToggle(defaultValue: false, I18N.GetString("Football Mode"));

    [Serialized]
    private List<BumperCar.BumperCarCapsule> bumperCarCapsules = new List<BumperCar.BumperCarCapsule>(12);

    /// <summary>
    /// Per car, a bit for each other car it touched last tick; a set bit stops collisionEnter from
    /// firing again while the contact lasts.
    /// </summary>
    [Serialized]
    private short[] carCollisions = new short[12];

    private short[] currentCarCollisions = new short[12];

    /// <summary>
    /// Per car, bits 1 to 4 mark the left, right, down and up walls touched last tick.
    /// </summary>
    [Serialized]
    private byte[] carWallCollisions = new byte[12];

    private byte[] currentCarWallCollisions = new byte[12];

    private List<BumperCarCollision> capsuleCollisions = new List<BumperCarCollision>(12);

    protected override void Awake()
    {
        // Prefabs are cycled, so with 5 prefabs car 5 reuses prefab 0.
        for (int i = 0; i < 12; i++)
        {
            BumperCar bumperCar = UnityEngine.Object.Instantiate(bumperCarGOs[i % bumperCarGOs.Length]);
            bumperCar.bumperCars = this;
            UnityEngine.Transform transform = bumperCar.transform;
            transform.parent = base.transform;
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
        if (isPreview)
        {
            return;
        }
        // Every capsule takes its size from the first prefab's collider, whatever prefab each car
        // used.
        CapsuleCollider component = bumperCarGOs[0].GetComponent<CapsuleCollider>();
        Vector3 center = component.center;
        center.y = 0f;
        bool flag = false;
        for (int i = 0; i < cars.Count; i++)
        {
            BumperCar bumperCar = cars[i];
            // Capsules restored from a save are reused; only missing ones get a random pose.
            if (bumperCarCapsules.Count <= i)
            {
                bumperCarCapsules.Add(new BumperCar.BumperCarCapsule
                {
                    angle = RandomGenerator.Instance().Range(0, 360),
                    angularDrag = 0.8f,
                    backupStart = RandomGenerator.Instance().Range(1.5f, 3f),
                    center = new Vector2(RandomGenerator.Instance().Range((0f - xSize) / 2f + 0.5f, xSize / 2f - 0.5f), RandomGenerator.Instance().Range((0f - zSize) / 2f + 0.5f, zSize / 2f - 0.5f)),
                    mass = 3f
                });
                flag = true;
            }
            bumperCar.Initialize(bumperCarCapsules[i], carsRunning, center);
        }
        foreach (BumperCar.BumperCarCapsule bumperCarCapsule2 in bumperCarCapsules)
        {
            // Height here is the straight segment between the two end spheres, e.g. a collider of
            // height 1.2 and radius 0.3 gives 0.6.
            bumperCarCapsule2.height = component.height - component.radius * 2f;
            bumperCarCapsule2.radius = component.radius;
        }
        // Freshly spawned cars may overlap, so they are pushed apart (with an extra 0.01 gap) and
        // walled in up to five times, stopping early once no overlaps remain.
        if (flag)
        {
            int num = 5;
            do
            {
                collideCars(0.01f);
                constrainCars();
                num--;
            }
            while (num > 0 && capsuleCollisions.Count > 0);
        }
        // Puts the car rigidbodies at the capsule poses before seats are read.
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
                car.updateRigidbody(hard: true);
            }
        }
    }

    public override void eventFixedStart()
    {
        base.eventFixedStart();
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
        // Cars are moved by the capsule simulation, so Unity physics must not collide them with
        // the floor or with each other.
        if (floorCollider != null)
        {
            for (int i = 0; i < cars.Count; i++)
            {
                Collider[] components = cars[i].GetComponents<Collider>();
                foreach (Collider collider in components)
                {
                    Physics.IgnoreCollision(floorCollider, collider);
                    // Only pairs with j > i are visited; IgnoreCollision is symmetric, so each
                    // pair needs one call.
                    for (int j = i + 1; j < cars.Count; j++)
                    {
                        Collider[] components2 = cars[j].GetComponents<Collider>();
                        foreach (Collider other in components2)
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
        if (stationController != null && stationController.getState() == StationController.State.ACTIVE)
        {
            bool flag = carsRunning;
            // Cars stop driving five seconds before the duration ends, leaving time to coast; a
            // duration of 60 stops them at 55 s.
            carsRunning = runningForSeconds < (float)durationSettings.duration - 5f;
            for (int i = 0; i < cars.Count; i++)
            {
                runLoopSounds[i % runLoopSounds.Length].setParameter(cars[i].getVelocityPercentage());
                // Edge detection on the running flag: stop and start are sent once per transition,
                // not every tick.
                if (flag && !carsRunning)
                {
                    runLoopSounds[i % runLoopSounds.Length].stop();
                    cars[i].stop();
                }
                else if (!flag && carsRunning)
                {
                    cars[i].start();
                }
            }
            // Collision resolution runs before wall constraints so that a car pushed by another is
            // then kept inside the walls.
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
    /// Moves overlapping pairs apart, exchanges velocity along the contact normal, and refreshes
    /// the contact masks. collisionBuffer adds extra separation beyond the overlap depth.
    /// </summary>
    private void collideCars(float collisionBuffer = 0f)
    {
        capsuleCollisions.Clear();
        for (int i = 0; i < 12; i++)
        {
            currentCarCollisions[i] = 0;
        }
        // Broad phase: squared bound on centre distance, so pairs farther apart skip the exact
        // capsule test.
        float num = Mathf.Pow((bumperCarCapsules[0].height + bumperCarCapsules[0].radius) * 2f, 2f);
        for (int j = 0; j < 12; j++)
        {
            for (int k = j + 1; k < 12; k++)
            {
                if (Vector2.SqrMagnitude(bumperCarCapsules[j].center - bumperCarCapsules[k].center) > num)
                {
                    continue;
                }
                BumperCarCollision collision;
                // The test is run both ways because it samples only one endpoint of the first
                // capsule; when both hit, the deeper result wins.
                bool flag = testCollision(bumperCarCapsules[j], bumperCarCapsules[k], out collision);
                BumperCarCollision collision2;
                bool flag2 = testCollision(bumperCarCapsules[k], bumperCarCapsules[j], out collision2);
                if (flag && !flag2)
                {
                    capsuleCollisions.Add(collision);
                }
                else if (flag2 && !flag)
                {
                    capsuleCollisions.Add(collision2);
                }
                else if (flag & flag2)
                {
                    if (collision.depth >= collision2.depth)
                    {
                        capsuleCollisions.Add(collision);
                    }
                    else
                    {
                        capsuleCollisions.Add(collision2);
                    }
                }
            }
        }
        foreach (BumperCarCollision capsuleCollision in capsuleCollisions)
        {
            float num2 = capsuleCollision.capsuleA.mass + capsuleCollision.capsuleB.mass;
            float num3 = capsuleCollision.depth + collisionBuffer;
            // Each car is moved by the share of the separation weighted by the other car's mass;
            // with equal masses of 3 each moves half the depth.
            capsuleCollision.capsuleA.center += capsuleCollision.normal * num3 * (1f - capsuleCollision.capsuleA.mass / num2);
            capsuleCollision.capsuleB.center -= capsuleCollision.normal * num3 * (1f - capsuleCollision.capsuleB.mass / num2);
            Vector2 velocityAtPoint = capsuleCollision.capsuleA.getVelocityAtPoint(capsuleCollision.point);
            Vector2 velocityAtPoint2 = capsuleCollision.capsuleB.getVelocityAtPoint(capsuleCollision.point);
            Vector2 a = Vector2.Scale(capsuleCollision.normal, velocityAtPoint);
            Vector2 a2 = Vector2.Scale(capsuleCollision.normal, velocityAtPoint2);
            // Signed speed along the normal: the magnitude of the componentwise product, carrying
            // the sign of its dot with the normal.
            float num4 = a.magnitude * Mathf.Sign(Vector2.Dot(a, capsuleCollision.normal));
            float num5 = a2.magnitude * Mathf.Sign(Vector2.Dot(a2, capsuleCollision.normal));
            // One-dimensional elastic collision formulas giving the post-impact normal speeds of A
            // and B.
            float num6 = (capsuleCollision.capsuleA.mass - capsuleCollision.capsuleB.mass) / num2 * num4 + 2f * capsuleCollision.capsuleB.mass / num2 * num5;
            float num7 = 2f * capsuleCollision.capsuleB.mass / num2 * num4 + (capsuleCollision.capsuleB.mass - capsuleCollision.capsuleA.mass) / num2 * num5;
            capsuleCollision.capsuleA.applyForceAtPoint(capsuleCollision.point, capsuleCollision.normal, num6 * 2f);
            capsuleCollision.capsuleB.applyForceAtPoint(capsuleCollision.point, capsuleCollision.normal, num7 * 2f);
            float relativeVelocityMagnitude = (velocityAtPoint - velocityAtPoint2).magnitude;
            // IndexOf finds the car by reference, so capsules must be the same objects stored in
            // bumperCarCapsules.
            int carNumberA = bumperCarCapsules.IndexOf(capsuleCollision.capsuleA);
            int carNumberB = bumperCarCapsules.IndexOf(capsuleCollision.capsuleB);
            onCarCollision(carNumberA, carNumberB, relativeVelocityMagnitude);
            onCarCollision(carNumberB, carNumberA, relativeVelocityMagnitude);
        }
        for (int l = 0; l < 12; l++)
        {
            // Clears the bit for any pair not touching this tick, so the next contact fires
            // collisionEnter again.
            carCollisions[l] &= currentCarCollisions[l];
        }
    }

    private void onCarCollision(int carNumberA, int carNumberB, float relativeVelocityMagnitude)
    {
        // collisionEnter fires only on the first tick of a contact; collisionStay fires every tick
        // of it.
        if ((carCollisions[carNumberA] & (1 << carNumberB)) == 0)
        {
            carCollisions[carNumberA] |= (short)(1 << carNumberB);
            cars[carNumberA].collisionEnter(relativeVelocityMagnitude);
        }
        cars[carNumberA].collisionStay();
        currentCarCollisions[carNumberA] |= (short)(1 << carNumberB);
    }

    /// <summary>
    /// Narrow phase: picks the endpoint of a nearer to b, finds the closest point on b's segment,
    /// and reports overlap when that distance is under the sum of the radii. The normal points from
    /// b towards a and the depth is positive.
    /// </summary>
    private bool testCollision(BumperCar.BumperCarCapsule a, BumperCar.BumperCarCapsule b, out BumperCarCollision collision)
    {
        Vector2 vector = b.pointA - a.pointA;
        Vector2 vector2 = b.pointB - a.pointA;
        Vector2 vector3 = b.pointA - a.pointB;
        Vector2 vector4 = b.pointB - a.pointB;
        float sqrMagnitude = vector.sqrMagnitude;
        float sqrMagnitude2 = vector2.sqrMagnitude;
        float sqrMagnitude3 = vector3.sqrMagnitude;
        float sqrMagnitude4 = vector4.sqrMagnitude;
        // Uses pointB when either of its distances to b's ends is shorter than one of pointA's,
        // otherwise pointA.
        Vector2 vector5 = ((!(sqrMagnitude3 < sqrMagnitude) && !(sqrMagnitude3 < sqrMagnitude2) && !(sqrMagnitude4 < sqrMagnitude) && !(sqrMagnitude4 < sqrMagnitude2)) ? a.pointA : a.pointB);
        Vector2 vector6 = ClosestPointOnLineSegment(b.pointA, b.pointB, vector5);
        Vector2 vector7 = vector5 - vector6;
        float sqrMagnitude5 = vector7.sqrMagnitude;
        if (sqrMagnitude5 > Mathf.Pow(a.radius + b.radius, 2f))
        {
            collision = default(BumperCarCollision);
            return false;
        }
        float num = 0f - (Mathf.Sqrt(sqrMagnitude5) - a.radius - b.radius);
        collision = new BumperCarCollision
        {
            depth = num,
            normal = vector7.normalized,
            point = (vector5 + vector6) / 2f,
            capsuleA = a,
            capsuleB = b
        };
        return true;
    }

    private Vector2 ClosestPointOnLineSegment(Vector2 a, Vector2 b, Vector2 point)
    {
        Vector2 vector = b - a;
        // Projection parameter t along the segment; clamping to 0..1 keeps the result between a
        // and b. Zero-length segments divide by zero here.
        float num = Vector2.Dot(point - a, vector) / Vector2.Dot(vector, vector);
        return a + Mathf.Clamp01(num) * vector;
    }

    private void constrainCars()
    {
        for (int i = 0; i < 12; i++)
        {
            currentCarWallCollisions[i] = 0;
        }
        // Half the capsule's full length: centre to the tip of an end sphere, used as a coarse
        // check before the exact wall test.
        float num = bumperCarCapsules[0].height / 2f + bumperCarCapsules[0].radius;
        for (int j = 0; j < 12; j++)
        {
            BumperCar.BumperCarCapsule capsule = bumperCarCapsules[j];
            if (capsule.center.x < (0f - xSize) / 2f + 0.13f + num)
            {
                constrainCarSide(j, capsule, Vector2.left * (xSize / 2f - 0.13f), 1);
            }
            if (capsule.center.x > xSize / 2f - 0.13f - num)
            {
                constrainCarSide(j, capsule, Vector2.right * (xSize / 2f - 0.13f), 2);
            }
            if (capsule.center.y < (0f - zSize) / 2f + 0.13f + num)
            {
                constrainCarSide(j, capsule, Vector2.down * (zSize / 2f - 0.13f), 3);
            }
            if (capsule.center.y > zSize / 2f - 0.13f - num)
            {
                constrainCarSide(j, capsule, Vector2.up * (zSize / 2f - 0.13f), 4);
            }
        }
        for (int k = 0; k < 12; k++)
        {
            carWallCollisions[k] &= currentCarWallCollisions[k];
        }
    }

    /// <summary>
    /// side points from the ride centre to a wall, with length equal to the wall's distance inset
    /// by the collision buffer. num2 is how far the farther capsule end, plus radius, pokes past
    /// that wall.
    /// </summary>
    private void constrainCarSide(int carIndex, BumperCar.BumperCarCapsule capsule, Vector2 side, int wallIndex)
    {
        Vector2 pointA = capsule.pointA;
        Vector2 pointB = capsule.pointB;
        float num = Mathf.Max(Mathf.Abs(side.x), Mathf.Abs(side.y));
        float sqrMagnitude = Vector2.Scale(pointA, side.normalized).sqrMagnitude;
        float sqrMagnitude2 = Vector2.Scale(pointB, side.normalized).sqrMagnitude;
        float num2 = Mathf.Sqrt(Mathf.Max(sqrMagnitude, sqrMagnitude2)) + capsule.radius - num;
        if (!(num2 <= 0f))
        {
            capsule.center -= side.normalized * num2;
            // The force is applied at the end that penetrates most, on its outer edge, so the wall
            // also turns the car.
            Vector2 vector = ((!(sqrMagnitude >= sqrMagnitude2)) ? (pointB + side.normalized * capsule.radius) : (pointA + side.normalized * capsule.radius));
            float magnitude = Vector2.Scale(capsule.getVelocityAtPoint(vector), side.normalized).magnitude;
            capsule.applyForceAtPoint(vector, 0f - side.normalized, magnitude * 2f);
            if ((carWallCollisions[carIndex] & (1 << wallIndex)) == 0)
            {
                carWallCollisions[carIndex] |= (byte)(1 << wallIndex);
                cars[carIndex].collisionEnter(magnitude);
            }
            cars[carIndex].collisionStay();
            currentCarWallCollisions[carIndex] |= (byte)(1 << wallIndex);
        }
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        // Guests leave only when the full duration has passed, five seconds after the cars stop.
        return runningForSeconds >= (float)durationSettings.duration;
    }

    public override float getExcitementRating()
    {
        float num = base.getExcitementRating();
        if (footballModeSettings.value)
        {
            num += 0.05f;
        }
        return num;
    }

    protected override void OnDestroy()
    {
        // Only the duration handler is removed here; the football handler stays subscribed.
        durationSettings.OnValueChanged -= onDurationChanged;
        base.OnDestroy();
    }

    private void onDurationChanged()
    {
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
        // Assumes football mode is on; the balls are null otherwise.
        return bumperCarBalls[RandomGenerator.Instance().Range(0, 3)].transform.localPosition;
    }

    private void spawnDespawnFootball()
    {
        // Brings the three ball slots in line with the toggle: destroys balls when it is off and
        // creates missing ones when it is on.
        for (int i = 0; i < 3; i++)
        {
            if (!footballModeSettings.value && bumperCarBalls[i] != null)
            {
                DestroyPart(bumperCarBalls[i].gameObject);
                bumperCarBalls[i] = null;
            }
            else if (footballModeSettings.value && bumperCarBalls[i] == null)
            {
                bumperCarBalls[i] = UnityEngine.Object.Instantiate(bumperCarBallGO, base.transform);
                bumperCarBalls[i].bumperCars = this;
                // Stacks the balls one radius apart in height with a small random sideways offset
                // so they do not start exactly on top of each other.
                bumperCarBalls[i].transform.position = base.transform.position + Vector3.up * bumperCarBalls[i].getRadius() * (float)(i + 1) + Vector3.right * UnityEngine.Random.Range(0.01f, 0.3f) + Vector3.forward * UnityEngine.Random.Range(0.01f, 0.3f);
            }
        }
    }

    public override float gaugeInterest(IAttractionRider attractionRider)
    {
        float num = base.gaugeInterest(attractionRider);
        if (footballModeSettings.value)
        {
            num *= 1.05f;
        }
        return num;
    }
}
