/*
 * Shows one advertising campaign as a list row. setCampaign builds the label once from the
 * campaign's target and its medium or voucher kind, and adds its effectiveness once the campaign
 * has ended. Update then refreshes the time text every frame. A negative endedFor marks a running
 * campaign, which gets a progress slider and the remaining time; otherwise the row shows how long
 * ago it ended.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class CampaignEntry : MonoBehaviour
    {
        public TextMeshProUGUI campaignText;
        public TextMeshProUGUI timeLeftText;
        public Slider timeLeftSlider;
        
        private AdvertisingCampaign campaign;
        public void setCampaign(AdvertisingCampaign campaign)
        {
            this.campaign = campaign;

            // Slider visibility is decided only here and Update never toggles it, so the row
            // relies on being rebuilt when the campaign ends.
            timeLeftSlider.gameObject.SetActive(campaign.endedFor < 0);
            
            string additional = null;
            string name = campaign.advertisable.getAdvertisedObjectName(!(campaign is ShopVoucherCampaign));
            if (campaign is MediaAdvertisingCampaign)
            {
                // Reverse lookup that finds the display key whose value equals this campaign's
                // medium; First throws if no entry matches.
                additional = MediaAdvertisingCampaign.humanReadableMedia.First(m => m.Value == (campaign as MediaAdvertisingCampaign).medium).Key;
            }else if (campaign is VoucherAdvertisingCampaign)
            {
                additional = I18N.GetString("Voucher");
            }
            string result = name;
            if (additional != null)
            {
                result  = result+ " - " + additional;
            }

            if (campaign.endedFor >= 0)
            {
                // Example: an effectiveness of 0.834 becomes 83, which is appended as " - 83%".
                result += " - " + Mathf.RoundToInt(campaign.effectiveness * 100).ToString() + "%";
            }
            
            campaignText.text = result;
        }

        private void Update()
        {
            if (campaign.endedFor < 0)
            {
                this.timeLeftText.text = TextUtility.formatTimespan(campaign.runTime-campaign.runningFor);
                // Fraction of the runtime already elapsed; for example, runTime 600 and runningFor
                // 150 give 0.25.
                this.timeLeftSlider.value = 1f / campaign.runTime * campaign.runningFor;
            }
            else
            {
                this.timeLeftText.text = I18N.GetString("{0} ago", TextUtility.formatTimespan(campaign.endedFor));
            }
        }
    }
}
