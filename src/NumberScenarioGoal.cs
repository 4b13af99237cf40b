using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

/// <summary>
/// A goal about a count (tickets, shops, tiles...); the target value is edited with the number
/// editor row.
/// </summary>
public abstract class NumberScenarioGoal : ScenarioGoal, IEditableNumber
{
	[Serialized]
	public int value { get; set; }

	public int minValue { get; private set; }
	public int maxValue { get; private set; }
	public int changeAmount { get; private set; }

	protected NumberScenarioGoal(string name, int valueDefault, int valueMin, int valueMax, int valueStep) : base(name)
	{
		value = valueDefault;
		minValue = valueMin;
		maxValue = valueMax;
		changeAmount = valueStep;
	}

	public override void addEditorInstances(List<UIEntry<IEditable>> editorsList)
	{
		UIEntry<IEditable> editor = Object.Instantiate<GoalNumberEditorPanel>(ScriptableSingleton<UIAssetManager>.Instance.numberEditorPanelGO);
		editor.setObject(this);
		editorsList.Add(editor);
	}
}
