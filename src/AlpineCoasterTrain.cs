/*
 * Gives each alpine coaster sled except train number 0 a rider-driven braking habit: on entering
 * the driving state it remembers the front-seat rider of the first occupied car, and each brake
 * pass may start a slowdown scaled by that rider's maximum intensity.
 */
using UnityEngine;

public class AlpineCoasterTrain : Train
{
	[SerializedReference]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private Person person;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private bool isBraking;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private float brakeToVelocity;

	protected override void changeState(State newState)
	{
		base.changeState(newState);
		if (newState == State.DRIVING)
		{
			person = null;
			foreach (Car current in cars)
			{
				if (current.seats[0].isOccupied)
				{
					person = current.seats[0].occupiedByPerson;
					return;
				}
			}
		}
	}

	protected override void applyBrakes(float deltaTime)
	{
		base.applyBrakes(deltaTime);
		if (person != null)
		{
			if (trainNumber != 0)
			{
				if (isBraking)
				{
					if (Mathf.Abs(velocity) > brakeToVelocity)
					{
						velocity -= velocity * 0.1f * deltaTime;
					}
					else
					{
						isBraking = false;
					}
				}
				else
				{
					// Example: maximum 20, velocity 15, MaxIntensity 0.5 gives a chance of 0.75 *
					// 0.5 * 0.5 = 0.1875 and a target between 11.25 and about 14.03, never below
					// 5.
					float brakeChance = Mathf.InverseLerp(0f, track.TrackedRide.maximumVelocity, velocity) * person.MaxIntensity * 0.5f;
					if ((velocity > track.TrackedRide.maximumVelocity * 0.5f && randomGenerator.value < brakeChance) || (velocity > track.TrackedRide.maximumVelocity * 0.25f && track.trains.Count > 0 && collidesWith(track.getTrainAhead(trainNumber), lane, 2.5f)))
					{
						isBraking = true;
						brakeToVelocity = Mathf.Max(track.TrackedRide.maximumVelocity * 0.25f, velocity * Mathf.Lerp(0.5f, 1f, person.MaxIntensity) + randomGenerator.value * 10f * 0.2777778f);
					}
				}
			}
		}
	}
}
