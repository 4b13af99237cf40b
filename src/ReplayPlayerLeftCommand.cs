/*
 * Carries the connection ID of a player who left, in a property with a private setter. run has no
 * effect.
 */
using UnityEngine;

[System.Serializable]
internal class ReplayPlayerLeftCommand : ConnectionCommand
{
	[SerializeField]
	public int connectionID { get; private set; }

	public override bool isOnlineOnlyCommand()
	{
		return true;
	}

	public ReplayPlayerLeftCommand()
	{
	}

	public ReplayPlayerLeftCommand(int connectionID)
	{
		this.connectionID = connectionID;
	}

	public override void run()
	{
	}
}
