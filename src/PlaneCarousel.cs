/*
 * Runs a carousel whose main rotator turns a ring of planes, each of which may tilt on its own.
 * startCycle marks a plane occupied when any of its seats holds a guest, and only occupied planes
 * tilt. The ride speeds up to full speed, then stops half a rotation short of the round setting.
 * At that point every plane loses control and is sent back to a level target. Planes tick in every
 * state, eventUpdate applies their interpolated angles, and setPositionsOnLetGuestsInOrOut applies
 * their raw angles.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

public class PlaneCarousel : FlatRide
{
	/// <summary>
	/// Per-plane tilt state: zAngle is in degrees and is converted to radians only when it is
	/// applied to the transform.
	/// </summary>
	private class Plane : SerializedRawObject
	{
		private Transform transform;

		[Serialized]
		public bool occupied;

		[Serialized]
		public bool canControl;

		[Serialized]
		private float fromRotation;

		[Serialized]
		public float toRotation;

		[Serialized]
		private Motor.InterpolatedAngle zAngle = new Motor.InterpolatedAngle();

		[Serialized]
		private float nextMoveTimer;

		private Vector3 initialLocalEulerAngles;

		public Transform[] seatTransforms { get; private set; }

		public void Initialize(Transform transform, Transform[] seatTransforms)
		{
			this.transform = transform;
			this.seatTransforms = seatTransforms;
			initialLocalEulerAngles = transform.localEulerAngles;
			// A restored zAngle is kept; otherwise it starts at the plane's modelled z tilt.
			if (!isDeserialized)
			{
				zAngle.set(initialLocalEulerAngles.z);
			}
			// This conversion happens after z was read in degrees, so the setters overwrite only z
			// and reuse x and y in radians.
			initialLocalEulerAngles *= (float)System.Math.PI / 180f;
		}

		public void tick(float deltaTime)
		{
			// An unoccupied plane never moves, whatever its target.
			if (occupied)
			{
				// nextMoveTimer starts at 0, so an occupied plane spends one tick bringing the
				// timer to -deltaTime before its first move.
				if (nextMoveTimer < 0f)
				{
					// Moves zAngle toward toRotation with Mathfx.Lerp at deltaTime * 0.75. Once
					// within 0.1 degrees, a controllable plane waits 0.75 to 3 seconds and then
					// picks a new target between 0 and 25 degrees.
					zAngle.set(Mathfx.Lerp(zAngle.rawValue, toRotation, deltaTime * 0.75f));
					if (canControl && Mathf.Abs(zAngle.rawValue - toRotation) < 0.1f)
					{
						nextMoveTimer = RandomGenerator.Instance().Range(0.75f, 3f);
						toRotation = RandomGenerator.Instance().Range(0f, 25f);
					}
				}
				else
				{
					nextMoveTimer -= deltaTime;
				}
			}
		}

		public void setPosition()
		{
			Vector3 euler = initialLocalEulerAngles;
			euler.z = zAngle.getValue() * ((float)System.Math.PI / 180f);
			transform.localRotation = quaternion.Euler(euler, math.RotationOrder.ZXY);
		}

		public void setEndPosition()
		{
			Vector3 euler = initialLocalEulerAngles;
			euler.z = zAngle.rawValue * ((float)System.Math.PI / 180f);
			transform.localRotation = quaternion.Euler(euler, math.RotationOrder.ZXY);
		}
	}

	private enum State
	{
		STARTING,
		RUNNING,
		STOPPING
	}

	public Transform mainAxis;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private Plane[] planes;

	public Transform[] planeTransforms;

	private const int accelerationSpeed = 8;

	private const float maxSpeed = 40f;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private State currentState;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Rotator mainRotator = new Rotator();

	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	private AttractionSettingRounds roundSettings = new AttractionSettingRounds(6);

	protected override void Awake()
	{
		base.Awake();
		addAttractionSetting(roundSettings);
	}

	public override void Initialize()
	{
		addMotor(mainRotator).Initialize(mainAxis, 8f);
		if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
		{
			mainRotator.setMaxSpeed(40f);
		}
		// planes is serialized only for multiplayer, so it is rebuilt here in every other case;
		// seats are looked up again below either way, because the transforms are not serialized.
		if (!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))
		{
			planes = new Plane[planeTransforms.Length];
			for (int i = 0; i < planeTransforms.Length; i++)
			{
				planes[i] = new Plane();
			}
		}
		List<Transform> list = new List<Transform>();
		for (int j = 0; j < planeTransforms.Length; j++)
		{
			list.Clear();
			// Collects every descendant of the plane whose name starts with "Seat"; the list is
			// reused, so ToArray takes a separate copy for each plane.
			Utility.recursiveFindTransformsStartingWith("Seat", planeTransforms[j], list);
			planes[j].Initialize(planeTransforms[j], list.ToArray());
		}
		base.Initialize();
	}

	protected override bool startCycle()
	{
		Plane[] array = planes;
		for (int i = 0; i < array.Length; i++)
		{
			Plane obj = array[i];
			obj.canControl = true;
			obj.occupied = false;
			Transform[] seatTransforms = obj.seatTransforms;
			foreach (Transform seatTransform in seatTransforms)
			{
				// One occupied seat is enough, so the search stops at the first one.
				if (seats.getSeat(seatTransform).isOccupied)
				{
					obj.occupied = true;
					break;
				}
			}
		}
		currentState = State.STARTING;
		triggerAccelerateSound();
		mainRotator.start();
		return true;
	}

	public override void tick(StationController stationController)
	{
		if (stationController == null || stationController.getState() == StationController.State.ACTIVE)
		{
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
				// Stop is requested half a rotation short of the setting, unless triggerIsBroken
				// reports a control failure, which keeps the ride turning.
				if (!triggerIsBroken(BreakReason.CONTROL_FAILURE) && mainRotator.getRotationsCount() >= (float)roundSettings.value - 0.5f)
				{
					Plane[] array = planes;
					foreach (Plane obj in array)
					{
						// Clearing canControl and setting a target of 0 makes each occupied plane
						// ease back to level without picking new targets.
						obj.canControl = false;
						obj.toRotation = 0f;
					}
					currentState = State.STOPPING;
					mainRotator.stop();
					triggerDecelerateSound();
				}
				break;
			}
			// Planes tick in every state, so they keep levelling while the rotator slows down.
			Plane[] array2 = planes;
			foreach (Plane plane in array2)
			{
				plane.tick(Time.deltaTime);
			}
		}
	}

	public override void eventUpdate()
	{
		base.eventUpdate();
		Plane[] array = planes;
		foreach (Plane obj in array)
		{
			obj.setPosition();
		}
	}

	public override void setPositionsOnLetGuestsInOrOut()
	{
		base.setPositionsOnLetGuestsInOrOut();
		Plane[] array = planes;
		foreach (Plane obj in array)
		{
			obj.setEndPosition();
		}
	}

	public override bool shouldLetGuestsOut(StationController stationController)
	{
		if (currentState == State.STOPPING)
		{
			// Guests are let out once the rotator has stopped after the stop request.
			return mainRotator.isStopped();
		}
		return false;
	}

	protected override void onConditionChanged(Condition previousCondition)
	{
		base.onConditionChanged(previousCondition);
		if (breakReason == BreakReason.CONTROL_FAILURE)
		{
			if (condition == Condition.BROKEN)
			{
				// A control failure triples the cap to 120; any other condition change for that
				// reason restores 40.
				mainRotator.setMaxSpeed(120f);
			}
			else
			{
				mainRotator.setMaxSpeed(40f);
			}
		}
	}
}
