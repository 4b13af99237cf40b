/*
 * Runs market research as a campaign that does nothing while running and does all its work in end.
 * There it builds a ResearchResults whose reach depends on run time, computes every graph and the
 * thought counts, and stores the results on the park. Clicking the ending notification opens the
 * research window on the market research tab.
 */
using Parkitect.UI;
using UnityEngine;

public class MarketResearchCampaign : AbstractCampaign
{
    public ResearchResults results;

    public override void tick()
    {
    }

    public override void start()
    {
    }

    public override void end()
    {
        results = new ResearchResults();
        // reach must be set before calculate, which passes it to every result.
        results.reach = reach();
        // An estimate from guest count and reach: 200 guests at reach 0.5 gives 100. The graphs
        // draw their own random samples, so their sizes can differ.
        results.population = Mathf.RoundToInt(GameController.Instance.park.getGuestCount() * reach());
        results.calculate();

        GameController.Instance.park.lastMarketResearchResults = results;
    }

    public override float getCost()
    {
        // Fixed prices for the three offered run times; any other run time costs 500 per 300, so
        // 1200 gives 2000.
        if (runTime == 300) return 500;
        if (runTime == 600) return 750;
        if (runTime == 900) return 875;
        return Mathf.Round(runTime / 300f * 500);
    }

    public override string getName()
    {
        return I18N.GetString("Market research");
    }

    public override bool isFullySetUp()
    {
        return true;
    }

    public override int[] getRuntimes()
    {
        return new[] {300, 600, 900};
    }

    public override string getEndingNotificationText()
    {
        return I18N.GetString("Market research was finished");
    }

    public override string getEndingNotificationAdditionalText()
    {
        return "";
    }

    public override void onEndingNotificationClicked()
    {
        UIWindowsController.Instance.spawnWindowFromPrefab<ResearchWindow>(
                ScriptableSingleton<UIAssetManager>.Instance.researchWindowGo, null)
            .windowFrame.openTabByTag(UITabSettings.TabTag.MARKET_RESEARCH);
    }

    public override bool sameCampaign(AbstractCampaign other)
    {
        return other is MarketResearchCampaign;
    }

    public float reach()
    {
        // 0.25 per 300 of run time, so 300, 600 and 900 give 0.25, 0.5 and 0.75.
        return 0.25f * (runTime / 300f);
    }

    public class ResearchResults : SerializedRawObject
    {
        [Serialized] public readonly SatisfactionResult overallSatisfaction = new SatisfactionResult();
        [Serialized] public readonly PriceResult priceSatisfaction = new PriceResult();
        [Serialized] public readonly IntensityDistributionResult intensityDistribution = new IntensityDistributionResult();
        [Serialized] public readonly HungerResult hunger = new HungerResult();
        [Serialized] public readonly ThirstResult thirst = new ThirstResult();
        [Serialized] public readonly CleanlinessResult cleanlinessSatisfaction = new CleanlinessResult();
        [Serialized] public readonly DecorationResult decorationSatisfaction = new DecorationResult();
        [Serialized] public readonly VandalismResult vandalism = new VandalismResult();
        [Serialized] public readonly ThoughtsResult thoughts = new ThoughtsResult();

        [Serialized] public int researchedAt;
        [Serialized] public int population;
        public float reach;


        public ResearchResults()
        {
            // Stamped at construction, which happens in end, so this is the park time when the
            // research finished.
            researchedAt = ParkInfo.ParkTime;
        }
        
        public void calculate()
        {
            // Each result samples guests on its own, so different graphs come from different guest
            // subsets.
            overallSatisfaction.calculate(reach);
            intensityDistribution.calculate(reach);
            priceSatisfaction.calculate(reach);
            hunger.calculate(reach);
            thirst.calculate(reach);
            cleanlinessSatisfaction.calculate(reach);
            decorationSatisfaction.calculate(reach);
            vandalism.calculate(reach);
            thoughts.calculate(reach);
        }
    }
}
