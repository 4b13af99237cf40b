/*
 * Button handler that toggles a window: one click spawns it from the prefab, and the next click
 * closes it and clears the reference.
 */
using UnityEngine;

namespace Parkitect.UI
{
	using UI;
	
	public class UISimpleWindowOpenButton : MonoBehaviour
	{
		public UIWindow windowContentGO;
		UIWindowFrame windowInstance;

		public void onClicked()
		{
			if (this.windowInstance != null)
			{
				this.windowInstance.close();
				this.windowInstance = null;
			}
			else
			{
				if (this.windowContentGO != null)
					this.windowInstance = UIWindowsController.Instance.spawnWindowFromPrefab(this.windowContentGO).windowFrame;
			}
		}
	}
}
