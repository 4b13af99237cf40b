/*
 * A behaviour-tree step that keeps the person falling: it reports RUNNING while fall() returns
 * true and SUCCESS once it returns false.
 */
using UnityEngine;

public class FallingAction : BehaviourTree.Node
{
	Person person;

	public override void initialize(BehaviourTree.DataContext dataContext, bool isDeserialized,
		SerializationContext serializationContext)
	{
		base.initialize(dataContext, isDeserialized, serializationContext);
		person = dataContext.person;
	}

	override protected Result run(float deltaTime, BehaviourTree.DataContext dataContext)
	{
		if (person.fall())
		{
			return Result.RUNNING;
		}

		return Result.SUCCESS;
	}
}
