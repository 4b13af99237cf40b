/*
 * Colours guests by 1 − ToiletUrgency and marks toilets as sources at rating −1. Any other
 * admission shop has its marking removed.
 */
using UnityEngine;

public class PersonStatVisualizerToilet : PersonStatVisualizerWithSource
{
	protected override Color getStatColorFor(Person person)
	{
		return ScriptableSingleton<AssetManager>.Instance.negativeToMediumColorPalette.gradient.Evaluate(1f - person.ToiletUrgency);
	}

	protected override bool updateVisualizationFor(AdmissionShop admissionShop)
	{
		Block block = admissionShop as Block;
		if (!(admissionShop is Toilet))
		{
			resetVisualization(block);
			return false;
		}
		return markSource(admissionShop, -1f);
	}
}
