/// <summary>
/// Completes when the happiness stat visualizer is switched on; switching it off or enabling other
/// visualizers does nothing.
/// </summary>
internal class HappinessOverlayAchievement : AbstractAchievement
{
  
    public HappinessOverlayAchievement(string name) : base(name)
    {
    }
   

    public override void initialize()
    {
        InternalEventManager.Instance.OnStatVisualizerChanged += check;
    }
   
    private void check(StatVisualizer statVisualizer, bool enabled)
    {
        // Both the enabled flag and the visualizer type must match.
        if(enabled && statVisualizer is PersonStatVisualizerHappiness) setCompleted();
    }

    public override void deInitialize()
    {
        if (InternalEventManager.Exists)
        {
            InternalEventManager.Instance.OnStatVisualizerChanged -= check;
        }
    }
}
