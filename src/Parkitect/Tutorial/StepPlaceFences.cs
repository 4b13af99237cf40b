/*
 * Tutorial step that spawns two high wooden fences at fixed positions and never continues
 * automatically. The spawned fences are kept in a list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Parkitect.Tutorial;

public class StepPlaceFences : TutorialStep
{
	private List<Fence> fences = new List<Fence>();

	public override void onStart()
	{
		base.onStart();
		Fence fence = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Fence>(Prefabs.FenceWoodHigh);
		fence.transform.position = new Vector3(63.5f, 3f, 101f);
		fence.Initialize();
		fences.Add(fence);
		fence = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Fence>(Prefabs.FenceWoodHigh);
		fence.transform.position = new Vector3(61.5f, 3f, 101f);
		fence.Initialize();
		fences.Add(fence);
	}

	/// <summary>
	/// This override ignores setContinueAutomatically, so the step always needs an explicit
	/// advance.
	/// </summary>
	public override bool canContinueAutomatically()
	{
		return false;
	}
}
