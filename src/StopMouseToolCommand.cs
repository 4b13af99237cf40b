/*
 * Ends another player's mirrored tool. For remote or replayed commands from a known sender, the
 * cursor drops its attachment and is hidden via hide(false).
 */
using Parkitect.UI;

[System.Serializable]
public class StopMouseToolCommand : OrderedCommand
{
	public override bool triggerOnSend()
	{
		return true;
	}

	public override bool isOnlineOnlyCommand()
	{
		return true;
	}

	public override void run()
	{
		if (!isOwnCommand || isReplayCommand)
		{
			if (CommandController.Instance.multiplayerController.tryGetStateForNetworkID(sender.getID(), out NetworkState state))
			{
				state.cursorData.cursor.detachObject();
				state.cursorData.hide(false);
			}
		}
	}
}
