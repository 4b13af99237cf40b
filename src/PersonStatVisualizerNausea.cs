/*
 * Colours guests by 1 − Nausea and marks first-aid rooms as sources. Every other admission shop
 * has its marking removed. Product shops are never checked, because the affected-stat list stays
 * empty.
 */
using UnityEngine;

public class PersonStatVisualizerNausea : PersonStatVisualizerWithSource
{
	protected override Color getStatColorFor(Person person)
	{
		return ScriptableSingleton<AssetManager>.Instance.negativeToMediumColorPalette.gradient.Evaluate(1f - person.Nausea);
	}

	protected override bool updateVisualizationFor(AdmissionShop admissionShop)
	{
		Block block = admissionShop as Block;
		if (!(admissionShop is FirstAidRoom))
		{
			resetVisualization(block);
			return false;
		}
		// A rating of −1 puts first-aid rooms on the positive-colour side.
		return markSource(admissionShop, -1f);
	}
}
