/*
 * Tutorial step that finishes when a stat visualizer of type T changes state. It listens to
 * visualizer-changed events until the first match.
 */
namespace Parkitect.Tutorial;

public class StepEnableVisualization<T> : TutorialStep where T : StatVisualizer
{
	private bool hasEnabledVisualization;

	public override void onStart()
	{
		base.onStart();
		InternalEventManager.Instance.OnStatVisualizerChanged += onVisualizationChanged;
	}

	private void onVisualizationChanged(StatVisualizer visualizer, bool enabled)
	{
		// The enabled argument is not read, so toggling a T visualizer either on or off satisfies
		// the step.
		if (visualizer is T)
		{
			hasEnabledVisualization = true;
			InternalEventManager.Instance.OnStatVisualizerChanged -= onVisualizationChanged;
		}
	}

	public override bool isFinished()
	{
		return base.isFinished() && hasEnabledVisualization;
	}
}
