/*
 * Waits a random time between minDelay and maxDelay by counting down deltaTime each tick. In
 * multiplayer the remaining delay is serialized and not rolled again on deserialization.
 */
using UnityEngine;

public class RandomDelayAction : BehaviourTree.Node
{
	private float minDelay;
	private float maxDelay;
	[Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private float delay;

	public RandomDelayAction(float minDelay, float maxDelay)
	{
		this.minDelay = minDelay;
		this.maxDelay = maxDelay;
	}

	public override void initialize(BehaviourTree.DataContext dataContext, bool isDeserialized, SerializationContext serializationContext)
	{
		base.initialize(dataContext, isDeserialized, serializationContext);

		if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer))
		{
			delay = RandomGenerator.Instance().Range(minDelay, maxDelay);
		}
	}

	protected override Result run(float deltaTime, BehaviourTree.DataContext dataContext)
	{
		delay -= deltaTime;

		// Example: delay 0.1 and deltaTime 0.15 give -0.05, so the node succeeds; a zero delay
		// succeeds on the first tick.
		if (delay > 0f)
		{
			return Result.RUNNING;
		}
		else
		{
			return Result.SUCCESS;
		}
	}
}
