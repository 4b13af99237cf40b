/*
 * Starts mirroring another player's path drag. For remote or replayed commands, once the local
 * player has fully joined, the sender's cursor gets a MultiplayerCursorAttachmentPathBuilder made
 * from the prefab, start position, colours and path style ID.
 */
using UnityEngine;

[System.Serializable]
public class StartPathDragCommand : ImmediateCommand
{
	[SerializeField]
	private Prefabs prefab;

	[SerializeField]
	private Vector3 startPosition;

	[SerializeField]
	public Color[] colors;

	[SerializeField]
	private string pathStyleID;

	public override bool triggerOnSend()
	{
		return true;
	}

	public override bool isOnlineOnlyCommand()
	{
		return true;
	}

	public StartPathDragCommand()
	{
	}

	public StartPathDragCommand(Prefabs prefab, Vector3 startPosition, Color[] colors, string pathStyleID)
	{
		this.prefab = prefab;
		this.startPosition = startPosition;
		this.colors = colors;
		this.pathStyleID = pathStyleID;
	}

	public override void run()
	{
		if (!isOwnCommand || isReplayCommand)
		{
			if (!CommandController.Instance.multiplayerController.ownState.isFullyJoined)
			{
				return;
			}
			if (CommandController.Instance.multiplayerController.tryGetStateForNetworkID(sender.getID(), out NetworkState state))
			{
				state.cursorData.cursor.attachObject(new MultiplayerCursorAttachmentPathBuilder(prefab, startPosition, colors, pathStyleID));
				// The construct cursor is set and shown after the attachment is in place; the
				// local player's own live command changes nothing here.
				state.cursorData.cursor.setCursor(CursorType.CONSTRUCT);
				state.cursorData.show();
			}
		}
	}
}
