/*
 * Starts showing another player's build preview. The command carries the buildable's reference
 * name, rotation, size, colours and optional text. For remote or replayed commands, once the local
 * player has fully joined, run attaches a MultiplayerCursorAttachmentBuilder to the sender's
 * cursor, sets the construct cursor and rotation, and shows it.
 */
using UnityEngine;

[System.Serializable]
public class StartBuilderCommand : ImmediateCommand
{
	[SerializeField]
	private string referenceName;

	[SerializeField]
	private Quaternion rotation;

	[SerializeField]
	public float size;

	[SerializeField]
	public Color[] colors;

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

	public StartBuilderCommand()
	{
	}

	public StartBuilderCommand(BuildableObject buildableObject, Quaternion rotation, float size, Color[] colors, string text = null)
	{
		referenceName = buildableObject.getReferenceName();
		this.rotation = rotation;
		this.size = size;
		this.colors = colors;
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
			if (CommandController.Instance.multiplayerController.tryGetStateForNetworkID(sender.getID(), out NetworkState state))
			{
				// The size and text change commands act only on this attachment type, so they have
				// no effect on a cursor before this has run.
				state.cursorData.cursor.attachObject(new MultiplayerCursorAttachmentBuilder(referenceName, size, colors, text));
				state.cursorData.cursor.setCursor(CursorType.CONSTRUCT);
				state.cursorData.cursor.setRotation(rotation);
				state.cursorData.show();
			}
		}
	}

	public override string ToString()
	{
		return base.ToString() + "(" + referenceName + ")";
	}
}
