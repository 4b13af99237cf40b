/*
 * Carries the connection ID of a player who joined, in a property with a private setter. run has
 * no effect.
 */
using UnityEngine;

[System.Serializable]
internal class ReplayPlayerJoinedCommand : ConnectionCommand
{
	[SerializeField]
	public int connectionID { get; private set; }

	public override bool isOnlineOnlyCommand()
	{
		return true;
	}

	public ReplayPlayerJoinedCommand()
	{
	}

	public ReplayPlayerJoinedCommand(int connectionID)
	{
		this.connectionID = connectionID;
	}

	public override void run()
	{
	}
}
