/*
 * Base for supply events that target one resource used by the park's product shops. trigger picks
 * the resource with the lowest total stock that neither supply event already holds and sets start
 * and end times; end clears them. Custom serialization stores the resource by reference name. A
 * non-null resource marks the event active, and canTrigger refuses while either supply event runs.
 */
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

public abstract class SupplyEvent : SerializedRawObject, IRandomEvent
{
	/// <summary>
	/// A scratch dictionary that each getAvailableResources call clears and refills; trigger reads
	/// it right after that call.
	/// </summary>
	private Dictionary<Resource, float> __resources = new Dictionary<Resource, float>();

	public Resource resource;

	[Serialized]
	private int startTime = int.MaxValue;

	[Serialized]
	private int endTime = int.MaxValue;

	protected NotificationBarEntry entry;

	public bool isActive => resource != null;

	private Dictionary<Resource, float> getAvailableResources()
	{
		__resources.Clear();
		foreach (Shop shop in GameController.Instance.park.shops)
		{
			ProductShop productShop = shop as ProductShop;
			if (productShop != null)
			{
				for (int i = 0; i < productShop.selectedProducts.Length; i++)
				{
					Product product = productShop.selectedProducts[i];
					for (int j = 0; j < product.ingredients.Length; j++)
					{
						Resource resource = product.ingredients[j].resource;
						if (!__resources.ContainsKey(resource))
						{
							__resources.Add(resource, 0f);
						}
						// Stock is added once per product ingredient, so a shop with two products
						// that use the same resource and 10 in stock adds 20.
						__resources[resource] += productShop.stock.getAmount(resource);
					}
				}
			}
		}
		return __resources;
	}

	public virtual bool canTrigger()
	{
		if (getAvailableResources().Count > 0 && resource == null)
		{
			return !GameController.Instance.park.randomEventManager.isSupplyEventActive();
		}
		return false;
	}

	public virtual void trigger()
	{
		if (getAvailableResources().Count <= 0)
		{
			return;
		}
		Resource resource = null;
		float lowestStock = float.MaxValue;
		foreach (KeyValuePair<Resource, float> __resource in __resources)
		{
			// If every resource is excluded, resource stays null, so isActive stays false even
			// though the times are set.
			if (__resource.Value < lowestStock && !GameController.Instance.park.randomEventManager.supplyShortageEvent.isResource(__resource.Key) && !GameController.Instance.park.randomEventManager.supplySurplusEvent.isResource(__resource.Key))
			{
				resource = __resource.Key;
				lowestStock = __resource.Value;
			}
		}
		this.resource = resource;
		startTime = ParkInfo.ParkTime;
		// The float roll is truncated: 2.5 gives 750 units.
		endTime = (int)(ParkInfo.ParkTime + 300f * RandomGenerator.Instance().Range(1f, 6f));
	}

	public virtual bool mayStop()
	{
		return ParkInfo.ParkTime > endTime;
	}

	protected float getCompletionPercent()
	{
		return Mathf.InverseLerp(startTime, endTime, ParkInfo.ParkTime);
	}

	public virtual void end()
	{
		endTime = int.MaxValue;
		resource = null;
		if (entry != null)
		{
			entry.cancel();
		}
	}

	public virtual bool isResource(Resource resource)
	{
		if (this.resource != null)
		{
			return this.resource == resource;
		}
		return false;
	}

	public override void serialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.serialize(context, values);
		if (resource != null)
		{
			// resource has no Serialized attribute, so it is saved by reference name here and
			// looked up again on load.
			values.Add("resource", resource.getReferenceName());
		}
	}

	public override void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.deserialize(context, values);
		if (values.ContainsKey("resource"))
		{
			string referenceName = (string)values["resource"];
			resource = ScriptableSingleton<AssetManager>.Instance.getReferenceableScriptableObject<Resource>(referenceName);
			// A name with no matching asset ends the event, so it does not run with a null
			// resource.
			if (resource == null)
			{
				Debug.LogWarning("A resource named \"" + referenceName + "\" doesn't exist. Ending this event");
				end();
			}
		}
	}

	public abstract void init();

	public abstract void stop();

	public abstract float triggerChance();

	public abstract void notifyStart();

	public abstract void tick();

	public abstract string getDebugName();
}
