/*
 * Computes a block-level path from the person's current block to a target position read from the
 * data context, and publishes it under outPath. initialize resolves the start and target blocks.
 * If they are the same block, run later succeeds with an empty path. In blocking mode the path is
 * computed synchronously; otherwise a scheduler job is created and visible persons play a map or
 * head-scratch animation. run polls the job, keeps returning RUNNING for at least 1.5 seconds and
 * until the animations finish, then trims the last entry and publishes the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class FindBlockPathAction : BehaviourTree.Node
{
	/// <summary>
	/// Minimum time after startTime before a non-blocking search may finish, so the thinking
	/// animation still shows when the job completes quickly.
	/// </summary>
	private const float playAnimationForAtLeastSeconds = 1.5f;

	private string inTargetPosition;
	private string outPath;
	/// <summary>
	/// True runs pathfinding synchronously inside initialize with no animation; false spreads it
	/// over ticks through the pathfinding scheduler.
	/// </summary>
	private bool blocking;

	private Person person;
	/// <summary>
	/// Set once the pathfinding animator bool and trigger have been reset, so those main-thread
	/// actions are queued only once.
	/// </summary>
	private bool confirmedIsNotRunningAnymore;
	/// <summary>
	/// fromBlock and toBlock are compared by identity to detect an already reached target, and run
	/// checks again that both still exist.
	/// </summary>
	private Block fromBlock;
	private Block toBlock;
	private bool alreadyReachedTarget;

	[Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private bool waitForPathfindingAnimationDone;
	[Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private List<TileVector3> pathfindingResult = new List<TileVector3>();
	[Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private bool retrievedPathfindingResult;
	[Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private bool visible;
	[Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private double startTime;
	[SerializedReference, DontSerializeIfValue(null), OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private PathfindingSchedulerJob pathfindingSchedulerJob;

	public FindBlockPathAction(string inTargetPosition, string outPath) : this(inTargetPosition, outPath, false) { }
	public FindBlockPathAction(string inTargetPosition, string outPath, bool blocking)
	{
		this.inTargetPosition = inTargetPosition;
		this.outPath = outPath;
		this.blocking = blocking;
	}

	public override void initialize(BehaviourTree.DataContext dataContext, bool isDeserialized, SerializationContext serializationContext)
	{
		base.initialize(dataContext, isDeserialized, serializationContext);

		person = dataContext.person;
		alreadyReachedTarget = false;
		// A node deserialized in a multiplayer context keeps its serialized in-progress state and
		// skips this setup; alreadyReachedTarget is still reset, so run resumes the pathfinding
		// branch.
		if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer))
		{
			waitForPathfindingAnimationDone = false;
			pathfindingResult.Clear();

			Vector3 start = dataContext.person.currentPosition;
			Vector3 target = dataContext.getVector3(inTargetPosition);
			fromBlock = GameController.Instance.park.blockData.getBlock(start);
			toBlock = GameController.Instance.park.blockData.getBlock(target);

			// When start and target fall in the same block no search runs; run then returns an
			// empty path.
			if (fromBlock == toBlock)
			{
				alreadyReachedTarget = true;
			}
			else if (!blocking)
			{
				//NON BLOCKING PATHFINDING SETUP

				visible = person.isVisible || CommandController.Instance.isInMultiplayerMode();

				// The person is stopped so they stand still while the path is computed.
				person.velocity = Vector3.zero;
				person.setAnimationSpeedFromWalkingSpeed(0);
				ExecuteOnMainThread.add<ActionSetAnimatorFloat>().set(person.animator, Person.animationParamWalkingSpeed, 0);

				if (visible)
				{
					// Guests owning a park map check it instead of scratching their head; the left
					// hand is emptied only in that case, the right hand whenever it holds an item.
					bool isGuestHoldingMap = person is Guest && ((Guest)person).ownsParkMap;
					if (person.rightHand.ItemInHand.exists())
					{
						ExecuteOnMainThread.add<ActionPutItemInHand>().set(person.rightHand, null);
					}
					if (person.leftHand.ItemInHand.exists() && isGuestHoldingMap)
					{
						ExecuteOnMainThread.add<ActionPutItemInHand>().set(person.leftHand, null);
					}

					ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(person.animator, Person.animationParamIsPathfindingRunning, true);
					ExecuteOnMainThread.add<ActionSetAnimatorTrigger>().set(person.animator, Person.animationParamTriggerStartPathfinding);

					if (isGuestHoldingMap)
					{
						//the animation doesn't line up super well with the map updating because its opening animation is faster than the map updating so we need
						//to offset it a bit and let it wait for a second. maybe animation speed should differ between guests to make it more lively but for now this is good enough
						waitForAnimation(Person.animationCheckMap, 0.5f, 1f, 0);
					}
					else
					{
						waitForAnimation(Person.animationScratchHead, 1f, 1f, 0);
					}
				}

				confirmedIsNotRunningAnymore = false;
				retrievedPathfindingResult = false;
				// Compared against playAnimationForAtLeastSeconds in run.
				startTime = ThreadTime.time;
				pathfindingSchedulerJob = GameController.Instance.park.pathfindingScheduler.createJob();
				// The job gets the start, target, person and result list; run polls isCompleted
				// each tick.
				pathfindingSchedulerJob.setData(start, target, person, pathfindingResult);
			}
			else
			{
				//BLOCKING PATHFINDING SETUP
				Pathfinding pathfinding = new Pathfinding(start, target, person);
				// The path is copied into pathfindingResult and the instance disposed right away,
				// so run goes straight to the final trimming step.
				pathfinding.run();
				pathfinding.retrievePath(pathfindingResult);
				pathfinding.dispose();
			}
		}
	}

	protected override Result run(float deltaTime, BehaviourTree.DataContext dataContext)
	{
		if (alreadyReachedTarget)
		{
			// Even without a search, success requires both blocks to still exist; the empty list
			// published here gives followers nothing to pop.
			if (fromBlock.exists() && toBlock.exists())
			{
				pathfindingResult.Clear();
				dataContext.set(outPath, pathfindingResult);
				return Result.SUCCESS;
			}
			else
			{
				return Result.FAILED;
			}
		}
		else if (!blocking)
		{
			//NON BLOCKING PATHFINDING LOGIC

			if (!retrievedPathfindingResult)
			{
				// While the job works, the node returns RUNNING. Once it is done, the result
				// replaces the list reference and the job is recycled and cleared, so it is
				// neither polled nor serialized again.
				if (pathfindingSchedulerJob.isCompleted())
				{
					retrievedPathfindingResult = true;
					pathfindingResult = pathfindingSchedulerJob.getPath();
					GameController.Instance.park.pathfindingScheduler.recycleJob(pathfindingSchedulerJob);
					pathfindingSchedulerJob = null;
				}
				else
				{
					return Result.RUNNING;
				}
			}

			// Example: a job that finishes after 0.3 s still keeps the node RUNNING until 1.5 s
			// after startTime.
			if (ThreadTime.time - startTime < playAnimationForAtLeastSeconds)
			{
				return Result.RUNNING;
			}
			
			if (!confirmedIsNotRunningAnymore)
			{
				if (visible)
				{
					ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(person.animator, Person.animationParamIsPathfindingRunning, false);
					ExecuteOnMainThread.add<ActionResetAnimatorTrigger>().set(person.animator, Person.animationParamTriggerStartPathfinding);
				}

				confirmedIsNotRunningAnymore = true;
			}

			// Ticks the animation queued in initialize; tickWaitingForAnimation has to run before
			// isWaitingForAnimation in each tick.
			tickWaitingForAnimation(deltaTime);
			if (isWaitingForAnimation())
			{
				return Result.RUNNING;
			}

			// Map-holding guests get one extra close-map animation; this returns RUNNING, and the
			// wait above covers it on later ticks.
			if (!waitForPathfindingAnimationDone)
			{
				waitForPathfindingAnimationDone = true;
				if (person is Guest && ((Guest)person).ownsParkMap)
				{
					waitForAnimation(Person.animationCloseMap, 1f, 1f, 0);
					return Result.RUNNING;
				}
			}

			if (visible)
			{
				// An inventory item chosen by the person goes back into the right hand, which
				// initialize may have emptied.
				Item item = person.pickItemFromInventoryForUse();
				if (item.exists())
				{
					ExecuteOnMainThread.add<ActionPutItemInHand>().set(person.rightHand, item);
				}
			}
		}

		//pathfinding wants us to start at the target so we have to remove it
		if (pathfindingResult.Count > 0)
		{
			// Example: path [A,B,C] is published as [A,B]. An empty result fails the node.
			pathfindingResult.RemoveAt(pathfindingResult.Count - 1);
			dataContext.set(outPath, pathfindingResult);
			return Result.SUCCESS;
		}
		else
		{
			return Result.FAILED;
		}
	}
}
