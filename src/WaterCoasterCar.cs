/*
 * A water coaster car that sprays splash particles and plays a splash sound. It does so while
 * running low in a splashdown segment that is not a lift hill, faster than 1.1 times the ride's
 * target velocity. reposition records the train's absolute speed each step and plays the sound
 * only on the step where splashing begins. repositionInWorld uses the interpolated speed to switch
 * emission and to scale particle lifetime and speed from the defaults captured in Awake.
 */
using UnityEngine;

public class WaterCoasterCar : Car {
	public CaldavoEvent splashLargeSound;
	public ParticleSystem[] splashParticles;
	public Transform particlesTransform;
	/// <summary>
	/// Holds the absolute train speed so rendering can interpolate it between simulation steps.
	/// </summary>
	private Car.RenderingValue<float> trainAbsVelocity = new Car.RenderingValue<float>();
	private struct ParticleSystemDefault {
		public float maxStartLifetimeMultiplier;
		public float maxStartSpeedMin;
		public float maxStartSpeedMax;
	}

	/// <summary>
	/// The full-intensity values, so each frame scales from these rather than compounding on the
	/// previous frame's values.
	/// </summary>
	private ParticleSystemDefault[] particleSystemDefaults;
	/// <summary>
	/// Starts true so the disable call in Awake passes the no-change check and actually turns
	/// emission off.
	/// </summary>
	private bool splashing = true;
	/// <summary>
	/// Starts true, so no sound plays on the first step even if the car is already splashing.
	/// </summary>
	private bool oldSplashingSound = true;


	protected override void Awake() {
		base.Awake();

		setSplashParticlesEnabled(false);

		particleSystemDefaults = new ParticleSystemDefault[splashParticles.Length];

		for (int i = 0; i < splashParticles.Length; i++) {
			particleSystemDefaults[i].maxStartLifetimeMultiplier = splashParticles[i].main.startLifetimeMultiplier;
			particleSystemDefaults[i].maxStartSpeedMin = splashParticles[i].main.startSpeed.constantMin;
			particleSystemDefaults[i].maxStartSpeedMax = splashParticles[i].main.startSpeed.constantMax;
		}
	}

	public override void repositionInWorld() {
		base.repositionInWorld();

		if (train == null || !meshRenderer.isVisible) {
			setSplashParticlesEnabled(false);
			return;
		}

		// Only WaterCoasterTrain trains splash.
		if (!(train is WaterCoasterTrain) || !isRenderedInWaterAndNotLifting() || !meshRenderer.isVisible) {
			setSplashParticlesEnabled(false);
			return;
		}

		float maxVelocity = track.TrackedRide.targetVelocity;
		float velocity = trainAbsVelocity.Lerp(getAnimationInterpolationFactor());

		bool shouldSplash = shouldSplashAtVelocity(velocity);
		setSplashParticlesEnabled(shouldSplash);

		if (shouldSplash) {
			if (particlesTransform != null) {
				if (train.isReversed) {
					// For a reversed train the particle transform is turned 180 degrees around y.
					particlesTransform.localRotation = Quaternion.Euler(0f, 180f, 0f);
				} else {
					particlesTransform.localRotation = Quaternion.identity;
				}
			}

			// Intensity reaches 1 at six times the target velocity. With a target of 2, a speed of
			// 6 gives 6 / 12 = 0.5, and splashing starts above 2.2, at about 0.18.
			float intensityFactor = Mathf.Min(1f, velocity / (maxVelocity * 6f));

			for (int i = 0; i < splashParticles.Length; i++) {
				var mainModule = splashParticles[i].main;
				mainModule.startLifetimeMultiplier =
					intensityFactor * particleSystemDefaults[i].maxStartLifetimeMultiplier;
				var startSpeedMinMax = mainModule.startSpeed;
				startSpeedMinMax.constantMin = intensityFactor * particleSystemDefaults[i].maxStartSpeedMin;
				startSpeedMinMax.constantMax = intensityFactor * particleSystemDefaults[i].maxStartSpeedMax;
				mainModule.startSpeed = startSpeedMinMax;
			}
		}
	}

	private bool isRenderedInWaterAndNotLifting() {
		// The truncated track position is the segment index, and an out-of-range index counts as
		// not in water.
		int renderedTrackPositionChecked = (int) renderedTrackPosition;
		if (renderedTrackPositionChecked < 0 || renderedTrackPositionChecked >= track.trackSegments.Count) {
			return false;
		}

		TrackSegment4 trackSegment = track.trackSegments[renderedTrackPositionChecked];

		if (!trackSegment.isSplashdown || trackSegment.isLifthill) {
			return false;
		}

		// In water means the track point lies below the lower of the segment's two end heights
		// plus 0.22.
		return track.getPoint(renderedTrackPosition).y <
		       Mathf.Min(trackSegment.getStartpoint().y, trackSegment.getEndpoint().y) + 0.22f;
	}

	public override void reposition(float deltaTime, float position, int lane, Car previousCar) {
		base.reposition(deltaTime, position, lane, previousCar);

		if (train == null) {
			return;
		}

		// Play sound when splash is occurring
		trainAbsVelocity.Set(Mathf.Abs(train.velocity));
		// Uses the speed just recorded rather than the interpolated one.
		bool splashing = isRenderedInWaterAndNotLifting() && shouldSplashAtVelocity(trainAbsVelocity.current);
		if (splashing && !oldSplashingSound) {
			splashLargeSound.playFlat(transform);
		}

		oldSplashingSound = splashing;
	}

	private bool shouldSplashAtVelocity(float velocity) {
		return velocity > track.TrackedRide.targetVelocity * 1.1f;
	}

	private void setSplashParticlesEnabled(bool enabled = true) {
		// Does nothing when the state is unchanged or when there is no particle array.
		if (splashing == enabled || splashParticles == null) {
			return;
		}

		splashing = enabled;

		foreach (var particle in splashParticles) {
			var emissionModule = particle.emission;
			emissionModule.enabled = enabled;
		}
	}
}
