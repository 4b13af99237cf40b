/*
 * Resizes the build preview that another player's cursor is carrying. For a remote or replayed
 * command, once the local player has fully joined, run looks up the sender's network state. If
 * that cursor's attachment is a MultiplayerCursorAttachmentBuilder, run sets its size.
 */
using UnityEngine;

[System.Serializable]
public class ChangeCursorAttachmentSizeCommand : ImmediateBufferedCommand
{
	[SerializeField]
	public float size;

	public override bool triggerOnSend()
	{
		return true;
	}

	public override bool isOnlineOnlyCommand()
	{
		return true;
	}

	public override float getTimeout()
	{
		return 0.25f;
	}

	public ChangeCursorAttachmentSizeCommand()
	{
	}

	public ChangeCursorAttachmentSizeCommand(float size)
	{
		this.size = size;
	}

	public override void run()
	{
		// The local player's own live command is skipped. Only other players' commands and replays
		// change the mirrored cursor.
		if (!isOwnCommand || isReplayCommand)
		{
			if (!CommandController.Instance.multiplayerController.ownState.isFullyJoined)
			{
				return;
			}
			if (CommandController.Instance.multiplayerController.tryGetStateForNetworkID(sender.getID(), out NetworkState state) && state.cursorData.cursor.getAttachedObject() is MultiplayerCursorAttachmentBuilder multiplayerCursorAttachmentBuilder)
			{
				multiplayerCursorAttachmentBuilder.setSize(size);
			}
		}
	}
}
