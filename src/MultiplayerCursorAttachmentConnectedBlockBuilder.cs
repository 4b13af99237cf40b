using Parkitect.UI;
using UnityEngine;

/// <summary>
/// Shows another player's connected block drag (a path or track line) as ghost blocks from where
/// the drag started to where that player's cursor is.
/// </summary>
internal class MultiplayerCursorAttachmentConnectedBlockBuilder : MultiplayerCursorAttachment
{
	protected Prefabs prefab;

	private ConnectedBlockBuilder.BlockDrawer blockDrawer = new ConnectedBlockBuilder.BlockDrawer();
	private ConnectedBlockBuilder.GhostBlockDrawer ghostBlockDrawer;
	private Vector3 lastDrawnPosition = new Vector3(float.NaN, 0f, 0f);

	public MultiplayerCursorAttachmentConnectedBlockBuilder(Prefabs prefab, Vector3 startPosition)
	{
		this.prefab = prefab;
		blockDrawer.setStartPosition(startPosition);
		blockDrawer.setEndPosition(startPosition);
	}

	protected virtual ConnectedBlockBuilder.GhostBlockDrawer instantiateGhostBlockDrawer()
	{
		return new ConnectedBlockBuilder.GhostBlockDrawer(prefab);
	}

	public override void update(MultiplayerCursor cursor)
	{
		if (cursor.worldPosition == lastDrawnPosition)
		{
			return;
		}
		lastDrawnPosition = cursor.worldPosition;
		if (ghostBlockDrawer == null)
		{
			ghostBlockDrawer = instantiateGhostBlockDrawer();
		}
		blockDrawer.setEndPosition(cursor.worldPosition);
		ghostBlockDrawer.draw(blockDrawer);
	}

	public override void onDetach(MultiplayerCursor cursor)
	{
		ghostBlockDrawer?.cleanup();
		ghostBlockDrawer = null;
	}
}
