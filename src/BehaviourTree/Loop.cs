using System.Collections.Generic;

namespace BehaviourTree
{
	/// <summary>
	/// Runs its nodes one after the other and starts over after the last. Every result of the
	/// current node goes through getLoopResult; while that says running, a finished node hands over
	/// to the next one, which is initialized at the start of its first tick.
	/// </summary>
	public class Loop : Node
	{
		protected Node[] actionSequence;

		[Serialized]
		protected int currentAction;

		[Serialized]
		[DontSerializeIfValue(false)]
		private bool startNewAction;

		public Loop(params Node[] nodes)
		{
			actionSequence = nodes;
		}

		/// <summary>
		/// Loops until a node fails, which fails the loop.
		/// </summary>
		protected virtual Result getLoopResult(Result currentNodeResult)
		{
			if (currentNodeResult == Result.FAILED)
			{
				return Result.FAILED;
			}
			return Result.RUNNING;
		}

		protected bool isLastAction()
		{
			return currentAction == actionSequence.Length - 1;
		}

		protected override Result run(float deltaTime, DataContext dataContext)
		{
			if (startNewAction)
			{
				actionSequence[currentAction].initialize(dataContext, false, null);
				startNewAction = false;
			}

			Result currentResult = actionSequence[currentAction].triggerRun(deltaTime, dataContext);
			Result result = getLoopResult(currentResult);
			if (currentResult != Result.RUNNING && result == Result.RUNNING)
			{
				currentAction = (currentAction + 1) % actionSequence.Length;
				startNewAction = true;
			}
			return result;
		}

		public override void initialize(DataContext dataContext, bool isDeserialized, SerializationContext serializationContext)
		{
			base.initialize(dataContext, isDeserialized, serializationContext);
			if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer))
			{
				currentAction = 0;
				startNewAction = true;
			}
			else if (!startNewAction)
			{
				actionSequence[currentAction].initialize(dataContext, isDeserialized, serializationContext);
			}
		}

		public override void serialize(SerializationContext context, Dictionary<string, object> values)
		{
			base.serialize(context, values);
			values.Add("node", Serializer.serialize(context, actionSequence[currentAction], null));
		}

		public override void deserialize(SerializationContext context, Dictionary<string, object> values)
		{
			base.deserialize(context, values);
			object nodeState;
			if (values.TryGetValue("node", out nodeState))
			{
				Serializer.deserialize(context, actionSequence[currentAction], (Dictionary<string, object>)nodeState);
			}
		}

		public override string ToString()
		{
			return base.ToString() + " -> " + actionSequence[currentAction].ToString();
		}
	}
}
