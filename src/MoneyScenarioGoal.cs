using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

/// <summary>
/// A goal about an amount of money; the target value is edited with the money editor row.
/// </summary>
public abstract class MoneyScenarioGoal : ScenarioGoal, IEditableMoney
{
	[Serialized]
	public float value { get; set; }

	public float minValue { get; private set; }
	public float maxValue { get; private set; }
	public float changeAmount { get; private set; }

	protected MoneyScenarioGoal(string name, float valueDefault, float valueMin, float valueMax, float valueStep) : base(name)
	{
		value = valueDefault;
		minValue = valueMin;
		maxValue = valueMax;
		changeAmount = valueStep;
	}

	public override void addEditorInstances(List<UIEntry<IEditable>> editorsList)
	{
		UIEntry<IEditable> editor = Object.Instantiate<GoalMoneyEditorPanel>(ScriptableSingleton<UIAssetManager>.Instance.moneyEditorPanelGO);
		editor.setObject(this);
		editorsList.Add(editor);
	}
}
