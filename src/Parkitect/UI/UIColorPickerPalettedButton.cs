using UnityEngine;

namespace Parkitect.UI
{
	/// <summary>
	/// Colour button that picks from palettes; deco build entries keep one and hide it when the
	/// shown object has no palette colours.
	/// </summary>
	public class UIColorPickerPalettedButton : MonoBehaviour
	{
	}
}
