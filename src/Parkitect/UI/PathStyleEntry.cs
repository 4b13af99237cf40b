/*
 * A selectable entry for one path style, showing its texture and localized name. Applying custom
 * colors gives the entry a fresh copy of the given material, carrying the style's mask texture and
 * one color per slot. The colors are also recorded in a static map shared by all entries, so
 * getCustomColors returns the last colors applied to that style before falling back to the style's
 * defaults.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
  public class PathStyleEntry : MonoBehaviour
  {
    private UITooltip tooltip;
    public PathStyle pathStyle { get; private set; }

    public static Dictionary<PathStyle, Color[]> lastColors = new Dictionary<PathStyle, Color[]>();

    private void Awake() => tooltip = GetComponent<UITooltip>();

    public void setPathStyle(PathStyle pathStyle)
    {
      this.pathStyle = pathStyle;
      GetComponentInChildren<RawImage>().texture = pathStyle.material.mainTexture;
      tooltip.text = I18N.GetString(pathStyle.name);
    }

    public void applyCustomColors(Color[] customColors, Material customColoredMaterial)
    {
      Material material = Instantiate(customColoredMaterial);
      material.SetTexture("_MaskTex", pathStyle.material.GetTexture("_MaskTex"));
      for (int index = 0; index < customColors.Length; ++index)
        material.SetColor("_CustomColor" + (index + 1), customColors[index]);
      GetComponentInChildren<RawImage>().material = material;
      lastColors[pathStyle] = customColors;
    }

    public bool hasCustomColors() => pathStyle.customColors != null && pathStyle.customColors.Length != 0;

    public Color[] getCustomColors() => lastColors.ContainsKey(pathStyle) ? lastColors[pathStyle] : pathStyle.customColors;
  }
}
