/*
 * Simulates one boat-like car on a river rapids ride: it drifts sideways within the channel,
 * wobbles, splashes and is slowed or jostled by bumps from neighbouring cars. applyPhysics runs
 * each simulation step. It randomly perturbs the sideways offset and the train speed, clamps the
 * offset to the channel walls and smooths the wobble targets. repositionInWorld then renders the
 * car between the previous and current step, using the stored offsets and the interpolated
 * rendering values. bump() raises a shared bump count that weakens later random motion, and the
 * count decays over time in applyPhysics.
 */
using System;
using UnityEngine;

public class RiverRapidsCar : SpinningCar
{
	public CaldavoEvent splashSmallSound;
	public CaldavoEvent splashLargeSound;
	public CaldavoEvent bumpSound;
	public float radius;
	public AnimationCurve wobbleCurve;
	/// <summary>
	/// Lateral speed of the sideways drift; it is integrated into offsetDistance and damped each
	/// physics step.
	/// </summary>
	[NonSerialized]
	[Serialized]
	public float offsetVelocity;
	public float bumpAnimationTime;
	public float bumpStartupTime;
	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public int bumps;
	public const int maxBumps = 18;
	public Transform bowsplashTransform;
	public ParticleSystem bowsplashParticleSystem;
	public ParticleSystem whitewaterSplashesParticleSystem;
	public GameObject bumpParticleSystemGO;
	[Velocity("Velocity in m/s for the bowsplash to start fading in")]
	public float bowsplashLowerVelocity;
	[Velocity("Velocity in m/s for the bowsplash to be fully visible")]
	public float bowsplashUpperVelocity;
	[Velocity("Velocity in m/s for the bump splash to start fading in")]
	public float bumpLowerVelocity;
	[Velocity("Velocity in m/s for the bump splash to be fully visible")]
	public float bumpUpperVelocity;
	public float otherCarClipMeters = 0.05f;
	public float bumpFactor = 0.9f;
	public float rapidsFactor = 2.1f;
	public float bumpInterval = 0.2f;
	public int bumpParticlesBurst = 200;
	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private float previousOffsetDistance;
	public float whitewaterSplashesLowerWobble;
	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private float bumpTimer;
	private float bumpTime;
	private float bumpVelocityInMetersPerSecond;
	private float bowsplashRateOverTimeBase;
	private float whitewaterSplashesRateOverTimeBase;
	private float collisionCheckTangentDistance;
	private float collisionCheckSideDistance;
	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private float randomVelocityDirection = -1f;
	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private float randomOffsetVelocityDirection = -1f;
	/// <summary>
	/// Written each physics step and read through Lerp while rendering, so motion stays smooth
	/// between steps.
	/// </summary>
	private Car.RenderingValue<float> wobble = new Car.RenderingValue<float>();
	private Car.RenderingValue<float> waveOffsetScale = new Car.RenderingValue<float>();
	private Car.RenderingValue<float> trainAbsVelocity = new Car.RenderingValue<float>();
	/// <summary>
	/// Latched flag used to play a splash sound once per deceleration event instead of every frame.
	/// </summary>
	private bool hitSplashTrehshold;
	private float previousVelocity;
	private const float splashThreshold = 3.3333335f;
	/// <summary>
	/// Static, so every car of this type shares one pool for the bump particle prefab.
	/// </summary>
	private static bool bumpParticlePoolCreated;

	/// <summary>
	/// Signed sideways distance from the track centre line, added along the side vector in
	/// updateWorldPositionFromTrackPosition.
	/// </summary>
	[Serialized]
	public float offsetDistance
	{
		get;
		set;
	}

	protected override void Awake()
	{
		base.Awake();
		// The two distances form a right triangle whose hypotenuse is radius, so the check points
		// lie on the car's round outline, ahead of and behind the centre and out to the side.
		collisionCheckTangentDistance = radius * Mathf.Cos(1.1780972f);
		collisionCheckSideDistance = Mathf.Sqrt(radius * radius - collisionCheckTangentDistance * collisionCheckTangentDistance);
		bowsplashRateOverTimeBase = bowsplashParticleSystem.emission.rateOverTimeMultiplier;
		whitewaterSplashesRateOverTimeBase = whitewaterSplashesParticleSystem.emission.rateOverTimeMultiplier;
		// The first car to wake creates the pool, and later cars reuse it.
		if (!bumpParticlePoolCreated)
		{
			bumpParticlePoolCreated = true;
			ObjectPoolExtensions.CreatePool(bumpParticleSystemGO);
		}
	}

	public override void Initialize()
	{
		base.Initialize();
		if (!isPreview)
		{
			// A multiplayer load already carries the serialized directions, so they are only
			// rolled fresh otherwise. Mathf.Sign returns 1 for zero, which keeps each value at
			// exactly plus or minus one.
			if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
			{
				randomVelocityDirection = Mathf.Sign(train.randomGenerator.Range(-1f, 1f));
				randomOffsetVelocityDirection = Mathf.Sign(train.randomGenerator.Range(-1f, 1f));
			}
		}
	}

	public override void reset()
	{
		base.reset();
		offsetVelocity = 0f;
		// Both offsets are zeroed together so interpolation does not slide the car in from an old
		// position.
		previousOffsetDistance = offsetDistance = 0f;
	}

	protected void OnBecameVisible()
	{
		whitewaterSplashesParticleSystem.gameObject.SetActive(false);
	}

	protected void OnBecameInvisible()
	{
		whitewaterSplashesParticleSystem.gameObject.SetActive(false);
	}

	public float getBumpFactor()
	{
		// Example: 7 bumps gives FloorToInt(1.4) = 1, so the result is bumpFactor / 2, or 0.45
		// with the default value.
		return bumpFactor / (1 + Mathf.FloorToInt(bumps / 5f));
	}

	public float getRapidsFactor()
	{
		// The factor falls off by the cube of the bump count. With the default value, 2 bumps
		// gives 2.1 / 9 ≈ 0.233. The largest count, 18, gives 5832, which stays well inside int
		// range.
		return rapidsFactor / (1f + bumps * bumps * bumps);
	}

	public override void reposition(float deltaTime, float position, int lane, Car previousCar)
	{
		base.reposition(deltaTime, position, lane, previousCar);
		if (train != null)
		{
			// Absolute train speed is stored for rendering, where splash detection compares it
			// between frames.
			trainAbsVelocity.Set(Mathf.Abs(train.velocity));
		}
	}

	protected override void applyPhysics(float deltaTime, float frontAxisPosition, float backAxisPosition, Vector3 frontTangent, float latG)
	{
		base.applyPhysics(deltaTime, frontAxisPosition, backAxisPosition, frontTangent, latG);
		previousOffsetDistance = offsetDistance;
		// When no bumps remain and a full interval has not passed, the timer restarts. The first
		// decay after a new bump then waits a full interval.
		bumpTimer += deltaTime;
		if (bumpTimer >= bumpInterval)
		{
			bumpTimer -= bumpInterval;
			if (bumps > 0)
			{
				bumps--;
			}
		}
		else if (bumps == 0)
		{
			bumpTimer = 0f;
		}
		TrackSegment4 currentSegment = track.trackSegments[(int)currentTrackPosition];
		if (!(train as RiverRapidsTrain).isQueuingInStation() && !(train as RiverRapidsTrain).isBlockedByStaticObject)
		{
			// Lateral G pushes the car against the curve, scaled by a random 0.5 to 1.
			offsetVelocity += -latG * train.randomGenerator.Range(0.5f, 1f) * 3f * deltaTime;
			// With probability of about 1.6 × deltaTime per step, the push direction flips. At 60
			// steps per second that is roughly 1.6 flips per second on average.
			if (train.randomGenerator.value < 1.6f * deltaTime)
			{
				randomVelocityDirection = -randomVelocityDirection;
			}
			if (train.randomGenerator.value < 2.3f * deltaTime)
			{
				randomOffsetVelocityDirection = -randomOffsetVelocityDirection;
			}
			float randomFactor = 1f;
			if (currentSegment.isRapids)
			{
				randomFactor *= getRapidsFactor();
			}
			if (!isInStation && !isOnLift)
			{
				// Stations and lifts get no random motion. On rapids the push is scaled by
				// getRapidsFactor, so a car that has just been bumped jitters less.
				offsetVelocity += randomVelocityDirection * train.randomGenerator.Range(0f, 1f) * 0.7f * randomFactor * deltaTime;
				if (randomOffsetVelocityDirection > 0f)
				{
					// Speeding up is capped at 15% per second while slowing can reach 46%, so on
					// average the random changes slow the train.
					train.velocity += train.velocity * train.randomGenerator.Range(0f, 1f) * 0.15f * randomFactor * deltaTime;
				}
				else
				{
					train.velocity -= train.velocity * train.randomGenerator.Range(0f, 1f) * 0.46f * randomFactor * deltaTime;
				}
			}
			offsetDistance += offsetVelocity * (1f / 3f) * deltaTime;
			float railWidth = track.TrackedRide.meshGenerator.getRailWidth(currentSegment, frontAxisPosition - (int)frontAxisPosition);
			// Half the channel width minus the car radius is the largest offset before the hull
			// would reach the wall.
			float maxOffset = railWidth / 2f - radius;
			float frontCheckPosition = track.getTForDistance(currentTrackPosition, collisionCheckTangentDistance, 0);
			float backCheckPosition = track.getTForDistance(currentTrackPosition, -collisionCheckTangentDistance, 0);
			TrackSegment4 frontSegment = track.trackSegments[(int)frontCheckPosition];
			float frontMaxOffset = maxOffset;
			// The checks ahead and behind use the neighbouring segment's width only if it is the
			// same segment or a connected one; otherwise the current width limits them.
			if (frontSegment == currentSegment || currentSegment.isConnectedToNextSegment)
			{
				frontMaxOffset = track.TrackedRide.meshGenerator.getRailWidth(frontSegment, frontCheckPosition - (int)frontCheckPosition) / 2f - collisionCheckSideDistance;
			}
			TrackSegment4 backSegment = track.trackSegments[(int)backCheckPosition];
			float backMaxOffset = maxOffset;
			if (backSegment == currentSegment || currentSegment.isConnectedToPreviousSegment)
			{
				backMaxOffset = track.TrackedRide.meshGenerator.getRailWidth(backSegment, backCheckPosition - (int)backCheckPosition) / 2f - collisionCheckSideDistance;
			}
			// The tightest of the three limits wins, so a narrowing channel ahead or behind pulls
			// the car inward.
			float allowedOffset = Mathf.Min(maxOffset, frontMaxOffset, backMaxOffset);
			// When the car hits a wall, the offset is pinned and an outward velocity is reversed
			// at 30% strength, a soft bounce. A velocity already heading back inward is left
			// alone.
			if (offsetDistance > allowedOffset)
			{
				offsetDistance = allowedOffset;
				if (offsetVelocity > 0f)
				{
					offsetVelocity = -offsetVelocity * 0.3f;
				}
			}
			else if (offsetDistance < -allowedOffset)
			{
				offsetDistance = -allowedOffset;
				if (offsetVelocity < 0f)
				{
					offsetVelocity = -offsetVelocity * 0.3f;
				}
			}
			if (!currentSegment.isRapids)
			{
				// Outside rapids, a car beyond the centre zone is pushed back toward the centre.
				// The push grows through the edge zone and is capped by the 0.7 factor.
				float centerZone = (track.TrackedRide.meshGenerator.trackWidth - radius) / 2f;
				float edgeZone = (railWidth - track.TrackedRide.meshGenerator.trackWidth - radius) / 2f;
				float absOffset = Mathf.Abs(offsetDistance);
				if (absOffset > centerZone)
				{
					float pushBack = Mathfx.Hermite(0f, 0.6f, Mathf.Clamp01((absOffset - centerZone) / edgeZone) * 0.7f) * -Mathf.Sign(offsetDistance);
					offsetVelocity += pushBack * deltaTime;
				}
			}
		}
		// About 65% of lateral speed is removed per second, so drift dies out once pushes stop.
		offsetVelocity -= offsetVelocity * 0.65f * deltaTime;
		updateWorldPositionFromTrackPosition();
		float targetWaveOffsetScale = 1f;
		float minWobble = 0.15f;
		if (isInStation || isOnLift)
		{
			targetWaveOffsetScale = 0f;
			minWobble = 0f;
		}
		// Stations and lifts drop the baseline wobble and wave motion to zero, while rapids add to
		// both.
		float targetWobble = minWobble + Mathf.Abs(latG) * 10f;
		if (currentSegment.isRapids)
		{
			targetWaveOffsetScale *= 1.25f;
			targetWobble += 0.5f;
		}
		float currentWobble = wobble.current;
		if (bumpTime > 0f && bumpVelocityInMetersPerSecond > 0f)
		{
			bumpTime -= Time.deltaTime;
			// Bump strength ranges from 0.4 to 1.0, rising with impact speed between the two
			// bounds.
			float bumpStrength = 0.4f + Mathf.InverseLerp(0.8333334f, 3.888889f, bumpVelocityInMetersPerSecond) * 0.6f;
			// Over bumpStartupTime the target blends into a bump-raised wobble, which then eases
			// off as bumpTime runs down.
			targetWobble = Mathf.Lerp(targetWobble, Mathf.Clamp01(targetWobble + Mathfx.Hermite(0f, 1f, bumpTime / bumpAnimationTime) * bumpStrength), Mathf.Clamp01((bumpAnimationTime - bumpTime) / bumpStartupTime));
			currentWobble = Mathf.Lerp(currentWobble, targetWobble, Time.deltaTime * 3f);
		}
		// At low train speed the wobble is scaled by at least one half, so a nearly stopped boat
		// still rocks.
		targetWobble = Mathf.Clamp(targetWobble, minWobble, 1f) * Mathf.Max(0.5f, Mathf.InverseLerp(0f, 1.388889f, train.velocity));
		wobble.Set(Mathf.Clamp01(Mathf.Lerp(currentWobble, targetWobble, Time.deltaTime / 2f)));
		waveOffsetScale.Set(Mathf.Lerp(waveOffsetScale.current, targetWaveOffsetScale, Time.deltaTime / 2f));
	}

	public override void updateWorldPositionFromTrackPosition()
	{
		base.updateWorldPositionFromTrackPosition();
		Vector3 normal = track.getNormalPoint(currentTrackPosition);
		// The cross product of normal and tangent gives the sideways direction along which
		// offsetDistance moves the car.
		Vector3 side = Vector3.Cross(normal.normalized, track.getTangentPoint(currentTrackPosition)).normalized;
		currentFrontWorldPosition += side * offsetDistance;
	}

	public override void repositionInWorld()
	{
		base.repositionInWorld();
		if (train == null)
		{
			return;
		}
		float interpolationFactor = getAnimationInterpolationFactor();
		Vector3 normal = track.getNormalPoint(renderedTrackPosition).normalized;
		Vector3 tangent = track.getTangentPoint(renderedTrackPosition).normalized;
		Vector3 side = Vector3.Cross(normal, tangent).normalized;
		// The offset is interpolated with the same factor as the rendered track position, so drift
		// stays in step with forward motion.
		Vector3 worldPosition = renderedWorldPosition + side * Mathf.Lerp(previousOffsetDistance, offsetDistance, interpolationFactor);
		if (meshRenderer.isVisible && !train.isPositioningForLettingGuestsInOrOut)
		{
			float currentWaveOffsetScale = waveOffsetScale.Lerp(interpolationFactor);
			float currentWobble = wobble.Lerp(interpolationFactor);
			// A small bob of up to 0.06 units, phased by world position so neighbouring cars do
			// not bob in unison.
			carRotationAxis.transform.localPosition = Vector3.up * ((-0.03f + 0.03f * Mathf.Sin(Time.time + worldPosition.x + worldPosition.y)) * currentWaveOffsetScale);
			carRotationAxis.localEulerAngles = new Vector3(0f, carRotationAxis.localEulerAngles.y, 0f);
			float pitchTime = Mathf.Max(0f, Time.time);
			float rollTime = Mathf.Max(0f, Time.time);
			// Roll is scaled 7.5 times more than pitch, so the wobble shows mostly as side-to-side
			// rocking.
			carRotationAxis.Rotate(wobbleCurve.Evaluate(pitchTime) * currentWobble * 1f, 0f, wobbleCurve.Evaluate(rollTime) * currentWobble * 7.5f);
			TrackSegment4 renderedSegment = track.trackSegments[(int)renderedTrackPosition];
			whitewaterSplashesParticleSystem.gameObject.SetActive(renderedSegment.isRapids);
			ParticleSystem.EmissionModule emission;
			if (renderedSegment.isRapids)
			{
				emission = whitewaterSplashesParticleSystem.emission;
				emission.rateOverTimeMultiplier = whitewaterSplashesRateOverTimeBase * Mathf.InverseLerp(whitewaterSplashesLowerWobble, 1f, currentWobble);
			}
			bowsplashParticleSystem.gameObject.SetActive(true);
			Vector2 velocityVector = new Vector2(train.velocity, offsetVelocity);
			// The bow splash turns toward the combined forward and sideways velocity, and its
			// emission rate follows the speed of that vector.
			bowsplashTransform.localRotation = Quaternion.Euler(0f, Vector2.Angle(Vector2.right, velocityVector) * -Mathf.Sign(offsetVelocity), 0f);
			float speed = velocityVector.magnitude;
			emission = bowsplashParticleSystem.emission;
			emission.rateOverTimeMultiplier = bowsplashRateOverTimeBase * Mathf.InverseLerp(bowsplashLowerVelocity, bowsplashUpperVelocity, speed);
			bool hadHitSplashThreshold = hitSplashTrehshold;
			float targetVelocity = track.TrackedRide.targetVelocity;
			float absVelocity = trainAbsVelocity.Lerp(interpolationFactor);
			// Hysteresis: the flag sets when speed is above the threshold and has fallen more than
			// 0.5% since the last frame. It clears only once speed drops under twice the ride's
			// target velocity.
			if (absVelocity > splashThreshold && absVelocity < previousVelocity * 0.995f)
			{
				hitSplashTrehshold = true;
			}
			else if (absVelocity < targetVelocity * 2f)
			{
				hitSplashTrehshold = false;
			}
			// The sound plays only on the frame the flag turns on, and it is the large splash when
			// speed exceeds 3.1 times the target velocity.
			if (hitSplashTrehshold && !hadHitSplashThreshold)
			{
				if (absVelocity > targetVelocity * 3.1f)
				{
					splashLargeSound.playFlat(transform, false);
				}
				else
				{
					splashSmallSound.playFlat(transform, false);
				}
			}
			previousVelocity = absVelocity;
		}
		else
		{
			whitewaterSplashesParticleSystem.gameObject.SetActive(false);
			bowsplashParticleSystem.gameObject.SetActive(false);
			// While guests board or leave, the visual bob and rotation are reset so the car sits
			// level.
			if (train.isPositioningForLettingGuestsInOrOut)
			{
				carRotationAxis.transform.localPosition = Vector3.zero;
				carRotationAxis.transform.localRotation = Quaternion.identity;
			}
		}
		transform.position = worldPosition;
	}

	public void bump(RiverRapidsCar otherCar, float velocityInMetersPerSecond, bool fromCollidingViewpoint = true)
	{
		bump(otherCar.currentFrontWorldPosition, otherCar.radius, velocityInMetersPerSecond, fromCollidingViewpoint);
	}

	public void bump(Vector3 position, float radius, float velocityInMetersPerSecond, bool fromCollidingViewpoint = true)
	{
		// The bump count rises even for very slow contacts, so repeated gentle touches still calm
		// the random motion.
		bumps = Mathf.Min(bumps + 1, maxBumps);
		// Contacts under 1/12 m/s start no wobble, particles or sound.
		if (velocityInMetersPerSecond < 1f / 12f)
		{
			return;
		}
		bumpTime = bumpAnimationTime;
		bumpVelocityInMetersPerSecond = velocityInMetersPerSecond;
		if (meshRenderer.isVisible && velocityInMetersPerSecond > bumpLowerVelocity)
		{
			Vector3 lookAtPosition = position;
			lookAtPosition.y = currentFrontWorldPosition.y;
			GameObject bumpParticles = ObjectPoolExtensions.Spawn(bumpParticleSystemGO, transform);
			bumpParticles.transform.LookAt(lookAtPosition);
			ParticleSystem bumpParticleSystem = bumpParticles.GetComponentInChildren<ParticleSystem>();
			// Strength maps impact speed from 0 to 1 between the bump velocity bounds. It sets the
			// particle speed, from 0.4 to 1.0 times normal, and the burst size.
			float strength = Mathf.InverseLerp(bumpLowerVelocity, bumpUpperVelocity, velocityInMetersPerSecond);
			ParticleSystem.MainModule main = bumpParticleSystem.main;
			main.startSpeedMultiplier = 0.4f + strength * 0.6f;
			// Example: with a burst of 200 and strength 0.5, CeilToInt(200 × 0.65) gives 130
			// particles.
			bumpParticleSystem.Emit(Mathf.CeilToInt(bumpParticlesBurst * (0.3f + strength * 0.7f)));
			bumpSound.playFlat(transform, false);
			splashSmallSound.playFlat(transform, false);
		}
	}

	protected override float getTrueAngularFriction()
	{
		if (isOnLift)
		{
			// A fixed friction on lifts overrides the inherited spinning behaviour there.
			return 0.9f;
		}
		return base.getTrueAngularFriction();
	}
}
