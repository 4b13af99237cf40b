/*
 * A path attachment whose screen material follows its vandalized state. Every renderer slot
 * holding a TV image material is swapped between the shared intact and broken instances from
 * TVImageController.
 */
using UnityEngine;

public class TV : PathAttachment
{
	public override void Initialize()
	{
		base.Initialize();

		// The controller is set up only for real, serialized TVs, not for previews.
		if (!isPreview && !dontSerialize)
		{
			TVImageController.Instance.setup();
		}
	}

	protected override void updateVandalizedState()
	{
		base.updateVandalizedState();
		if (hasBeenVandalized)
		{
			setMaterial(TVImageController.Instance.tvImageBrokenMaterialInstance);
		}
		else
		{
			setMaterial(TVImageController.Instance.tvImageMaterialInstance);
		}
	}

	/// <summary>
	/// A slot is replaced if it holds the asset's original TV material or either controller
	/// instance. This lets repeated swaps recognise a slot that was already switched.
	/// </summary>
	private void setMaterial(Material material)
	{
		foreach (Renderer r in GetComponentsInChildren<Renderer>())
		{
			var materials = r.sharedMaterials;
			for (int i = 0; i < materials.Length; ++i)
			{
				if (materials[i] == ScriptableSingleton<AssetManager>.Instance.tvImageMaterial ||
				    materials[i] == TVImageController.Instance.tvImageMaterialInstance ||
				    materials[i] == TVImageController.Instance.tvImageBrokenMaterialInstance)
				{
					materials[i] = material;
				}
			}

			// Unity returns a copy from sharedMaterials, so the edited array has to be assigned
			// back for the change to take effect.
			r.sharedMaterials = materials;
		}
	}
}
