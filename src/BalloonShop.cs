/*
 * Keeps a bunch of balloons floating at the shop through a BalloonSpawn and hands one of them over
 * as the product on each sale. Without resources enabled, or for a shop that is not serialized,
 * ten balloons are attached and sold ones are replaced. With resources, attached balloons are
 * added to match the balloon resource stock, and each detached balloon removes one unit. In
 * multiplayer, serialize records which selected product sits in each slot, deserialize keeps that
 * map, and Initialize rebuilds those balloons. Colour changes in product settings are applied to
 * matching attached balloons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BalloonShop : ProductShop
{
	public Transform balloonAttachmentPoint;

	private BalloonSpawn balloonSpawn;

	/// <summary>
	/// Maps a slot index to a selected product index; deserialize fills it and Initialize uses it
	/// once, then clears it.
	/// </summary>
	private Dictionary<int, int> balloonsToSpawn;

	protected override void Awake()
	{
		base.Awake();
		balloonSpawn = GetComponent<BalloonSpawn>();
	}

	public override void Initialize()
	{
		base.Initialize();
		// Restored multiplayer balloons are placed at their recorded slots before any topping up,
		// so they claim those slots first.
		if (isDeserialized && deserializedFromContext.isContext(SerializationContext.Context.Multiplayer) && balloonsToSpawn != null)
		{
			foreach (KeyValuePair<int, int> item in balloonsToSpawn)
			{
				attachNewBalloonToShop(item.Key, item.Value);
			}
			balloonsToSpawn = null;
		}
		if (!GameController.Instance.park.settings.resourcesEnabled || dontSerialize)
		{
			for (int i = 0; i < 10; i++)
			{
				attachNewBalloonToShop();
			}
		}
		if (!dontSerialize)
		{
			updateBalloonCountBasedOnStockContent();
		}
		foreach (KeyValuePair<string, ProductSettings> item2 in ((ProductShopSettings)getSettings()).productNameSettingsAssoc)
		{
			// A separate local per iteration makes each colour handler refer to its own product
			// settings.
			ProductSettings productSettings = item2.Value;
			item2.Value.OnColorsChanged += delegate
			{
				changeColorsOfAttachedBalloons(productSettings.product, productSettings.colors);
			};
		}
	}

	protected override void onKill()
	{
		// Handlers are removed first so the stock and refill logic in onBalloonDetached no longer
		// reacts to these balloons. Detaching runs over a copied list because detachBalloon
		// removes entries from the dictionary behind getBalloons.
		List<Balloon> list = new List<Balloon>();
		foreach (Balloon balloon in balloonSpawn.getBalloons())
		{
			balloon.OnDetached -= onBalloonDetached;
			list.Add(balloon);
		}
		foreach (Balloon item in list)
		{
			balloonSpawn.detachBalloon(item);
		}
		base.onKill();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// For a shop that is not serialized, its balloons are killed rather than left floating
		// free.
		if (dontSerialize)
		{
			foreach (Balloon balloon in balloonSpawn.getBalloons())
			{
				balloon.Kill();
			}
		}
	}

	public override void onSelectedProductsChanged()
	{
		base.onSelectedProductsChanged();
		ProductShopSettings productShopSettings = base.getSettings() as ProductShopSettings;
		// A copy is iterated because a detached balloon can be removed from the spawn's collection
		// during the loop.
		foreach (Balloon balloon in new List<Balloon>(balloonSpawn.getBalloons()))
		{
			if (!productShopSettings.getProductSettings(balloon).selected)
			{
				balloon.detach();
			}
		}
	}

	public override void onReceiveResourceDelivery(ResourceDelivery resourceDelivery)
	{
		base.onReceiveResourceDelivery(resourceDelivery);
		updateBalloonCountBasedOnStockContent();
	}

	private void updateBalloonCountBasedOnStockContent()
	{
		// This only adds balloons and never removes them. Example: with 3 attached and a stock of
		// 5.5, i runs 3, 4 and 5, all below 5.5, so three are added to reach 6; a fractional stock
		// rounds up.
		float amount = stock.getAmount(ScriptableObjectPrefab.BalloonResource);
		for (int i = balloonSpawn.getBalloons().Count; (float)i < amount; i++)
		{
			attachNewBalloonToShop();
		}
	}

	private void attachNewBalloonToShop(int locationIndex = -1, int selectedProductIndex = -1)
	{
		// With no selected products there is nothing to instantiate.
		if (selectedProducts.Length == 0)
		{
			return;
		}
		if (selectedProductIndex == -1)
		{
			// -1 picks a random selected product; restored multiplayer balloons pass their
			// recorded index instead.
			selectedProductIndex = RandomGenerator.Instance().Range(0, selectedProducts.Length);
		}
		Balloon balloon = (Balloon)UnityEngine.Object.Instantiate(selectedProducts[selectedProductIndex], Vector3.zero, Quaternion.identity);
		balloon.boughtFrom = this;
		balloon.stringLength = UnityEngine.Random.Range(0.1f, 0.5f);
		if (!isPreview)
		{
			// String force is randomized only outside preview mode; preview balloons keep the
			// prefab value.
			balloon.stringForce = UnityEngine.Random.Range(0.5f, 2f);
		}
		balloon.attachedTo = balloonAttachmentPoint;
		// Attached balloons are not serialized; instantiateProduct turns serialization on when one
		// is sold.
		balloon.dontSerialize = true;
		balloon.isPreview = isPreview;
		balloon.OnDetached += onBalloonDetached;
		balloon.Initialize();
		ProductSettings productSettings = ((ProductShopSettings)getSettings()).getProductSettings(balloon);
		if (productSettings.colors != null)
		{
			CustomColors component = balloon.GetComponent<CustomColors>();
			// Explicit product colours override the balloon's own initialization, and the array is
			// cloned so the balloon does not share it with the settings.
			component.slot0Initialization = CustomColors.InitializationOption.IGNORE;
			component.setColors((Color[])productSettings.colors.Clone());
		}
		balloonSpawn.spawnBalloon(balloon, locationIndex);
	}

	private void changeColorsOfAttachedBalloons(Product product, Color[] colors)
	{
		foreach (Balloon balloon in balloonSpawn.getBalloons())
		{
			// Balloons match the product by reference name. When colors is null, it is reset to
			// null after each balloon, so every matching balloon takes the null branch and gets
			// its own random colour.
			if (!(balloon.getReferenceName() != product.getReferenceName()))
			{
				if (colors == null)
				{
					colors = new Color[1]
					{
						Utility.RandomSaturatedColor()
					};
					balloon.GetComponent<CustomColors>().setColors(colors);
					colors = null;
				}
				else
				{
					Color[] colors2 = (Color[])colors.Clone();
					balloon.GetComponent<CustomColors>().setColors(colors2);
				}
			}
		}
	}

	private void onBalloonDetached(Balloon balloon)
	{
		balloon.OnDetached -= onBalloonDetached;
		// Without resources, the bunch is refilled up to ten; with resources, one unit of balloon
		// stock is consumed and ingredient orders are rechecked.
		if (!GameController.Instance.park.settings.resourcesEnabled)
		{
			if (balloonSpawn.getBalloons().Count < 10)
			{
				attachNewBalloonToShop();
			}
		}
		else
		{
			stock.modify(ScriptableObjectPrefab.BalloonResource, -1f);
			checkOrderIngredients();
		}
	}

	protected override Product instantiateProduct(ProductSettings productSettings, GameObject productGO)
	{
		// The spawn releases the highest-indexed occupied slot; without resources a replacement is
		// attached straight away.
		Balloon balloon = balloonSpawn.detachNextBalloon();
		if (!GameController.Instance.park.settings.resourcesEnabled)
		{
			attachNewBalloonToShop();
		}
		if (balloon.dontSerialize)
		{
			balloon.dontSerialize = false;
			gameController.addSerializedObject(balloon);
		}
		// The floating string settings are replaced. The shop's detach handler is removed so a
		// later OnDetached from the sold balloon does not cost stock or trigger a refill.
		balloon.stringForce = 30f;
		balloon.resetStringLength();
		balloon.stretch = true;
		balloon.OnDetached -= onBalloonDetached;
		return balloon;
	}

	protected override float calculateInterest(Person person)
	{
		// Interest runs from 0.05 to 0.8 with unhappiness through normalizedSigmoid, divided by
		// one plus the balloons already carried; a person holding two gets a third of it.
		return Mathf.Lerp(0.05f, 0.8f, Utility.normalizedSigmoid(0f, 1f, 1f - person.Happiness)) / (float)(1 + person.getFromInventoryCount<Balloon>());
	}

	public override void serialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.serialize(context, values);
		if (context.isContext(SerializationContext.Context.Multiplayer))
		{
			Dictionary<int, int> dictionary = new Dictionary<int, int>();
			foreach (KeyValuePair<int, Balloon> item in balloonSpawn.balloonsTargetLocationIndexAssoc)
			{
				// For each occupied slot, the last selected product index with a matching
				// reference name is stored, or -1 if none matches.
				if (!(item.Value == null))
				{
					int value = -1;
					for (int i = 0; i < selectedProducts.Length; i++)
					{
						if (selectedProducts[i].getReferenceName() == item.Value.getReferenceName())
						{
							value = i;
						}
					}
					dictionary[item.Key] = value;
				}
			}
			values.Add("balloons", Serializer.serializeSimpleType(context, dictionary));
		}
	}

	public override void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.deserialize(context, values);
		if (!context.isContext(SerializationContext.Context.Multiplayer) || !values.TryGetValue("balloons", out object value))
		{
			return;
		}
		Dictionary<string, object> dictionary = (Dictionary<string, object>)value;
		balloonsToSpawn = new Dictionary<int, int>();
		foreach (KeyValuePair<string, object> item in dictionary)
		{
			// Keys come back as strings and values as longs, so the key is parsed and the value
			// narrowed to int.
			balloonsToSpawn[int.Parse(item.Key)] = (int)(long)item.Value;
		}
	}
}
