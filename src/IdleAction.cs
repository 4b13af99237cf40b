using UnityEngine;

/// <summary>
/// Stands the person still for a short delay, or for one extra tick if the queueing behaviour is
/// already idle.
/// </summary>
public class IdleAction : BehaviourTree.Node
{
	[Serialized]
	private float standingTimer;
	[Serialized, DontSerializeIfValue(false)]
	private bool idleJustStarted;

	private Person person;
	private QueueingBehaviour queueingBehaviour;

	public IdleAction(QueueingBehaviour queueingBehaviour)
	{
		this.queueingBehaviour = queueingBehaviour;
	}

	public override void initialize(BehaviourTree.DataContext dataContext, bool isDeserialized, SerializationContext serializationContext)
	{
		base.initialize(dataContext, isDeserialized, serializationContext);

		person = dataContext.person;

		if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer))
		{
			// It's not ideal that we have to wait before the guest actually starts the idle animation, but
			// unfortunately it takes to long for them to start playing and that makes the queue look weird...
			// Ideally the idle animation would be started before they even got to the queue and then we wouldn't
			// have to have this delay...
			standingTimer = 1f / 3f;

			// The first tick in the idle state returns RUNNING, so SUCCESS comes one tick later.
			idleJustStarted = true;

			person.velocity = Vector3.zero;
		}

		// This runs even after a deserialize, because the animation speed itself is not stored.
		person.setAnimationSpeedFromWalkingSpeed(0f);
	}

	protected override Result run(float deltaTime, BehaviourTree.DataContext dataContext)
	{
		if (queueingBehaviour.isIdle)
		{
			if (idleJustStarted)
			{
				idleJustStarted = false;
				return Result.RUNNING;
			}
			else
			{
				return Result.SUCCESS;
			}
		}
		else
		{
			standingTimer -= deltaTime;

			if (standingTimer > 0)
			{
				return Result.RUNNING;
			}
			else
			{
				return Result.SUCCESS;
			}
		}
	}
}
