/*
 * Loads the wheel one gondola at a time, then spins it for the set rounds. While loading, each
 * startCycle call steps nextGondola against the round direction and returns false. tick then eases
 * the wheel over 5 s to bring that gondola to the station, and shouldLetGuestsOut reports true
 * when the move ends. When nextGondola wraps back to 0 the rotator starts. The wheel stops a
 * quarter rotation before the round count, and loading resumes.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// FerrisWheel Implementation
/// </summary>
public class FerrisWheel : FlatRide
{
	[SerializeField] public Transform mainAxis;
	[SerializeField] public Transform[] gondolas;

	private const int accelerationSpeed = 2; // degrees/s
	private const float maxSpeed = 10f; // degrees/s

	private AttractionTransform mainAxisAttractionTransform;
	private AttractionTransform[] gondolaAttractionTransforms;

	private const int seatsPerGondola = 2;

	// in seconds
	private const float lerpTimeBetweenGondolas = 5f;


	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	private Motor.InterpolatedAngle loadingRotation = new Motor.InterpolatedAngle();

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private float loadingProgress = 0;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private State currentState = State.SLOW_DOWN;

	private enum State
	{
		SPEED_UP,
		SLOW_DOWN
	}
	
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Rotator mainRotator = new Rotator();

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private bool loading = true;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private int thisRoundDirection = 1;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private int nextGondola = 0;

	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	private AttractionSettingRounds roundSettings = new AttractionSettingRounds(3);

	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	private AttractionSettingDirection directionSettings = new AttractionSettingDirection(0);

	protected override void Awake()
	{
		base.Awake();

		// Reference attractionTransforms once as they are constantly used and even have to be called within update for gondola rotations, so better get them already here.

		mainAxisAttractionTransform = mainAxis.GetComponent<AttractionTransform>();

		gondolaAttractionTransforms = new AttractionTransform[gondolas.Length];
		for (int i = 0; i < gondolas.Length; i++)
			gondolaAttractionTransforms[i] = gondolas[i].GetComponent<AttractionTransform>();

		addAttractionSetting(roundSettings);
		addAttractionSetting(directionSettings);
	}

	public override void Initialize()
	{
		addMotor(mainRotator).Initialize(mainAxis, accelerationSpeed, Vector3.forward);
		mainRotator.setMinRotationSpeedPercent(0.8f);
		if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
			mainRotator.setMaxSpeed(maxSpeed);

		base.Initialize();

		if (!isPreview)
			updateGondolas();
	}

	protected override bool startCycle()
	{
		if (nextGondola == 0)
		{
			thisRoundDirection = directionSettings.getDirection();
			mainRotator.setDirection(directionSettings.getDirection());
		}

		currentState = State.SPEED_UP;

		// With 8 gondolas and direction 1, nextGondola goes 0, -1 (wrapped to 7), 6, … 1, 0. With
		// direction -1 it goes 1, 2, … 7, 8 (wrapped to 0). Only the step that lands on 0 starts
		// the spin.
		nextGondola += -thisRoundDirection;
		if (nextGondola >= gondolas.Length) nextGondola = 0;

		if (nextGondola == 0)
		{
			triggerAccelerateSound(mainAxis);
			// Shifts the rotator by one gondola spacing against the round direction before
			// starting, for example -45 degrees with 8 gondolas and direction 1.
			mainRotator.offsetAngle(360f / gondolas.Length * -thisRoundDirection);
			mainRotator.start();

			loading = false;
		}
		else if (nextGondola < 0)
		{
			nextGondola = gondolas.Length - 1;
		}

		// Stays false while still loading, so only the call that completes the loading pass starts
		// a ride cycle.
		return !loading;
	}

	public override void tick(StationController stationController)
	{
		if (stationController != null && stationController.getState() != StationController.State.ACTIVE) return;

		if (loading)
		{
			// Force a linear direction as the rotation from return->infinity->start->gondola is not the same as moving into the one direction
			float endRotation = (360f / gondolas.Length) * (nextGondola + thisRoundDirection);
			float startRotation = (360f / gondolas.Length) * nextGondola;

			loadingProgress += Time.deltaTime / lerpTimeBetweenGondolas;
			loadingRotation.set(Mathf.Lerp(-endRotation, -startRotation, Mathfx.Hermite(0, 1, loadingProgress)));
		}
		else
		{
			mainRotator.tick(Time.deltaTime);

			// With the default 3 rounds the stop begins at 2.75 rotations.
			if (currentState == State.SPEED_UP && mainRotator.getRotationsCount() >= roundSettings.value - .25f)
			{
				currentState = State.SLOW_DOWN;
				triggerDecelerateSound();
				mainRotator.stop();
			}
		}
	}

    public override void eventUpdate()
	{
        base.eventUpdate();

        if (loading)
			mainAxisAttractionTransform.localRotation = quaternion.Euler(0, 0, loadingRotation.getValue() * Mathf.Deg2Rad);

		updateGondolas();
	}

    public override void setPositionsOnLetGuestsInOrOut()
    {
        base.setPositionsOnLetGuestsInOrOut();

        if (loading)
            mainAxisAttractionTransform.localRotation = quaternion.Euler(0, 0, loadingRotation.rawValue * Mathf.Deg2Rad);

        updateGondolas();
    }

    private void updateGondolas()
	{
		// Setting each gondola to the inverse of the main axis rotation cancels that rotation in
		// the gondola's local frame.
		var inverse = Quaternion.Inverse(mainAxisAttractionTransform.localRotation);

		foreach (var gondolaAttractionTransform in gondolaAttractionTransforms)
			gondolaAttractionTransform.localRotation = inverse;
	}

	public override bool shouldLetGuestsOut(StationController stationController)
	{
		if (loading)
		{
			var done = loadingProgress >= 1;
			// Resets progress so the next gondola move starts from 0.
			if (done) loadingProgress = 0;
			return done;
		}
		else
		{
			var letGuestsOut = currentState == State.SLOW_DOWN && mainRotator.isStopped();
			if (letGuestsOut)
			{
				// Ending the spin rewinds the loading angle to 0 and returns to loading, where the
				// next startCycle resumes stepping gondolas.
				loadingRotation.reset(0);
				loading = true;
			}

			return letGuestsOut;
		}
	}

	public override bool isCycleFinished()
	{
		return nextGondola == 0;
	}

	public override bool canLetMoreGuestsIn()
	{
		for (int i = 0; i < seatsPerGondola; i++)
		{
			// Seats are grouped two per gondola in order, so gondola 3 uses seats 6 and 7.
			if (!seats[nextGondola * seatsPerGondola + i].isOccupied)
				return true;
		}

		return false;
	}

	public override void letGuestIn(StationController stationController, Guest guest)
	{
		Seat seat = null;
		for (int i = 0; i < seatsPerGondola; i++)
		{
			if (!seats[nextGondola * seatsPerGondola + i].isOccupied)
			{
				seat = seats[nextGondola * seatsPerGondola + i];
				break;
			}
		}

		makePersonWalkToSeat(guest, stationController, seat);
	}

	public override bool letGuestsOut(StationController stationController)
	{
		for (int i = 0; i < seatsPerGondola; i++)
			makePersonOnSeatWalkToExit(seats[nextGondola * seatsPerGondola + i], stationController);

		return true;
	}

	public override void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.deserialize(context, values);

		// Round settings: removed maximum but keep original one
		if (context.header.savegameVersion <= 42)
			roundSettings.value = 3;
	}
}
