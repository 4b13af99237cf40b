/*
 * Drives a wheel on a tilting arm through four states: spin up, raise the arm, spin for the set
 * rounds, lower the arm, then spin down. tick advances the rotator and the state, and stores the
 * arm angle as a target. eventUpdate then applies the interpolated arm angle and a speed-based
 * gondola tilt to the transforms. Doors slide out once the wheel passes half its top speed and
 * slide back once it drops below half.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Timeline;

/// <summary>
/// Enterprise Ride Implementation
/// </summary>
public class Enterprise : FlatRide
{
	[SerializeField] public Transform armAxis;
	[SerializeField] public Transform wheelAxis;
	[SerializeField] public CaldavoEvent raiseArmSound;
	[SerializeField] public CaldavoEvent lowerArmSound;

	private const int accelerationSpeed = 10; // degrees/s
	private const float maxSpeed = 90f;
	private const float liftSpeed = 5f; // degree/s (for arm up and down)
	private const float radius = 3f; // m
	/// <summary>
	/// The fully raised arm sits at 80 degrees about local z, so at liftSpeed 5 degrees/s the raise
	/// and the lower each take about 16 s.
	/// </summary>
	private readonly Quaternion armTargetRotation = Quaternion.Euler(0, 0, 80);
    private List<Transform> gondolaTransforms = new List<Transform>();
	/// <summary>
	/// Static, so one list serves every Enterprise and only the first instance's Awake fills it.
	/// setPositionsOnLetGuestsInOrOut indexes it by position in gondolaTransforms, so each instance
	/// relies on having the same gondolas in the same order.
	/// </summary>
	private static List<Quaternion> gondolaStartLocalRotations;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Rotator mainRotator = new Rotator();

	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	private AttractionSettingRounds roundSettings = new AttractionSettingRounds(2);

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Quaternion armRotation = Quaternion.identity;

	private Transform door1;
	private Transform door2;
	private Vector3 door1NeutralPosition;
	private Vector3 door2NeutralPosition;

	private enum State
	{
		STARTING, RAISING, LOWERING, STOPPING
	}

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private State currentState;

	private Motor.InterpolatedQuaternion interpolatedArmRotation = new Motor.InterpolatedQuaternion();

	protected override void Awake()
	{
		base.Awake();

		addAttractionSetting(roundSettings);

		// Collects every descendant whose name starts with Car_Chassis, and this order is the
		// index shared with gondolaStartLocalRotations.
		Utility.recursiveFindTransformsStartingWith("Car_Chassis", transform, gondolaTransforms);

		if (gondolaStartLocalRotations == null)
		{
			gondolaStartLocalRotations = new List<Quaternion>();

			foreach (var gondolaTransform in gondolaTransforms)
			{
				gondolaStartLocalRotations.Add(gondolaTransform.localRotation);
			}
		}

		door1 = transform.FindRecursive("door1");
		door1NeutralPosition = door1.localPosition;
		door2 = transform.FindRecursive("door2");
		door2NeutralPosition = door2.localPosition;
	}

	public override void Initialize()
	{
		interpolatedArmRotation.reset(armRotation);

		addMotor(mainRotator).Initialize(wheelAxis, accelerationSpeed);
		// The default top speed is applied unless the ride was deserialized from a multiplayer
		// context.
		if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer)) mainRotator.setMaxSpeed(maxSpeed);

		base.Initialize();
	}

	protected override bool startCycle()
	{
		currentState = State.STARTING;

		mainRotator.start();
		triggerAccelerateSound();

		return true;
	}

	public override void tick(StationController stationController)
	{
		// A null station controller lets the ride tick, while a present one must be ACTIVE.
		if (stationController != null && stationController.getState() != StationController.State.ACTIVE) return;

		mainRotator.tick(Time.deltaTime);

		if (currentState == State.STARTING || currentState == State.RAISING)
		{
			// With maxSpeed 90 the doors start moving above 45 degrees/s, and at 0.15 units/s they
			// cover the 0.16 offset in about 1.07 s.
			if (mainRotator.getCurrentSpeed() > mainRotator.getMaxSpeed()/2f)
			{
				door1.localPosition = Vector3.MoveTowards(door1.localPosition, door1NeutralPosition + new Vector3(0, 0, 0.16f), 0.15f * Time.deltaTime);
				door2.localPosition = Vector3.MoveTowards(door2.localPosition, door2NeutralPosition + new Vector3(0, 0, -0.16f), 0.15f * Time.deltaTime);
			}
		}
		else if (currentState == State.STOPPING)
		{
			if (mainRotator.getCurrentSpeed() < mainRotator.getMaxSpeed()/2f)
			{
				door1.localPosition = Vector3.MoveTowards(door1.localPosition, door1NeutralPosition, 0.15f * Time.deltaTime);
				door2.localPosition = Vector3.MoveTowards(door2.localPosition, door2NeutralPosition, 0.15f * Time.deltaTime);
			}
		}

		if (currentState == State.STARTING) // Wait to reach full speed and then raise arm
		{
			if (mainRotator.reachedFullSpeed())
			{
				currentState = State.RAISING;
				if (!isPreview) raiseArmSound.playFlat(transform);
			}
		}

		else if (currentState == State.RAISING)
		{
			Quaternion srcArmRotation = armRotation;

			if (Quaternion.Angle(srcArmRotation, armTargetRotation) > 1f)
			{
				armRotation = Quaternion.RotateTowards(srcArmRotation, armTargetRotation, liftSpeed * Time.deltaTime);

				// Holds the completed-rotation count at zero until the arm is within 1 degree of
				// its target, so the rounds setting counts only laps with the arm fully up; with 2
				// rounds, LOWERING starts after two such laps.
				mainRotator.resetRotations();

				interpolatedArmRotation.set(armRotation);
			}
			else
			{
				if (mainRotator.getCompletedRotationsCount() >= roundSettings.value)
				{
					currentState = State.LOWERING;
					if (!isPreview) lowerArmSound.playFlat(transform);
				}
			}
		}

		else if (currentState == State.LOWERING)
		{
			Quaternion srcArmRotation = armRotation;

			if (Quaternion.Angle(srcArmRotation, Quaternion.identity) > 1f)
			{
				armRotation = Quaternion.RotateTowards(srcArmRotation, Quaternion.identity, liftSpeed * Time.deltaTime);

				interpolatedArmRotation.set(armRotation);
			}
			else
			{
				// Spin-down begins only once the arm is back within 1 degree of level, and the arm
				// is then snapped to identity so the next raise starts from exactly zero.
				mainRotator.stop();
				triggerDecelerateSound();

				armRotation = Quaternion.identity;

				currentState = State.STOPPING;

				interpolatedArmRotation.set(armRotation);
			}
		}
	}

    public override void eventUpdate()
	{
        base.eventUpdate();

		armAxis.localRotation = interpolatedArmRotation.getValue();
		rotateGondolas(mainRotator.getInterpolatedSpeed());
	}

    public override void setPositionsOnLetGuestsInOrOut()
    {
        base.setPositionsOnLetGuestsInOrOut();

        armAxis.localRotation = interpolatedArmRotation.rawValue;

        for (int i = 0; i < gondolaTransforms.Count; i++)
            gondolaTransforms[i].localRotation = gondolaStartLocalRotations[i];
    }

    private void rotateGondolas(float speed)
	{
		// Tilt grows with the square of angular speed: radians per second squared, times radius
		// squared, times 3, capped at 90 degrees. At 90 degrees/s this is 1.571² × 9 × 3 ≈ 66.6
		// degrees; at 60 degrees/s it is about 29.6.
		float degresForFrame = Mathf.Min(maxSpeed, 3f * Mathf.Pow(speed * Mathf.Deg2Rad, 2f) * (radius * radius));

		foreach (var gondolaTransform in gondolaTransforms)
		{
			var newRotation = gondolaTransform.localEulerAngles;
			// Writes an absolute z angle each frame rather than adding to it, and keeps the other
			// Euler components.
			newRotation.z = -degresForFrame;
			gondolaTransform.localEulerAngles = newRotation;
		}
	}

	public override bool shouldLetGuestsOut(StationController stationController)
	{
		return currentState == State.STOPPING && mainRotator.isStopped();
	}
}
