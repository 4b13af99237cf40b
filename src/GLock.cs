/*
 * Spins a main axis for the set rounds while six chair arms start, reverse and pause at random,
 * then stops everything together. In the first half of the rounds, idle arms may start forward. In
 * the second half, idle arms may start backward and forward arms at full speed may pause. Each arm
 * rotator reports state changes to its own ArmAudioManager, which plays a loop sound while the arm
 * runs.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// G-Lok Ride Implementation
/// </summary>
public class GLock : FlatRide
{
	[SerializeField] public Transform mainAxis;
	[SerializeField] public Transform[] arms;
	[SerializeField] public CaldavoEvent chairRunloopSound;

	private enum State
	{
		STARTING,
		RUNNING,
		STOPPING
	}

	private const int accelerationSpeed = 4;
	private const float maxSpeed = 40f;

	private const int armAccelerationSpeed = 20;
	private const float armMaxSpeed = 60f;

	private ArmAudioManager[] armAudioManagers;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Rotator mainRotator = new Rotator();

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Rotator[] armRotators = {new Rotator(), new Rotator(), new Rotator(), new Rotator(), new Rotator(), new Rotator()};

	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	private AttractionSettingRounds roundSettings = new AttractionSettingRounds(6);

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private State currentState;

	protected override void Awake()
	{
		base.Awake();

		addAttractionSetting(roundSettings);
	}

	public override void Initialize()
	{
		addMotor(mainRotator).Initialize(mainAxis, accelerationSpeed);
		if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
			mainRotator.setMaxSpeed(maxSpeed);

		armAudioManagers = new ArmAudioManager[arms.Length];
		for (int i = 0; i < arms.Length; i++)
		{
			armAudioManagers[i] = new ArmAudioManager(chairRunloopSound);
			addMotor(armRotators[i]).Initialize(arms[i], armAccelerationSpeed, Vector3.right);
			if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
				armRotators[i].setMaxSpeed(armMaxSpeed);

			// Links arm i's state changes to its own audio manager.
			armRotators[i].OnStateChanged += armAudioManagers[i].onArmRotatorStateChanged;
		}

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
		if (stationController != null && stationController.getState() != StationController.State.ACTIVE) return;

		mainRotator.tick(Time.deltaTime);

		for (int i = 0; i < armRotators.Length; i++)
			armRotators[i].tick(Time.deltaTime);

		if (currentState == State.STARTING)
		{
			if (mainRotator.reachedFullSpeed())
				currentState = State.RUNNING;
		}
		else if (currentState == State.RUNNING)
		{
			// With 6 rounds, every arm is started once the rotation count exceeds 5, and all of
			// them stop at 5.5.
			if (mainRotator.getRotationsCount() > roundSettings.value - 1)
			{
				// start the second half of the chairs rotations slightly earlier so that all six chairs stop at the same time
				for (int i = 0; i < arms.Length; i++)
					armRotators[i].start();
			}
			else
				triggerArmRotation();

			if (mainRotator.getRotationsCount() >= roundSettings.value - .5f)
			{
				currentState = State.STOPPING;

				mainRotator.stop();

				for (int i = 0; i < arms.Length; i++)
					armRotators[i].stop();

				triggerDecelerateSound();
			}
		}
	}

	public override bool shouldLetGuestsOut(StationController stationController)
	{
		return currentState == State.STOPPING && mainRotator.isStopped() && allArmsStopped();
	}

	private void triggerArmRotation()
	{
		for (int i = 0; i < arms.Length; i++)
		{
			Rotator armRotator = armRotators[i];

			// The midpoint is roundSettings.value / 2, so with 6 rounds the switch to
			// armDirectionChange comes after 3 completed rotations.
			if (mainRotator.getCompletedRotationsCount() >= roundSettings.value / 2)
				armDirectionChange(armRotator);
			else if (Mathf.Approximately(armRotator.getCurrentSpeed(), 0) && RandomGenerator.Instance().Range(0, 120) == 0) //arbitarily chosen b
			{
				armRotator.setDirection(1);
				armRotator.start();
			}
		}
	}

	private void armDirectionChange(Rotator armRotator)
	{
		if (Mathf.Approximately(armRotator.getCurrentSpeed(), 0))
		{
			if (RandomGenerator.Instance().Range(0, 120) == 0) //arbitarily chosen b
			{
				armRotator.setDirection(-1);
				armRotator.start();
			}
		}
		else if (armRotator.getDirection() == 1 && armRotator.getCurrentSpeed() >= armRotator.getMaxSpeed() && RandomGenerator.Instance().Range(0, 240) == 0)
			armRotator.pause();
	}

	private bool allArmsStopped()
	{
		for (int i = 0; i < arms.Length; i++)
		{
			if (!armRotators[i].isStopped())
				return false;
		}

		return true;
	}

	private class ArmAudioManager
	{
		private CaldavoEvent runloopSound;
		private MHandle runloopSoundInstance;

		public ArmAudioManager(CaldavoEvent runloopSound)
		{
			this.runloopSound = runloopSound;
		}

		public void onArmRotatorStateChanged(Rotator armRotator)
		{
			if (armRotator.getState() == Rotator.State.RUNNING)
			{
				// Keeps the handle so any later non-running state can stop the loop.
				runloopSoundInstance = runloopSound.playFlat(armRotator.axis.transform);
			}
			else if (runloopSoundInstance != null)
			{
				runloopSoundInstance.Stop();
				runloopSoundInstance = null;
			}
		}
	}

}
