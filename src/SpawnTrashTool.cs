/*
 * Mouse tool for placing trash: while active, it shows the add-object cursor and disallows
 * picking. When tick is called on a left click, it toggles a clicked trash bin between full and
 * empty. Otherwise it drops a random trash item, never vomit, onto the ground under the cursor.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpawnTrashTool : AbstractMouseTool
{
	public override void onMouseToolEnable()
	{
		base.onMouseToolEnable();
		CursorManager.Instance.setCursorType(CursorType.ADD_OBJECT);
	}

	public override void onMouseToolDisable()
	{
		base.onMouseToolDisable();
		// Resets the cursor only if it is still the one this tool set, so a cursor chosen
		// elsewhere in the meantime is left alone.
		if (CursorManager.Instance.cursorType == CursorType.ADD_OBJECT)
			CursorManager.Instance.setCursorType(CursorType.DEFAULT);
	}

	public override bool canEscapeMouseTool()
	{
		return true;
	}

	public override GameController.GameFeature getDisallowedFeatures()
	{
		return GameController.GameFeature.Picking;
	}

	public void tick()
	{
		if (Input.GetMouseButtonDown(0))
		{
			// fill trash bin if clicked on it

			Utility.ObjectBelowMouseInfo objectBelowMouse = Utility.getObjectBelowMouse<TrashBin>(0);
			if(objectBelowMouse.hitSomething)
			{
				TrashBin trashBin = (TrashBin) objectBelowMouse.hitObject;
				if(!trashBin.isFull())
					trashBin.Contents = trashBin.volume;
				else
					trashBin.Contents = 0f;
			}
			// else: spawn trash if clicked on ground
			else
			{
				RaycastHit hit;
				// Layer mask 512 is layer 9 alone, so only colliders on that layer count as
				// ground.
				bool couldHit = Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, float.PositiveInfinity, 512);
				if (couldHit)
				{
					Vector3 position = hit.point;
					// The item spawns half a unit above the ground hit, while toss later receives
					// the unraised hit point.
					position.y += 0.5f;

					List<Trash> trashItems = new List<Trash>();
					foreach (Item itemObject in AssetManager.Instance.getItemObjects())
					{
						if (itemObject is Trash && !(itemObject is Vomit))
							trashItems.Add(itemObject as Trash);
					}

					Item picked = null;
					// Starting at a random index and wrapping round picks the first non-null
					// entry, so null slots in the asset list are passed over.
					int startIndex = Random.Range(0, trashItems.Count);
					for (int i = 0; i < trashItems.Count; i++)
					{
						int index = (i + startIndex) % trashItems.Count;
						if (trashItems[index] != null)
						{
							picked = trashItems[index];
							break;
						}
					}

					SerializedMonoBehaviour item = Object.Instantiate((SerializedMonoBehaviour) picked);
					item.transform.position = position;
					item.Initialize();
					(item as Trash).toss(hit.point, false);
				}
			}
		}
	}
}
