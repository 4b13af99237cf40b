/*
 * Unlocks after a set number of market research campaigns end. It listens to the campaign-ended
 * event, counts only MarketResearchCampaign instances, and saves the count with the achievement's
 * values.
 */
using System.Collections.Generic;
using UnityEngine;

public class RunXMarketResearches : AbstractAchievement
{
    private readonly int unlockValue;
    private int researchesCount;

    public RunXMarketResearches(string name, int unlockValue) : base(name)
    {
        this.unlockValue = unlockValue;
    }
    
    public override void initialize()
    {
        EventManager.Instance.OnCampaignEnded += check;
    }

    private void check(AbstractCampaign campaign)
    {
        // Short-circuit: the counter increments only for market research campaigns. Reaching
        // unlockValue completes the achievement, and each later one repeats setCompleted.
        if (campaign is MarketResearchCampaign && ++researchesCount >= unlockValue) setCompleted();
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
        values["researchesCount"] = researchesCount;
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);
        // The saved count must unbox as long before narrowing; a missing key keeps the current
        // count.
        if (values.ContainsKey("researchesCount")) researchesCount = (int) (long)values["researchesCount"];
    }
}
