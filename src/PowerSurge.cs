/*
 * Drives a flat ride whose arm is raised, spun and lowered while a main axis turns, with
 * free-swinging seats simulated as damped pendulums. startCycle gives both rotators the chosen
 * direction and starts the main rotator and the arm raise. tick then advances every motor and
 * moves currentState from STARTING (arm rising) to RUNNING (arm spinning) to STOPPING (arm
 * spin-down, then lowering and main stop). Each seat reads the tilt its parent motors produce, so
 * tick snaps the motors to their poses before stepping the seats. shouldLetGuestsOut ends the
 * cycle once the main rotator and the arm raise have both stopped.
 */
using System;
using UnityEngine;

public class PowerSurge : FlatRide
{
	private enum State
	{
		STARTING,
		RUNNING,
		STOPPING
	}

	/// <summary>
	/// One seat that swings about its local z axis under gravity; zAngle is kept in degrees, while
	/// the physics works in radians per second.
	/// </summary>
	private class SeatSpinner : SerializedRawObject
	{
		[Serialized]
		private float armLength;

		[Serialized]
		private float angularFriction;

		[Serialized]
		private float angularVelocity;

		[Serialized]
		private Motor.InterpolatedAngle zAngle = new Motor.InterpolatedAngle();

		private AttractionTransform seatSpinnerTransform;

		private Vector3 initialEulerAngles;

		public void Initialize(Transform seatSpinnerTransform, bool isPreview)
		{
			this.seatSpinnerTransform = seatSpinnerTransform.GetComponent<AttractionTransform>();
			// Stored in radians because setPosition and setEndPosition pass it to
			// quaternion.Euler, which takes radians; only z is replaced later.
			initialEulerAngles = seatSpinnerTransform.localEulerAngles * (MathF.PI / 180f);
			// Deserialized spinners keep their saved arm length and friction. New ones get fixed
			// preview values or random ones, e.g. 0.25 × 3 gives an arm of 0.75.
			if (!isDeserialized)
			{
				if (isPreview)
				{
					armLength = 0.750f;
					angularFriction = 0.45f;
				}
				else
				{
					armLength = RandomGenerator.Instance().Range(0.2f, 0.3f) * 3f;
					angularFriction = RandomGenerator.Instance().Range(0.3f, 0.6f);
				}
			}
		}

		public void tick(float dt)
		{
			// pi/2 − acos(dot) is the angle of the seat's right axis above the horizontal: 0 when
			// level, positive when tipped up. The clamp keeps rounding from pushing acos out of
			// its domain.
			float tiltAngle = 1.57079637f - Mathf.Acos(Mathf.Clamp(Vector3.Dot(seatSpinnerTransform.right, Vector3.up), -1f, 1f));
			// Pendulum equation a = −g·sin(θ)/L, so a longer arm swings more slowly.
			float angularAcceleration = -1f * Global.GRAVITY * Mathf.Sin(tiltAngle) / armLength;
			// Friction removes a share of velocity each tick before gravity adds to it, e.g.
			// friction 0.45 at dt 0.02 removes 0.9%.
			angularVelocity -= angularVelocity * angularFriction * dt;
			angularVelocity += angularAcceleration * dt;
			// Velocity is in radians per second; 57.29578 converts the step to degrees for zAngle.
			zAngle.set(zAngle.rawValue + angularVelocity * dt * 57.29578f);
		}

		public void setPosition()
		{
			Vector3 angles = initialEulerAngles;
			angles.z = zAngle.getValue() * (MathF.PI / 180f);
			seatSpinnerTransform.localRotation = Unity.Mathematics.quaternion.Euler(angles);
		}

		public void setEndPosition()
		{
			Vector3 angles = initialEulerAngles;
			angles.z = zAngle.rawValue * (MathF.PI / 180f);
			seatSpinnerTransform.localRotation = Unity.Mathematics.quaternion.Euler(angles);
		}
	}

	public CaldavoEvent armRotatorRunloopSound;

	public CaldavoEvent armRaiserRunloopSound;

	public Transform armRaiseAxis;

	public Transform armRotatorAxis;

	public Transform mainAxis;

	public Transform[] seatSpinnerTransforms;

	private const int armRotatorAccelerationSpeed = 6;

	private const float armRotatorMaxSpeed = 24f;

	private const int mainRotatorAccelerationSpeed = 6;

	private const float mainRotatorMaxSpeed = 72f;

	/// <summary>
	/// Saved only in multiplayer contexts; in every other case Initialize builds fresh spinners.
	/// </summary>
	[Serialized]
	[OnlySerializeIn(new SerializationContext.Context[] { SerializationContext.Context.Multiplayer })]
	private SeatSpinner[] seatSpinners;

	private readonly Quaternion armTargetRotation = Quaternion.Euler(0f, 0f, -65f);

	[Serialized]
	[DontSerializeIn(new SerializationContext.Context[] { SerializationContext.Context.Blueprint })]
	private Rotator mainRotator = new Rotator();

	[Serialized]
	[DontSerializeIn(new SerializationContext.Context[] { SerializationContext.Context.Blueprint })]
	private Rotator armRotator = new Rotator();

	[Serialized]
	[DontSerializeIn(new SerializationContext.Context[] { SerializationContext.Context.Blueprint })]
	private RotateBetween armRaise = new RotateBetween();

	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	private AttractionSettingRounds roundSettings = new AttractionSettingRounds(3);

	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	private AttractionSettingDirection directionSettings = new AttractionSettingDirection(GlobalStrings.CLOCKWISE, GlobalStrings.COUNTERCLOCKWISE);

	[Serialized]
    [DontSerializeIn(new SerializationContext.Context[] { SerializationContext.Context.Blueprint })]
    private State currentState;

    protected override void Awake()
	{
		base.Awake();
		addAttractionSetting(roundSettings);
		addAttractionSetting(directionSettings);
	}

	public override void Initialize()
    {
        // A multiplayer load has already restored seatSpinners with their swing state. Every other
        // path creates one spinner per seat transform, so both arrays match in length.
        if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
        {
            seatSpinners = new SeatSpinner[seatSpinnerTransforms.Length];
            for (int i = 0; i < seatSpinnerTransforms.Length; i++)
            {
                seatSpinners[i] = new SeatSpinner();
            }
        }

        for (int j = 0; j < seatSpinnerTransforms.Length; j++)
        {
            seatSpinners[j].Initialize(seatSpinnerTransforms[j], isPreview);
        }

        addMotor(armRaise).Initialize(armRaiseAxis, Quaternion.identity, armTargetRotation, 30f);
        addMotor(armRotator).Initialize(armRotatorAxis, 6f, Vector3.right);
        // Multiplayer loads keep the saved max speed, which may be the raised control-failure
        // value.
        if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
        {
            armRotator.setMaxSpeed(24f);
        }

       	addMotor(mainRotator).Initialize(mainAxis, 6f, Vector3.up);
        if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
        {
            mainRotator.setMaxSpeed(72f);
        }

        base.Initialize();
    }

	protected override bool startCycle()
	{
		// The arm rotator is not started here; tick starts it once the raise has finished.
		armRotator.setDirection(directionSettings.getDirection());
		mainRotator.setDirection(directionSettings.getDirection());
		currentState = State.STARTING;
		mainRotator.start();
		armRaise.startFromTo();
		armRaiserRunloopSound.playFlat(armRaiseAxis);
		triggerAccelerateSound(mainRotator.axis.transform);
		return true;
	}

	public override void tick(StationController stationController)
	{
		// Motion advances when there is no station controller or when the controller is active.
		if (!(stationController != null) || stationController.getState() == StationController.State.ACTIVE)
		{
			armRotator.tick(Time.deltaTime);
			armRaise.tick(Time.deltaTime);
			mainRotator.tick(Time.deltaTime);
			switch (currentState)
			{
				case State.STARTING:
					// Arm spin begins only after the raise has completed, and the raise loop sound
					// hands over to the spin loop sound.
					if (armRaise.isStopped())
					{
						currentState = State.RUNNING;
						armRotator.start();
						armRaiserRunloopSound.stop();
						armRotatorRunloopSound.playFlat(armRotatorAxis);
					}
					break;
				case State.RUNNING:
					// Stays RUNNING while a control failure triggers or while the arm is faster
					// than its normal cap of 24 (after onConditionChanged raised it). Otherwise it
					// stops once the arm has turned rounds − 1/3 times; with 3 rounds that is
					// about 2.67 rotations.
					if (triggerIsBroken(Attraction.BreakReason.CONTROL_FAILURE) || armRotator.getCurrentSpeed() > 24f || !(armRotator.getRotationsCount() >= roundSettings.value - 1f / 3f))
					{
						break;
					}
					currentState = State.STOPPING;
					armRotator.stop();
					armRotatorRunloopSound.stop();
					break;
				case State.STOPPING:
					// Lowering, the main stop and the sound run only on a tick where the arm
					// rotator has stopped and startToFrom returns true.
					if (armRotator.isStopped() && armRaise.startToFrom())
					{
						mainRotator.stop();
						triggerDecelerateSound();
						armRaiserRunloopSound.playFlat(armRaiseAxis);
					}
					break;
			}
			// Motors snap to raw poses before seats step, so each seat's tilt is read from this
			// tick's arm orientation.
			armRotator.setEndPosition();
			armRaise.setEndPosition();
			mainRotator.setEndPosition();
			foreach (SeatSpinner seatSpinner in seatSpinners)
			{
				seatSpinner.setEndPosition();
				seatSpinner.tick(Time.deltaTime);
			}
		}
	}

	public override void eventUpdate()
	{
		base.eventUpdate();
		// Seats use getValue here, while tick and boarding go through setEndPosition and rawValue.
		foreach (SeatSpinner seatSpinner in seatSpinners)
		{
			seatSpinner.setPosition();
		}
	}

	public override void setPositionsOnLetGuestsInOrOut()
	{
		base.setPositionsOnLetGuestsInOrOut();
		foreach (SeatSpinner seatSpinner in seatSpinners)
		{
			seatSpinner.setEndPosition();
		}
	}

	public override bool shouldLetGuestsOut(StationController stationController)
	{
		// The raise loop sound is silenced on the call that first reports the motion as ended.
		bool motionEnded = currentState == State.STOPPING && mainRotator.isStopped() && armRaise.isStopped();
		if (motionEnded)
		{
			armRaiserRunloopSound.stop();
		}
		return motionEnded;
	}

	protected override void onConditionChanged(Condition previousCondition)
	{
		base.onConditionChanged(previousCondition);
		// A control-failure break raises the caps to 72 and 288, three and four times normal. Any
		// later condition change with that same reason restores 24 and 72.
		if (breakReason == BreakReason.CONTROL_FAILURE)
		{
			if (condition == Condition.BROKEN)
			{
				armRotator.setMaxSpeed(72f);
				mainRotator.setMaxSpeed(288f);
			}
			else
			{
				armRotator.setMaxSpeed(24f);
				mainRotator.setMaxSpeed(72f);
			}
		}
	}
}
