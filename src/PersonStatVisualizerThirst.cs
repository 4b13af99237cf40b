/*
 * Colours guests by 1 − Thirst and marks shops whose products change THIRST. The legend lists both
 * a negative-effect and a positive-effect entry.
 */
using UnityEngine;

public class PersonStatVisualizerThirst : PersonStatVisualizerWithSource
{
	protected override void initialize()
	{
		base.initialize();
		legend.addEntry(negativeColor, I18N.GetString("Negative Effect"));
		legend.addEntry(positiveColor, I18N.GetString("Positive Effect"));
	}

	protected override ConsumableEffect.AffectedStat[] getAffectedStats()
	{
		return new ConsumableEffect.AffectedStat[1] { ConsumableEffect.AffectedStat.THIRST };
	}

	protected override Color getStatColorFor(Person person)
	{
		return ScriptableSingleton<AssetManager>.Instance.negativeToMediumColorPalette.gradient.Evaluate(1f - person.Thirst);
	}
}
