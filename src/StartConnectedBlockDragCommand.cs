/*
 * Starts mirroring another player's connected-block drag. For remote or replayed commands, once
 * the local player has fully joined, the sender's cursor gets a
 * MultiplayerCursorAttachmentConnectedBlockBuilder built from the prefab and start position. The
 * cursor then switches to the construct type and is shown.
 */
using UnityEngine;

[System.Serializable]
public class StartConnectedBlockDragCommand : ImmediateCommand
{
	[SerializeField]
	private Prefabs prefab;

	[SerializeField]
	private Vector3 startPosition;

	public override bool triggerOnSend()
	{
		return true;
	}

	public override bool isOnlineOnlyCommand()
	{
		return true;
	}

	public StartConnectedBlockDragCommand()
	{
	}

	public StartConnectedBlockDragCommand(Prefabs prefab, Vector3 startPosition)
	{
		this.prefab = prefab;
		this.startPosition = startPosition;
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
				state.cursorData.cursor.attachObject(new MultiplayerCursorAttachmentConnectedBlockBuilder(prefab, startPosition));
				state.cursorData.cursor.setCursor(CursorType.CONSTRUCT);
				state.cursorData.show();
			}
		}
	}
}
