/*
 * Base for person behaviours driven by a behaviour tree. The tree is built once by setupTree, and
 * rebuilt in beforeDeserialize so restored node state has a structure to land in. Each activation,
 * Initialize resets the shared DataContext (unless restoring multiplayer data) and initializes the
 * tree with it. Subclasses seed their keys after calling base. Each tick runs the root once:
 * SUCCESS calls onFinished, FAILED calls onFailed, and any other result keeps the behaviour
 * running.
 */
using System.Collections.Generic;

public abstract class TreeBehaviour : PersonBehaviour, IBeforeDeserialize
{
	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	protected BehaviourTree.DataContext dataContext;

	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public BehaviourTree.Node treeRootNode { get; private set; }

	public override void onInstantiate(Person person)
	{
		base.onInstantiate(person);
		if (this.treeRootNode == null)
		{
			this.treeRootNode = this.setupTree();
		}
		// A fresh context bound to this person replaces any earlier one.
		this.dataContext = new BehaviourTree.DataContext(person);
	}

	protected override void Initialize(bool isDeserialized, SerializationContext serializationContext)
	{
		base.Initialize(isDeserialized, serializationContext);
		if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer))
		{
			this.dataContext.reset();
		}
		this.treeRootNode.initialize(this.dataContext, isDeserialized, serializationContext);
	}

	public override void tick(float deltaTime)
	{
		base.tick(deltaTime);
		BehaviourTree.Node.Result result = this.treeRootNode.triggerRun(deltaTime, this.dataContext);
		if (result == BehaviourTree.Node.Result.SUCCESS)
		{
			this.onFinished();
			return;
		}
		if (result == BehaviourTree.Node.Result.FAILED)
		{
			this.onFailed();
		}
	}

	protected virtual void onFinished()
	{
		this.startNextBehaviourOnFinished();
		LongTermPlan longTermPlan = this.person.longTermPlan;
		if (longTermPlan == null)
		{
			return;
		}
		longTermPlan.onBehaviourFinished(this);
	}

	protected virtual void onFailed()
	{
		// The default failure path first returns the person to roaming, then tells any long-term
		// plan.
		this.person.instantlyChangeBehaviour<RoamingBehaviour>();
		LongTermPlan longTermPlan = this.person.longTermPlan;
		if (longTermPlan == null)
		{
			return;
		}
		longTermPlan.onBehaviourFailed(this);
	}

	protected virtual void startNextBehaviourOnFinished()
	{
		this.person.instantlyChangeBehaviour<RoamingBehaviour>();
	}

	protected abstract BehaviourTree.Node setupTree();

	public void beforeDeserialize(SerializationContext context, Dictionary<string, object> values)
	{
		this.treeRootNode = this.setupTree();
	}
}
