/*
 * Runs a ride with a lift, a platform rotator, a spin rotator and a flip rotator. startCycle
 * raises the lift and starts platform and spin; when the lift stops, tick starts the flip, and
 * after the set rounds stops it and lowers the lift. The platform stops once the lift is partway
 * down and the flip has stopped, and the spin stops as the platform slows. While the platform and
 * spin stop, their reference rotations may be shifted.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Transformer : FlatRide
{
	private enum State
	{
		STARTING,
		RUNNING,
		SLOW_DOWN,
		STOPPING
	}

	private const float accelerationSpeed = 5f;

	private const float decelerationSpeed = 11.5f;

	private const float maxSpeed = 25f;

	private const float flipAccelerationSpeed = 5f;

	private const float flipMaxSpeed = 24f;

	private const float liftSpeed = 0.07f;

	private const int numGondolas = 10;

	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	private AttractionSettingRounds roundSettings = new AttractionSettingRounds(4);

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private State currentState;

	public Transform platformAxis;

	[Serialized]
	private Rotator platformRotator = new Rotator();

	public Transform liftAxis;

	public float liftAxisTopY = 1.17f;

	[Serialized]
	private Mover liftMover = new Mover();

	public Transform flipAxis;

	[Serialized]
	private Rotator flipRotator = new Rotator();

	public Transform spinAxis;

	[Serialized]
	private Rotator spinRotator = new Rotator();

	private bool motorsNeedUpgrade;

	protected override void Awake()
	{
		base.Awake();
		addAttractionSetting(roundSettings);
	}

	public override void Initialize()
	{
		Vector3 liftBottom = liftAxis.transform.localPosition;
		Vector3 liftTop = liftBottom;
		liftTop.y = liftAxisTopY;
		// Divides the lift travel by 0.07; e.g. bottom y 0.47 and top 1.17 give 0.7 / 0.07 = 10,
		// and a lift already at the top y gives 0.
		float animationSpeed = (liftTop.y - liftBottom.y) / 0.07f;
		addMotor(liftMover).Initialize(liftAxis, liftBottom, liftTop, animationSpeed);
		addMotor(platformRotator).Initialize(platformAxis, accelerationSpeed, Vector3.up);
		if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
		{
			platformRotator.setMaxSpeed(maxSpeed);
		}
		addMotor(spinRotator).Initialize(spinAxis, 6.5f, Vector3.up);
		if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
		{
			spinRotator.setMaxSpeed(75f);
		}
		spinRotator.setDecelerationSpeed(decelerationSpeed);
		spinRotator.setDirection(-1);
		addMotor(flipRotator).Initialize(flipAxis, flipAccelerationSpeed, Vector3.forward);
		if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
		{
			flipRotator.setMaxSpeed(flipMaxSpeed);
		}
		// Saves older than version 47 restart the cycle on load unless the ride was already
		// stopping.
		if (motorsNeedUpgrade && currentState != State.STOPPING)
		{
			startCycle();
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
		triggerAccelerateSound();
		liftMover.startFromTo();
		platformRotator.start();
		spinRotator.start();
		return true;
	}

	public override void tick(StationController stationController)
	{
		if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
		{
			return;
		}
		liftMover.tick(Time.deltaTime);
		platformRotator.tick(Time.deltaTime);
		spinRotator.tick(Time.deltaTime);
		flipRotator.tick(Time.deltaTime);
		switch (currentState)
		{
		case State.STARTING:
			if (liftMover.isStopped())
			{
				currentState = State.RUNNING;
				flipRotator.start();
			}
			break;
		case State.RUNNING:
			// With the default 4 rounds the flip stops once 3.85 rotations are counted.
			if (flipRotator.getRotationsCount() >= roundSettings.value - 0.15f)
			{
				currentState = State.SLOW_DOWN;
				flipRotator.stop();
				liftMover.startToFrom();
				triggerDecelerateSound();
			}
			break;
		case State.SLOW_DOWN:
			// The platform stops only while the lift returns, reports a position of at least 0.5,
			// and the flip has stopped.
			if (liftMover.isRunningToFrom() && liftMover.getPosition() >= 0.5f && flipRotator.isStopped())
			{
				currentState = State.STOPPING;
				platformRotator.stop();
			}
			break;
		case State.STOPPING:
			{
				// The spin stop is requested, while the spin is not already stopping, once the
				// platform falls below 75% of its max, e.g. under 18.75 with max 25.
				if (!spinRotator.isStopping() && platformRotator.getCurrentSpeed() < platformRotator.getMaxSpeed() * 0.75f)
				{
					spinRotator.stop();
				}
				if (platformRotator.isRequestingStopping() || platformRotator.isStopping())
				{
					// While the platform is stopping with its angle between 1° and 179°, its
					// reference rotation is turned half a turn about y.
					if (platformRotator.isInAngleRange(1f, 179f))
					{
						platformRotator.resetInitialRotation(platformRotator.initialRotation * Unity.Mathematics.quaternion.Euler(0f, (float)Math.PI, 0f));
					}
				}
				// 36° is 360° split over 10 gondolas.
				float slotAngle = 36f;
				// Between 73° and 323° the reference moves by whole slots: at 200°, floor(200/36)
				// = 5 gives (5 - 1) × 36 = 144°. The lower bound keeps the shift at least 36°.
				if (spinRotator.isStopping() && spinRotator.isInAngleRange(slotAngle * 2f + 1f, 360f - slotAngle - 1f))
				{
					float shiftAngle = (float)(Mathf.FloorToInt(spinRotator.getAngle() / slotAngle) - 1) * slotAngle;
					Quaternion newInitialRotation = spinRotator.initialRotation * Unity.Mathematics.quaternion.Euler(0f, shiftAngle * ((float)Math.PI / 180f), 0f);
					spinRotator.resetInitialRotation(newInitialRotation);
				}
				break;
			}
		}
	}

	public override bool shouldLetGuestsOut(StationController stationController)
	{
		// Guests leave only in STOPPING, once platform, spin and lift have all stopped.
		return currentState == State.STOPPING && platformRotator.isStopped() && spinRotator.isStopped() && liftMover.isStopped();
	}
}
