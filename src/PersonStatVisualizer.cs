/*
 * Tints every guest by a stat taken from the subclass, refreshing all of them in a coroutine.
 * initialize caches the colour property ID and gives the person LOD manager the override
 * materials, which Kill later clears. The update coroutine loops forever: it walks all people,
 * recolours each guest, yields a frame after each guest that was already tinted, then waits 1.5
 * real seconds. onDestroy removes the material manager tagged with visualizerTag from every
 * person.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class PersonStatVisualizer : StatVisualizer
{
	private int propertyColor;

	protected abstract Color getStatColorFor(Person person);

	protected override void initialize()
	{
		propertyColor = Shader.PropertyToID("_Color");
		GameController.Instance.park.personLODManager.overridePersonMaterial = material;
		GameController.Instance.park.personLODManager.overridePersonMaterialInstanced = materialInstanced;
	}

	public override IEnumerator update()
	{
		while (true)
		{
			IEnumerator statsUpdate = updatePeopleStats();

			while (statsUpdate.MoveNext())
			{
				yield return statsUpdate.Current;
			}

			// A realtime wait keeps the refresh running even when Time.timeScale is zero.
			yield return new WaitForSecondsRealtime(1.5f);
		}
	}

	protected virtual IEnumerator updatePeopleStats()
	{
		IList<Person> people = GameController.Instance.park.getPeople();
		for (int i = 0; i < people.Count; i++)
		{
			Person person = people[i];
			// A guest yields only when it was already tinted, so guests tinted for the first time
			// all finish in the same frame. For example, with three guests of whom two were tinted
			// before, the pass spreads over two frames.
			if (person is Guest && updateVisualizationFor(person))
			{
				yield return null;
			}
		}
	}

	public override void Kill()
	{
		base.Kill();
		GameController.Instance.park.personLODManager.overridePersonMaterial = null;
		GameController.Instance.park.personLODManager.overridePersonMaterialInstanced = null;
	}

	protected override void onDestroy()
	{
		foreach (Person person in GameController.Instance.park.getPeople())
		{
			Utility.destroyMaterialManager(person.transform, visualizerTag, true);
		}
	}

	private bool updateVisualizationFor(Person person)
	{
		MaterialReplacementManager replacementManager = person.GetComponent<MaterialReplacementManager>();
		MaterialReplacementManager.ReplacementEntry replacementEntry = null;
		if (replacementManager != null)
		{
			replacementEntry = replacementManager.getReplacementEntry(visualizerTag);
		}
		else
		{
			replacementManager = person.gameObject.AddComponent<MaterialReplacementManager>();
		}
		// This is recorded before pushing, so the return value means "was already tinted", not "is
		// tinted now".
		bool hadEntry = replacementEntry != null;
		if (replacementEntry == null)
		{
			// The replacement material is pushed only once per visualizerTag; later passes reuse
			// that entry and only rewrite the colour.
			replacementEntry = replacementManager.pushReplacementMaterial(material, null, visualizerTag, true);
		}
		// The colour is recomputed on every pass, so stat changes show up within one refresh
		// cycle.
		person.bodyMaterialProperties.SetColor(propertyColor, getStatColorFor(person));
		person.GetComponent<Renderer>().SetPropertyBlock(person.bodyMaterialProperties);
		return hadEntry;
	}
}
public class PersonStatVisualizerHappiness : PersonStatVisualizer
{
	protected override Color getStatColorFor(Person person)
	{
		// Happiness is used as is on the negative-to-positive gradient.
		return ScriptableSingleton<AssetManager>.Instance.negativeToPositiveColorPalette.gradient.Evaluate(person.Happiness);
	}
}
