/*
 * Colours every vandalizable path attachment grey or red depending on whether it has been
 * vandalized, by attaching a tagged material replacement. A coroutine loop refreshes all objects
 * every 1.5 real-time seconds and spreads the work across frames, and onDestroy strips the tagged
 * materials again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VandalismStatVisualizer : StatVisualizer
{
	protected override void initialize()
	{
		this.visualizerTag = "VandalismVis";
		this.legend.addEntry(this.vandalizedColor, I18N.GetString("Vandalism"), null);
	}

	private void Awake()
	{
		this.colorID = Shader.PropertyToID("_Color");
		this.materialPropertyBlock = new MaterialPropertyBlock();
	}

	/// <summary>
	/// The counter only rises for objects that already had a material manager before this pass.
	/// Once it passes 100, the coroutine yields a frame and starts the count again.
	/// </summary>
	public override IEnumerator update()
	{
		while (true)
		{
			List<SerializedMonoBehaviour> objects = GameController.Instance.getSerializedObjects();
			int updatedObjects = 0;
			int i = 0;
			while (i < objects.Count)
			{
				PathAttachment pathAttachment = objects[i] as PathAttachment;
				if (pathAttachment != null && pathAttachment.isVandalizable() && this.updateVisualizationFor(pathAttachment))
				{
					updatedObjects++;
				}
				if (updatedObjects > 100)
				{
					updatedObjects = 0;
					yield return null;
				}
				i++;
			}
			yield return new WaitForSecondsRealtime(1.5f);
		}
	}

	protected override void onDestroy()
	{
		foreach (SerializedMonoBehaviour serializedMonoBehaviour in GameController.Instance.getSerializedObjects())
		{
			PathAttachment pathAttachment = serializedMonoBehaviour as PathAttachment;
			if (pathAttachment != null && pathAttachment.isVandalizable())
			{
				Utility.destroyMaterialManagerByObject(serializedMonoBehaviour, this.visualizerTag);
			}
		}
	}

	private bool updateVisualizationFor(PathAttachment pathAttachment)
	{
		// Checked before attaching, so the return value reports whether a manager already existed,
		// not whether one was attached now.
		bool hadMaterialManager = pathAttachment.GetComponent<MaterialReplacementManager>() != null;
		this.materialPropertyBlock.SetColor(this.colorID, (!pathAttachment.hasBeenVandalized) ? this.notVandalizedColor : this.vandalizedColor);
		Utility.attachMaterialManagerByObject(pathAttachment, this.visualizerTag, this.material, new MaterialPropertyBlock[]
		{
			this.materialPropertyBlock
		}, true);
		return hadMaterialManager;
	}

	private Color notVandalizedColor = new Color(0.8f, 0.8f, 0.8f);
	private Color vandalizedColor = new Color(0.8f, 0f, 0f);
	private MaterialPropertyBlock materialPropertyBlock;
	private int colorID;
}
