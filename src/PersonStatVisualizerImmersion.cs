/*
 * Colours guests by Immersion on the negative-to-medium gradient and marks no source buildings.
 */
using UnityEngine;

public class PersonStatVisualizerImmersion : PersonStatVisualizer
{
	protected override Color getStatColorFor(Person person)
	{
		return ScriptableSingleton<AssetManager>.Instance.negativeToMediumColorPalette.gradient.Evaluate(person.Immersion);
	}
}
