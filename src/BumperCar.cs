/*
 * Simulates a bumper car as a 2D capsule (center, angle in degrees, speed and spin) in the arena's
 * local XZ plane and copies that pose onto a Rigidbody every tick. tick runs either the driving
 * logic (steer toward a random target, back up when stuck, throw sparks) or the stopped logic,
 * then integrates the capsule and calls updateRigidbody. The capsule object holds all motion state
 * and is handed in through Initialize, so bumperCars must be assigned and Initialize called before
 * start or tick. Collisions only play bump sounds here; collisionStay caps speed to what the car
 * actually achieved.
 */
using System;
using Unity.Mathematics;
using UnityEngine;

public class BumperCar : MonoBehaviour
{
	/// <summary>
	/// Pose and motion state for one car; height and radius carry no [Serialized] tag, unlike the
	/// other fields.
	/// </summary>
	public class BumperCarCapsule : SerializedRawObject
	{
		[Serialized]
		public float angle;

		[Serialized]
		public float angularDrag;

		[Serialized]
		public float angularVelocity;

		[Serialized]
		public float backTime;

		[Serialized]
		public Vector2 center;

		public float height;

		[Serialized]
		public float mass;

		[Serialized]
		public Vector2 previousCenter;

		public float radius;

		[Serialized]
		public float stuckTime;

		[Serialized]
		public Vector2 targetPosition;

		[Serialized]
		public float velocity;

		[Serialized]
		public float targetTime;

		[Serialized]
		public float backupStart;

		public Vector2 forward => Vector2.up.Rotate(0f - angle);

		/// <summary>
		/// pointA and pointB are the capsule segment's ends, half the height ahead of and behind
		/// the center along forward; with height 2 each is one unit from the center.
		/// </summary>
		public Vector2 pointA => center + forward * (height / 2f);

		public Vector2 pointB => center - forward * (height / 2f);

		/// <summary>
		/// applyCapsuleMovement treats this as the per-second turn rate, so an angularVelocity of
		/// 0.5 turns the car 30 degrees each second.
		/// </summary>
		public float angularVelocityDegreesPerSecond => angularVelocity * 60f;

		public Vector2 getVelocityAtPoint(Vector2 point)
		{
			return (point - center).Rotate(0f - angularVelocityDegreesPerSecond) + forward * velocity + center - point;
		}

		/// <summary>
		/// Only the spin changes, by minus the product of the normal's right and forward components
		/// times strength; a normal at 45 degrees between right and forward gives about -0.5 times
		/// strength, and a normal along either axis gives zero.
		/// </summary>
		public void applyForceAtPoint(Vector2 point, Vector2 normal, float strength)
		{
			float rightDot = Vector2.Dot(Vector2.right.Rotate(0f - angle), normal);
			float forwardDot = Vector2.Dot(forward, normal);
			angularVelocity += (-rightDot * forwardDot * strength);
		}

		public bool getIsDeserialized()
		{
			return isDeserialized;
		}
	}

	/// <summary>
	/// start resets angularDrag to this value through the literal 0.8f, and stop multiplies
	/// whatever is there by 4.
	/// </summary>
	public const float defaultAngularDrag = 0.8f;

	/// <summary>
	/// Same rate as the literal 1.5f that tickStopped uses to slow the car.
	/// </summary>
	private const float defaultDrag = 1.5f;

	/// <summary>
	/// onStartRide adds between 0 and 1 to this base, depending on the rider's weight.
	/// </summary>
	public const float defaultMass = 3f;

	/// <summary>
	/// Also acts as a marker: tickRunning compares the mass to it to boost steering and shorten the
	/// spark cooldown.
	/// </summary>
	private const float stathamMass = 300f;

	[UnityEngine.SerializeField]
	private CaldavoEvent bumpSmallSound;

	[UnityEngine.SerializeField]
	private CaldavoEvent bumpLargeSound;

	[UnityEngine.SerializeField]
	private CaldavoEvent sparkSound;

	[UnityEngine.SerializeField]
	private ParticleSystem sparksGO;

	[NonSerialized]
	public BumperCars bumperCars;

	/// <summary>
	/// Null until Initialize, and start, tick and updateRigidbody read it without checking.
	/// </summary>
	public BumperCarCapsule capsule
	{
		get;
		private set;
	}

	public bool initialized
	{
		get;
		private set;
	}

	/// <summary>
	/// Offset of the capsule center from the transform pivot; updateRigidbody rotates it by the
	/// car's yaw and subtracts it.
	/// </summary>
	private Vector3 capsuleTransformOffset;

	/// <summary>
	/// Velocity is clamped to the range from minus maxBackwardVelocity (about 0.741) to
	/// maxForwardVelocity (about 0.926) at the end of tickRunning.
	/// </summary>
	private const float maxForwardVelocity = 5.4f / 5.832f;

	private const float maxBackwardVelocity = 4.32f / 5.832f;

	private Rigidbody rigidBody;

	/// <summary>
	/// Seconds left before sparks may play again; start randomizes it between 0 and 20.
	/// </summary>
	private float sparkCooldown;

	private Transform sparker;

	private Renderer meshRenderer;

	private ParticleSystem sparks;

	private bool running;

	public PooledLinkedListNode<IFixedUpdateEvent> fixedUpdateListNode
	{
		get;
		set;
	}

	/// <summary>
	/// Rigidbody angular speed is capped at 3 radians per second. If there is no "sparker" child,
	/// sparks ends up with no parent, and tickRunning then never plays it.
	/// </summary>
	private void Awake()
	{
		rigidBody = GetComponent<Rigidbody>();
		rigidBody.maxAngularVelocity = 3f;
		sparker = base.transform.Find("sparker");
		meshRenderer = GetComponent<Renderer>();
		sparks = UnityEngine.Object.Instantiate(sparksGO);
		sparks.transform.parent = sparker;
		sparks.transform.localPosition = Vector3.zero;
		sparks.transform.localRotation = Quaternion.identity;
	}

	/// <summary>
	/// bumperCars must already be set, because isPreview is read here. A hard update snaps the car
	/// to the capsule pose for non-preview cars; preview cars stay where they are.
	/// </summary>
	public void Initialize(BumperCarCapsule capsule, bool running, Vector3 capsuleTransformOffset)
	{
		initialized = true;
		this.capsule = capsule;
		this.running = running;
		this.capsuleTransformOffset = capsuleTransformOffset;

		if (!bumperCars.isPreview)
		{
			updateRigidbody(true);
		}
	}

	/// <summary>
	/// Only acts when stopped. It zeroes the car's motion and calls newTarget, which also sets a
	/// new targetTime.
	/// </summary>
	public void start()
	{
		if (!running)
		{
			running = true;
			capsule.velocity = 0f;
			capsule.angularVelocity = 0f;
			capsule.angularDrag = 0.8f;
			capsule.backTime = 0f;
			capsule.stuckTime = 0f;
			sparkCooldown = UnityEngine.Random.Range(0f, 20f);
			newTarget();
		}
	}

	/// <summary>
	/// With the default drag this raises angularDrag from 0.8 to 3.2, so the car stops spinning
	/// sooner; forward speed is then slowed by tickStopped.
	/// </summary>
	public void stop()
	{
		if (running)
		{
			running = false;
			capsule.angularDrag *= 4f;
		}
	}

	/// <summary>
	/// Uses the first Person found among the children. For example, a weight of 1.125 gives a mass
	/// of 3.5; a weight at or below 0.25 gives 3, and a weight at or above 2 gives 4. A rider
	/// matching one specific first and last name gets 300.
	/// </summary>
	public void onStartRide()
	{
		Person rider = GetComponentInChildren<Person>();
		float mass = defaultMass;

		if (rider != null)
		{
			if (rider.hasName("Jason", "Statham"))
			{
				mass = stathamMass;
			}
			else
			{
				mass += Mathf.InverseLerp(0.25f, 2f, rider.Weight);
			}
		}

		capsule.mass = mass;
	}

	/// <summary>
	/// Velocities change first, then the capsule is integrated, and only then is the Rigidbody
	/// moved softly.
	/// </summary>
	public void tick()
	{
		if (running)
			tickRunning();
		else
			tickStopped();
		
		applyCapsuleMovement();
		updateRigidbody(false);
	}

	/// <summary>
	/// There are two modes. While backTime is positive the car accelerates backward and divides its
	/// spin by 10 each tick. Otherwise it accelerates forward, steers toward targetPosition, checks
	/// whether it is stuck and may throw sparks.
	/// </summary>
	private void tickRunning()
	{
		capsule.targetTime -= Time.deltaTime;
		if (capsule.backTime > 0f)
		{
			capsule.velocity -= 4.32f / 5.832f * Time.deltaTime;
			capsule.angularVelocity /= 10f;
			capsule.backTime -= Time.deltaTime;
			if (capsule.backTime <= 0f)
			{
				newTarget();
			}
		}
		else
		{
			capsule.velocity += 5.4f / 5.832f * Time.deltaTime;
			Vector2 toTarget = capsule.targetPosition - capsule.center;
			float targetAngle = Mathf.Atan2(toTarget.y, toTarget.x);
			Vector2 heading = capsule.forward;
			// DeltaAngle gives the heading angle minus the target angle. For example, with the
			// target 90 degrees counterclockwise and no spin this is -90, divided by 45 gives -2,
			// and the clamp makes it -0.8. Subtracting angularVelocity damps steering that is
			// already turning.
			float steering = Mathf.Clamp(Mathf.DeltaAngle(targetAngle * 57.29578f, Mathf.Atan2(heading.y, heading.x) * 57.29578f) / 45f - capsule.angularVelocity, -0.8f, 0.8f);

			if (capsule.mass == stathamMass)
			{
				steering *= 20f;
			}

			// Heavier cars turn more slowly: with mass 3 the -0.8 above adds about -0.267. The ×20
			// boost means the 300 mass responds as if its mass were 15.
			capsule.angularVelocity += steering / capsule.mass;
			Vector2 movement = capsule.center - capsule.previousCenter;
			// The car counts as stuck if it is pushing forward but moved backward along forward,
			// or moved less than 0.01 units since the last tick. Once stuckTime passes backupStart
			// it backs up for 0.25–1 seconds from a standstill.
			if (capsule.velocity > 0f && (Vector2.Dot(movement, capsule.forward) < 0f || movement.sqrMagnitude < Mathf.Pow(0.01f, 2f)))
			{
				capsule.stuckTime += Time.deltaTime;
				if (capsule.stuckTime > capsule.backupStart)
				{
					capsule.backTime = RandomGenerator.Instance().Range(0.25f, 1f);
					capsule.velocity = 0f;
				}
			}
			else
			{
				sparkCooldown -= Time.deltaTime;
				// Sparks need more than half the top forward speed, a visible renderer, a sparker
				// and an expired cooldown.
				if (capsule.velocity > maxForwardVelocity * 0.5f && meshRenderer.isVisible && sparker != null && sparkCooldown < 0f)
				{
					sparks.Play();
					if (capsule.mass == stathamMass)
					{
						sparkCooldown = UnityEngine.Random.Range(0.3f, 3f);
					}
					else
					{
						sparkCooldown = UnityEngine.Random.Range(2f, 15f);
					}

					sparkSound.playFlat(sparker);
				}
				capsule.stuckTime = 0f;
				// A new target is picked when the car is within 0.75 units of it or its time runs
				// out.
				if (toTarget.magnitude < 0.75f || capsule.targetTime < 0f)
				{
					newTarget();
				}
			}
		}
		// The clamp applies in both modes. previousCenter is taken before applyCapsuleMovement, so
		// the next tick's movement includes this tick's step and any change made to center in
		// between.
		capsule.velocity = Mathf.Clamp(capsule.velocity, -maxBackwardVelocity, maxForwardVelocity);
		capsule.previousCenter = capsule.center;
	}

	/// <summary>
	/// When the first station controller waits for entering guests, the car is frozen. Otherwise
	/// speed decays: a deltaTime of 0.02 multiplies it by 0.97. Spin is damped only in
	/// applyCapsuleMovement.
	/// </summary>
	private void tickStopped()
	{
		if (bumperCars.getStationControllers()[0].getState() == StationController.State.WAITING_FOR_ENTERING_GUESTS)
		{
			capsule.velocity = 0f;
			capsule.angularVelocity = 0f;
		}
		else
		{
			capsule.velocity *= 1f - Mathf.Clamp01(1.5f * Time.deltaTime);
		}
	}

	/// <summary>
	/// Clamp01 keeps the damping factor between 0 and 1 even for large frames; with a drag of 0.8
	/// and a deltaTime of 0.02 the spin is multiplied by 0.984.
	/// </summary>
	private void applyCapsuleMovement()
	{
		capsule.center += capsule.forward * capsule.velocity * Time.deltaTime;
		capsule.angle += capsule.angularVelocityDegreesPerSecond * Time.deltaTime;
		capsule.angularVelocity *= 1f - Mathf.Clamp01(capsule.angularDrag * Time.deltaTime);
	}

	/// <summary>
	/// Capsule (x, y) becomes local (x, 0, z) in the arena, minus the rotated pivot offset, and is
	/// then converted to world space. A hard update teleports both the transform and the body and
	/// also queues MovePosition and MoveRotation to the same pose. A soft update only queues the
	/// moves.
	/// </summary>
	public void updateRigidbody(bool hard)
	{
		// quaternion.Euler from Unity.Mathematics takes radians, hence the Deg2Rad; the result
		// converts implicitly to Quaternion.
		Quaternion capsuleRotation = quaternion.Euler(0f, capsule.angle * Mathf.Deg2Rad, 0f);
		Vector3 worldPosition = bumperCars.transform.TransformPoint(new Vector3(capsule.center.x, 0f, capsule.center.y) - capsuleRotation * capsuleTransformOffset);
		Quaternion rotation = bumperCars.transform.rotation * capsuleRotation;

		if (hard)
		{
			base.transform.SetPositionAndRotation(worldPosition, rotation);
			rigidBody.position = worldPosition;
			rigidBody.rotation = rotation;
			rigidBody.MovePosition(worldPosition);
			rigidBody.MoveRotation(rotation);
		}
		else
		{
			rigidBody.MovePosition(worldPosition);
			rigidBody.MoveRotation(rotation);
		}
	}

	/// <summary>
	/// Measured against forward top speed, so full reverse reads about 0.8 (4.32/5.4).
	/// </summary>
	public float getVelocityPercentage()
	{
		return Mathf.Abs(capsule.velocity) / maxForwardVelocity;
	}

	/// <summary>
	/// Caps speed at 1.4 times the speed actually reached over one fixed step. For example, moving
	/// 0.01 units in 0.02 seconds allows at most 0.7, so a blocked car stops building speed.
	/// </summary>
	public void collisionStay()
	{
		Vector2 movement = capsule.center - capsule.previousCenter;
		float maxSpeed = movement.magnitude / Time.fixedDeltaTime * 1.4f;
		capsule.velocity = Mathf.Clamp(capsule.velocity, -0f - maxSpeed, maxSpeed);
	}

	private void OnCollisionEnter(Collision collision)
	{
		collisionEnter(collision.relativeVelocity.magnitude);
	}

	/// <summary>
	/// Above 1.3 the large bump plays, above 0.7 up to 1.3 the small one, and at 0.7 or below
	/// nothing plays.
	/// </summary>
	public void collisionEnter(float relativeVelocityMagnitude)
	{
		if (relativeVelocityMagnitude > 1.3f)
		{
			bumpLargeSound.playFlat(base.transform);
		}
		else if (relativeVelocityMagnitude > 0.7f)
		{
			bumpSmallSound.playFlat(base.transform);
		}
	}

	/// <summary>
	/// In football mode outside multiplayer, when the integer draw returns 0, the car chases the
	/// ball's current x/z for 10–15 seconds. Otherwise it picks a point inset 0.5 from each wall
	/// for 5–10 seconds; an xSize of 10 gives x between -4.5 and 4.5.
	/// </summary>
	private void newTarget()
	{
		if (!CommandController.Instance.isInMultiplayerMode() && bumperCars.isInFootballMode() && RandomGenerator.Instance().Range(0, 4) == 0)
		{
			Vector3 randomFootballPosition = bumperCars.getRandomFootballPosition();
			capsule.targetPosition = new Vector2(randomFootballPosition.x, randomFootballPosition.z);
			capsule.targetTime = RandomGenerator.Instance().Range(10f, 15f);
		}
		else
		{
			capsule.targetPosition = new Vector2(RandomGenerator.Instance().Range((0f - bumperCars.xSize) / 2f + 0.5f, bumperCars.xSize / 2f - 0.5f), RandomGenerator.Instance().Range((0f - bumperCars.zSize) / 2f + 0.5f, bumperCars.zSize / 2f - 0.5f));
			capsule.targetTime = RandomGenerator.Instance().Range(5f, 10f);
		}
		capsule.stuckTime = 0f;
	}
}
