namespace BehaviourTree
{
	/// <summary>
	/// Tries its nodes in order: succeeds as soon as one succeeds, fails when the last one fails.
	/// </summary>
	public class Selector : Loop
	{
		public Selector(params Node[] nodes) : base(nodes)
		{
		}

		protected override Result getLoopResult(Result currentNodeResult)
		{
			if (currentNodeResult == Result.SUCCESS || (currentNodeResult == Result.FAILED && isLastAction()))
			{
				return currentNodeResult;
			}
			return Result.RUNNING;
		}
	}
}
