/*
 * A product shop that takes its product range from another shop prefab, named by a serialized
 * reference name and looked up through AssetManager. Changing the mirror drops the product
 * settings, recomputes the initial products and ingredient orders, copies the prefab's cleaning
 * need and notifies onMirroredShopChanged. After loading, a mirror whose prefab exists but is not
 * available is cleared.
 */
using UnityEngine;

public class CustomizableProductShop : ProductShop
{
	public delegate void OnMirroredShopChangedHandler(ProductShop productShopGO);

	public OnMirroredShopChangedHandler onMirroredShopChanged;

	public Transform productSpawnPosition;

	[Serialized]
	public string mirroredShopReferenceName { get; private set; }

	public override void Initialize()
	{
		base.Initialize();
		if (isDeserialized)
		{
			mirrorShopSettings();
			// A prefab that cannot be found leaves the name in place; only a found but unavailable
			// prefab clears the mirror.
			ProductShop prefab = ScriptableSingleton<AssetManager>.Instance.getPrefab<ProductShop>(mirroredShopReferenceName);
			if (prefab != null && !prefab.isAvailable())
			{
				setMirroredShop(null);
			}
		}
	}

	public override Product[] getPossibleProducts()
	{
		ProductShop prefab = ScriptableSingleton<AssetManager>.Instance.getPrefab<ProductShop>(mirroredShopReferenceName);
		if (prefab != null)
		{
			return prefab.products;
		}
		// With no mirror, or an unknown name, the shop offers no products.
		return new Product[0];
	}

	public bool setMirroredShop(ProductShop productShopGO)
	{
		// Passing null clears an existing mirror. The method returns true only when something
		// changed, and choosing the current shop again returns false with no side effects.
		if (productShopGO == null)
		{
			if (mirroredShopReferenceName != null)
			{
				mirroredShopReferenceName = null;
				// The settings are discarded so they are rebuilt for the new product range rather
				// than reusing the previous shop's.
				__productShopSettings = null;
				updateInitialProducts();
				checkOrderIngredients();
				mirrorShopSettings();
				onMirroredShopChanged?.Invoke(productShopGO);
				return true;
			}
			return false;
		}
		string referenceName = productShopGO.getReferenceName();
		if (referenceName.Equals(mirroredShopReferenceName))
		{
			return false;
		}
		mirroredShopReferenceName = referenceName;
		__productShopSettings = null;
		updateInitialProducts();
		checkOrderIngredients();
		mirrorShopSettings();
		onMirroredShopChanged?.Invoke(productShopGO);
		return true;
	}

	public string getMirroredShopReferenceName()
	{
		return mirroredShopReferenceName;
	}

	private void mirrorShopSettings()
	{
		ProductShop prefab = ScriptableSingleton<AssetManager>.Instance.getPrefab<ProductShop>(mirroredShopReferenceName);
		if (prefab != null)
		{
			needsCleaning = prefab.needsCleaning;
			// When the mirrored shop needs no cleaning, any existing dirt is cleared as well.
			if (!needsCleaning)
			{
				dirtiness = 0f;
			}
		}
	}

	protected override Product instantiateProduct(ProductSettings productSettings, GameObject productGO)
	{
		Product obj = base.instantiateProduct(productSettings, productGO);
		// Balloon products are moved to productSpawnPosition.
		if (obj is Balloon)
		{
			obj.transform.position = productSpawnPosition.position;
		}
		return obj;
	}

	protected override bool alwaysSpawnPlatform()
	{
		return true;
	}
}
