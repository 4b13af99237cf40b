/*
 * Per-product settings and statistics for a shop: price, price sync, selection, colours, sales
 * count, profit and a running satisfaction rate. It also holds settings for each ingredient
 * resource, keyed by resource reference name. Each setter raises its event only on an actual
 * change. A sale adds the price minus weighted ingredient costs to profit. Serialization adds the
 * resource settings under "resourceSettings", and deserialize loads them into the entries that
 * already exist.
 */
using System.Collections.Generic;
using UnityEngine;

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

	/// <summary>
	/// The dictionary indexer in getResourceSetting throws for a name not present, so every product
	/// ingredient needs an entry here.
	/// </summary>
	public Dictionary<string, ResourceSettings> resourceNameSettingsAssoc = new Dictionary<string, ResourceSettings>();

	public MainThreadEvent OnSalesNumbersChanged = new MainThreadEvent();

	public MainThreadEvent<float> OnSatisfactionChanged = new MainThreadEvent<float>();

	public event OnPriceChangedHandler OnPriceChanged;

	public event OnPriceSyncChangedHandler OnPriceSyncChanged;

	public event OnSelectedChangedHandler OnSelectedChanged;

	public event OnColorsChangedHandler OnColorsChanged;

	public ProductSettings()
	{
		// Satisfaction starts at a neutral 0.5 before any rating arrives.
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
		salesNumbers++;
		float ingredientCosts = 0f;
		// Example: at price 3 with one ingredient costing 2 at percentage 0.5, profit grows by 3 -
		// 1 = 2.
		foreach (Ingredient ingredient in product.ingredients)
		{
			ResourceSettings resourceSetting = getResourceSetting(ingredient.resource);
			ingredientCosts += ingredient.resource.getCosts() * resourceSetting.percentage;
		}
		profits += price - ingredientCosts;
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
		// The event is skipped only when both the old and new values are null; any other call
		// assigns and raises it, even for equal contents.
		if (colors != null || this.colors != null)
		{
			this.colors = colors;
			this.OnColorsChanged?.Invoke();
		}
	}

	public void receiveRating(float satisfaction)
	{
		// This is an exponential average with weight 0.05 on the new rating, clamped to 0–1.
		// Example: a rate of 0.5 and a rating of 1 give 0.525.
		satisfactionRate = satisfactionRate * 0.95f + Mathf.Clamp(satisfaction, 0f, 1f) * 0.05f;
		OnSatisfactionChanged.raise(satisfactionRate);
	}

	public override void serialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.serialize(context, values);
		Dictionary<string, Dictionary<string, object>> serializedResourceSettings = new Dictionary<string, Dictionary<string, object>>();
		foreach (KeyValuePair<string, ResourceSettings> resourceEntry in resourceNameSettingsAssoc)
		{
			serializedResourceSettings[resourceEntry.Key] = Serializer.serialize(context, resourceEntry.Value);
		}
		values.Add("resourceSettings", serializedResourceSettings);
	}

	public override void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.deserialize(context, values);
		// The "resourceSettings" entry must exist or the indexer throws. Names this product lacks,
		// or with no resource asset, are logged and skipped.
		foreach (KeyValuePair<string, object> storedEntry in (Dictionary<string, object>)values["resourceSettings"])
		{
			if (!resourceNameSettingsAssoc.ContainsKey(storedEntry.Key))
			{
				Debug.LogWarning("This product has stored settings for a resource named \"" + storedEntry.Key + "\" that it doesn't contain.");
			}
			else if (ScriptableSingleton<AssetManager>.Instance.getReferenceableScriptableObject<Resource>(storedEntry.Key) != null)
			{
				ResourceSettings resourceSettings = resourceNameSettingsAssoc[storedEntry.Key];
				// Stored values are loaded into the existing settings object rather than replacing
				// it.
				Serializer.deserialize(context, resourceSettings, (Dictionary<string, object>)storedEntry.Value);
			}
			else
			{
				Debug.LogWarning("There's no resource named " + storedEntry.Key);
			}
		}
	}
}
