/*
 * Loop that keeps repeating its children while they run or succeed, and reports success once one
 * fails.
 */
namespace BehaviourTree
{
	public class LoopUntilFail : Loop
	{
		public LoopUntilFail(params Node[] nodes) : base(nodes)
		{
		}

		protected override Result getLoopResult(Result currentNodeResult)
		{
			if (currentNodeResult == Result.FAILED)
			{
				return Result.SUCCESS;
			}

			return Result.RUNNING;
		}
	}
}
