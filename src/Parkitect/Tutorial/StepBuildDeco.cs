/*
 * Tutorial step that finishes once the player builds any Deco object. It listens to the
 * object-built event until the first match, then unsubscribes.
 */
namespace Parkitect.Tutorial;

public class StepBuildDeco : TutorialStep
{
	private bool hasBuiltDeco;

	public override void onStart()
	{
		base.onStart();
		InternalEventManager.Instance.OnObjectBuilt += onBuildableObjectBuilt;
	}

	private void onBuildableObjectBuilt(BuildableObject buildableObject)
	{
		if (buildableObject is Deco)
		{
			hasBuiltDeco = true;
			// Other buildable types are ignored, and the handler stays subscribed until a Deco
			// arrives.
			InternalEventManager.Instance.OnObjectBuilt -= onBuildableObjectBuilt;
		}
	}

	public override bool isFinished()
	{
		return base.isFinished() && hasBuiltDeco;
	}
}
