/*
 * Tutorial step that spawns a fixed, colored scenic cube the player cannot destroy. It then waits
 * until any object is built at height 3.75 or above. onFinish removes the cube. The built-object
 * handler is removed only after a match.
 */
using UnityEngine;

namespace Parkitect.Tutorial;

public class StepBuildRaised : TutorialStep
{
	private bool hasBuiltDeco;

	private Deco cube;

	public override void onStart()
	{
		base.onStart();
		// The subscription comes before the cube is created. Even if the cube's setup raises
		// OnObjectBuilt, its height of 3 is below the 3.75 threshold and cannot finish the step.
		InternalEventManager.Instance.OnObjectBuilt += onBuildableObjectBuilt;
		cube = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Deco>(Prefabs.ScenicCube);
		cube.transform.position = new Vector3(66.5f, 3f, 84.5f);
		cube.setCanBeDestroyedByPlayer(canBeDestructedByPlayer: false);
		cube.GetComponent<CustomColors>().setColor(new Color(0f, 0.56f, 0.78f), 0);
		cube.Initialize();
	}

	public override void onFinish()
	{
		base.onFinish();
		// After Kill the field is cleared, so a second onFinish call does nothing.
		if (cube != null)
		{
			cube.Kill();
			cube = null;
		}
	}

	private void onBuildableObjectBuilt(BuildableObject buildableObject)
	{
		// Only height is checked, not the object's type. An object at 3.5 does not count; one at
		// 3.75 does.
		if (buildableObject.transform.position.y >= 3.75f)
		{
			hasBuiltDeco = true;
			InternalEventManager.Instance.OnObjectBuilt -= onBuildableObjectBuilt;
		}
	}

	public override bool isFinished()
	{
		return base.isFinished() && hasBuiltDeco;
	}
}
