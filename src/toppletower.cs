/*
 * Runs a topple-tower ride in three stages kept in currentState. startCycle sets both rotators to
 * the chosen direction and starts the gondola mover and rotator. Each tick advances every motor,
 * then starts the main rotator and tower pendulum once the mover reaches its target. After the set
 * rounds it requests stops and, once the pendulum is stopped, sends the gondola back. The
 * pendulum's state events start and stop a looping sound.
 */
using UnityEngine;

public class ToppleTower : FlatRide
{
	private enum State
	{
		STARTING,
		RUNNING,
		STOPPING
	}

	private const int accelerationSpeed = 1;

	private const float maxSpeed = 8f;

	private const int gondolaAccelerationSpeed = 5;

	private const float gondolaMaxSpeed = 60f;

	private const float toppleAngle = 50f;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private ToppleTower.State currentState;

	public Transform mainAxis;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Rotator mainRotator = new Rotator();

	public Transform towerAxis;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Pendulum towerPendulum = new Pendulum();

	public Transform gondolaAxis;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Rotator gondolaRotator = new Rotator();

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Mover gondolaMover = new Mover();

	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	private AttractionSettingRounds roundSettings = new AttractionSettingRounds(1);

	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	private AttractionSettingDirection directionSettings = new AttractionSettingDirection(GlobalStrings.CLOCKWISE, GlobalStrings.COUNTERCLOCKWISE);

	public CaldavoEvent toppleRunloopSound;

	protected override void Awake()
	{
		base.Awake();
		addAttractionSetting(roundSettings);
		addAttractionSetting(directionSettings);
	}

	public override void Initialize()
	{
		addMotor(mainRotator).Initialize(mainAxis, 1f);
		// Max speed is set only when the ride was not deserialized in a multiplayer context;
		// otherwise the rotator keeps whatever max speed it already holds.
		if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
		{
			mainRotator.setMaxSpeed(8f);
		}
		// The gondola mover runs from the gondola's current local position to a copy of it with
		// only y changed to 3.8.
		Vector3 localPosition = gondolaAxis.localPosition;
		localPosition.y = 3.8f;
		addMotor(gondolaMover).Initialize(gondolaAxis, gondolaAxis.localPosition, localPosition, 15f);
		addMotor(gondolaRotator).Initialize(gondolaAxis, 5f);
		if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
		{
			gondolaRotator.setMaxSpeed(60f);
		}
		addMotor(towerPendulum).Initialize(towerAxis, 50f, 5f);
		// Every pendulum state change is routed to onToppleStateChanged, which starts or stops the
		// run-loop sound.
		towerPendulum.OnStateChanged += onToppleStateChanged;
		base.Initialize();
	}

	protected override bool startCycle()
	{
		mainRotator.setDirection(directionSettings.getDirection());
		gondolaRotator.setDirection(directionSettings.getDirection());
		currentState = ToppleTower.State.STARTING;
		gondolaMover.startFromTo();
		gondolaRotator.start();
		triggerAccelerateSound(mainRotator.axis.transform);
		return true;
	}

	public override void tick(StationController stationController)
	{
		// With a station that is not active, no motor is ticked and the state stays frozen; a null
		// station does not block.
		if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
		{
			return;
		}
		mainRotator.tick(Time.deltaTime);
		gondolaMover.tick(Time.deltaTime);
		gondolaRotator.tick(Time.deltaTime);
		towerPendulum.tick(Time.deltaTime);
		switch (currentState)
		{
		case ToppleTower.State.STARTING:
			if (gondolaMover.reachedTarget())
			{
				currentState = ToppleTower.State.RUNNING;
				mainRotator.start();
				towerPendulum.start();
			}
			break;
		case ToppleTower.State.RUNNING:
			// Stops are requested a third of a round early: with 1 round, once the rotation count
			// exceeds about 0.667.
			if (mainRotator.getRotationsCount() > roundSettings.value - 1f / 3f)
			{
				// These stop calls repeat every tick until the pendulum reports stopped; only
				// then, and with no STUCK breakdown triggered, is the gondola sent back and
				// STOPPING entered.
				towerPendulum.stop();
				mainRotator.stop();
				gondolaRotator.stop();
				if (towerPendulum.isStopped() && !triggerIsBroken(BreakReason.STUCK))
				{
					gondolaMover.startToFrom();
					currentState = ToppleTower.State.STOPPING;
					triggerDecelerateSound();
				}
			}
			break;
		}
	}

	public override bool shouldLetGuestsOut(StationController stationController)
	{
		// Guests are released only once the gondola mover is back at its target and both rotators
		// have stopped.
		return currentState == ToppleTower.State.STOPPING && gondolaRotator.isStopped() && gondolaMover.reachedTarget() && mainRotator.isStopped();
	}

	private void onToppleStateChanged(Pendulum pendulum)
	{
		switch (pendulum.getState())
		{
		case Pendulum.State.STARTING:
			toppleRunloopSound.playFlat(pendulum.axis.transform);
			break;
		case Pendulum.State.STOPPING:
			toppleRunloopSound.stop();
			break;
		}
	}
}
