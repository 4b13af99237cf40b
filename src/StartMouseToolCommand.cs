/*
 * Switches another player's mirrored cursor to a mouse tool. run clears any attachment, sets the
 * cursor type and an identity rotation, shows the cursor and adds the starting position. The
 * position travels as a uint packed by AbstractCursorPositionCommand.packCursorPosition and is
 * unpacked with unpackCursorPosition.
 */
using Parkitect.UI;
using UnityEngine;

[System.Serializable]
public class StartMouseToolCommand : OrderedCommand
{
	[SerializeField]
	private CursorType cursorType;

	[SerializeField]
	protected uint cursorPosition;

	public override bool isOnlineOnlyCommand()
	{
		return true;
	}

	public override bool isAdaptiveTickLengthRelevant()
	{
		return false;
	}

	public StartMouseToolCommand()
	{
	}

	public StartMouseToolCommand(CursorType cursorType, Vector3 worldPosition)
	{
		this.cursorType = cursorType;
		cursorPosition = AbstractCursorPositionCommand.packCursorPosition(worldPosition);
	}

	public override void run()
	{
		// Unlike the start-builder and drag commands, this run makes no fully-joined check.
		if ((!isOwnCommand || isReplayCommand) && CommandController.Instance.multiplayerController.tryGetStateForNetworkID(sender.getID(), out NetworkState state))
		{
			state.cursorData.cursor.attachObject(null);
			state.cursorData.cursor.setCursor(cursorType);
			state.cursorData.cursor.setRotation(Quaternion.identity);
			state.cursorData.show();
			state.cursorData.add(AbstractCursorPositionCommand.unpackCursorPosition(cursorPosition));
		}
	}
}
