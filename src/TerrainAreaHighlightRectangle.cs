/*
 * Highlights an axis-aligned rectangle of terrain cells and updates it incrementally. The first
 * call after a clear fills the whole rectangle. Later calls add or remove only the strips between
 * the old and new edges. Two length markers are placed along the start-z edge and the end-x edge.
 * Callers still need render() to update the meshes.
 */
using UnityEngine;

public class TerrainAreaHighlightRectangle : TerrainAreaHighlight
{
	public LengthMarker lengthMarkerX;
	public LengthMarker lengthMarkerZ;

	/// <summary>
	/// Set to -1 until the first setRectangle. They are only read while cleared is false, which
	/// requires a prior call.
	/// </summary>
	private int startX = -1;
	private int startZ = -1;
	private int endX = -1;
	private int endZ = -1;

	bool cleared = true;

	private void Awake()
	{
		// Set in Awake, before any patch is added, so the chunk IDs stay consistent.
		base.chunkSize = 5;
	}

	public override void clear()
	{
		base.clear();
		cleared = true;
		lengthMarkerX.gameObject.SetActive(false);
		lengthMarkerZ.gameObject.SetActive(false);
	}

	/// <summary>
	/// Sets the rectangle incrementally without rendering it.
	/// </summary>
	/// <param name="newStartX"></param>
	/// <param name="newStartZ"></param>
	/// <param name="newEndX"></param>
	/// <param name="newEndZ"></param>
	public void setRectangle(int newStartX, int newStartZ, int newEndX, int newEndZ)
	{
		// Compares the raw arguments against the stored values, which were clamped and ordered. An
		// identical request after a clear still goes through, because it must refill the
		// rectangle.
		if (!cleared && newStartX == startX && newStartZ == startZ && newEndX == endX && newEndZ == endZ)
		{
			return;
		}

		GameController.Instance.park.clampToValidPosition(ref newStartX, ref newStartZ);
		GameController.Instance.park.clampToValidPosition(ref newEndX, ref newEndZ);

		// Swapping lets the rectangle be dragged in any direction while keeping start at or below
		// end on both axes.
		if (newStartX > newEndX)
		{
			var temp = newStartX;
			newStartX = newEndX;
			newEndX = temp;
		}
		if (newStartZ > newEndZ)
		{
			var temp = newStartZ;
			newStartZ = newEndZ;
			newEndZ = temp;
		}

		{ //lengthMarkerX
			int locZ = newStartZ;
			var p1 = GameController.Instance.park.getTerrain(newStartX, locZ);
			var p2 = GameController.Instance.park.getTerrain(newEndX, locZ);
			// The marker is placed at the lower of two corner heights taken from the patches at
			// both ends of the edge.
			float height = Mathf.Min(p1.h[0], p2.h[1]);

			lengthMarkerX.setLength(newStartX, newEndX);
			// Centered on the span: start 2 and end 5 cover x 2 to 6, so the center is 2 + 4 / 2 =
			// 4.
			lengthMarkerX.transform.position = new Vector3((float)newStartX + (newEndX - newStartX + 1) / 2.0f, height, locZ);
			lengthMarkerX.gameObject.SetActive(true);
		} //lengthMarkerX

		{ //lengthMarkerZ
			int locX = newEndX;
			var p1 = GameController.Instance.park.getTerrain(locX, newStartZ);
			var p2 = GameController.Instance.park.getTerrain(locX, newEndZ);
			float height = Mathf.Min(p1.h[1], p2.h[2]);

			lengthMarkerZ.setLength(newStartZ, newEndZ);
			// locX + 1 places the z marker on the far side of the last column.
			lengthMarkerZ.transform.position = new Vector3(locX + 1, height, (float)newStartZ + (newEndZ - newStartZ + 1) / 2.0f);
			lengthMarkerZ.gameObject.SetActive(true);
		} //lengthMarkerZ

		if (cleared)
		{
			// Full fill after a clear. Null patches are ignored by addLandPatch.
			for (int x = newStartX; x <= newEndX; x++)
			{
				for (int z = newStartZ; z <= newEndZ; z++)
				{
					var patch = GameController.Instance.park.getTerrain(x, z);
					addLandPatch(patch);
				}
			}
			cleared = false;
		}
		else
		{
			bool add;

			//left
			add = (newStartX < startX);
			// Left strip. If the start moved from 4 to 2, columns 2 and 3 are added over the new z
			// range. If it moved from 2 to 4, columns 2 and 3 are removed over the old z range.
			// Corner cells may be visited by both an x and a z strip, which the chunk's set
			// operations make harmless.
			for (int x = Mathf.Min(startX, newStartX); x < Mathf.Max(startX, newStartX); x++)
			{
				for (int z = add ? newStartZ : startZ; z <= (add ? newEndZ : endZ); z++)
				{
					var patch = GameController.Instance.park.getTerrain(x, z);
					if (patch != null)
					{
						if (add)
						{
							addLandPatch(patch);
						}
						else
						{
							removeLandPatch(patch);
						}
					}
				}
			}

			//right
			add = (newEndX > endX);
			// Right strip: the columns between the old and new endX, excluding the smaller end,
			// which stays inside the rectangle.
			for (int x = Mathf.Min(endX, newEndX) + 1; x <= Mathf.Max(endX, newEndX); x++)
			{
				for (int z = add ? newStartZ : startZ; z <= (add ? newEndZ : endZ); z++)
				{
					var patch = GameController.Instance.park.getTerrain(x, z);
					if (patch != null)
					{
						if (add)
						{
							addLandPatch(patch);
						}
						else
						{
							removeLandPatch(patch);
						}
					}
				}
			}

			//bottom
			add = (newStartZ < startZ);
			// Bottom strip: rows between the old and new startZ, spanning the new x range when
			// adding and the old x range when removing.
			for (int z = Mathf.Min(startZ, newStartZ); z < Mathf.Max(startZ, newStartZ); z++)
			{
				for (int x = add ? newStartX : startX; x <= (add ? newEndX : endX); x++)
				{
					var patch = GameController.Instance.park.getTerrain(x, z);
					if (patch != null)
					{
						if (add)
						{
							addLandPatch(patch);
						}
						else
						{
							removeLandPatch(patch);
						}
					}
				}
			}

			//top
			add = (newEndZ > endZ);
			// Top strip: rows after the smaller endZ up to the larger one, with the same choice of
			// x range.
			for (int z = Mathf.Min(endZ, newEndZ) + 1; z <= Mathf.Max(endZ, newEndZ); z++)
			{
				for (int x = add ? newStartX : startX; x <= (add ? newEndX : endX); x++)
				{
					var patch = GameController.Instance.park.getTerrain(x, z);
					if (patch != null)
					{
						if (add)
						{
							addLandPatch(patch);
						}
						else
						{
							removeLandPatch(patch);
						}
					}
				}
			}

		}

		// The clamped, ordered values are stored, so the next call's strips are measured from the
		// rectangle actually shown.
		this.startX = newStartX;
		this.startZ = newStartZ;
		this.endX = newEndX;
		this.endZ = newEndZ;
	}
}
