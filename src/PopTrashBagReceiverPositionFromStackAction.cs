/*
 * Pops the last receiver from the stack in the data context and publishes the tile position of its
 * dump block under outObject. With the farthest-first sort above, this yields the nearest receiver
 * first; the node fails when the stack is null or empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class PopTrashBagReceiverPositionFromStackAction : BehaviourTree.Node
{
	private string inStack;
	private string outObject;

	public PopTrashBagReceiverPositionFromStackAction(string inStack, string outObject)
	{
		this.inStack = inStack;
		this.outObject = outObject;
	}

	protected override Result run(float deltaTime, BehaviourTree.DataContext dataContext)
	{
		List<ITrashBagReceiver> stack = dataContext.get<List<ITrashBagReceiver>>(inStack);

		if (stack != null && stack.Count > 0)
		{
			// Read before removal, since RemoveAt shifts Count.
			dataContext.set(outObject, stack[stack.Count - 1].getTrashDumpBlock().tilePosition);
			stack.RemoveAt(stack.Count - 1);
			return Result.SUCCESS;
		}
		else
		{
			return Result.FAILED;
		}
	}
}
