/*
 * Editable values add their own editor entries to a shared list. The sub-interfaces expose dates,
 * money, whole numbers, option indices and percentages, and the money and number ones also give
 * bounds and a step amount.
 */
using System.Collections.Generic;
using Parkitect.UI;

public interface IEditable
{
	void addEditorInstances(List<UIEntry<IEditable>> editorsList);
}
public interface IEditableDate : IEditable
{
	int value { get; set; }
}
public interface IEditableMoney : IEditable
{
	float value { get; set; }
	float minValue { get; }
	float maxValue { get; }
	float changeAmount { get; }
}
public interface IEditableNumber : IEditable
{
	int value { get; set; }
	int minValue { get; }
	int maxValue { get; }
	int changeAmount { get; }
}
public interface IEditableOptions : IEditable
{
	int optionIndex { get; set; }
	IEnumerable<string> getOptions();
}
public interface IEditablePercentage : IEditable
{
	float value { get; set; }
}
