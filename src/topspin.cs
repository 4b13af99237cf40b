/*
 * Runs a top-spin ride: a main rotator turns mainAxis while seatAxis follows a tilt pattern that
 * is re-picked each time the rotator completes a rotation. startCycle lowers the ramp, starts the
 * rotator and resets the pattern to STAY_VERTICAL. tick moves from STARTING to RUNNING at full
 * speed, to SLOW_DOWN near the end of the rounds, and raises the ramp once the rotator stops. tick
 * only chooses the pattern; eventUpdate applies it to the seat on every call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TopSpin : FlatRide
{
	private enum State
	{
		STARTING,
		RUNNING,
		SLOW_DOWN
	}

	private enum Pattern
	{
		STAY_VERTICAL,
		STAY_TILTED_FORWARD,
		BIG_LOOP,
		BIG_LOOP_INVERTED,
		ROTATE,
		ROTATE_INVERTED
	}

	private const int accelerationSpeed = 16;

	private const float maxSpeed = 80f;

	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	private AttractionSettingRounds roundSettings = new AttractionSettingRounds(10);

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private State currentState;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Pattern pattern;

	public Transform mainAxis;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Rotator mainRotator = new Rotator();

	public Transform seatAxis;

	public Transform ramp;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private RotateBetween rampRotator = new RotateBetween();

	public CaldavoEvent changeDirectionSound;

	/// <summary>
	/// Captured in Initialize and restored whenever guests get in or out, undoing any tilt left by
	/// the patterns.
	/// </summary>
	private Quaternion initialSeatLocalRotation;

	/// <summary>
	/// Set by deserialize for saves older than version 47; Initialize then starts a new cycle
	/// unless the ride was slowing down.
	/// </summary>
	private bool motorsNeedUpgrade;

	protected override void Awake()
	{
		base.Awake();
		addAttractionSetting(roundSettings);
	}

	public override void Initialize()
	{
		initialSeatLocalRotation = seatAxis.localRotation;
		addMotor(mainRotator).Initialize(mainAxis, accelerationSpeed, Vector3.forward);
		mainRotator.setDirection(-1);
		if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
		{
			mainRotator.setMaxSpeed(maxSpeed);
		}
		// The ramp motor gets 0° as its first rotation and -24° about z as its second.
		Quaternion initialRotation = Quaternion.AngleAxis(0f, Vector3.forward);
		Quaternion targetRotation = Quaternion.AngleAxis(-24f, Vector3.forward);
		ramp.gameObject.AddComponent<AttractionTransform>();
		addMotor(rampRotator).Initialize(ramp, initialRotation, targetRotation, 1f);
		if (motorsNeedUpgrade && currentState != State.SLOW_DOWN)
		{
			startCycle();
		}
		else if (currentState == State.SLOW_DOWN && mainRotator.isStopped())
		{
			// A ride loaded in SLOW_DOWN with its rotator already stopped has its ramp raised
			// here.
			putRampUp();
		}
		base.Initialize();
	}

	public override void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.deserialize(context, values);
		motorsNeedUpgrade = context.header.savegameVersion < 47;
	}

	protected override bool startCycle()
	{
		currentState = State.STARTING;
		pattern = Pattern.STAY_VERTICAL;
		mainRotator.start();
		putRampDown();
		triggerAccelerateSound();
		return true;
	}

	/// <summary>
	/// putRampUp calls startFromTo and putRampDown calls startToFrom on the same ramp motor, so
	/// they are opposite moves between the two rotations set in Initialize.
	/// </summary>
	private void putRampUp()
	{
		rampRotator.startFromTo();
	}

	private void putRampDown()
	{
		rampRotator.startToFrom();
	}

	public override void tick(StationController stationController)
	{
		// The ramp is ticked before the station check, so it keeps moving even while the station
		// is not active.
		rampRotator.tick(Time.deltaTime);
		if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
		{
			return;
		}
		// Sampled before ticking, so a different count afterwards means a rotation was completed
		// during this frame.
		int completedRotationsCount = mainRotator.getCompletedRotationsCount();
		mainRotator.tick(Time.deltaTime);
		switch (currentState)
		{
		case State.STARTING:
			if (mainRotator.reachedFullSpeed())
			{
				currentState = State.RUNNING;
			}
			break;
		case State.RUNNING:
			if (completedRotationsCount != mainRotator.getCompletedRotationsCount())
			{
				Array values = Enum.GetValues(typeof(Pattern));
				// The lower bound of 1 keeps index 0, STAY_VERTICAL, out of the random pick; that
				// pattern is set explicitly at start and at slow-down.
				pattern = (Pattern)values.GetValue(RandomGenerator.Instance().Range(1, values.Length));
				if (!isPreview)
				{
					changeDirectionSound.playFlat(base.transform);
				}
			}
			// With the default 10 rounds the slow-down starts once 9.4 rotations are counted.
			if (mainRotator.getRotationsCount() >= roundSettings.value - 0.6f)
			{
				currentState = State.SLOW_DOWN;
				pattern = Pattern.STAY_VERTICAL;
				triggerDecelerateSound();
				mainRotator.stop();
			}
			break;
		case State.SLOW_DOWN:
			if (mainRotator.isStopped())
			{
				putRampUp();
			}
			break;
		}
	}

	public override void eventUpdate()
	{
		base.eventUpdate();
		runPattern();
	}

	public override void setPositionsOnLetGuestsInOrOut()
	{
		base.setPositionsOnLetGuestsInOrOut();
		seatAxis.localRotation = initialSeatLocalRotation;
	}

	public override bool shouldLetGuestsOut(StationController stationController)
	{
		return currentState == State.SLOW_DOWN && mainRotator.isStopped();
	}

	private void runPattern()
	{
		switch (pattern)
		{
		case Pattern.STAY_VERTICAL:
			patternStayVertical();
			break;
		case Pattern.STAY_TILTED_FORWARD:
			patternStayTiltedForward();
			break;
		case Pattern.BIG_LOOP:
			patternBigLoop();
			break;
		case Pattern.BIG_LOOP_INVERTED:
			patternBigLoopInverted();
			break;
		case Pattern.ROTATE:
			patternRotate();
			break;
		case Pattern.ROTATE_INVERTED:
			patternRotateInverted();
			break;
		}
	}

	private void patternStayVertical()
	{
		// Steps the seat's world z angle toward 0° by (max(1, min(80, gap)) + main speed) ×
		// deltaTime degrees; e.g. a 30° gap, main speed 80 and deltaTime 0.02 give a 2.2° step.
		// The floor of 1 keeps a tiny gap closing.
		float targetAngle = 0f;
		Vector3 eulerAngles = seatAxis.eulerAngles;
		float angleToTarget = Mathf.DeltaAngle(eulerAngles.z, targetAngle);
		float catchUpSpeed = Mathf.Min(80f, Mathf.Abs(angleToTarget));
		eulerAngles.z = Mathf.MoveTowardsAngle(eulerAngles.z, targetAngle, (Mathf.Max(1f, catchUpSpeed) + mainRotator.getInterpolatedSpeed()) * Time.deltaTime);
		seatAxis.eulerAngles = eulerAngles;
	}

	private void patternStayTiltedForward()
	{
		// Same step formula as the vertical pattern, aimed at a world angle of -45°.
		float targetAngle = -45f;
		Vector3 eulerAngles = seatAxis.eulerAngles;
		float angleToTarget = Mathf.DeltaAngle(eulerAngles.z, targetAngle);
		float catchUpSpeed = Mathf.Min(80f, Mathf.Abs(angleToTarget));
		eulerAngles.z = Mathf.MoveTowardsAngle(eulerAngles.z, targetAngle, (Mathf.Max(1f, catchUpSpeed) + mainRotator.getInterpolatedSpeed()) * Time.deltaTime);
		seatAxis.eulerAngles = eulerAngles;
	}

	private void patternBigLoop()
	{
		float targetAngle = 0f;
		// The loop patterns use local angles, so the target is held relative to seatAxis's parent
		// rather than the world.
		Vector3 localEulerAngles = seatAxis.localEulerAngles;
		float angleToTarget = Mathf.DeltaAngle(localEulerAngles.z, targetAngle);
		float catchUpSpeed = Mathf.Min(80f, Mathf.Abs(angleToTarget));
		localEulerAngles.z = Mathf.MoveTowardsAngle(localEulerAngles.z, targetAngle, (Mathf.Max(1f, catchUpSpeed) + mainRotator.getInterpolatedSpeed()) * Time.deltaTime);
		seatAxis.localEulerAngles = localEulerAngles;
	}

	private void patternBigLoopInverted()
	{
		float targetAngle = 180f;
		Vector3 localEulerAngles = seatAxis.localEulerAngles;
		float angleToTarget = Mathf.DeltaAngle(localEulerAngles.z, targetAngle);
		float catchUpSpeed = Mathf.Min(80f, Mathf.Abs(angleToTarget));
		localEulerAngles.z = Mathf.MoveTowardsAngle(localEulerAngles.z, targetAngle, (Mathf.Max(1f, catchUpSpeed) + mainRotator.getInterpolatedSpeed()) * Time.deltaTime);
		seatAxis.localEulerAngles = localEulerAngles;
	}

	private void patternRotate()
	{
		// Spins the seat at the main rotator's speed; the inverted variant spins twice as fast the
		// other way.
		seatAxis.transform.Rotate(Vector3.forward, mainRotator.getInterpolatedSpeed() * Time.deltaTime);
	}

	private void patternRotateInverted()
	{
		seatAxis.transform.Rotate(Vector3.forward, -2f * mainRotator.getInterpolatedSpeed() * Time.deltaTime);
	}
}
