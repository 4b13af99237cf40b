/*
 * Collects the trash bag receivers that can take a bag and whose dump block employees can reach
 * from the person. It sorts them farthest first and publishes them under outStack, and consumers
 * pop from the end, so the nearest receiver comes first. It fails when none qualify.
 */
using System.Collections.Generic;
using UnityEngine;

public class GetAvailableTrashBagReceiversStackAction : BehaviourTree.Node
{
	private string outStack;
	private List<ITrashBagReceiver> availableTrashBagReceivers = new List<ITrashBagReceiver>();
	/// <summary>
	/// Reused on every run; the published list is this same instance, so a later run clears it.
	/// </summary>
	private List<ITrashBagReceiver> resultStack = new List<ITrashBagReceiver>();

	public GetAvailableTrashBagReceiversStackAction(string outStack)
	{
		this.outStack = outStack;
	}

	protected override Result run(float deltaTime, BehaviourTree.DataContext dataContext)
	{
		availableTrashBagReceivers.Clear();
		resultStack.Clear();

		//get valid trash receivers
		List<ITrashBagReceiver> trashBagReceivers = dataContext.gameController.park.trashBagReceivers;
		for (int i = 0; i < trashBagReceivers.Count; i++)
		{
			if (trashBagReceivers[i].canReceiveTrashBag() && ConnectivityMapper.Instance.canReachEmployees(dataContext.person.currentPosition, trashBagReceivers[i].getTrashDumpBlock().centerPosition))
			{
				availableTrashBagReceivers.Add(trashBagReceivers[i]);
			}
		}

		if (availableTrashBagReceivers.Count <= 0)
		{
			return Result.FAILED;
		}

		//sort trash receivers by distance to person (furthest to shortest)
		availableTrashBagReceivers.Sort(delegate (ITrashBagReceiver x, ITrashBagReceiver y)
		{
			return Vector3.Distance(dataContext.person.currentPosition, y.getTrashDumpBlock().centerPosition).CompareTo(
				Vector3.Distance(dataContext.person.currentPosition, x.getTrashDumpBlock().centerPosition));
		});

		//convert list to stack
		for (int i = 0; i < availableTrashBagReceivers.Count; i++)
		{
			resultStack.Add(availableTrashBagReceivers[i]);
		}

		dataContext.set(outStack, resultStack);
		return Result.SUCCESS;
	}
}
