/*
 * Wraps one child node and swaps its success and failure each tick, while running passes through
 * unchanged.
 */
namespace BehaviourTree
{
	/// <summary>
	/// Reports success as failure and failure as success; running stays running.
	/// </summary>
	public class Inverter : Node
	{
		private Node node;

		public Inverter(Node node)
		{
			this.node = node;
		}

		public override void initialize(DataContext dataContext, bool isDeserialized, SerializationContext serializationContext)
		{
			base.initialize(dataContext, isDeserialized, serializationContext);
			node.initialize(dataContext, isDeserialized, serializationContext);
		}

		protected override Result run(float deltaTime, DataContext dataContext)
		{
			// Going through triggerRun fires the child's own handlers with its uninverted result,
			// before the swap below.
			Result result = node.triggerRun(deltaTime, dataContext);
			if (result == Result.SUCCESS)
			{
				return Result.FAILED;
			}
			if (result == Result.FAILED)
			{
				return Result.SUCCESS;
			}
			return result;
		}
	}
}
