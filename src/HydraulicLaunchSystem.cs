/*
 * Runs a straight block segment that catches a train, holds it, and launches it to a set speed. A
 * catch car returns to a brake point near the start. The train's front car is caught on entry and
 * slowed to a stop at that point. The brakes then lower, and the train waits for the block ahead
 * to clear before launching. Speed is taken over through overrideSpeed and getOverrideSpeed while
 * the per-tick logic moves the catch car and the brakes. Rendering interpolates between logic
 * ticks using interpolated values shared by both update paths.
 */
using System.Collections.Generic;
using UnityEngine;

public class HydraulicLaunchSystem : Straight4, IUpdateEvent, IEventedObject, IFixedUpdateEvent, IResettableTrackSegment
{
	/// <summary>
	/// The cycle runs PREPARING, then LOWERING_BRAKES, then WAITING_FOR_CLEAR_BLOCK, then
	/// LAUNCHING, and returns to PREPARING when the caught train leaves or is lost.
	/// </summary>
	private enum State
	{
		PREPARING,
		LOWERING_BRAKES,
		WAITING_FOR_CLEAR_BLOCK,
		LAUNCHING
	}

	private const float loweredBrakesDistance = -0.04f;

	[Serialized]
	public float targetVelocity { get; private set; } = -1f;

	public PooledLinkedListNode<IUpdateEvent> updateListNode { get; set; }

	public PooledLinkedListNode<IFixedUpdateEvent> fixedUpdateListNode { get; set; }

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private State state;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private float catchCarPosition;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Train caughtTrain;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private float enterVelocity;

	/// <summary>
	/// Curve parameter 0.95 distance units from the segment start, where trains are stopped and the
	/// catch car rests.
	/// </summary>
	private float brakePositionT;

	private float catchCarSpeed = 2.2222223f;

	/// <summary>
	/// Holds the previous and current tick values so eventUpdate can draw between logic ticks.
	/// </summary>
	private Car.RenderingValue<float> catchCarInterpolatedPosition = new Car.RenderingValue<float>();

	private Car.RenderingValue<float> interpolatedBrakeYPosition = new Car.RenderingValue<float>();

	[Serialized]
	private float brakeAnimationTargetDistance;

	[Serialized]
	private float brakeAnimationT;

	[Serialized]
	private float loweringBrakesTime;

	private float brakeAnimationStartDistance;

	[System.NonSerialized]
	public GameObject brakes;

	[SerializeField]
	private GameObject catchCar;

	[SerializeField]
	private LaunchSpeedSettingsUI segmentSettingsUIGO;

	private float accumulatedPauseTickTime;

	public override void Initialize()
	{
		base.Initialize();
		catchCar.transform.forward = getTangentPoint(0f);
		brakePositionT = getTForDistance(0.95f);
		catchCarInterpolatedPosition.Set(catchCarPosition);
		interpolatedBrakeYPosition.Set(brakes.transform.localPosition.y);
		// A segment loaded while lowering its brakes resumes as waiting for the block, so it does
		// not repeat the lowering step.
		if (state == State.LOWERING_BRAKES)
		{
			state = State.WAITING_FOR_CLEAR_BLOCK;
		}
	}

	public void resetToInitialState()
	{
		state = State.PREPARING;
		caughtTrain = null;
		// The catch car resets to the brake point with the brakes raised and still, ready to catch
		// the next train.
		catchCarPosition = brakePositionT;
		catchCarInterpolatedPosition.Reset(catchCarPosition);
		brakeAnimationT = 1f;
		brakeAnimationTargetDistance = 0f;
	}

	public void eventUpdate()
	{
		if (track.TrackedRide.shouldTickInEventUpdate)
		{
			accumulatedPauseTickTime += Time.unscaledDeltaTime;
			// When the ride asks to be ticked from the frame update, logic runs once for each
			// whole fixed step of unscaled time. For example, with a 0.02 step and 0.05
			// accumulated, it runs twice and keeps 0.01.
			while (accumulatedPauseTickTime > Time.fixedDeltaTime)
			{
				logicUpdate();
				accumulatedPauseTickTime -= Time.fixedDeltaTime;
			}
		}
		else
		{
			accumulatedPauseTickTime = 0f;
		}
		// Fraction of the current fixed step that has elapsed, used to blend between the last two
		// logic values.
		float t = Mathf.Clamp01(Time.time % Time.fixedDeltaTime / Time.fixedDeltaTime);
		// The catch car is raised by the mesh's track height offset so it sits on the rails.
		catchCar.transform.position = getPoint(catchCarInterpolatedPosition.Lerp(t)) + Vector3.up * track.TrackedRide.meshGenerator.trackOffsetY();
		Vector3 localPosition = default(Vector3);
		localPosition.y = interpolatedBrakeYPosition.Lerp(t);
		brakes.transform.localPosition = localPosition;
	}

	public void eventFixedUpdate()
	{
		logicUpdate();
	}

	private void logicUpdate()
	{
		if (state == State.PREPARING)
		{
			// While preparing, the catch car slides back toward the segment start at a third of
			// catchCarSpeed per second, and is clamped so it stops at the brake point.
			float distance = Mathf.Max(0f, getDistanceForT(catchCarPosition) - catchCarSpeed * 0.33333334f * getDeltaTime());
			catchCarPosition = Mathf.Max(brakePositionT, getTForDistance(distance));
		}
		else if ((state == State.LAUNCHING || state == State.WAITING_FOR_CLEAR_BLOCK) && caughtTrain == null)
		{
			// A launch or wait cannot continue without a caught train, so the segment falls back
			// to preparing.
			state = State.PREPARING;
		}
		if (state == State.LAUNCHING && caughtTrain != null)
		{
			// Converts the train's interpolated whole-track position to this segment's local t.
			// For example, 12.4 on the segment at index 12 gives 0.4.
			float t = Mathf.Lerp(caughtTrain.previousTrackPosition, caughtTrain.currentTrackPosition, track.getAnimationInterpolationFactor()) - (float)track.trackSegments.IndexOf(this);
			catchCarPosition = Mathf.Max(t, brakePositionT);
		}
		if (state == State.LOWERING_BRAKES)
		{
			loweringBrakesTime -= Time.deltaTime;
			// After the countdown, if the ride is not already flagged with the hydraulic-failure
			// break reason, it is flagged and the segment moves on to waiting.
			if (loweringBrakesTime <= 0f && !track.TrackedRide.isBroken(Attraction.BreakReason.HYDRAULIC_LAUNCH_FAILURE))
			{
				track.TrackedRide.triggerIsBroken(Attraction.BreakReason.HYDRAULIC_LAUNCH_FAILURE);
				state = State.WAITING_FOR_CLEAR_BLOCK;
			}
		}
		if (brakeAnimationT < 1f)
		{
			brakeAnimationT = Mathf.Clamp01(brakeAnimationT + Time.deltaTime);
			// The brake height is eased between the start and target heights by a Hermite curve.
			interpolatedBrakeYPosition.Set(Mathfx.Hermite(brakeAnimationStartDistance, brakeAnimationTargetDistance, brakeAnimationT));
			if (brakeAnimationT == 1f && state == State.LOWERING_BRAKES)
			{
				loweringBrakesTime = 1f;
			}
		}
		else
		{
			// With no animation running, both interpolated samples are pinned to the target so the
			// brakes stop moving.
			interpolatedBrakeYPosition.Reset(brakeAnimationTargetDistance);
		}
		catchCarInterpolatedPosition.Set(catchCarPosition);
	}

	public override bool overrideSpeed(Train train, int trackSegmentIndex)
	{
		// Takes over speed control only for the caught train; other trains get the base behaviour.
		return train == caughtTrain || base.overrideSpeed(train, trackSegmentIndex);
	}

	public override float getOverrideSpeed(Train train, int trackSegmentIndex)
	{
		if (train == caughtTrain)
		{
			float segmentT = train.currentTrackPosition - (float)trackSegmentIndex;
			if (state == State.PREPARING)
			{
				// Progress runs from the entry end (0 when moving forward, 1 in reverse) to the
				// brake point. The speed fades as the train gets closer. For example, entering at
				// 4 and halfway there gives 2.
				float approachProgress = Mathf.InverseLerp(enterVelocity > 0f ? 0 : 1, brakePositionT, segmentT);
				// A minimum crawl in the travel direction keeps slow trains moving. It is used
				// whenever it is larger than the faded entry speed.
				float crawlSpeed = 0.5f * Mathf.Sign(enterVelocity) * (1f - approachProgress);
				float approachSpeed = (1f - approachProgress) * enterVelocity;
				if (Mathf.Abs(crawlSpeed) > Mathf.Abs(approachSpeed))
				{
					approachSpeed = crawlSpeed;
				}
				// Past 90% of the way and below 0.1 speed, the train is held still. The brakes
				// start lowering only once the catch car has come back to the brake point.
				if (approachProgress > 0.9f && Mathf.Abs(approachSpeed) < 0.1f)
				{
					approachSpeed = 0f;
					if (catchCarPosition <= brakePositionT)
					{
						state = State.LOWERING_BRAKES;
						brakeAnimationT = 0f;
						brakeAnimationTargetDistance = -0.04f;
						brakeAnimationStartDistance = brakes.transform.localPosition.y;
					}
				}
				return approachSpeed;
			}
			if (state == State.WAITING_FOR_CLEAR_BLOCK)
			{
				// Launches when the block ahead is free, when the train is already moving faster
				// than the threshold, or when the hydraulic failure is flagged. Until then the
				// train is held at zero speed.
				if (!track.TrackedRide.isBlocked(train, trackSegmentIndex) || Mathf.Abs(train.velocity) > 0.1388889f || track.TrackedRide.isBroken(Attraction.BreakReason.HYDRAULIC_LAUNCH_FAILURE))
				{
					state = State.LAUNCHING;
					ScriptableSingleton<SoundAssetManager>.Instance.rideHydraulicLaunch.playFlat(base.transform);
				}
				return 0f;
			}
			if (state == State.LAUNCHING)
			{
				// The catch car is pushed along with the train's front.
				catchCarPosition = Mathf.Max(segmentT, brakePositionT);
				// Speed ramps with progress from the brake point to t 0.8. At half the way, launchProgress is
				// about 0.707 and the factor is about 0.60.
				float launchProgress = Mathf.Sqrt(Mathf.InverseLerp(brakePositionT, 0.8f, segmentT));
				float launchVelocity = targetVelocity;
				if (track.TrackedRide.isBroken(Attraction.BreakReason.HYDRAULIC_LAUNCH_FAILURE))
				{
					// With the hydraulic failure flagged, the launch reaches only 70% of the set
					// speed.
					launchVelocity *= 0.7f;
				}
				float rampedVelocity = Mathf.Clamp01(0.5f * launchProgress * launchProgress + 0.5f * launchProgress) * launchVelocity;
				// A small floor speed keeps the train moving even at the very start of the launch.
				return Mathf.Max(0.2777778f, rampedVelocity);
			}
		}
		return base.getOverrideSpeed(train, trackSegmentIndex);
	}

	public override void onCarEnters(Train train, int carNumber)
	{
		base.onCarEnters(train, carNumber);
		// Only the front car in the driving direction can be caught, and only while no train is
		// held.
		if (train.isFrontCarInDrivingDirection(carNumber) && caughtTrain == null)
		{
			caughtTrain = train;
			// The entry speed is stored so the approach in PREPARING can fade it to zero.
			enterVelocity = train.velocity;
		}
	}

	public override void onCarLeaves(Train train, int carNumber)
	{
		base.onCarLeaves(train, carNumber);
		// Leaving is checked on car 0 only, which clears the caught train.
		if (carNumber == 0)
		{
			if (train == caughtTrain)
			{
				state = State.PREPARING;
				// The catch car jumps to the far end, returns through the PREPARING logic, and the
				// brakes animate back up to 0.
				catchCarPosition = 1f;
				brakeAnimationT = 0f;
				brakeAnimationTargetDistance = 0f;
				brakeAnimationStartDistance = brakes.transform.localPosition.y;
			}
			caughtTrain = null;
		}
	}

	public override float getBrakedPositionT(Train train)
	{
		return brakePositionT;
	}

	public override void applySpecialSegmentSettings(TrackSegment4.TrackSpecialSegmentSettings trackSpecialSegmentSettings)
	{
		base.applySpecialSegmentSettings(trackSpecialSegmentSettings);
		targetVelocity = trackSpecialSegmentSettings.launchSpeed;
	}

	public override IEnumerable<SegmentSettingsUI> instantiateSettingsUI()
	{
		foreach (SegmentSettingsUI item in base.instantiateSettingsUI())
			yield return item;
		yield return Object.Instantiate(segmentSettingsUIGO);
	}

	public float getMinLaunchSpeed()
	{
		return 1.388889f;
	}

	public float getMaxLaunchSpeed()
	{
		float a = 20f;
		// Takes the speed reached at a constant acceleration of 20 over three times the segment
		// length, rounds it to a whole km/h, and converts it back by multiplying with 1/3.6. For
		// length 2: √240 ≈ 15.49, which is 55.8 km/h, rounded to 56, giving about 15.56.
		return Mathf.Round(Mathf.Sqrt(2f * a * getLength() * 3f) * 3.6f) * 0.2777778f;
	}

	public override bool canBeBanked()
	{
		return false;
	}

	public override TrackOptionAvailability checkValidBuildOption(TrackSegment4 previousSegment)
	{
		TrackOptionAvailability a = default(TrackOptionAvailability);
		// Slopes are allowed up to a 0.75 height change, unlike the level-only loops.
		if (Mathf.Abs(previousSegment.getDeltaHeight()) > 0.75f)
		{
			a.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_STEEP_SLOPES);
		}
		// The previous segment must end unbanked, within 1°.
		if (Mathf.Abs(Mathf.DeltaAngle(previousSegment.totalRotation, 0f)) > 1f)
		{
			a.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_BANKED);
		}
		return base.checkValidBuildOption(previousSegment).merge(a);
	}

	protected override int getMinimumSize()
	{
		return 6;
	}

	public override int getMaximumSize()
	{
		return 45;
	}

	public override float getPriceMultiplier()
	{
		return base.getPriceMultiplier() * 2.5f;
	}

	public override float calculateMaintenanceCost()
	{
		return base.calculateMaintenanceCost() * 3f;
	}

	public override bool isBlockSegment()
	{
		return true;
	}

	public override bool enforcesBlockSectionedMode()
	{
		return true;
	}

	protected override float getBlockSpeedLimit()
	{
		// An infinite limit leaves the block's speed entirely to getOverrideSpeed.
		return float.PositiveInfinity;
	}

	private float getDeltaTime()
	{
		// While the ride is being edited with time paused, unscaled time keeps the catch car
		// moving.
		if (track.TrackedRide.isBeingEdited && Time.timeScale == 0f)
		{
			return Time.unscaledDeltaTime;
		}
		return Time.deltaTime;
	}
}
