/*
 * Clears all navigation mesh data and forces each boat ride to rebuild its mesh completely.
 */
using UnityEngine;
using UnityEngine.AI;

public class NavmeshRestartCommand : OrderedCommand
{
	public override bool isOnlineOnlyCommand()
	{
		return true;
	}

	public override bool isAdaptiveTickLengthRelevant()
	{
		return false;
	}

	public NavmeshRestartCommand()
	{
	}

	public override void run()
	{
		// This returns until the network tick count is past the tick at which this client started
		// running; equal counts also return.
		if (CommandController.Instance.multiplayerController.networkTickCount <= CommandController.Instance.multiplayerController.startedRunningAtNetworkTickCount)
		{
			return;
		}
		
		NavMesh.RemoveAllNavMeshData();
		foreach (Attraction attraction in GameController.Instance.park.getAttractions())
		{
			if (attraction is BoatRide boatRide)
			{
				boatRide.forceRebuildNavMeshCompletely();
			}
		}
	}
}
