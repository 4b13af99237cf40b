/*
 * Holds the prefab lists a character is built from: hairstyles, heads, torsos, legs and wearable
 * accessories. When the asset is enabled, the head items and face items are split out of the
 * accessories. Every count and getter can defer to the container in inheritedBodyParts, but only
 * per category and only when this container's own array for that category is empty, so a variant
 * asset can override just the categories it fills. Getters clamp the index into the array actually
 * used. Hairstyle lookups also swap out styles that are not fashionable on the moon.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class BodyPartsContainer : ScriptableObject
{
	[SerializeField]
	private BodyPartsContainer inheritedBodyParts;

	[SerializeField]
	private GameObject[] hairstyles;

	[SerializeField]
	private GameObject[] heads;

	[SerializeField]
	private GameObject[] torsos;

	[SerializeField]
	private GameObject[] legs;

	[SerializeField]
	private WearableProduct[] accessories;

	/// <summary>
	/// Not serialized; built in OnEnable from accessories.
	/// </summary>
	private WearableProduct[] headItems;

	private WearableProduct[] faceItems;

	public void OnEnable()
	{
		if (this.accessories != null)
		{
			// Filtering keeps the accessory order: accessories [hat A, glasses B, hat C] give
			// headItems [A, C] and faceItems [B].
			this.headItems = this.getItemsForBodyLocation(WearableProduct.BodyLocation.HEAD);
			this.faceItems = this.getItemsForBodyLocation(WearableProduct.BodyLocation.FACE);
		}
	}

	private WearableProduct[] getItemsForBodyLocation(WearableProduct.BodyLocation bodyLocation)
	{
		List<WearableProduct> list = new List<WearableProduct>();
		foreach (WearableProduct wearableProduct in this.accessories)
		{
			if (wearableProduct.bodyLocation == bodyLocation)
			{
				list.Add(wearableProduct);
			}
		}
		return list.ToArray();
	}

	public int getHairstylesCount(bool inherit = true)
	{
		if (inherit && this.inheritedBodyParts != null && this.hairstyles.Length == 0)
		{
			return this.inheritedBodyParts.getHairstylesCount(true);
		}
		return this.hairstyles.Length;
	}

	public int getHeadsCount(bool inherit = true)
	{
		if (inherit && this.inheritedBodyParts != null && this.heads.Length == 0)
		{
			return this.inheritedBodyParts.getHeadsCount(true);
		}
		return this.heads.Length;
	}

	public int getTorsosCount(bool inherit = true)
	{
		if (inherit && this.inheritedBodyParts != null && this.torsos.Length == 0)
		{
			return this.inheritedBodyParts.getTorsosCount(true);
		}
		return this.torsos.Length;
	}

	public int getLegsCount(bool inherit = true)
	{
		if (inherit && this.inheritedBodyParts != null && this.legs.Length == 0)
		{
			return this.inheritedBodyParts.getLegsCount(true);
		}
		return this.legs.Length;
	}

	public int getAccessoriesCount(bool inherit = true)
	{
		if (inherit && this.inheritedBodyParts != null && this.accessories.Length == 0)
		{
			return this.inheritedBodyParts.getAccessoriesCount(true);
		}
		return this.accessories.Length;
	}

	public int getHeadItemsCount(bool inherit = true)
	{
		if (inherit && this.inheritedBodyParts != null && this.headItems.Length == 0)
		{
			return this.inheritedBodyParts.getHeadItemsCount(true);
		}
		return this.headItems.Length;
	}

	public int getFaceItemsCount(bool inherit = true)
	{
		if (inherit && this.inheritedBodyParts != null && this.faceItems.Length == 0)
		{
			return this.inheritedBodyParts.getFaceItemsCount(true);
		}
		return this.faceItems.Length;
	}

	public GameObject getHairstyle(int index, bool inherit = true)
	{
		if (inherit && this.inheritedBodyParts != null && this.hairstyles.Length == 0)
		{
			return this.inheritedBodyParts.getHairstyle(index, true);
		}
		// The inherited branch is already ruled out here, so the index is clamped against this
		// container's own count: with 3 hairstyles, index 7 becomes 2 and index -1 becomes 0.
		index = Mathf.Clamp(index, 0, this.getHairstylesCount(false) - 1);
		GameObject gameObject = this.hairstyles[index];
		// Applies only in a moon park. A style whose HairStyleColorPalette marks it as not
		// fashionable on the moon is replaced by the first hairstyle, and styles without that
		// component are kept.
		if (GameController.Instance?.park != null && GameController.Instance.park.isMoon)
		{
			HairStyleColorPalette component = gameObject.GetComponent<HairStyleColorPalette>();
			if (component != null && !component.isFashionableOnMoon)
			{
				gameObject = this.hairstyles[0];
			}
		}
		return gameObject;
	}

	public GameObject getHead(int index, bool inherit = true)
	{
		if (inherit && this.inheritedBodyParts != null && this.heads.Length == 0)
		{
			return this.inheritedBodyParts.getHead(index, true);
		}
		index = Mathf.Clamp(index, 0, this.getHeadsCount(false) - 1);
		return this.heads[index];
	}

	public GameObject getTorso(int index, bool inherit = true)
	{
		if (inherit && this.inheritedBodyParts != null && this.torsos.Length == 0)
		{
			return this.inheritedBodyParts.getTorso(index, true);
		}
		index = Mathf.Clamp(index, 0, this.getTorsosCount(false) - 1);
		return this.torsos[index];
	}

	public GameObject getLegs(int index, bool inherit = true)
	{
		if (inherit && this.inheritedBodyParts != null && this.legs.Length == 0)
		{
			return this.inheritedBodyParts.getLegs(index, true);
		}
		index = Mathf.Clamp(index, 0, this.getLegsCount(false) - 1);
		return this.legs[index];
	}

	public WearableProduct getAccessory(int index, bool inherit = true)
	{
		if (inherit && this.inheritedBodyParts != null && this.accessories.Length == 0)
		{
			return this.inheritedBodyParts.getAccessory(index, true);
		}
		index = Mathf.Clamp(index, 0, this.getAccessoriesCount(false) - 1);
		return this.accessories[index];
	}

	public WearableProduct getHeadItem(int index, bool inherit = true)
	{
		if (inherit && this.inheritedBodyParts != null && this.headItems.Length == 0)
		{
			return this.inheritedBodyParts.getHeadItem(index, true);
		}
		index = Mathf.Clamp(index, 0, this.getHeadItemsCount(false) - 1);
		return this.headItems[index];
	}

	public WearableProduct getFaceItem(int index, bool inherit = true)
	{
		if (inherit && this.inheritedBodyParts != null && this.faceItems.Length == 0)
		{
			return this.inheritedBodyParts.getFaceItem(index, true);
		}
		index = Mathf.Clamp(index, 0, this.getFaceItemsCount(false) - 1);
		return this.faceItems[index];
	}
}
