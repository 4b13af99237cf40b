/// <summary>
/// Adds one to progress for each research unlock whose item is an Attraction; the item is found by
/// reference name in the current park scenario's research, and other unlocks are ignored. It
/// subscribes on initialize and unsubscribes on deInitialize while EventManager exists.
/// </summary>
public class ResearchXRidesAchievement : AbstractIntegerProgressableAchievement
{
    public ResearchXRidesAchievement(string statName, string name, uint[] progressTicks, uint unlockValue) : base(statName, name, progressTicks, unlockValue)
    {
    }

    public override void initialize()
    {
        EventManager.Instance.OnResearchUnlock += check;
    }

    private void check(string referenceName)
    {
        IResearchable researchable = GameController.Instance.park.scenario.research.getItem(referenceName).researchable;

        if (researchable is Attraction)
        {
            setProgress(progress + 1);
        }
    }

    public override void deInitialize()
    {
        if (EventManager.Exists)
        {
            EventManager.Instance.OnResearchUnlock -= check;
        }
    }
}
