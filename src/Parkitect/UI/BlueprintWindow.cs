/*
 * Passes a category to the blueprint building panel to filter it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class BlueprintWindow : UIWindow
	{
		[SerializeField]
		private BlueprintBuildingPanel blueprintBuildingPanel;
		
		public void loadFilteredBy(string category)
		{
			blueprintBuildingPanel.setCategory(category);
		}
	}
}
