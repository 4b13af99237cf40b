/*
 * Draws selection outlines around sets of renderers through one shared JumpFloodOutlineRenderer,
 * which is created from the AssetManager prefab on the first add. Each add registers the renderers
 * with that outline renderer and gives alpha-cutoff, tree or flag-animated materials an outline
 * copy that carries their texture, cutoff or wind values. It then writes an 8-bit outline colour
 * into each renderer's property block and returns a handle tied to that list. Removing the handle
 * takes the renderers out again and hides the outline object once none remain; cleanup clears the
 * renderer and drops the singleton.
 */
using System;
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

public class HighlightOverlayController
{
	/// <summary>
	/// Created on first access; cleanup sets it back to null, so the next access builds a fresh
	/// controller with empty handle and material tables.
	/// </summary>
	private static HighlightOverlayController instance;
	public static HighlightOverlayController Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new HighlightOverlayController();
			}
			return instance;
		}
	}

	public static List<SerializedMonoBehaviour> belongingObjectsCache = new List<SerializedMonoBehaviour>();

	/// <summary>
	/// Maps each handle, by reference, to the exact list passed to add, so remove can hand the same
	/// renderers back to the outline renderer.
	/// </summary>
	private Dictionary<HighlightHandle, List<Renderer>> handleRenderers = new Dictionary<HighlightHandle, List<Renderer>>();
    private JumpFloodOutlineRenderer outlineRenderer;
	private MaterialPropertyBlock materialPropertyBlock;

	/// <summary>
	/// Source materials that already have an outline replacement; each one is replaced at most once
	/// per controller instance, however many adds share it.
	/// </summary>
	private HashSet<Material> replacedMaterials = new HashSet<Material>();

	//cached shader ids
	private int windSwayDisabledID = Shader.PropertyToID("_WindSwayDisabled");
	private int windSwayStrengthID = Shader.PropertyToID("_WindSwayStrength");
	private int mainTexturePropertyID = Shader.PropertyToID("_MainTex");
	private int cutoffID = Shader.PropertyToID("_Cutoff");
	private int leafEffectStrengthID = Shader.PropertyToID("_LeafEffectStrength");
	private int leafEffectSpeedID = Shader.PropertyToID("_LeafEffectSpeed");
	private int leafSizeID = Shader.PropertyToID("_LeafSize");
	private int leafUVSizeAndPivotID = Shader.PropertyToID("_LeafUVSizeAndPivot");

	/// <summary>
	/// Properties of the flag animation shader; a material that has both amplitudes gets a flag
	/// replacement in add.
	/// </summary>
	private int amplitudeSide = Shader.PropertyToID("_AmplitudeSide");
	private int amplitudeVertical = Shader.PropertyToID("_AmplitudeVertical");
	private int windStrength = Shader.PropertyToID("_WindStrength");

	public static void cleanup()
    {
        instance?.clear();
        instance = null;
    }

	private void clear()
    {
        outlineRenderer?.clear();
    }

    public void remove(HighlightHandle handle)
    {
	    // Unknown or already removed handles are ignored, so removing the same handle twice does
	    // nothing the second time.
	    if (!handleRenderers.TryGetValue(handle, out var renderers))
	    {
		    return;
	    }
	    if (outlineRenderer != null && outlineRenderer.renderersReadonly.Count > 0)
	    {
		    outlineRenderer.removeRenderers(renderers);
		    // Deactivating the outline object when its last renderer goes lets add reactivate it
		    // later instead of instantiating another one.
		    if (outlineRenderer.renderersReadonly.Count == 0)
		    {
			    outlineRenderer.gameObject.SetActive(false);   
		    }
	    }
        
	    handleRenderers.Remove(handle);
    }
    
    public HighlightHandle add(List<Renderer> renderers, int useCustomColorSlot = -1, Color? fixedCustomColor = null)
    {
	    // Nothing to outline yields a null handle, so callers have to check before calling remove
	    // on it.
	    if (renderers == null || renderers.Count == 0)
	    {
		    return null;
	    }
	    if (outlineRenderer == null)
	    {
		    outlineRenderer = UnityEngine.Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.objectOutlineRenderer);   
	    }
	    else if (outlineRenderer.renderersReadonly.Count == 0)
	    {
		    outlineRenderer.gameObject.SetActive(true);
	    }

	    outlineRenderer.addRenderers(renderers);
		    
	    // Only the first renderer is checked for a TreeEntity parent; when one is found, every
	    // material of every renderer in the list is treated as a tree material.
	    var tree = renderers[0].GetComponentInParent<TreeEntity>();
	    if (tree != null)
	    {
		    prepareTreeMaterials(tree, renderers);
		    
	    }
	    else
	    {
		    foreach (var renderer in renderers)
		    {
			    foreach (var material in renderer.sharedMaterials)
			    {
				    // Cutoff takes precedence: a material with both a cutoff and flag amplitudes
				    // gets only the cutoff replacement.
				    if (material.HasProperty(cutoffID))
				    {
					    addCutoffReplacementMaterial(material);
				    }
				    else if (material.HasProperty(amplitudeSide) && material.HasProperty(amplitudeVertical))
				    {
					    addFlagReplacementMaterial(material);
				    }
			    }
		    }
	    }

        

        if (materialPropertyBlock == null)
        {
	        materialPropertyBlock = new MaterialPropertyBlock();
        }

	    // Colour choice: a custom colour slot from the first renderer's CustomColors parent wins,
	    // then a fixed colour, then 255, which the packing below produces for white. If the slot
	    // path finds no CustomColors, the property blocks are left untouched.
	    if (useCustomColorSlot != -1)
        {
	        CustomColors tempCol = renderers[0].GetComponentInParent<CustomColors>();
	        if (tempCol != null)
	        {
		        foreach (var tempRend in renderers)
                {
                    // Reading the existing block first keeps the renderer's other per-renderer
                    // properties when the outline colour is added.
                    tempRend.GetPropertyBlock(materialPropertyBlock);
                    // A slot beyond the available colours falls back to colour 0; for example,
                    // slot 2 with only two colours uses colour 0.
                    if (tempCol.getColors().Length > useCustomColorSlot)
                    {
                        materialPropertyBlock.SetInt("_OutlineColor", convertColorTo8Bit(tempCol.getColors()[useCustomColorSlot]));
                    }
                    else
                    {
                        materialPropertyBlock.SetInt("_OutlineColor", convertColorTo8Bit(tempCol.getColors()[0]));
                    }
                    tempRend.SetPropertyBlock(materialPropertyBlock);     
                }
	        }
        }
        else if (fixedCustomColor != null)
        {
	        foreach (var tempRend in renderers)
	        {
		        tempRend.GetPropertyBlock(materialPropertyBlock);
                materialPropertyBlock.SetInt("_OutlineColor", convertColorTo8Bit(fixedCustomColor.Value));
                tempRend.SetPropertyBlock(materialPropertyBlock);     
	        }
        }
        else
        {
            foreach (var tempRend in renderers)
            {
                tempRend.GetPropertyBlock(materialPropertyBlock);
                materialPropertyBlock.SetInt("_OutlineColor", 255);
                tempRend.SetPropertyBlock(materialPropertyBlock);     
            }
        }	
	    
	    // Every call makes a new handle, even for renderers that are already registered, so the
	    // same renderers can sit under several handles.
	    var handle = new HighlightHandle();
	    handleRenderers[handle] = renderers;
	    return handle;
    }

    /// <summary>
    /// Packs a colour into one byte: 2 bits of blue in bits 6–7, 3 bits of green in bits 3–5 and 3
    /// bits of red in bits 0–2, keeping the top bits of each 0–255 channel. White gives 3&lt;&lt;6
    /// | 7&lt;&lt;3 | 7 = 255; pure red gives 7 and pure blue 192.
    /// </summary>
    private byte convertColorTo8Bit(Color color)
    {
        var red = (int)(color.r * 255f);
        var green = (int)(color.g * 255f);
        var blue = (int)(color.b * 255f) >> 6;
        var greenByte = green >> 5;
        var redByte = red >> 5;
        var colorByte = blue << 6 | greenByte << 3 | redByte;
        return ((byte)colorByte);
    }

    /// <summary>
    /// Skipping materials already in replacedMaterials keeps one replacement per source material,
    /// even when several trees share it.
    /// </summary>
    private void prepareTreeMaterials(TreeEntity treeEntity, List<Renderer> renderers)
    {
	    foreach (var rend in renderers)
	    {
		    foreach (var mat in rend.sharedMaterials)
		    {
			    if (!replacedMaterials.Contains(mat))
			    {
				    addTreeReplacementMaterial(treeEntity, mat);
			    }
		    }
	    }
    }
    
    private void addTreeReplacementMaterial(TreeEntity treeEntity, Material material)
    { 
        // Copies the tree's texture, cutoff and leaf motion settings into a new instance of the
        // outline material, with wind sway on at this tree's strength. A source with no leaf
        // effect gets a leaf strength of 0.
        var jumpOutlineMaterial = new Material(ScriptableSingleton<AssetManager>.Instance.jumpFloodOutlineMaterial);
		jumpOutlineMaterial.SetFloat(windSwayDisabledID, 0f);
		jumpOutlineMaterial.SetFloat(windSwayStrengthID, treeEntity.WindSwayStrength);
		jumpOutlineMaterial.SetTexture(mainTexturePropertyID, material.GetTexture(mainTexturePropertyID));
		if (material.HasProperty(cutoffID))
        {
            jumpOutlineMaterial.SetFloat(cutoffID, material.GetFloat(cutoffID));
        }

        if (material.HasProperty(leafEffectStrengthID))
        {
            jumpOutlineMaterial.SetFloat(leafEffectStrengthID, material.GetFloat(leafEffectStrengthID));
            jumpOutlineMaterial.SetFloat(leafEffectSpeedID, material.GetFloat(leafEffectSpeedID));
            jumpOutlineMaterial.SetVector(leafSizeID, material.GetVector(leafSizeID));
            jumpOutlineMaterial.SetVector(leafUVSizeAndPivotID, material.GetVector(leafUVSizeAndPivotID));
        }
        else
        {
            jumpOutlineMaterial.SetFloat(leafEffectStrengthID, 0f);
        }
        
        outlineRenderer.replaceMaterial(material, jumpOutlineMaterial);
        replacedMaterials.Add(material);
    }
    
    private void addCutoffReplacementMaterial(Material material)
    {
	    if (replacedMaterials.Contains(material))
	    {
		    return;
	    }
	    // Carries over only the texture and cutoff, so the outline can clip with the same texture
	    // and threshold as the source.
	    var jumpOutlineMaterial = new Material(ScriptableSingleton<AssetManager>.Instance.jumpFloodOutlineMaterial);
	    
	    jumpOutlineMaterial.SetTexture(mainTexturePropertyID, material.GetTexture(mainTexturePropertyID));
	    jumpOutlineMaterial.SetFloat(cutoffID, material.GetFloat(cutoffID));

	    outlineRenderer.replaceMaterial(material, jumpOutlineMaterial);
	    replacedMaterials.Add(material);
    }

    private void addFlagReplacementMaterial(Material material)
    {
	    if (replacedMaterials.Contains(material))
	    {
		    return;
	    }
	    var jumpOutlineMaterial = new Material(ScriptableSingleton<AssetManager>.Instance.jumpFloodOutlineMaterial);
	    // Copies the wave amplitudes and wind strength so the outline moves with the flag-animated
	    // mesh.
	    jumpOutlineMaterial.SetFloat(amplitudeSide, material.GetFloat(amplitudeSide));
	    jumpOutlineMaterial.SetFloat(amplitudeVertical, material.GetFloat(amplitudeVertical));
	    jumpOutlineMaterial.SetFloat(windStrength, material.GetFloat(windStrength));

	    outlineRenderer.replaceMaterial(material, jumpOutlineMaterial);
	    replacedMaterials.Add(material);
    }
    
    
    public class HighlightHandle
    {
	    /// <summary>
	    /// Forwards to the singleton's remove. After cleanup, it reaches a new, empty controller
	    /// and does nothing.
	    /// </summary>
	    public void remove()
	    {
            HighlightOverlayController.Instance.remove(this);
        }
    }
}
