using System;
using UnityEngine;

/// <summary>
/// Puts an object's custom colours on its materials: slot i goes to the shader's "_CustomColor"
/// (i + 1) property. Masked recolorable shaders have a variant that reads the colours from the
/// mesh's UVs, used when meshes are merged into chunks.
/// </summary>
public static class CustomColorsUtility
{
    /// <summary>
    /// Pairs a masked recolorable shader with its UV-colours variant.
    /// </summary>
    [Serializable]
    public class UVColorsShaderMap
    {
        public Shader maskedShader;
        public Shader uvColorsShader;
    }

    /// <summary>
    /// Sets the colours on the renderers of toTransform and below, leaving out parts that carry
    /// their own custom colours. Colour i goes to slot i + slotIndexOffset; only recolorable
    /// materials are changed unless forceApplyToAllMaterials.
    /// </summary>
    public static void recursiveApply(Color[] colors, Transform toTransform, bool forceApplyToAllMaterials, bool applyToParticleSystems, int slotIndexOffset)
    {
        foreach (Renderer renderer in toTransform.GetComponents<Renderer>())
        {
            if (renderer is ParticleSystemRenderer && !applyToParticleSystems)
            {
                continue;
            }
            foreach (Material material in renderer.materials)
            {
                if (!forceApplyToAllMaterials && !isRecolorableShader(material))
                {
                    continue;
                }
                for (int i = 0; i < colors.Length; i++)
                {
                    material.SetColor("_CustomColor" + (i + slotIndexOffset + 1), colors[i]);
                }
            }
        }

        foreach (Transform child in toTransform)
        {
            if (child.GetComponent<CustomColorsAbstract>() == null)
            {
                recursiveApply(colors, child, forceApplyToAllMaterials, applyToParticleSystems, slotIndexOffset);
            }
        }
    }

    public static bool isRecolorableShader(Material material)
    {
        return material != null && (material.HasProperty("_CustomColor1") || (material.shader != null && material.shader.name.Contains("CustomColors")) || isMaskedRecolorableShader(material));
    }

    public static bool isMaskedRecolorableShader(Material material)
    {
        return findMap(material) != null;
    }

    /// <summary>
    /// A copy of a masked recolorable material using the UV-colours variant of its shader; any
    /// other material is returned as it is.
    /// </summary>
    public static Material getUVColorVersionOfMaskedShader(Material material)
    {
        UVColorsShaderMap map = findMap(material);
        if (map == null)
        {
            return material;
        }
        Material uvColorsMaterial = new Material(material);
        uvColorsMaterial.shader = map.uvColorsShader;
        return uvColorsMaterial;
    }

    private static UVColorsShaderMap findMap(Material material)
    {
        UVColorsShaderMap[] maps = material != null && AssetManager.Instance != null ? AssetManager.Instance.customColorsUVColorsShaderMap : null;
        if (maps == null || material.shader == null)
        {
            return null;
        }
        foreach (UVColorsShaderMap map in maps)
        {
            if (map != null && map.maskedShader == material.shader)
            {
                return map;
            }
        }
        return null;
    }
}
