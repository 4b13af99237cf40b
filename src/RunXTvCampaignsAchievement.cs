/*
 * Unlocks after a set number of TV advertising campaigns end. Each campaign-ended event is
 * filtered to MediaAdvertisingCampaign with the TV medium, and matches increment a counter. The
 * counter is saved and restored through the achievement's values.
 */
using System.Collections.Generic;
using UnityEngine;

public class RunXTvCampaignsAchievement : AbstractAchievement
{
    private readonly int unlockValue;

    private int campaignCount;

    public RunXTvCampaignsAchievement(string name, int unlockValue) : base(name)
    {
        this.unlockValue = unlockValue;
    }
  
    public override void initialize()
    {
        EventManager.Instance.OnCampaignEnded += check;
    }

    private void check(AbstractCampaign campaign)
    {
        // The as-cast yields null for any other campaign type, and the null check then skips it.
        MediaAdvertisingCampaign mac = campaign as MediaAdvertisingCampaign;
        // The counter increments only after both the type and medium tests pass, so non-TV
        // campaigns never count.
        if (mac != null && mac.medium == MediaAdvertisingCampaign.Medium.TV && ++campaignCount >= unlockValue) setCompleted();
    }

    public override void deInitialize()
    {
        if (EventManager.Exists)
        {
            EventManager.Instance.OnCampaignEnded -= check;
        }
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);
        values["campaignCount"] = campaignCount;
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);
        // The saved count must unbox as long; without the key the count is unchanged.
        if (values.ContainsKey("campaignCount")) campaignCount = (int) (long)values["campaignCount"];
    }
}
