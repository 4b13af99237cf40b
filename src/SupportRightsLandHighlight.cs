/*
 * Highlights every terrain cell whose ownership is SUPPORT_RIGHTS. It rebuilds from a full scan of
 * the park when started, and again on each call to updateRendering.
 */
using UnityEngine;

public class SupportRightsLandHighlight : TerrainAreaHighlight
{
	public Material materialInstance;

	private void Start()
	{
		updateRendering();
		setMaterial(materialInstance);
	}

	public void updateRendering()
	{
		// clear, then the adds, then render. Chunks only rebuild their meshes when their patch
		// sets actually changed.
		clear();

		for (int x = 0; x < GameController.Instance.park.xSize; x++)
		{
			for (int z = 0; z < GameController.Instance.park.zSize; z++)
			{
				LandPatch patch = GameController.Instance.park.getTerrain(x, z);
				if (patch != null)
				{
					if (patch.Ownership == OwnershipState.SUPPORT_RIGHTS)
					{
						addLandPatch(patch);
					}
				}
			}
		}

		render();
	}
}
