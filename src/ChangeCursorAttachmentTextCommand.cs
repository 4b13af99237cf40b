/*
 * Replaces the text on another player's cursor build preview. It works like the size command:
 * remote or replayed commands only, and only after the local player has fully joined.
 */
using UnityEngine;

[System.Serializable]
public class ChangeCursorAttachmentTextCommand : ImmediateBufferedCommand
{
	[SerializeField]
	public string text;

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

	public ChangeCursorAttachmentTextCommand()
	{
	}

	public ChangeCursorAttachmentTextCommand(string text)
	{
		this.text = text;
	}

	public override void run()
	{
		if (!isOwnCommand || isReplayCommand)
		{
			if (!CommandController.Instance.multiplayerController.ownState.isFullyJoined)
			{
				return;
			}
			// Nothing changes unless the sender is known and their cursor carries a
			// MultiplayerCursorAttachmentBuilder, which StartBuilderCommand attaches.
			if (CommandController.Instance.multiplayerController.tryGetStateForNetworkID(sender.getID(), out NetworkState state) && state.cursorData.cursor.getAttachedObject() is MultiplayerCursorAttachmentBuilder multiplayerCursorAttachmentBuilder)
			{
				multiplayerCursorAttachmentBuilder.setText(text);
			}
		}
	}
}
