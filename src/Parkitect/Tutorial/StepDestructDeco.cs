/*
 * Tutorial step that finishes once the player removes any Deco object. It listens to the
 * object-destructed event and unsubscribes after the first Deco.
 */
namespace Parkitect.Tutorial;

public class StepDestructDeco : TutorialStep
{
	private bool hasDestructedDeco;

	public override void onStart()
	{
		base.onStart();
		InternalEventManager.Instance.OnObjectDestructed += onBuildableObjectDestructed;
	}

	private void onBuildableObjectDestructed(BuildableObject buildableObject)
	{
		// Removals of non-Deco objects are ignored, and the handler stays attached.
		if (buildableObject is Deco)
		{
			hasDestructedDeco = true;
			InternalEventManager.Instance.OnObjectDestructed -= onBuildableObjectDestructed;
		}
	}

	public override bool isFinished()
	{
		return base.isFinished() && hasDestructedDeco;
	}
}
