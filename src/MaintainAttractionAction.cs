/*
 * A mechanic repairs an attraction. initialize starts the maintaining animation and sets a
 * duration from the attraction's safety. run counts that down, then plays the outro and waits for
 * it, then repairs the attraction and raises the mechanic's maintained-rides counter. The node
 * fails if the attraction no longer exists. The duration and the outro flag are serialized, so
 * work resumes where it stopped.
 */
using UnityEngine;

public class MaintainAttractionAction : BehaviourTree.Node
{
	private string inAttraction;

	private Person person;
	private Attraction attraction;

	[Serialized]
	private float remainingDuration;
	[Serialized]
	private bool waitingForMaintainingEndTriggered;

	public MaintainAttractionAction(string inAttraction)
	{
		this.inAttraction = inAttraction;
	}

	public override void initialize(BehaviourTree.DataContext dataContext, bool isDeserialized, SerializationContext serializationContext)
	{
		base.initialize(dataContext, isDeserialized, serializationContext);

		person = dataContext.person;
		attraction = dataContext.get<Attraction>(inAttraction);

		//start maintaining animation
		ExecuteOnMainThread.add<ActionSetAnimatorTrigger>().set(person.animator, Mechanic.animationTriggerMaintainAttraction);
		ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(person.animator, Mechanic.animationIsMaintainingAttraction, true);

		if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer))
		{
			// Mathf.Lerp clamps safety to 0..1: safety 0 gives 240 s, 1 gives 30 s, 0.5 gives 135
			// s, all scaled by the mechanic's multiplier. The cast requires the person to be a
			// Mechanic.
			remainingDuration = Mathf.Lerp(240f, 30f, attraction.getSafety()) * ((Mechanic)person).getMaintenanceSpeedMultiplier();
			waitingForMaintainingEndTriggered = false;
		}
	}

	protected override Result run(float deltaTime, BehaviourTree.DataContext dataContext)
	{
		if(!attraction.exists())
		{
			return Result.FAILED;
		}

		remainingDuration -= deltaTime;
		if (remainingDuration > 0f)
		{
			return Result.RUNNING;
		}
		else
		{
			if (!waitingForMaintainingEndTriggered)
			{
				//start outro animation
				ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(person.animator, Mechanic.animationIsMaintainingAttraction, false);
				// The outro starts at a state position equal to the longer of the two maintenance
				// loop durations.
				float outroStatePosition = Mathf.Max(ScriptableSingleton<AssetManager>.Instance.peepBakedDurations.getDuration(Mechanic.animationMaintainLoop1, 1f),
					ScriptableSingleton<AssetManager>.Instance.peepBakedDurations.getDuration(Mechanic.animationMaintainLoop2, 1f));
				waitForAnimation(Mechanic.animationMaintainOut, 1f, 1f, outroStatePosition);
				// Ensures the outro is queued once; later ticks only wait for it.
				waitingForMaintainingEndTriggered = true;
			}

			tickWaitingForAnimation(deltaTime);
			if (isWaitingForAnimation())
			{
				return Result.RUNNING;
			}

			// Cleared so a rerun of the node plays the outro again.
			waitingForMaintainingEndTriggered = false;
			attraction.repair();

			Mechanic mechanic = person as Mechanic;
			if (mechanic.exists())
			{
				mechanic.raiseRidesMaintained();
			}

			return Result.SUCCESS;
		}
	}
}
