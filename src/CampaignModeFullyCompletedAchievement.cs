/// <summary>
/// Sets progress to the token count from the injected delegate. It checks once on initialize and
/// again on each campaign-progress event until deInitialize unsubscribes, which is skipped if
/// InternalEventManager no longer exists. The second delegate controls the ticks: until it reports
/// the campaign completed, getProgressTicks returns a single tick of 520 instead of the
/// constructor's ticks, so the tick set changes at runtime.
/// </summary>
class CampaignModeFullyCompletedAchievement : AbstractIntegerProgressableAchievement
{
    private GetTokenCount getTokenCount;
    private IsCampaignCompleted isCampaignCompleted;
    private int tokenCount;

    public delegate int GetTokenCount();

    public delegate bool IsCampaignCompleted();

    public CampaignModeFullyCompletedAchievement(string statName, string name, uint[] progressTicks, uint unlockValue, GetTokenCount getTokenCount, IsCampaignCompleted isCampaignCompleted) : base(statName, name, progressTicks, unlockValue)
    {
        this.getTokenCount = getTokenCount;
        this.isCampaignCompleted = isCampaignCompleted;
    }

    public override void initialize()
    {
        InternalEventManager.Instance.OnCampaignProgressChanged += check;
        check();
    }

    private void check()
    {
        setProgress(getTokenCount());
    }

    public override void deInitialize()
    {
        if (InternalEventManager.Exists)
        {
            InternalEventManager.Instance.OnCampaignProgressChanged -= check;
        }
    }

    public override uint[] getProgressTicks()
    {
        if (!isCampaignCompleted())
        {
            return new uint[] {520};
        }

        return base.getProgressTicks();
    }
}
