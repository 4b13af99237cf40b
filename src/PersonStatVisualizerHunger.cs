/*
 * Colours guests by 1 − Hunger on the negative-to-medium gradient and marks shops whose products
 * affect HUNGER. The legend gains only a positive-effect entry.
 */
using UnityEngine;

public class PersonStatVisualizerHunger : PersonStatVisualizerWithSource
{
	protected override void initialize()
	{
		base.initialize();
		legend.addEntry(positiveColor, I18N.GetString("Positive Effect"));
	}

	protected override ConsumableEffect.AffectedStat[] getAffectedStats()
	{
		return new ConsumableEffect.AffectedStat[1] { ConsumableEffect.AffectedStat.HUNGER };
	}

	protected override Color getStatColorFor(Person person)
	{
		return ScriptableSingleton<AssetManager>.Instance.negativeToMediumColorPalette.gradient.Evaluate(1f - person.Hunger);
	}
}
