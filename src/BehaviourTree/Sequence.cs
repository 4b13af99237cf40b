namespace BehaviourTree
{
	/// <summary>
	/// Runs its nodes in order: fails as soon as one fails, succeeds when the last one succeeds.
	/// </summary>
	public class Sequence : Loop
	{
		public Sequence(params Node[] nodes) : base(nodes)
		{
		}

		protected override Result getLoopResult(Result currentNodeResult)
		{
			if (currentNodeResult == Result.SUCCESS && isLastAction())
			{
				return Result.SUCCESS;
			}
			return base.getLoopResult(currentNodeResult);
		}
	}
}
