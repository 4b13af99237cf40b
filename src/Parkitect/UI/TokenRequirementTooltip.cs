using UnityEngine;

namespace Parkitect.UI
{
	/// <summary>
	/// World tooltip showing earned main campaign tokens against a required count; closes when the
	/// campaign map transitions.
	/// </summary>
	public class TokenRequirementTooltip : WorldTooltip
	{
		void OnEnable(){
			CampaignMapController.Instance.OnTransitionCampaignMap += this.onTransitionCampaignMap;
		}

		void OnDisable(){
			// The controller may already be destroyed when this disables during teardown.
			if(CampaignMapController.Instance != null){
				CampaignMapController.Instance.OnTransitionCampaignMap -= this.onTransitionCampaignMap;
			}
		}

		/// <summary>
		/// Sets the tooltip text to {p}/{v} where p is the number of campaign tokens the main campaign has 
		/// and v is <paramref name="tokenCount"/>. Also moves the tooltip to <paramref name="worldPosition"/>.
		/// </summary>
		/// <param name="tokenCount"></param>
		/// <param name="worldPosition"></param>
		public void setRequiredTokenCount(int tokenCount, Vector3 worldPosition)
		{
			this.setData(worldPosition, CampaignProgress.Instance.getMainCampaignTokenCount() + "/" + tokenCount);
		}

		void onTransitionCampaignMap()
		{
			this.kill();
		}
	}
}
