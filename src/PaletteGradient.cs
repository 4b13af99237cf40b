/*
 * Asset holding a single Gradient, creatable from the Custom asset menu.
 */
using UnityEngine;
 
[CreateAssetMenu(
  fileName = "PaletteGradient",
  menuName = "Custom/PaletteGradient")]
public class PaletteGradient : ScriptableObject {
  public Gradient gradient;
}
