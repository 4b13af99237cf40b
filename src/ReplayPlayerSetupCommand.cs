/*
 * Carries a player's setup: connection ID, name, identifier hash and player ID, each exposed
 * through a property with a private setter. run has no effect, so the command only holds these
 * values.
 */
using UnityEngine;

[System.Serializable]
internal class ReplayPlayerSetupCommand : ConnectionCommand
{
	[SerializeField]
	public int connectionID { get; private set; }

	[SerializeField]
	public string playerName { get; private set; }

	[SerializeField]
	public string playerIdentifierHash { get; private set; }

	[SerializeField]
	public byte playerID { get; private set; }

	public override bool isOnlineOnlyCommand()
	{
		return true;
	}

	public ReplayPlayerSetupCommand()
	{
	}

	public ReplayPlayerSetupCommand(int connectionID, string playerName, string playerIdentifierHash, byte playerID)
	{
		this.connectionID = connectionID;
		this.playerName = playerName;
		this.playerIdentifierHash = playerIdentifierHash;
		this.playerID = playerID;
	}

	public override void run()
	{
	}
}
