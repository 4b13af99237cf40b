/*
 * Decides each tick whether a queueing person must stop. SUCCESS means blocked, or an idle spell
 * was just ended; FAILED means the person may walk on. It also writes a speed limit into the data
 * context every tick. Queue position is cached and refreshed only when the station's removal
 * modification ID changes. The person counts as blocked when the person ahead is in a farther
 * queue segment, is within a third of a unit and nearly still, or when the person stands on the
 * entrance.
 */
using System.Collections.Generic;
using UnityEngine;

public class IsQueueBlockedCondition : BehaviourTree.Node
{
	private const float minNextPersonDist = 1f / 3f;
	private const string speedLimitKey = "WalkToPositionAction_speedLimit";

	private string inStationController;
	private Person person;
	private StationController stationController;
	private Block nextBlock;
	private int positionInQueue;
	/// <summary>
	/// Compared each tick, so getPositionInQueue is called again only after the station's removal
	/// modification ID changes.
	/// </summary>
	private uint positionInQueueLastQueueRemovalModificationID;
	/// <summary>
	/// Set whenever the node reports blocked, so the first unblocked tick afterwards interrupts the
	/// idle animation once.
	/// </summary>
	private bool previouslyHasBeenBlocked = false;
	private QueueingBehaviour queueingBehaviour;

	public IsQueueBlockedCondition(string inStationController, QueueingBehaviour queueingBehaviour)
	{
		this.inStationController = inStationController;
		this.queueingBehaviour = queueingBehaviour;
	}

	public override void initialize(BehaviourTree.DataContext dataContext, bool isDeserialized, SerializationContext serializationContext)
	{
		base.initialize(dataContext, isDeserialized, serializationContext);

		person = dataContext.person;
		stationController = dataContext.get<StationController>(inStationController);
		positionInQueue = -1;
		previouslyHasBeenBlocked = false;
	}

	protected override Result run(float deltaTime, BehaviourTree.DataContext dataContext)
	{
		// -1 forces a lookup on the first run.
		if (stationController.queueRemovalModificationID != positionInQueueLastQueueRemovalModificationID || positionInQueue < 0)
		{
			positionInQueue = stationController.getPositionInQueue(person);
			positionInQueueLastQueueRemovalModificationID = stationController.queueRemovalModificationID;
		}

		// Reset to no limit each tick, so a limit from an earlier tick does not persist.
		dataContext.set(speedLimitKey, float.MaxValue);

		if (positionInQueue > 0)
		{
			// positionInQueue 0 is the front; index positionInQueue - 1 is the person directly
			// ahead.
			Person nextPerson = stationController.queueingPeople[positionInQueue - 1];

			Queue otherPeoplesQueue = nextPerson.currentBlock as Queue;
			Queue ownQueue = person.currentBlock as Queue;

			//check if segmented queue
			if (otherPeoplesQueue.exists() && ownQueue.exists() && otherPeoplesQueue.distanceToEntrance > ownQueue.distanceToEntrance)
			{
				previouslyHasBeenBlocked = true;
				return Result.SUCCESS;
			}

			Vector3 distBetweenPeople = nextPerson.interpolatedPosition - person.interpolatedPosition;
			float dist = distBetweenPeople.magnitude;
			// Squared speed below 0.05 means a speed under about 0.22.
			bool nextPersonIsStandingStill = nextPerson.velocity.sqrMagnitude < 0.05f;
			if (dist < minNextPersonDist && nextPersonIsStandingStill)
			{
				previouslyHasBeenBlocked = true;
				return Result.SUCCESS;
			}
			else
			{
				// Example: at dist 0.5, the limit is walking speed times 0.5 / 0.667, that is 0.75
				// of it. A moving person ahead closer than a third of a unit also lands here.
				if (dist < 2f * minNextPersonDist)
				{
					dataContext.set(speedLimitKey, person.calculateWalkingSpeed() * (dist / (2f * minNextPersonDist)));
				}

				//slow down for people in queue up ahead
				if (nextPerson.currentBlock == person.currentBlock)
				{
					if (ownQueue.exists())
					{
						Queue nextQueueTowardsEntrance = ownQueue.getNextQueueTowardsEntrance();
						if (nextQueueTowardsEntrance.exists())
						{
							// The midpoint between the two block centers approximates their shared
							// edge; both distances to it ignore height.
							Vector3 connection1Center = person.currentBlock.centerPosition + (nextQueueTowardsEntrance.centerPosition - person.currentBlock.centerPosition) / 2f;
							Vector3 selfToConnection1 = person.currentPosition - connection1Center;
							selfToConnection1.y = 0f;
							float sqrDistToSelf = selfToConnection1.sqrMagnitude;

							Vector3 nextPersonToConnection1 = nextPerson.currentPosition - connection1Center;
							nextPersonToConnection1.y = 0f;
							float sqrDistNextPerson = nextPersonToConnection1.sqrMagnitude;

							// When the person is nearer that edge than the one ahead, speed is
							// capped at half the ahead person's speed.
							if (sqrDistToSelf < sqrDistNextPerson)
							{
								dataContext.set(speedLimitKey, nextPerson.velocity.magnitude * 0.5f);
							}
						}
					}
				}
			}
		}

		//check if standing at the station entrance
		if (person.currentBlock == stationController.getEntrance())
		{
			// At the entrance, speed is forced to zero and the person counts as blocked.
			dataContext.set(speedLimitKey, 0f);
			previouslyHasBeenBlocked = true;
			return Result.SUCCESS;
		}

		//interrupt the idle animation once as soon as this person got blocked once
		if (previouslyHasBeenBlocked)
		{
			ExecuteOnMainThread.add<ActionInterruptIdleAnimation>().set(person);
			previouslyHasBeenBlocked = false;
		}

		//stop idling and return success if the person is idle
		if (queueingBehaviour.isIdle)
		{
			queueingBehaviour.stopIdle();
			return Result.SUCCESS;
		}

		return Result.FAILED;
	}
}
