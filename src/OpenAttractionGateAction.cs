/*
 * Queues a main-thread action that opens the gate of the entrance or exit stored under
 * inEntranceExit, and succeeds at once without waiting for the gate.
 */
using UnityEngine;

public class OpenAttractionGateAction : BehaviourTree.Node
{
	private string inEntranceExit;

	public OpenAttractionGateAction(string inEntranceExit)
	{
		this.inEntranceExit = inEntranceExit;
	}

	protected override Result run(float deltaTime, BehaviourTree.DataContext dataContext)
	{
		ExecuteOnMainThread.add<ActionOpenAttractionGate>().set(dataContext.get<EntranceExit>(inEntranceExit).attractionGate);
		return Result.SUCCESS;
	}
}
