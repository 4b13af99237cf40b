/*
 * Succeeds when the block under inBlock exists, the person has a current block, and the target is
 * either that block or connected to it; otherwise it fails.
 */
using UnityEngine;

public class IsBlockConnectedToCurrentBlockAction : BehaviourTree.Node
{
	private string inBlock;

	public IsBlockConnectedToCurrentBlockAction(string inBlock)
	{
		this.inBlock = inBlock;
	}

	protected override Result run(float deltaTime, BehaviourTree.DataContext dataContext)
	{
		Person person = dataContext.person;
		Block targetBlock = dataContext.get<Block>(inBlock); //target block
		if (!targetBlock.exists() ||
			!person.currentBlock.exists() ||
			(targetBlock != person.currentBlock && !person.currentBlock.isConnectedTo(targetBlock)))
		{
			return Result.FAILED;
		}
		else
		{
			return Result.SUCCESS;
		}
	}
}
