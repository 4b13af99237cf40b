/*
 * Drives go-karts on a two-lane race track. Each kart rolls driving parameters from its driver's
 * fit and tiredness when leaving a station. On every tick it slows for upcoming curves, matches
 * the speed of the nearest kart ahead in its lane and advances any lane change. Lane switches
 * start only when a new straight segment is reached, and the cruise fraction is re-rolled every 5
 * to 15 time units.
 */
using System;
using UnityEngine;

public class GoKartsTrain : Train
{
	private const float laneChangeSafetyDistance = 0.75f;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private float lookAheadDist = 5f;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private float curveBrake = 180f;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private float acceleration = 1f;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private float keepDistance = 0.5f;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private float maxVelocity = 1f;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private float changeVelocityCountdown;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private float changeLaneCountdown;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public bool changingLane;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public float previousChangeLaneProgress;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public float changeLaneProgress;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private bool canChangeLane;

	public override void Initialize()
	{
		base.Initialize();
		// The skill fields are only saved in multiplayer, so karts loaded from other contexts roll
		// them again.
		if (isDeserialized && !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
		{
			setDrivingSkills();
		}
		NumberPlate numberPlate = GetComponentInChildren<NumberPlate>();
		if (numberPlate != null)
		{
			numberPlate.setNumber(trainNumber + 1);
		}
	}

	public override void leaveStation(StationController stationController)
	{
		base.leaveStation(stationController);
		setDrivingSkills();
	}

	private void setDrivingSkills()
	{
		Person driver = GetComponentInChildren<Person>();
		float skill = randomGenerator.value;
		if (driver != null)
		{
			skill = track.TrackedRide.calculateIntensityBracketMatch(driver) * Mathf.Lerp(1f, 0.75f, driver.Tiredness);
			// Two specific driver names get fixed skills of 1 and 0.95.
			if (driver.hasName("Sebastian", "Vettel"))
			{
				skill = 1f;
			}
			else if (driver.hasName("Lewis", "Hamilton"))
			{
				skill = 0.95f;
			}
		}
		// Lower skill widens each range toward worse values: at skill 0 lookAheadDist spans 3 to
		// 10, curveBrake 140 to 200, acceleration 0.3 to 1 and keepDistance 0.5 to 1.2. At skill 1
		// they are fixed at 3, 200, 1 and 0.5.
		lookAheadDist = randomGenerator.Range(3f, 3f + 7f * (1f - skill));
		curveBrake = randomGenerator.Range(200f - 60f * (1f - skill), 200f);
		acceleration = randomGenerator.Range(1f - 0.7f * (1f - skill), 1f);
		keepDistance = randomGenerator.Range(0.5f, 0.5f + 0.7f * (1f - skill));
		updateChangeLaneCountdown();
		changeVelocity();
	}

	public override void tick(float deltaTime)
	{
		base.tick(deltaTime);
		// The look-ahead distance is velocity divided by lookAheadDist, so a larger value sees
		// less far. Target speed falls with the angle to that point: 45 degrees with curveBrake
		// 180 gives 0.75 of the ride's target, never below 0.1.
		Vector3 tangentPoint = track.getTangentPoint(track.getTForDistance(currentTrackPosition, velocity / lookAheadDist, lane));
		float curveAngle = Vector3.Angle(cars[0].currentRotation * Vector3.forward, tangentPoint);
		targetVelocity = track.TrackedRide.targetVelocity * Mathf.Max(0.1f, 1f - curveAngle / curveBrake) * maxVelocity;
		canChangeLane = curveAngle < 10f;
		Train trainAhead = null;
		float closestGap = float.MaxValue;
		for (int i = 0; i < track.trains.Count; i++)
		{
			Train otherTrain = track.trains[i];
			if (!(otherTrain == this) && otherTrain.lane == lane)
			{
				float otherPosition = otherTrain.currentTrackPosition;
				float ownPosition = currentTrackPosition;
				// Positions are wrapped by the segment count so karts behind count as ahead around
				// the loop: with 10 segments, own 8.5 and other 1.2 give a gap of 2.7.
				if (otherPosition < ownPosition)
				{
					otherPosition += (float)track.trackSegments.Count;
				}
				float gap = otherPosition - ownPosition;
				if (gap < closestGap)
				{
					closestGap = gap;
					trainAhead = otherTrain;
				}
			}
		}
		if (trainAhead != null)
		{
			float desiredGapEnd = track.getTForDistance(currentTrackPosition, cars[0].offsetFront + keepDistance, lane);
			if (desiredGapEnd < currentTrackPosition)
			{
				desiredGapEnd += (float)track.trackSegments.Count;
			}
			float aheadBackPosition = trainAhead.currentBackFramePosition;
			if (aheadBackPosition < currentTrackPosition)
			{
				aheadBackPosition += (float)track.trackSegments.Count;
			}
			// If the point keepDistance past this kart's front reaches the back of the kart ahead,
			// target speed is capped at that kart's speed.
			if (desiredGapEnd > aheadBackPosition)
			{
				targetVelocity = Mathf.Min(targetVelocity, trainAhead.velocity);
			}
		}
		if (changingLane)
		{
			previousChangeLaneProgress = changeLaneProgress;
			// At the ride's target velocity the change completes in 0.5 time units; a stopped kart
			// makes no progress.
			changeLaneProgress = Mathf.Clamp01(changeLaneProgress + deltaTime * velocity / track.TrackedRide.targetVelocity * 2f);
			if (changeLaneProgress >= 1f)
			{
				changingLane = false;
				updateChangeLaneCountdown();
			}
		}
		if (changeVelocityCountdown < 0f)
		{
			changeVelocity();
		}
		changeLaneCountdown -= deltaTime;
		changeVelocityCountdown -= deltaTime;
	}

	private void changeVelocity()
	{
		changeVelocityCountdown = randomGenerator.Range(5f, 15f);
		maxVelocity = randomGenerator.Range(0.7f, 1f);
	}

	private void updateChangeLaneCountdown()
	{
		changeLaneCountdown = randomGenerator.Range(5f, 15f);
	}

	protected override void onReachedNewTrackSegment(TrackSegment4 oldSegment, TrackSegment4 newSegment)
	{
		base.onReachedNewTrackSegment(oldSegment, newSegment);
		if (!(newSegment is Station) || track.TrackedRide.finishedRacers <= 0)
		{
			// Lane 1 maps to 2 and lane 2 to 1. A switch needs a heading within 10 degrees, no
			// switch in progress, an expired countdown, a random draw of 0, a straight segment and
			// no kart within 0.75 on the other lane.
			int otherLane = lane % 2 + 1;
			if (canChangeLane && !changingLane && changeLaneCountdown < 0f && randomGenerator.Range(0, 3) == 0 && newSegment is Straight4 && getCollidingTrain(otherLane, laneChangeSafetyDistance) == null)
			{
				lane = otherLane;
				previousChangeLaneProgress = (changeLaneProgress = 0f);
				changingLane = true;
			}
		}
	}

	protected override float getPoweredAcceleration()
	{
		if (velocity < targetVelocity)
		{
			return track.TrackedRide.accelerationVelocity * acceleration;
		}
		return (0f - track.TrackedRide.accelerationVelocity) * 2f;
	}
}
