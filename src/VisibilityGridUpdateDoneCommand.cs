/*
 * Stores the visibility grid tick count a player reports on that player's network state. The
 * command is online-only and does not count toward adaptive tick length. A sender with no known
 * state is logged as an error.
 */
using UnityEngine;

public class VisibilityGridUpdateDoneCommand : OrderedCommand
{
	[SerializeField]
	private int visibilityGridTickCount;

	public override bool isOnlineOnlyCommand()
	{
		return true;
	}

	public override bool isAdaptiveTickLengthRelevant()
	{
		return false;
	}

	public VisibilityGridUpdateDoneCommand()
	{
	}

	public VisibilityGridUpdateDoneCommand(int visibilityGridTickCount)
	{
		this.visibilityGridTickCount = visibilityGridTickCount;
	}

	public override void run()
	{
		NetworkState networkState;
		// The state is found by the sender's network ID, so each player's count is kept
		// separately.
		if (CommandController.Instance.multiplayerController.tryGetStateForNetworkID(this.sender.getID(), out networkState))
		{
			networkState.visibilityGridTickCount = this.visibilityGridTickCount;
			return;
		}
		Debug.LogError("Received command for unknown state with playerID " + this.sender.getID());
	}

	public override string ToString()
	{
		// Appends the reported tick, e.g. " (tick #42)", to the base description.
		return base.ToString() + " (tick #" + this.visibilityGridTickCount + ")";
	}
}
