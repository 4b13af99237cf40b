/*
 * Menu button that opens a window from a prefab through UIWindowsController when selected, closes
 * it when deselected, and deselects itself when the window is closed from elsewhere.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class UIMenuWindowButton : UIMenuButton
	{
		public UIWindow windowContentGO;
		private UIWindowFrame windowInstance;

		protected override void onSelected()
		{
			// Without a prefab, selecting the button opens nothing and windowInstance is left
			// unchanged.
			if (this.windowContentGO != null)
			{
				this.windowInstance = UIWindowsController.Instance.spawnWindowFromPrefab(this.windowContentGO).windowFrame;
				this.windowInstance.OnClose += this.onWindowClose;
			}
		}

		protected override void onDeselected()
		{
			if (this.windowInstance != null)
			{
				this.windowInstance.close();
				this.windowInstance = null;
			}
		}

		private void onWindowClose(UIWindowFrame window)
		{
			this.setSelected(false);
		}
	}
}
