/// <summary>
/// Restarts the park's visibility grid in online play only. A run at or before the network tick the
/// multiplayer controller started running at is ignored.
/// </summary>
public class VisibilityGridRestartCommand : OrderedCommand
{
	public override bool isOnlineOnlyCommand()
	{
		return true;
	}

	public override bool isAdaptiveTickLengthRelevant()
	{
		return false;
	}

	public VisibilityGridRestartCommand()
	{
	}

	public override void run()
	{
		if (CommandController.Instance.multiplayerController.networkTickCount <= CommandController.Instance.multiplayerController.startedRunningAtNetworkTickCount)
		{
			return;
		}
		GameController.Instance.park.visibilityGrid.restart();
	}
}
