/*
 * Succeeds when the center of the person's current block lies in the zone read at initialization,
 * and fails when there is no current block, no zone, or the center is outside the zone.
 */
using UnityEngine;

public class IsInZoneCondition : BehaviourTree.Node
{
	private Person person;
	private string inZone;
	private Zone targetZone;

	public IsInZoneCondition(string inZone)
	{
		this.inZone = inZone;
	}

	public override void initialize(BehaviourTree.DataContext dataContext, bool isDeserialized, SerializationContext serializationContext)
	{
		base.initialize(dataContext, isDeserialized, serializationContext);

		person = dataContext.person;
		// The zone is read once here, so a later change to the context value is not seen until the
		// node is initialized again.
		targetZone = dataContext.get<Zone>(inZone);
	}

	protected override Result run(float deltaTime, BehaviourTree.DataContext dataContext)
	{
		if (!person.currentBlock.exists() || targetZone == null)
		{
			return Result.FAILED;
		}
		else if (targetZone.contains(person.currentBlock.centerPosition))
		{
			return Result.SUCCESS;
		}
		else
		{
			return Result.FAILED;
		}
	}
}
