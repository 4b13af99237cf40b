/*
 * Once, on Awake, writes a random _RandomOffset between 0 and 100 into the renderer's property
 * block, if a MeshRenderer is present.
 */
using System;
using UnityEngine;

public class RandomMaterialOffset : MonoBehaviour
{
    private void Awake()
    {
        MeshRenderer component = base.GetComponent<MeshRenderer>();
        if (component != null)
        {
            MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
            component.GetPropertyBlock(materialPropertyBlock);
            materialPropertyBlock.SetFloat("_RandomOffset", UnityEngine.Random.value * 100f);
            component.SetPropertyBlock(materialPropertyBlock);
        }
    }
}
