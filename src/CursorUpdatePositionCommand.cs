/*
 * Moves a remote player's mirrored cursor to the position decoded by the base class's
 * getCursorPosition. It skips the local player's own live updates and anything received before the
 * local player has fully joined.
 */
using UnityEngine;

[System.Serializable]
public class CursorUpdatePositionCommand : AbstractCursorPositionCommand
{
	public override bool triggerOnSend()
	{
		return true;
	}

	public CursorUpdatePositionCommand()
	{
	}

	public CursorUpdatePositionCommand(Vector3 worldPosition)
		: base(worldPosition)
	{
	}

	public override void run()
	{
		if (!isOwnCommand || isReplayCommand)
		{
			if (!CommandController.Instance.multiplayerController.ownState.isFullyJoined)
			{
				return;
			}
			CommandController.Instance.multiplayerController.updateCursor(sender, getCursorPosition());
		}
	}
}
