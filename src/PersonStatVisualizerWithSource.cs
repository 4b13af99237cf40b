/*
 * Extends the guest overlay with striped colouring of buildings that change the shown stat. After
 * the base guest pass, each shop is checked. Product shops are judged by the summed stat effect of
 * their goods for the subclass's stats, and admission shops through a subclass hook. markSource
 * attaches a tagged material manager with a colour and stripes and records the object in
 * visualizedObjects. resetVisualization removes the marking only from recorded objects, and
 * onDestroy strips all recorded objects.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public abstract class PersonStatVisualizerWithSource : PersonStatVisualizer
{
	/// <summary>
	/// A summed effect whose absolute value is at most 0.1 counts as no effect.
	/// </summary>
	private readonly float minStatEffect = 0.1f;

	protected readonly Color negativeColor = new Color(0.8f, 0.2f, 0.2f);

	private readonly Color neutralColor = new Color(0.8f, 0.8f, 0.8f);

	protected readonly Color positiveColor = new Color(0.2f, 0.6f, 0.2f);

	/// <summary>
	/// A single property block is reused for every source; its colour is overwritten right before
	/// each attach.
	/// </summary>
	private MaterialPropertyBlock materialPropertyBlock;

	private int colorID;

	private int stripesID;

	private HashSet<SerializedMonoBehaviour> visualizedObjects = new HashSet<SerializedMonoBehaviour>();

	private void Awake()
	{
		colorID = Shader.PropertyToID("_Color");
		stripesID = Shader.PropertyToID("_Stripes");
		materialPropertyBlock = new MaterialPropertyBlock();
		// Awake sets up the IDs and the property block that markSource depends on.
		visualizedObjects.Clear();
	}

	protected override void onDestroy()
	{
		base.onDestroy();
		foreach (SerializedMonoBehaviour visualizedObject in visualizedObjects)
		{
			Utility.destroyMaterialManager(((Component)(object)visualizedObject).transform, visualizerTag, true);
		}
		visualizedObjects.Clear();
	}

	protected virtual ConsumableEffect.AffectedStat[] getAffectedStats()
	{
		return new ConsumableEffect.AffectedStat[0];
	}

	protected override IEnumerator updatePeopleStats()
	{
		IEnumerator getPeopleStats = base.updatePeopleStats();
		while (getPeopleStats.MoveNext())
		{
			yield return getPeopleStats.Current;
		}
		ReadOnlyCollection<Shop> shops = GameController.Instance.park.getShops();
		ConsumableEffect.AffectedStat[] affectedStats = getAffectedStats();
		for (int i = shops.Count - 1; i >= 0; i--)
		{
			// A yield happens only for a source that was already marked. A product shop that fails
			// the first test still reaches the AdmissionShop test.
			if (shops[i] is ProductShop && affectedStats.Length != 0 && updateVisualizationFor(shops[i] as ProductShop, affectedStats))
			{
				yield return null;
			}
			else if (shops[i] is AdmissionShop && updateVisualizationFor(shops[i] as AdmissionShop))
			{
				yield return null;
			}
		}
	}

	protected bool updateVisualizationFor(ProductShop productShop, ConsumableEffect.AffectedStat[] affectedStats)
	{
		float totalStatEffect = 0f;
		foreach (ConsumableEffect.AffectedStat forStat in affectedStats)
		{
			totalStatEffect += productShop.getSellsTotalStatEffect(forStat);
		}
		Block block = productShop as Block;
		// For example, products with effects 0.06 and 0.03 sum to 0.09, which is within 0.1, so
		// the shop is unmarked.
		if (Mathf.Abs(totalStatEffect) <= minStatEffect)
		{
			resetVisualization(block);
			return false;
		}
		if (!markSource(productShop, totalStatEffect))
		{
			return false;
		}
		return true;
	}

	protected virtual bool updateVisualizationFor(AdmissionShop admissionShop)
	{
		return false;
	}

	protected void resetVisualization(SerializedMonoBehaviour smb)
	{
		if (visualizedObjects.Contains(smb))
		{
			visualizedObjects.Remove(smb);
			Utility.destroyMaterialManager(((Component)(object)smb).transform, visualizerTag, true);
		}
	}

	protected bool markSource(SerializedMonoBehaviour smb, float rating)
	{
		visualizedObjects.Add(smb);
		// This is read before attaching, so true means the object was already marked; callers use
		// it to decide whether to yield.
		bool result = Utility.isMaterialManagerApplied(((Component)(object)smb).transform, visualizerTag);
		materialPropertyBlock.SetColor(colorID, getSourceColor(rating));
		materialPropertyBlock.SetFloat(stripesID, 1f);
		// Connected blocks colour their tile and platform recursively instead of their own
		// transform; a missing tile or platform is skipped.
		if (smb is ConnectedBlock)
		{
			ConnectedBlock connectedBlock = smb as ConnectedBlock;
			if ((Object)connectedBlock.tile != (Object)null)
			{
				Utility.attachMaterialManagerRecursive(connectedBlock.tile.transform, visualizerTag, material, new MaterialPropertyBlock[1] { materialPropertyBlock }, false);
			}
			if ((Object)connectedBlock.platform != (Object)null)
			{
				Utility.attachMaterialManagerRecursive(connectedBlock.platform.transform, visualizerTag, material, new MaterialPropertyBlock[1] { materialPropertyBlock }, false);
			}
		}
		else
		{
			Utility.attachMaterialManager(((Component)(object)smb).transform, visualizerTag, material, new MaterialPropertyBlock[1] { materialPropertyBlock }, true);
		}
		return result;
	}

	private Color getSourceColor(float effect)
	{
		// The magnitude is eased by Sinerp and the sign restored. Positive effects move from
		// neutral toward negativeColor, and zero or negative effects move toward positiveColor.
		// For example, an effect of 0 gives exactly neutralColor.
		effect = Mathfx.Sinerp(0f, 1f, Mathf.Abs(effect)) * Mathf.Sign(effect);
		if (!(effect > 0f))
		{
			return Color.Lerp(neutralColor, positiveColor, 0f - effect);
		}
		return Color.Lerp(neutralColor, negativeColor, effect);
	}
}
