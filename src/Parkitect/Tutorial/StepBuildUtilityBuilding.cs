/*
 * Tutorial step that finishes once a utility building of type T is added to the park. It listens
 * to the add event and unsubscribes after the first matching building.
 */
namespace Parkitect.Tutorial;

public class StepBuildUtilityBuilding<T> : TutorialStep where T : UtilityBuilding
{
	private bool hasBuiltUtilityBuilding;

	public override void onStart()
	{
		base.onStart();
		EventManager.Instance.OnUtilityBuildingAdded += onUtilityBuildingAdded;
	}

	private void onUtilityBuildingAdded(UtilityBuilding utilityBuilding)
	{
		// The type test also accepts subclasses of T. Buildings of other types leave the step
		// waiting.
		if (utilityBuilding is T)
		{
			hasBuiltUtilityBuilding = true;
			EventManager.Instance.OnUtilityBuildingAdded -= onUtilityBuildingAdded;
		}
	}

	public override bool isFinished()
	{
		return base.isFinished() && hasBuiltUtilityBuilding;
	}
}
