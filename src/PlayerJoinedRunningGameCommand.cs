/*
 * Handles a player joining a running game in two phases. Run outside sync, it announces that the
 * player will fully join. Run from sync, it reports that the player has fully joined.
 */
using UnityEngine;

[System.Serializable]
internal class PlayerJoinedRunningGameCommand : OrderedCommand
{
	[SerializeField]
	private byte joinedPlayerID;

	public override bool isOnlineOnlyCommand()
	{
		return true;
	}

	public override bool isAdaptiveTickLengthRelevant()
	{
		return false;
	}

	public override bool triggerOnReceive()
	{
		return true;
	}

	public PlayerJoinedRunningGameCommand()
	{
	}

	public PlayerJoinedRunningGameCommand(byte joinedPlayerID)
	{
		this.joinedPlayerID = joinedPlayerID;
	}

	public override void run()
	{
		if (!isCalledFromSync)
		{
			CommandController.Instance.multiplayerController.onPlayerWillFullyJoin(joinedPlayerID);
		}
		else
		{
			CommandController.Instance.multiplayerController.onPlayerFullyJoined(joinedPlayerID);
		}
	}
}
