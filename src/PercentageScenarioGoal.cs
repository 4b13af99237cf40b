using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

/// <summary>
/// A goal about a rating from 0 to 1; the target value is edited with the percentage editor row.
/// </summary>
public abstract class PercentageScenarioGoal : ScenarioGoal, IEditablePercentage
{
	[Serialized]
	public float value { get; set; }

	protected PercentageScenarioGoal(string name, float valueDefault) : base(name)
	{
		value = valueDefault;
	}

	public override void addEditorInstances(List<UIEntry<IEditable>> editorsList)
	{
		UIEntry<IEditable> editor = Object.Instantiate<GoalPercentageEditorPanel>(ScriptableSingleton<UIAssetManager>.Instance.percentageEditorPanelGO);
		editor.setObject(this);
		editorsList.Add(editor);
	}
}
