/*
 * Tutorial step that spawns two large pine trees at fixed positions and never continues
 * automatically. The trees are kept in a list and are not removed when the step ends.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Parkitect.Tutorial;

public class StepPlaceTrees : TutorialStep
{
	private List<TreeEntity> trees = new List<TreeEntity>();

	public override void onStart()
	{
		base.onStart();
		TreeEntity treeEntity = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<TreeEntity>(Prefabs.PinetreeLarge02v2);
		treeEntity.transform.position = new Vector3(62.85f, 3f, 104.52f);
		treeEntity.Initialize();
		trees.Add(treeEntity);
		treeEntity = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<TreeEntity>(Prefabs.PinetreeLarge02v2);
		treeEntity.transform.position = new Vector3(61.72f, 3f, 104.51f);
		treeEntity.Initialize();
		trees.Add(treeEntity);
	}

	/// <summary>
	/// This ignores setContinueAutomatically entirely.
	/// </summary>
	public override bool canContinueAutomatically()
	{
		return false;
	}
}
