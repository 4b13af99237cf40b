/*
 * Tutorial step that raises two fixed terrain patches while it is active and lowers them again
 * when it finishes. It never continues automatically.
 */
namespace Parkitect.Tutorial;

public class StepRaiseTerrain : TutorialStep
{
	public override void onStart()
	{
		base.onStart();
		LandPatch terrain = GameController.Instance.park.getTerrain(61, 104);
		// All four height entries of each patch get the same value. HeightDirty is set after the
		// writes to flag the patch's height as changed.
		terrain.h[0] = 4f;
		terrain.h[1] = 4f;
		terrain.h[2] = 4f;
		terrain.h[3] = 4f;
		terrain.HeightDirty = true;
		LandPatch terrain2 = GameController.Instance.park.getTerrain(62, 104);
		terrain2.h[0] = 4f;
		terrain2.h[1] = 4f;
		terrain2.h[2] = 4f;
		terrain2.h[3] = 4f;
		terrain2.HeightDirty = true;
	}

	public override void onFinish()
	{
		base.onFinish();
		LandPatch terrain = GameController.Instance.park.getTerrain(61, 104);
		// onFinish writes a fixed height of 3, not whatever height the patches had before onStart.
		terrain.h[0] = 3f;
		terrain.h[1] = 3f;
		terrain.h[2] = 3f;
		terrain.h[3] = 3f;
		terrain.HeightDirty = true;
		LandPatch terrain2 = GameController.Instance.park.getTerrain(62, 104);
		terrain2.h[0] = 3f;
		terrain2.h[1] = 3f;
		terrain2.h[2] = 3f;
		terrain2.h[3] = 3f;
		terrain2.HeightDirty = true;
	}

	public override bool canContinueAutomatically()
	{
		return false;
	}
}
