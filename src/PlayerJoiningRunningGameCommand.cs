/*
 * Tells the multiplayer controller that the player with the stored byte ID is joining a game
 * already in progress. It is online-only and reports itself as not relevant to adaptive tick
 * length.
 */
using UnityEngine;

[System.Serializable]
internal class PlayerJoiningRunningGameCommand : OrderedCommand
{
	[SerializeField]
	private byte joiningPlayerID;

	public override bool isOnlineOnlyCommand()
	{
		return true;
	}

	public override bool isAdaptiveTickLengthRelevant()
	{
		return false;
	}

	public PlayerJoiningRunningGameCommand()
	{
	}

	public PlayerJoiningRunningGameCommand(byte joiningPlayerID)
	{
		this.joiningPlayerID = joiningPlayerID;
	}

	public override void run()
	{
		CommandController.Instance.multiplayerController.onPlayerJoiningRunningGame(joiningPlayerID);
	}
}
