/*
 * Walks a block path by looping four steps: pop the next block, check that it is the current block
 * or connected to it, turn it into a walk position, and walk there. Blocks are passed between
 * steps through two fixed data context keys.
 */
using UnityEngine;

public class FollowBlockPathAction : BehaviourTree.Loop
{
	private const string walkToBlockKey = "FollowBlockPathAction_walkToBlock";
	private const string walkToPositionKey = "FollowBlockPathAction_walkToPosition";

	private string inPath;

	public FollowBlockPathAction(string inPath) : base(
		new PopBlockFromBlockPathAction(inPath, walkToBlockKey),
		new IsBlockConnectedToCurrentBlockAction(walkToBlockKey),
		new TurnBlockIntoWalkToPositionAction(walkToBlockKey, walkToPositionKey),
		new WalkToPositionAction(walkToPositionKey, false)
		)
	{
		this.inPath = inPath;
	}

	protected override Result getLoopResult(Result currentNodeResult)
	{
		if (currentNodeResult == Result.FAILED)
		{
			// A failed pop means the path is empty and the loop ends in success; a failure in any
			// other step fails the whole loop.
			if (!(actionSequence[currentAction] is PopBlockFromBlockPathAction))
			{
				return Result.FAILED;
			}
			else
			{
				//return success when path is done
				return Result.SUCCESS;
			}
		}

		return Result.RUNNING;
	}
}
