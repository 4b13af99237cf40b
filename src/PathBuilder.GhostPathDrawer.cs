/*
 * Adds to the base ghost drawer a colors array and a style ID, which the owner sets, and applies
 * them to each new ghost instance. Instances are cast with "as Path", so every ghost this drawer
 * makes must be a Path.
 */
using UnityEngine;

public partial class PathBuilder
{
	public class GhostPathDrawer : ConnectedBlockBuilder.GhostBlockDrawer
	{
		private Color[] colors;
		private string pathStyleID;

		public GhostPathDrawer(Prefabs objectPrefab) : base(objectPrefab) {}

		public void setColors(Color[] colors)
		{
			this.colors = colors;
		}

		public void setPathStyleID(string pathStyleID)
		{
			this.pathStyleID = pathStyleID;
		}

		protected override void onNewGhostInstantiated(BuildableObject builableObjectInstance)
		{
			// The base setup runs first, and the style and colors are then applied to the new
			// instance.
			base.onNewGhostInstantiated(builableObjectInstance);

			(builableObjectInstance as Path).changePathStyle(pathStyleID);
			(builableObjectInstance as Path).setColors(colors);
		}
	}
}
