/// <summary>
/// Sets progress to the count returned by the injected delegate rather than incrementing it.
/// initialize checks once right away, so progress matches the current state from the start. It
/// checks again on every campaign-progress event from InternalEventManager until deInitialize
/// unsubscribes, which is skipped once that manager no longer exists.
/// </summary>
class CampaignModeCompletedAchievement : AbstractIntegerProgressableAchievement
{
    private GetCompletedScenariosCount getCompletedScenariosCount;

    public delegate int GetCompletedScenariosCount();

    public CampaignModeCompletedAchievement(string statName, string name, uint[] progressTicks, uint unlockValue, GetCompletedScenariosCount getCompletedScenariosCount) : base(statName, name, progressTicks, unlockValue)
    {
        this.getCompletedScenariosCount = getCompletedScenariosCount;
    }

    public override void initialize()
    {
        InternalEventManager.Instance.OnCampaignProgressChanged += check;
        check();
    }

    private void check()
    {
        setProgress(getCompletedScenariosCount());
    }

    public override void deInitialize()
    {
        if (InternalEventManager.Exists)
        {
            InternalEventManager.Instance.OnCampaignProgressChanged -= check;
        }
    }
}
