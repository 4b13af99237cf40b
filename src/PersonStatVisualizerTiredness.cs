/*
 * Colours guests by 1 − Tiredness and marks places that affect it: shops whose products change
 * TIREDNESS, then usable seating on owned paths. updatePeopleStats runs the full base pass over
 * guests and shops first, then scans every serialized object for paths. It forwards each inner
 * coroutine's yields, so the whole scan stays spread over frames.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PersonStatVisualizerTiredness : PersonStatVisualizerWithSource
{
	protected override void initialize()
	{
		base.initialize();
		legend.addEntry(positiveColor, I18N.GetString("Positive Effect"));
	}

	protected override ConsumableEffect.AffectedStat[] getAffectedStats()
	{
		return new ConsumableEffect.AffectedStat[1] { ConsumableEffect.AffectedStat.TIREDNESS };
	}

	protected override Color getStatColorFor(Person person)
	{
		return ScriptableSingleton<AssetManager>.Instance.negativeToMediumColorPalette.gradient.Evaluate(1f - person.Tiredness);
	}

	protected override IEnumerator updatePeopleStats()
	{
		IEnumerator baseStats = base.updatePeopleStats();
		while (baseStats.MoveNext())
		{
			yield return baseStats.Current;
		}
		List<SerializedMonoBehaviour> smbs = GameController.Instance.getSerializedObjects();
		for (int i = 0; i < smbs.Count; i++)
		{
			Path path = smbs[i] as Path;
			// Paths on terrain that isn't OWNED are skipped entirely; any marking their seats
			// already carry is left in place.
			if (!((Object)(object)path == (Object)null) && GameController.Instance.park.getTerrain(path.tilePosition).Ownership == OwnershipState.OWNED)
			{
				IEnumerator updateVisiualization = updateVisualizationFor(path);
				while (updateVisiualization.MoveNext())
				{
					yield return updateVisiualization.Current;
				}
			}
		}
	}

	private IEnumerator updateVisualizationFor(Path path)
	{
		PathAttachment[] pathAttachments = path.getPathAttachments();
		// Attachments are walked backwards; null slots and anything that isn't Seating are
		// ignored.
		for (int i = pathAttachments.Length - 1; i >= 0; i--)
		{
			PathAttachment pathAttachment = pathAttachments[i];
			if ((Object)(object)pathAttachment != (Object)null && pathAttachment is Seating)
			{
				if (pathAttachment.canBeUsed())
				{
					// Usable seating is marked at rating −1, the positive side. It yields a frame
					// only when the seat was already marked, and seating that can't be used loses
					// its marking.
					if (markSource(pathAttachment, -1f))
					{
						yield return null;
					}
				}
				else
				{
					resetVisualization(pathAttachment);
				}
			}
		}
	}
}
