/*
 * Makes a person repair an attraction. initialize triggers the repair animation and waits for it;
 * once the wait ends, run repairs the attraction and, for a Mechanic, counts the repair. run fails
 * if the attraction no longer exists.
 */
using BehaviourTree;

public class RepairAttractionAction : Node
{
    private string inAttraction;

	private Person person;
	private Attraction attraction;

	public RepairAttractionAction(string inAttraction)
	{
		this.inAttraction = inAttraction;
	}

	public override void initialize(DataContext dataContext, bool isDeserialized, SerializationContext serializationContext)
	{
		base.initialize(dataContext, isDeserialized, serializationContext);
		person = dataContext.person;
		attraction = dataContext.get<Attraction>(inAttraction);
		// The trigger is queued even on a multiplayer restore; only the wait below is skipped
		// there.
		ExecuteOnMainThread.add<ActionSetAnimatorTrigger>().set(person.animator, Mechanic.animationTriggerRepairAttraction);

		// The multiplayer server doesn't care for animations.
		if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer))
		{
			waitForAnimation(Mechanic.animationRepairingAttraction);
		}
	}

	protected override Result run(float deltaTime, DataContext dataContext)
	{
		// Checked before the wait, so removing the attraction mid-animation fails the node without
		// repairing.
		if (!SerializedMonoBehaviour.exists(attraction))
		{
			return Result.FAILED;
		}

		tickWaitingForAnimation(deltaTime);
		if (isWaitingForAnimation()) return Result.RUNNING;

		attraction.repair();

		var mechanic = person as Mechanic;
		if (SerializedMonoBehaviour.exists(mechanic))
		{
			mechanic.raiseRidesRepaired();
		}

		return Result.SUCCESS;
	}
}
