/*
 * Shows a ping at a world position for the sending player, but only once the local player is fully
 * joined. Unlike most cursor commands here, it also runs for the local player's own ping.
 */
using UnityEngine;

[System.Serializable]
public class CursorPingCommand : ImmediateCommand
{
	[SerializeField]
	private Vector3 worldPosition;

	public override bool triggerOnSend()
	{
		return true;
	}

	public override bool isOnlineOnlyCommand()
	{
		return true;
	}

	public CursorPingCommand()
	{
	}

	public CursorPingCommand(Vector3 worldPosition)
	{
		this.worldPosition = worldPosition;
	}

	public override void run()
	{
		if (!CommandController.Instance.multiplayerController.ownState.isFullyJoined)
		{
			return;
		}
		CommandController.Instance.multiplayerController.addCursorPing(sender, worldPosition);
	}
}
