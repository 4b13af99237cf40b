/*
 * Runs a drop tower with two cars that ride in turn. Each startCycle launches the car at nextCar
 * and advances nextCar, so the cycle counts as finished when nextCar wraps back to 0. Every tick
 * steps both cars: a car climbs, holds at the top, tilts forward, then falls and brakes near the
 * base while its seat swings as a damped pendulum. Seat, restraint and unload calls all address
 * the car at nextCar, whose seats are indices nextCar·8 to nextCar·8+7. Each car holds a link to
 * the other so a holding car can wait on its partner.
 */
using System;
using System.Linq;
using UnityEngine;

public class Skyfall : TowerRide
{
	private class SkyfallCar : SerializedRawObject
	{
		private enum State
		{
			ASCENDING,
			HOLDING,
			TILTING,
			DROPPING
		}

		private const float tiltAngle = 95f;

		private const float armLength = 1.8000001f;

		private const float terminalVelocity = 30.555557f;

		private Motor.InterpolatedFloat interpolatedHeight = new Motor.InterpolatedFloat();

		private Motor.InterpolatedQuaternion interpolatedTiltRotation = new Motor.InterpolatedQuaternion();

		/// <summary>
		/// DROPPING doubles as the idle state: a car starts there and stays there after landing,
		/// which is what isWaiting reports.
		/// </summary>
		[Serialized]
		private State currentState = State.DROPPING;

		[Serialized]
		private float currentSpeed;

		[Serialized]
		private float currentHeight;

		[Serialized]
		private float tiltProgress;

		[Serialized]
		private float angularAcceleration;

		[Serialized]
		private float angularVelocity;

		[Serialized]
		private float currentAngle;

		private SkyfallCar otherCar;

		private Transform transform;

		private Transform tiltTransform;

		private Skyfall skyfall;

		private MHandle raiseSoundInstance;

		private MHandle dropSoundInstance;

		public void setData(Transform transform, Skyfall skyfall, SkyfallCar otherCar)
		{
			this.transform = transform;
			this.skyfall = skyfall;
			this.otherCar = otherCar;
			tiltTransform = transform.GetChild(0);
			// Seeds interpolation with the saved height and an upright tilt.
			interpolatedHeight.set(currentHeight);
			interpolatedTiltRotation.set(Quaternion.identity);
		}

		public void onStartRide()
		{
			currentState = State.ASCENDING;
			currentHeight = 0f;
			currentSpeed = 0f;
			tiltProgress = 0f;
			raiseSoundInstance = skyfall.raiseLoopSound.playFlat(transform);
		}

		public void tick(StationController stationController)
		{
			// Height moves by a third of the speed value and is then clamped to [0, tower height −
			// 3]. Reaching the floor zeroes the speed and damps the swing by 60% per second.
			currentHeight += currentSpeed * 1f / 3f * Time.deltaTime;
			if (currentHeight < 0f)
			{
				currentSpeed = 0f;
				currentHeight = 0f;
				angularVelocity -= angularVelocity * 0.6f * Time.deltaTime;
			}
			if (currentHeight >= skyfall.getHeight() - 3f)
			{
				currentSpeed = 0f;
				currentHeight = skyfall.getHeight() - 3f;
			}
			switch (currentState)
			{
			case State.ASCENDING:
				currentSpeed += acceleration * Time.deltaTime;
				currentSpeed = Mathf.Min(currentSpeed, targetSpeed);
				// Near the top, speed is capped at targetSpeed × remaining distance, with a floor
				// of 0.1 so the car still arrives; e.g. 0.5 left caps it at about 1.11.
				currentSpeed = Mathf.Max(0.1f, Mathf.Min(currentSpeed, targetSpeed * (skyfall.getHeight() - 3f - currentHeight)));
				if (currentHeight >= skyfall.getHeight() - 3f)
				{
					if (raiseSoundInstance != null)
					{
						raiseSoundInstance.Stop();
						raiseSoundInstance = null;
					}
					currentState = State.HOLDING;
				}
				break;
			case State.HOLDING:
				// A holding car stays at the top while the other car is in DROPPING (falling or
				// idle at the base), unless the ride is WAITING_TO_DEPART. The early return also
				// skips the interpolatedHeight update.
				if (otherCar.isWaiting() && skyfall.state != Attraction.State.WAITING_TO_DEPART)
				{
					return;
				}
				dropSoundInstance = skyfall.dropLoopSound.playFlat(transform);
				currentState = State.TILTING;
				break;
			case State.TILTING:
				// Tilt reaches 95° about x after two seconds, eased by a Hermite curve.
				tiltProgress = Mathf.Clamp01(tiltProgress + Time.deltaTime / 2f);
				interpolatedTiltRotation.set(Quaternion.Lerp(Quaternion.identity, Quaternion.Euler(tiltAngle, 0f, 0f), Mathfx.Hermite(0f, 1f, tiltProgress)));
				// A STUCK break keeps the car tilted at the top. Otherwise the pendulum starts at
				// 1.6580628 rad, which is tiltAngle (95°) in radians.
				if (tiltProgress >= 1f && !stationController.getAttraction().triggerIsBroken(Attraction.BreakReason.STUCK))
				{
					currentAngle = 1.6580628f;
					currentState = State.DROPPING;
				}
				break;
			case State.DROPPING:
				currentSpeed -= Global.GRAVITY * Time.deltaTime;
				// Free fall adds g per second downward, capped at terminalVelocity.
				currentSpeed = Mathf.Max(currentSpeed, -terminalVelocity);
				if (currentHeight < skyfall.getBaseHeight() + 2f)
				{
					// Within 2 units of base height, velocity loses 2·dt of itself per tick (4% at
					// dt 0.02); below base height it loses the same again.
					currentSpeed -= currentSpeed * Mathf.Clamp01(Time.deltaTime * 2f);
				}
				if (currentHeight < skyfall.getBaseHeight())
				{
					if (dropSoundInstance != null)
					{
						dropSoundInstance.Stop();
						dropSoundInstance = null;
					}
					currentSpeed -= currentSpeed * Mathf.Clamp01(Time.deltaTime * 2f);
					// Below base height the speed blends toward max(speed, −2.22·h − 0.1) with
					// weight 1 − h/base, so the limit tightens to −0.1 at the ground; e.g. base 4
					// and h 1 give weight 0.75 and a limit of −2.32.
					currentSpeed = Mathf.Lerp(currentSpeed, Mathf.Max(currentSpeed, -2.2222223f * currentHeight - 0.1f), 1f - currentHeight / skyfall.getBaseHeight());
					// The seat swings back from 95° as a pendulum with an arm of 1.8 and 25%
					// damping per second.
					angularAcceleration = -1f * Global.GRAVITY * Mathf.Sin(currentAngle) / armLength;
					angularVelocity += angularAcceleration * Time.deltaTime;
					angularVelocity -= angularVelocity * 0.25f * Time.deltaTime;
					currentAngle += angularVelocity * Time.deltaTime;
					interpolatedTiltRotation.set(Unity.Mathematics.quaternion.Euler(currentAngle, 0f, 0f));
				}
				break;
			}
			interpolatedHeight.set(currentHeight);
		}

		public void setPosition()
		{
			transform.localPosition = new Vector3(0f, interpolatedHeight.getValue(), 0f);
			tiltTransform.localRotation = interpolatedTiltRotation.getValue();
		}

		public void setEndPosition()
		{
			transform.localPosition = new Vector3(0f, interpolatedHeight.rawValue, 0f);
			tiltTransform.localRotation = interpolatedTiltRotation.rawValue;
		}

		public bool shouldLetGuestsOut()
		{
			// Unloading waits until the car has landed at rest and the swing has nearly settled:
			// |ω| ≤ 0.05 and |α| ≤ 0.005.
			if (currentState == State.DROPPING && currentSpeed <= 0f && currentHeight <= 0f && Mathf.Abs(angularVelocity) <= 0.05f)
			{
				return Mathf.Abs(angularAcceleration) <= 0.005f;
			}
			return false;
		}

		public bool isWaiting()
		{
			return currentState == State.DROPPING;
		}
	}

	private const float targetSpeed = 2.22222233f;

	private const float acceleration = 0.2f;

	private const int seatsPerCar = 8;

	public CaldavoEvent raiseLoopSound;

	public CaldavoEvent dropLoopSound;

	public Transform car2;

	[Serialized]
	[DontSerializeIn(new SerializationContext.Context[] { SerializationContext.Context.Blueprint })]
	private SkyfallCar[] cars;

	[Serialized]
	[DontSerializeIn(new SerializationContext.Context[] { SerializationContext.Context.Blueprint })]
	private int nextCar;

	public override void Initialize()
	{
		// Saved cars are reused, but their transforms, parent and partner links are bound again
		// because those fields are not serialized.
		if (cars == null)
		{
			cars = new SkyfallCar[2]
			{
				new SkyfallCar(),
				new SkyfallCar()
			};
		}
		cars[0].setData(car, this, cars[1]);
		cars[1].setData(car2, this, cars[0]);
		base.Initialize();
	}

	protected override bool startCycle()
	{
		// With two cars, nextCar alternates 0, 1, 0 and so on.
		cars[nextCar].onStartRide();
		nextCar = (nextCar + 1) % cars.Length;
		return true;
	}

	public override void tick(StationController stationController)
	{
		foreach (SkyfallCar skyfallCar in cars)
		{
			skyfallCar.tick(stationController);
		}
	}

	public override void eventUpdate()
	{
		base.eventUpdate();
		foreach (SkyfallCar skyfallCar in cars)
		{
			skyfallCar.setPosition();
		}
	}

	public override void setPositionsOnLetGuestsInOrOut()
	{
		base.setPositionsOnLetGuestsInOrOut();
		foreach (SkyfallCar skyfallCar in cars)
		{
			skyfallCar.setEndPosition();
		}
	}

	public override bool shouldLetGuestsOut(StationController stationController)
	{
		// While WAITING_TO_DEPART every car must be ready; otherwise only the car at nextCar is
		// checked.
		if (state == State.WAITING_TO_DEPART)
		{
			bool allCanUnload = true;
			foreach (SkyfallCar skyfallCar in cars)
			{
				allCanUnload &= skyfallCar.shouldLetGuestsOut();
			}
			return allCanUnload;
		}
		return cars[nextCar].shouldLetGuestsOut();
	}

	public override bool isCycleFinished()
	{
		return nextCar == 0;
	}

	public override bool canLetMoreGuestsIn()
	{
		for (int i = 0; i < seatsPerCar; i++)
		{
			if (!seats[nextCar * seatsPerCar + i].isOccupied)
			{
				return true;
			}
		}
		return false;
	}

	public override void letGuestIn(StationController stationController, Guest guest)
	{
		Seat seat = null;
		// The search starts at a random seat and wraps, e.g. a start of 6 checks seats 6, 7, 0, 1
		// and so on. If all seats are occupied, seat stays null and is passed on as null.
		int startSeat = RandomGenerator.Instance().Range(0, seatsPerCar);
		for (int i = 0; i < seatsPerCar; i++)
		{
			if (!seats[nextCar * seatsPerCar + (startSeat + i) % seatsPerCar].isOccupied)
			{
				seat = seats[nextCar * seatsPerCar + (startSeat + i) % seatsPerCar];
				break;
			}
		}
		makePersonWalkToSeat(guest, stationController, seat);
	}

	public override bool letGuestsOut(StationController stationController)
	{
		for (int i = 0; i < seatsPerCar; i++)
		{
			makePersonOnSeatWalkToExit(seats[nextCar * seatsPerCar + i], stationController);
		}
		return true;
	}

	public override bool restraintsOpened()
	{
		// Restraint controllers are indexed per car, matching nextCar.
		return restraintControllers[nextCar].isOpen();
	}
}
