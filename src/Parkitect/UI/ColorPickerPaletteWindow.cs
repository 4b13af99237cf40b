/*
 * Shows a palette's colors as a group of toggles in one reused window and reports the chosen index
 * through onColorChanged. launch fetches the window. setup then destroys the old entries and adds
 * one toggle per color, switching on the one at selectedIndex.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ColorPickerPaletteWindow : UIItemEntrySettingsWindowSingleton<ColorPickerPaletteWindow>
	{
		public delegate void OnColorChangedHandler(int newColorIndex);

		public event OnColorChangedHandler onColorChanged;
		
		public GameObject colorEntryGO;

		private Palette palette;

		public static ColorPickerPaletteWindow launch(Palette palette, int selectedIndex)
		{
			var window = getInstance(ScriptableSingleton<UIAssetManager>.Instance.colorPickerPaletteWindowGO);
			window.setup(palette, selectedIndex);
			return window;
		}

		private void setup(Palette palette, int selectedIndex)
		{
			this.palette = palette;

			foreach (Transform child in transform)
				Destroy(child.gameObject);

			for (int i = 0; i < palette.colors.Length; i++)
				addColorEntry(i, selectedIndex);
		}

		private void addColorEntry(int colorIndex, int selectedIndex)
		{
			GameObject colorEntry = Instantiate(colorEntryGO);
			colorEntry.GetComponent<RectTransform>().SetParent(transform, false);

			Toggle toggle = colorEntry.GetComponent<Toggle>();
			toggle.group = GetComponent<ToggleGroup>();
			toggle.isOn = colorIndex == selectedIndex;
			Color color = palette.colors[colorIndex];
			// Alpha is forced to 1 only on this local copy, so translucent palette colors still
			// show as solid swatches.
			color.a = 1;
			colorEntry.GetComponent<Image>().color = color;

			UnityAction<bool> toggleHandler = selected =>
			{
				// Only a toggle turning on reports, so a switch fires once, with the index
				// captured for this entry.
				if (selected && onColorChanged != null)
					onColorChanged(colorIndex);
			};
			
			toggle.onValueChanged.AddListener(toggleHandler);
		}
	}
}
