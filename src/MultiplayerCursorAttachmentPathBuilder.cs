/*
 * Draws the preview of another player's path drag at their cursor. It passes the sender's colors
 * and style ID into the path ghost drawer, so the ghost pieces look like the path being dragged.
 */
using Parkitect.UI;
using UnityEngine;

internal class MultiplayerCursorAttachmentPathBuilder : MultiplayerCursorAttachmentConnectedBlockBuilder
{
	private Color[] colors;
	private string pathStyleID;

	public MultiplayerCursorAttachmentPathBuilder(Prefabs prefab, Vector3 startPosition, Color[] colors,
		string pathStyleID) : base(prefab, startPosition)
	{
		this.colors = colors;
		this.pathStyleID = pathStyleID;
	}

	protected override ConnectedBlockBuilder.GhostBlockDrawer instantiateGhostBlockDrawer()
	{
		// Colors and style are set on the drawer before it is returned, so they are in place for
		// the first ghost it creates.
		PathBuilder.GhostPathDrawer drawer = new PathBuilder.GhostPathDrawer(prefab);
		drawer.setColors(colors);
		drawer.setPathStyleID(pathStyleID);
		return drawer;
	}
}
