/*
 * Runs the setup node until it finishes, then the action node. Action failure hands control back
 * to setup, and setup failure fails the whole node. Each switch sets startNewAction so that the
 * next run initializes the new child first. Serialization stores only the state of whichever child
 * is current.
 */
using System.Collections.Generic;

namespace BehaviourTree
{
	/// <summary>
	/// Node that tries to setup an action. If the action fails it tries
	/// to setup the action again. If the action keeps failing it runs
	/// until the TreeExecutor stops.
	/// </summary>
	public class SetupAndAction : Node
	{
		private Node setupNode;
		private Node actionNode;

		/// <summary>
		/// Always either setupNode or actionNode; serialize tells them apart by reference.
		/// </summary>
		private Node currentNode;

		[Serialized()]
		[DontSerializeIfValue(false)]
		private bool startNewAction = false;

		public SetupAndAction(Node setupNode, Node actionNode)
		{
			this.setupNode = setupNode;
			this.actionNode = actionNode;
		}

		protected override Result run(float deltaTime, DataContext dataContext)
		{
			// Initialization is deferred to the tick after a switch, so a child is never
			// initialized and run in the tick where its predecessor finished.
			if (startNewAction)
			{
				currentNode.initialize(dataContext, false, null);
				startNewAction = false;
			}

			Result currentResult = currentNode.triggerRun(deltaTime, dataContext);

			if (currentResult == Result.RUNNING)
			{
				return Result.RUNNING;
			}

			if (currentNode == setupNode)
			{
				if (currentResult == Result.FAILED)
				{
					// A failed setup is not retried here; the failure goes to the parent.
					return Result.FAILED;
				}
				else
				{
					currentNode = actionNode;
					startNewAction = true;
					return Result.RUNNING;
				}
			}
			else
			{
				if (currentResult == Result.FAILED)
				{
					// A failed action restarts the cycle from setup. Only a successful action is
					// returned at 85.
					currentNode = setupNode;
					startNewAction = true;
					return Result.RUNNING;
				}

				return currentResult;
			}
		}

		public override void initialize(DataContext dataContext, bool isDeserialized, SerializationContext serializationContext)
		{
			base.initialize(dataContext, isDeserialized, serializationContext);

			// A fresh start, or a load outside multiplayer, resets to setup. A multiplayer load
			// keeps the child chosen by deserialize, which must have run first or currentNode is
			// unset.
			if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer))
			{
				currentNode = setupNode;
				startNewAction = true;
			}

			if (isDeserialized && serializationContext.isContext(SerializationContext.Context.Multiplayer))
			{
				currentNode.initialize(dataContext, isDeserialized, serializationContext);
			}
		}

		public override string ToString()
		{
			return base.ToString() + " -> " + actionNode.ToString();
		}

		public override void serialize(SerializationContext context, Dictionary<string, object> values)
		{
			base.serialize(context, values);

			// save which node is currently running
			if (currentNode == setupNode)
			{
				// The key name also records which child was running, and deserialize relies on
				// that.
				values.Add("setupNode", Serializer.serialize(context, setupNode, null));
			}
			else
			{
				values.Add("actionNode", Serializer.serialize(context, actionNode, null));
			}
		}

		public override void deserialize(SerializationContext context, Dictionary<string, object> values)
		{
			base.deserialize(context, values);

			object nodeState;

			// If neither key is present, currentNode is left as it was.
			if (values.TryGetValue("setupNode", out nodeState))
			{
				Serializer.deserialize(context, setupNode, (Dictionary<string, object>)nodeState);
				currentNode = setupNode;
			}
			else if (values.TryGetValue("actionNode", out nodeState))
			{
				Serializer.deserialize(context, actionNode, (Dictionary<string, object>)nodeState);
				currentNode = actionNode;
			}
		}
	}
}
