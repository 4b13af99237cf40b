/*
 * Starts a market research campaign with the given run time, unless the campaign runner already
 * has a market research campaign running, in which case the command is dropped with a warning.
 */
using System.Linq;
using UnityEngine;

public class ResearchStartMarketResearchCampaignCommand : OrderedCommand {
    #region SERIALIZED
    [SerializeField]
    private int runTime;
    #endregion

    public ResearchStartMarketResearchCampaignCommand() {
    }

    public ResearchStartMarketResearchCampaignCommand(int runTime) {
        this.runTime = runTime;
    }

    public override void run() {
        // Any running campaign of type MarketResearchCampaign blocks this command; campaigns of
        // other types do not.
        if (GameController.Instance.park.campaignRunner.runningCampaigns.OfType<MarketResearchCampaign>()
                .FirstOrDefault() != null) {
            Debug.LogWarning(
                "Dropped research start market research campaign command. Another campaign is already in progress.");
            return;
        }

        MarketResearchCampaign campaign = new MarketResearchCampaign();
        // The run time is set on the new campaign before startCampaign receives it.
        campaign.setRunTime(this.runTime);

        GameController.Instance.park.campaignRunner.startCampaign(campaign);
    }
}
