/*
 * Info window for a utility building, titled with its customized name at setup and highlighting
 * the renderers the building supplies.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Parkitect.UI
{
	public class UtilityBuildingInfoWindow : ObjectInfoWindow<UtilityBuilding>
	{
		protected override void onSetupWindow()
		{
			base.onSetupWindow();

			updateWindowTitle();
		}

		void updateWindowTitle()
		{
			windowFrame.setTitle(getObject().getCustomizedName());
		}
		
		protected override List<Renderer> getRenderersToHighlight()
		{
			return getObject().getRenderersToHighlight();
		}
	}
}
