using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per-product shop settings; change events fire only when a value actually changes.
/// </summary>
public class ProductSettings : SerializedRawObject
{
	public delegate void OnPriceChangedHandler();

	public delegate void OnPriceSyncChangedHandler();

	public delegate void OnSelectedChangedHandler();

	public delegate void OnColorsChangedHandler();

	[Serialized]
	public float price { get; private set; }

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Scenario)]
	public float satisfactionRate { get; private set; }

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Scenario)]
	public int salesNumbers { get; private set; }

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Scenario)]
	public double profits { get; private set; }

	[Serialized]
	public Color[] colors { get; private set; }

	[Serialized]
	public bool selected { get; private set; }

	[Serialized]
	public bool synchronizedPrice { get; private set; } = true;


	public Product product;

	public Dictionary<string, ResourceSettings> resourceNameSettingsAssoc = new Dictionary<string, ResourceSettings>();

	public MainThreadEvent OnSalesNumbersChanged = new MainThreadEvent();

	public MainThreadEvent<float> OnSatisfactionChanged = new MainThreadEvent<float>();

	public event OnPriceChangedHandler OnPriceChanged;

	public event OnPriceSyncChangedHandler OnPriceSyncChanged;

	public event OnSelectedChangedHandler OnSelectedChanged;

	public event OnColorsChangedHandler OnColorsChanged;

	public ProductSettings()
	{
		satisfactionRate = 0.5f;
	}

	public ResourceSettings getResourceSetting(Resource resource)
	{
		return getResourceSetting(resource.getReferenceName());
	}

	public ResourceSettings getResourceSetting(string resourceReferenceName)
	{
		return resourceNameSettingsAssoc[resourceReferenceName];
	}

	public void increaseSalesCount()
	{
		int num = salesNumbers;
		salesNumbers = num + 1;
		float num2 = 0f;
		Ingredient[] array = product.ingredients;
		foreach (Ingredient ingredient in array)
		{
			ResourceSettings resourceSetting = getResourceSetting(ingredient.resource);
			// Ingredient cost is resource cost times the configured percentage, subtracted from
			// price as profit.
			num2 += ingredient.resource.getCosts() * resourceSetting.percentage;
		}
		profits += price - num2;
		OnSalesNumbersChanged.raise();
	}

	public void setPrice(float price)
	{
		if (this.price != price)
		{
			this.price = price;
			this.OnPriceChanged?.Invoke();
		}
	}

	public void setPriceSync(bool sync)
	{
		if (synchronizedPrice != sync)
		{
			synchronizedPrice = sync;
			this.OnPriceSyncChanged?.Invoke();
		}
	}

	public void setSelected(bool selected)
	{
		if (this.selected != selected)
		{
			this.selected = selected;
			this.OnSelectedChanged?.Invoke();
		}
	}

	public void setColors(Color[] colors)
	{
		// Passing null when already null is ignored so listeners are not fired needlessly.
		if (colors != null || this.colors != null)
		{
			this.colors = colors;
			this.OnColorsChanged?.Invoke();
		}
	}

	public void receiveRating(float satisfaction)
	{
		// Moving average: each rating counts 5 percent; e.g. 0.5 then a rating of 1 gives 0.525.
		satisfactionRate = satisfactionRate * 0.95f + Mathf.Clamp(satisfaction, 0f, 1f) * 0.05f;
		OnSatisfactionChanged.raise(satisfactionRate);
	}

	public override void serialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.serialize(context, values);
		Dictionary<string, Dictionary<string, object>> dictionary = new Dictionary<string, Dictionary<string, object>>();
		foreach (KeyValuePair<string, ResourceSettings> item in resourceNameSettingsAssoc)
		{
			dictionary[item.Key] = Serializer.serialize(context, item.Value);
		}
		values.Add("resourceSettings", dictionary);
	}

	public override void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.deserialize(context, values);
		foreach (KeyValuePair<string, object> item2 in (Dictionary<string, object>)values["resourceSettings"])
		{
			// Stored settings for resources this product lacks, or that no longer exist, are
			// skipped with a warning.
			if (!resourceNameSettingsAssoc.ContainsKey(item2.Key))
			{
				Debug.LogWarning("This product has stored settings for a resource named \"" + item2.Key + "\" that it doesn't contain.");
			}
			else if (ScriptableSingleton<AssetManager>.Instance.getReferenceableScriptableObject<Resource>(item2.Key) != null)
			{
				ResourceSettings item = resourceNameSettingsAssoc[item2.Key];
				Serializer.deserialize(context, item, (Dictionary<string, object>)item2.Value);
			}
			else
			{
				Debug.LogWarning("There's no resource named " + item2.Key);
			}
		}
	}
}
