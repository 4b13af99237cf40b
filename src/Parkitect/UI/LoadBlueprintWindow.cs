/*
 * Raises OnLoad with the chosen blueprint and the skip-deco flag, then closes the window.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class LoadBlueprintWindow : BlueprintBaseWindow
	{
		public delegate void OnLoadHandler(BlueprintEntry selectedBlueprintEntry, bool skipDeco);
		public event OnLoadHandler OnLoad;
		
		public Toggle skipDecoToggle;

		protected override void Start()
		{
			base.Start();
			blueprintPicker.OnDoubleClicked += loadBlueprint;
		}


		public void onLoadClicked()
		{
			loadBlueprint(blueprintPicker.getSelectedBlueprintEntry());
		}

		private void loadBlueprint(BlueprintEntry blueprintEntry)
		{
			// With nothing selected, nothing is raised and the window stays open.
			if (blueprintEntry != null)
			{
				if (OnLoad != null)
				{
					OnLoad(blueprintEntry, skipDecoToggle.isOn);
				}
				
				windowFrame.close();
			}
		}
	}
}
