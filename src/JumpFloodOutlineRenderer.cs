using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

/// <summary>
/// Draws an outline around a set of renderers (highlighted objects), drawing each source material
/// with its replacement outline material. Here it keeps the renderers and material pairs it is
/// given.
/// </summary>
public class JumpFloodOutlineRenderer : MonoBehaviour
{
    private readonly List<Renderer> renderers = new List<Renderer>();
    private readonly Dictionary<Material, Material> replacementMaterials = new Dictionary<Material, Material>();

    public ReadOnlyCollection<Renderer> renderersReadonly { get; private set; }

    private void Awake()
    {
        renderersReadonly = renderers.AsReadOnly();
    }

    public void addRenderers(List<Renderer> renderers)
    {
        this.renderers.AddRange(renderers);
    }

    public void removeRenderers(List<Renderer> renderers)
    {
        foreach (Renderer renderer in renderers)
            this.renderers.Remove(renderer);
    }

    public void replaceMaterial(Material material, Material replacement)
    {
        replacementMaterials[material] = replacement;
    }

    public void clear()
    {
        renderers.Clear();
        replacementMaterials.Clear();
    }
}
