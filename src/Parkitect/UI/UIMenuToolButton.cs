/*
 * Menu button that spawns a MenuTool from the toolGO prefab while selected and destroys it when
 * deselected, or deselects itself when the tool closes on its own.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class UIMenuToolButton : UIMenuButton
	{
		public MenuTool toolGO;
		protected MenuTool toolInstance;

		protected override void onSelected()
		{
			this.instantiateTool();
		}

		protected void instantiateTool()
		{
			if (this.toolInstance == null)
			{
				this.toolInstance = Instantiate(this.toolGO);
				this.toolInstance.button = this;
				this.toolInstance.OnToolClosed += onToolClosed;
			}
		}

		/// <summary>
		/// The reference is cleared before setSelected(false), so onDeselected finds nothing left
		/// to destroy for a tool that is already closing.
		/// </summary>
		void onToolClosed()
		{
			this.toolInstance.OnToolClosed -= onToolClosed;
			this.toolInstance = null;
			this.setSelected(false);
		}

		protected override void onDeselected()
		{
			if (this.toolInstance != null)
			{
				// Unsubscribing before Destroy means the destroyed tool can no longer call back
				// into onToolClosed.
				this.toolInstance.OnToolClosed -= onToolClosed;
				Destroy(this.toolInstance.gameObject);
				this.toolInstance = null;
			}
		}
	}
}
