/*
 * Sets the four custom colour properties of this object's renderer to white in Awake, keeping any
 * other values already in its property block.
 */
using UnityEngine;

public class ClearCustomColors : MonoBehaviour
{
	private void Awake()
	{
		Renderer component = GetComponent<Renderer>();
		MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
		component.GetPropertyBlock(materialPropertyBlock);
		materialPropertyBlock.SetColor("_CustomColor1", Color.white);
		materialPropertyBlock.SetColor("_CustomColor2", Color.white);
		materialPropertyBlock.SetColor("_CustomColor3", Color.white);
		materialPropertyBlock.SetColor("_CustomColor4", Color.white);
		component.SetPropertyBlock(materialPropertyBlock);
	}
}
