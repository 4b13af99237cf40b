/*
 * Ticks every child each time, with no early exit. It fails if the fail rule is met; otherwise it
 * succeeds if the succeed rule is met; otherwise it keeps running. With no children, both counts
 * stay zero, so it runs forever.
 */
namespace BehaviourTree
{
	/// <summary>
	/// Runs all its nodes every tick and decides from this tick's results: failure is checked
	/// first, then success, else it keeps running.
	/// </summary>
	public class Parallel : Node
	{
		public enum Fail
		{
			IfOneNodeFails,
			IfAllNodesFail
		}

		public enum Succeed
		{
			IfOneNodeSucceeds,
			IfAllNodesSucceed
		}

		private Fail fail;
		private Succeed succeed;
		private Node[] nodes;

		public Parallel(Fail fail, Succeed succeed, params Node[] nodes)
		{
			this.fail = fail;
			this.succeed = succeed;
			this.nodes = nodes;
		}

		public override void initialize(DataContext dataContext, bool isDeserialized, SerializationContext serializationContext)
		{
			base.initialize(dataContext, isDeserialized, serializationContext);
			foreach (Node node in nodes)
			{
				node.initialize(dataContext, isDeserialized, serializationContext);
			}
		}

		protected override Result run(float deltaTime, DataContext dataContext)
		{
			int failed = 0;
			int succeeded = 0;
			foreach (Node node in nodes)
			{
				// Children that already finished are run again on every tick, because their
				// results are not remembered between ticks.
				Result result = node.triggerRun(deltaTime, dataContext);
				if (result == Result.FAILED)
				{
					failed++;
				}
				else if (result == Result.SUCCESS)
				{
					succeeded++;
				}
			}

			// Failure wins over success in the same tick. With three nodes, IfAllNodesFail and
			// results FAILED, SUCCESS, RUNNING, failed is 1 and not 3, so this check fails;
			// IfOneNodeSucceeds then returns SUCCESS.
			if (failed > 0 && (fail == Fail.IfOneNodeFails || failed == nodes.Length))
			{
				return Result.FAILED;
			}
			if (succeeded > 0 && (succeed == Succeed.IfOneNodeSucceeds || succeeded == nodes.Length))
			{
				return Result.SUCCESS;
			}
			return Result.RUNNING;
		}
	}
}
