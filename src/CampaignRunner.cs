/*
 * Moves campaigns through three lists. startCampaign charges the park, sets an advertising
 * campaign's effectiveness and adds it to runningCampaigns. tick advances running campaigns and
 * hands finished ones to endCampaign, which moves them to cooldownCampaigns and posts a
 * notification. Later ticks move cooldown campaigns to pastCampaigns and finally drop them. The
 * running and cooldown lists also lower the effectiveness of a new advertising campaign that
 * matches one still in them.
 */
using System.Collections.Generic;
using System.Linq;
using Parkitect.UI;
using Random = UnityEngine.Random;
using UnityEngine;

public class CampaignRunner : SerializedRawObject
{
    [Serialized] public List<AbstractCampaign> runningCampaigns = new List<AbstractCampaign>();
    [Serialized] public List<AbstractCampaign> cooldownCampaigns = new List<AbstractCampaign>();
    [Serialized] private List<AbstractCampaign> pastCampaigns = new List<AbstractCampaign>();

    public delegate void OnCampaignEndHandler(AbstractCampaign campaign);
    public event OnCampaignEndHandler OnCampaignEnd;

    public delegate void OnCampaignStartHandler(AbstractCampaign campaign);
    public event OnCampaignStartHandler OnCampaignStart;

    public List<AdvertisingCampaign> advertisingCampaigns = new List<AdvertisingCampaign>
    {
        new AttractionAdvertisementCampaign(),
        new ShopAdvertisementCampaign(),
        new ParkAdvertisementCampaign(),

        new AttractionVoucherCampaign(),
        new ShopVoucherCampaign(),
        new ParkTicketVoucherCampaign()
    };

    public IEnumerable<AbstractCampaign> endedCampaigns
    {
        get
        {
            // The cooldown list is copied when the getter runs and comes first, followed by
            // pastCampaigns.
            return new List<AbstractCampaign>(cooldownCampaigns).Concat(pastCampaigns);
        }
    }
    
    public bool canStartCampaign(AbstractCampaign campaign)
    {
        return GameController.Instance.park.parkInfo.mayDoPurchase(campaign.getCost());
    }

    public bool startCampaign(AbstractCampaign campaign)
    {
        // Returns before any state changes, so an unaffordable campaign is neither charged nor
        // listed.
        if (!canStartCampaign(campaign))
        {
            return false;
        }

        AdvertisingCampaign advertisingCampaign = campaign as AdvertisingCampaign;
        if (advertisingCampaign != null)
        {
            // Computed before the campaign joins runningCampaigns, so it never counts against
            // itself.
            var effectiveness = calculateEffectiveness(advertisingCampaign);
            advertisingCampaign.setEffectiveness(effectiveness);
        }

        campaign.start();
        campaign.started = ParkInfo.ParkTime;
        runningCampaigns.Add(campaign);

        // getCost is positive, and negating it records the transaction as a deduction.
        var cost = -campaign.getCost();
        GameController.Instance.park.parkInfo.moneyTransaction(cost, MonthlyTransactions.Transaction.ADVERTISING);

        OnCampaignStart?.Invoke(campaign);

        return true;
    }

    private float calculateEffectiveness(AdvertisingCampaign advertisingCampaign)
    {
        // Divided once per matching campaign. A matching campaign that just started divides by
        // about 2, and one near the end of its run by about 1.5. One that just ended divides by
        // 1.5, easing to 1 as endedFor reaches runTime. With one fresh duplicate, the random
        // factor leaves 0.25 to 0.5.
        float effectiveness = 1f;

        foreach (AbstractCampaign campaign in runningCampaigns.Where(c => c.sameCampaign(advertisingCampaign)))
        {
            effectiveness /= Mathf.Lerp(2f, 1.5f,
                (float) Mathf.Max(ParkInfo.ParkTime - campaign.started, 1) / (float) campaign.runTime);
        }

        foreach (AbstractCampaign campaign in cooldownCampaigns.Where(c => c.sameCampaign(advertisingCampaign)))
        {
            effectiveness /= Mathf.Lerp(1.5f, 1f, (float) campaign.endedFor / (float) campaign.runTime);
        }

        effectiveness *= RandomGenerator.Instance().Range(0.5f, 1f);

        return effectiveness;
    }

    public void tick()
    {
        // Iterates backwards because endCampaign removes the campaign from this list.
        for (var i = runningCampaigns.Count - 1; i >= 0; i--)
        {
            AbstractCampaign campaign = runningCampaigns[i];
            campaign.tick();

            if (campaign.runningFor >= campaign.runTime) 
                endCampaign(campaign);
        }

        for (var i = cooldownCampaigns.Count - 1; i >= 0; i--)
        {
            AbstractCampaign campaign = cooldownCampaigns[i];
            // A campaign that is not fully set up skips the rest of its cooldown.
            if (campaign.endedFor >= campaign.runTime || !campaign.isFullySetUp())
            {
                cooldownCampaigns.Remove(campaign);
                pastCampaigns.Add(campaign);
            }
        }

        for (var i = pastCampaigns.Count - 1; i >= 0; i--)
        {
            AbstractCampaign campaign = pastCampaigns[i];
            if (campaign.endedFor >= 7200 || !campaign.isFullySetUp())
            {
                pastCampaigns.Remove(campaign);
            }
        }
    }

    public void endCampaign(AbstractCampaign campaign)
    {
        // end runs before the lists change; for market research it builds the results the
        // notification opens.
        campaign.end();

        runningCampaigns.Remove(campaign);
        cooldownCampaigns.Add(campaign);

        var notification = new Notification(campaign.getEndingNotificationText(),
            campaign.getEndingNotificationAdditionalText(), Notification.Type.AD_CAMPAIGN);
        notification.OnClick += campaign.onEndingNotificationClicked;

        NotificationBar.Instance.addNotification(notification);

        EventManager.Instance.RaiseOnCampaignEnded(campaign);

        OnCampaignEnd?.Invoke(campaign);
    }
}
