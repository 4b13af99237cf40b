/*
 * An ingredient asset with display name, texture, base cost and stat effects. Interest is the
 * strongest single need it answers. Costs scale with active supply shortage and surplus events.
 * The name is localized, with a colored form cached. extractString yields the raw display name.
 */
using System.Collections.Generic;
using UnityEngine;

public class Resource : ReferenceableScriptableObject, IExtractString
{
	[SerializeField]
	private string displayName;

	[System.NonSerialized]
	private string __colorizedName;

	public Texture resourceTexture;

	[SerializeField]
	private float costs;

	public ConsumableEffect[] effects;

	public ResourceSettings getResourceSettings()
	{
		// Each call returns a new settings object linked to this resource.
		ResourceSettings resourceSettings = new ResourceSettings();
		resourceSettings.resource = this;
		return resourceSettings;
	}

	public float calculateInterestFor(Person person)
	{
		float interest = 0f;
		// Interest takes the largest effect rather than the sum: each need-reducing effect is the
		// sigmoid of the need times its magnitude, and other effects are ignored.
		foreach (ConsumableEffect consumableEffect in effects)
		{
			if (consumableEffect.affectedStat == ConsumableEffect.AffectedStat.HUNGER && consumableEffect.amount < 0f)
			{
				interest = Mathf.Max(interest, Utility.normalizedSigmoid(0f, 1f, person.Hunger) * Mathf.Abs(consumableEffect.amount));
			}
			else if (consumableEffect.affectedStat == ConsumableEffect.AffectedStat.THIRST && consumableEffect.amount < 0f)
			{
				interest = Mathf.Max(interest, Utility.normalizedSigmoid(0f, 1f, person.Thirst) * Mathf.Abs(consumableEffect.amount));
			}
			else if (consumableEffect.affectedStat == ConsumableEffect.AffectedStat.TIREDNESS && consumableEffect.amount < 0f)
			{
				interest = Mathf.Max(interest, Utility.normalizedSigmoid(0f, 1f, person.Tiredness) * Mathf.Abs(consumableEffect.amount));
			}
			else if (consumableEffect.affectedStat == ConsumableEffect.AffectedStat.HAPPINESS && consumableEffect.amount > 0f)
			{
				interest = Mathf.Max(interest, Utility.normalizedSigmoid(0f, 1f, 1f - person.Happiness) * Mathf.Abs(consumableEffect.amount));
			}
		}
		return interest;
	}

	public float getCosts()
	{
		float adjustedCosts = costs;
		// Without a running game and park, the base cost is returned.
		if (GameController.Instance != null && GameController.Instance.park != null)
		{
			// A shortage and a surplus can apply together, and their factors multiply.
			if (GameController.Instance.park.randomEventManager.supplyShortageEvent.isResource(this))
			{
				adjustedCosts *= GameController.Instance.park.randomEventManager.supplyShortageEvent.increase;
			}
			if (GameController.Instance.park.randomEventManager.supplySurplusEvent.isResource(this))
			{
				adjustedCosts *= GameController.Instance.park.randomEventManager.supplySurplusEvent.decrease;
			}
		}
		return adjustedCosts;
	}

	public void setDisplayName(string displayName)
	{
		this.displayName = displayName;
	}

	public void setCosts(float costs)
	{
		this.costs = costs;
	}

	public string getName()
	{
		return I18N.GetString(displayName);
	}

	public string getColorizedName()
	{
		if (__colorizedName == null)
		{
			// The localized name from the first call is kept in the cache.
			__colorizedName = "<color=#eb33ff>" + getName() + "</color>";
		}
		return __colorizedName;
	}

	public IEnumerable<object> extractString()
	{
		yield return displayName;
	}
}
