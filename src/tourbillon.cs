/*
 * Controls three nested spinners on an arm driven between two rotations. startCycle starts the arm
 * motor; once it is halfway, tick starts the inner, middle and outer rotators. While running, one
 * rotator at a time is paused at random and reversed once its speed reaches 0. After runDuration
 * seconds the rotators stop in turn, outer, middle, then inner together with the arm's return. A
 * CONTROL_FAILURE breakdown raises max speeds and holds the stop sequence.
 */
using Unity.Mathematics;
using UnityEngine;

public class Tourbillon : FlatRide
{
	private enum State
	{
		STARTING,
		RUNNING,
		STOP_MIDDLE,
		STOP_INNER,
		STOPPING
	}

	/// <summary>
	/// Seconds of RUNNING before the stop sequence may begin; new pauses may only begin in the
	/// first 80% of it, 12 s by default.
	/// </summary>
	private float runDuration = 15f;

	private const int accelerationSpeed = 15;

	private const float maxSpeed = 100f;

	private const float outerRotatorMaxSpeed = 100f / 3f;

	private const float middleRotatorMaxSpeed = 50f;

	private const float innerRotatorMaxSpeed = 100f;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private RotateBetween mainArmRotator = new RotateBetween();

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Rotator outerRotator = new Rotator();

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Rotator middleRotator = new Rotator();

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Rotator innerRotator = new Rotator();

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private State currentState;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private float runningForSeconds;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private float directionChangeCountdown;

	public Transform mainArmAxis;

	public Transform outerSpinnerAxis;

	public Transform middleSpinnerAxis;

	public Transform innerSpinnerAxis;

	public CaldavoEvent innerDecelerateSound;

	public CaldavoEvent midDecelerateSound;

	/// <summary>
	/// Ordered inner, middle, outer; changeRotationDirections scans it for pausing rotators and
	/// picks from it at random.
	/// </summary>
	private Rotator[] rotators;

	public override void Initialize()
	{
		addMotor(mainArmRotator).Initialize(mainArmAxis, mainArmAxis.localRotation, quaternion.Euler(-0.6632251f, 0f, 0f), 15f);
		addMotor(outerRotator).Initialize(outerSpinnerAxis, 5f, Vector3.right);
		if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
		{
			outerRotator.setMaxSpeed(100f / 3f);
		}
		addMotor(middleRotator).Initialize(middleSpinnerAxis, 7.5f, Vector3.forward);
		if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
		{
			middleRotator.setMaxSpeed(50f);
		}
		addMotor(innerRotator).Initialize(innerSpinnerAxis, 15f, -Vector3.right);
		if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
		{
			innerRotator.setMaxSpeed(100f);
		}
		outerRotator.setMinRotationSpeedPercent(0.8f);
		middleRotator.setMinRotationSpeedPercent(0.8f);
		innerRotator.setMinRotationSpeedPercent(0.8f);
		rotators = new Rotator[3] { innerRotator, middleRotator, outerRotator };
		base.Initialize();
	}

	protected override bool startCycle()
	{
		currentState = State.STARTING;
		mainArmRotator.startFromTo();
		runningForSeconds = 0f;
		triggerAccelerateSound();
		// Direction changes flip rotators during the run, so the inner one is set back to 1 at
		// each start.
		innerRotator.setDirection(1);
		return true;
	}

	public override void tick(StationController stationController)
	{
		if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
		{
			return;
		}
		mainArmRotator.tick(Time.deltaTime);
		outerRotator.tick(Time.deltaTime);
		middleRotator.tick(Time.deltaTime);
		innerRotator.tick(Time.deltaTime);
		switch (currentState)
		{
		case State.STARTING:
			// The spinners start once the arm motor is halfway; until then the inner spinner's
			// forward is flattened onto the horizontal plane each tick.
			if (mainArmRotator.getNormalizedPosition() >= 0.5f)
			{
				currentState = State.RUNNING;
				innerRotator.start();
				middleRotator.start();
				outerRotator.start();
				resetDirectionChangeCountdown();
			}
			else
			{
				Vector3 forward = innerSpinnerAxis.forward;
				forward.y = 0f;
				innerSpinnerAxis.forward = forward;
			}
			break;
		case State.RUNNING:
			{
				runningForSeconds += Time.deltaTime;
				// While the outer rotator is above its normal 100/3 max, as after a control
				// failure raised it, no direction change or stop is attempted.
				if (!(outerRotator.getCurrentSpeed() <= 100f / 3f))
				{
					break;
				}
				changeRotationDirections();
				// Needing all three rotators RUNNING makes the stop wait for any pause-and-reverse
				// to finish.
				if (!triggerIsBroken(BreakReason.CONTROL_FAILURE) && runningForSeconds >= runDuration && innerRotator.getState() == Rotator.State.RUNNING && middleRotator.getState() == Rotator.State.RUNNING && outerRotator.getState() == Rotator.State.RUNNING)
				{
					currentState = State.STOP_MIDDLE;
					outerRotator.stop();
					midDecelerateSound.playFlat(base.transform);
				}
				break;
			}
		case State.STOP_MIDDLE:
			// Each later stop stage waits for the previous rotator to stop and is held while a
			// CONTROL_FAILURE breakdown is triggered.
			if (!triggerIsBroken(BreakReason.CONTROL_FAILURE) && outerRotator.isStopped())
			{
				currentState = State.STOP_INNER;
				middleRotator.stop();
				innerDecelerateSound.playFlat(base.transform);
			}
			break;
		case State.STOP_INNER:
			if (!triggerIsBroken(BreakReason.CONTROL_FAILURE) && middleRotator.isStopped())
			{
				currentState = State.STOPPING;
				innerRotator.stop();
				mainArmRotator.startToFrom();
				triggerDecelerateSound();
			}
			break;
		}
	}

	public override bool shouldLetGuestsOut(StationController stationController)
	{
		return currentState == State.STOPPING && outerRotator.isStopped() && middleRotator.isStopped() && innerRotator.isStopped() && mainArmRotator.isStopped();
	}

	private void changeRotationDirections()
	{
		directionChangeCountdown -= Time.deltaTime;
		int pausingCount = 0;
		foreach (Rotator rotator in rotators)
		{
			// A pausing rotator whose speed has reached 0 is reversed and restarted, yet still
			// counts as pausing for this call, so no new pause is picked in the same tick.
			if (rotator.getState() == Rotator.State.PAUSING)
			{
				if (rotator.getCurrentSpeed() <= 0f)
				{
					rotator.setDirection(rotator.getDirection() * -1);
					rotator.start();
				}
				pausingCount++;
			}
		}
		if (directionChangeCountdown <= 0f)
		{
			// A rotator that is not RUNNING is not paused, but the countdown is reset either way.
			if (runningForSeconds < runDuration * 0.8f && pausingCount == 0)
			{
				Rotator randomRotator = rotators[RandomGenerator.Instance().Range(0, rotators.Length)];
				if (randomRotator.getState() == Rotator.State.RUNNING)
				{
					randomRotator.pause();
				}
			}
			resetDirectionChangeCountdown();
		}
	}

	private void resetDirectionChangeCountdown()
	{
		directionChangeCountdown = Utility.expovariate(20f);
	}

	protected override void onConditionChanged(Condition previousCondition)
	{
		base.onConditionChanged(previousCondition);
		// Only CONTROL_FAILURE changes speeds: breaking triples each max to 100, 150 and 300, and
		// any other condition restores 100/3, 50 and 100.
		if (breakReason != BreakReason.CONTROL_FAILURE)
		{
			return;
		}
		if (condition == Condition.BROKEN)
		{
			outerRotator.setMaxSpeed(100f);
			middleRotator.setMaxSpeed(150f);
			innerRotator.setMaxSpeed(300f);
			return;
		}
		outerRotator.setMaxSpeed(100f / 3f);
		middleRotator.setMaxSpeed(50f);
		innerRotator.setMaxSpeed(100f);
	}
}
