/*
 * Runs a single color picker window that edits a small palette. The palette button holds the
 * colors, and either an HSV picker or a predefined picker edits the selected slot. A toggle
 * switches between the two pickers, and the choice is saved in settings. Each edit goes into the
 * palette button and raises OnColorsChanged with its colors. Saved palettes from settings are
 * listed after a fixed base entry. Choosing one loads its colors, and adding or deleting palettes
 * keeps the settings list in step with the entries. A pipette tool can fill the palette from
 * colors picked in the world.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions.ColorPicker;

namespace Parkitect.UI
{
	public class ColorPickerWindow : UIWindow
	{
		/// <summary>
		/// At most one window exists at a time. launch reuses it, and the close handler clears it.
		/// </summary>
		private static ColorPickerWindow instance;
		
		private bool changingColor;

		/// <summary>
		/// setup runs on every launch, so listeners are attached only on the first call and
		/// handlers are not added twice.
		/// </summary>
		private bool listenersAdded;
		
		public delegate void OnCloseHandler();

		public event OnCloseHandler onClose;

		public delegate void OnColorsChangedHandler(Color[] newColors);

		public event OnColorsChangedHandler OnColorsChanged;

		public ColorPickerControl hsvPicker;
		public PredefinedPicker predefinedPicker;
		public ColorPickerButton paletteButton;
		public RectTransform colorPalettesParent;

		public Toggle colorPickerToggle;

		private ColorPickerTool colorPickerTool = new ColorPickerTool();
		
		public static ColorPickerWindow launch(Color[] colors, int selectedIndex)
		{
			if (instance == null)
			{
				instance = UIWindowsController.Instance.spawnWindowFromPrefab<ColorPickerWindow>(
					ScriptableSingleton<UIAssetManager>.Instance.colorPickerWindowGO, null);
				instance.windowFrame.OnClose += delegate(UIWindowFrame window)
				{
					if (instance.onClose != null)
						instance.onClose();
					instance = null;
				};
				instance.onCreate();
			}
			instance.setup(colors, selectedIndex);

			return instance;
		}

		public static void closeOpenInstance()
		{
			if (instance != null)
				instance.windowFrame.close();
		}

		private void onCreate()
		{
			colorPickerTool.OnColorsPicked += onColorsPicked;
		}
		
		protected void triggerColorsChanged()
		{
			if (OnColorsChanged != null)
				OnColorsChanged(paletteButton.getColors());
		}

		private void setup(Color[] colors, int selectedIndex)
		{
			paletteButton.setPalette(colors, 4);
			paletteButton.selectedIndex = selectedIndex;
			// selectedIndex must be a valid index into colors.
			setCurrentColor(colors[selectedIndex]);

			if (!listenersAdded)
			{
				hsvPicker.onValueChanged.AddListener(newColor =>
				{
					// Ignored while setCurrentColor is updating the picker, so only user edits are
					// written into the selected slot and reported.
					if (changingColor)
						return;
					paletteButton[paletteButton.selectedIndex] = newColor;
					triggerColorsChanged();
				});

				predefinedPicker.onValueChanged.AddListener(newColor =>
				{
					if (changingColor)
						return;

					paletteButton[paletteButton.selectedIndex] = newColor;
					triggerColorsChanged();
				});
				
				paletteButton.OnSelectedColorChanged += (int newIndex) => setCurrentColor(paletteButton[newIndex]);
				paletteButton.OnColorChanged += (index) =>
				{
					if (index == paletteButton.selectedIndex)
					{
						setCurrentColor(paletteButton[index]);
					}

					triggerColorsChanged();
				};
			}

			//remove all palettes that are not the base one
			for (int i = 1; i < colorPalettesParent.transform.childCount; i++)
			{
				// Destroy takes effect at the end of the frame, so childCount stays the same
				// during this loop.
				Destroy(colorPalettesParent.transform.GetChild(i).gameObject);
			}

			foreach (SerializedColorPalette colorPalette in Settings.Instance.colorPalettes)
			{
				addPaletteEntry(colorPalette.colors);
			}

			colorPickerToggle.isOn = Settings.Instance.advancedColorPicker;
			
			if (!listenersAdded)
			{
				colorPickerToggle.onValueChanged.AddListener(on =>
				{
					hsvPicker.gameObject.SetActive(on);
					predefinedPicker.gameObject.SetActive(!on);
					Settings.Instance.advancedColorPicker = on;
				});
				listenersAdded = true;
			}
			
			hsvPicker.gameObject.SetActive(colorPickerToggle.isOn);
			predefinedPicker.gameObject.SetActive(!colorPickerToggle.isOn);
		}

		private void setCurrentColor(Color color)
		{
			changingColor = true;
			hsvPicker.CurrentColor = color;
			changingColor = false;
		}

		public void onStartColorPicker()
		{
			if (GameController.Instance.getActiveMouseTool() != colorPickerTool)
				GameController.Instance.enableMouseTool(colorPickerTool);
			else
				GameController.Instance.removeMouseTool(colorPickerTool);
		}

		public void onAddPalette()
		{
			Color[] colors = new Color[4];
			paletteButton.copyColorsTo(colors);

			SerializedColorPalette colorPalette = new SerializedColorPalette {colors = colors};
			// Inserting at settings index 0 and sibling index 1 keeps each settings entry at its
			// child index minus one, which deletion relies on.
			Settings.Instance.colorPalettes.Insert(0, colorPalette);

			addPaletteEntry(colors).transform.SetSiblingIndex(1);
		}

		private UIColorPaletteButton addPaletteEntry(Color[] colors)
		{
			UIColorPaletteButton colorPaletteButton =
				Instantiate(ScriptableSingleton<UIAssetManager>.Instance.uiColorPaletteButton);
			colorPaletteButton.setColorSlots(colors);
			colorPaletteButton.OnSelectedColorChanged += (selectedColorIndex) =>
			{
				paletteButton.setPalette(colorPaletteButton.colors, 4);
				paletteButton.selectedIndex = selectedColorIndex;
				setCurrentColor(colorPaletteButton.colors[colorPaletteButton.selectedColorIndex]);
				triggerColorsChanged();
			};
			colorPaletteButton.OnDeleteConfirmed += onPaletteDeleteConfirmed;
			colorPaletteButton.transform.SetParent(colorPalettesParent, false);

			return colorPaletteButton;
		}

		private void onPaletteDeleteConfirmed(UIColorPaletteButton colorPaletteButton)
		{
			for (int i = 1; i < colorPalettesParent.transform.childCount; i++)
			{
				if (colorPalettesParent.transform.GetChild(i).GetComponent<UIColorPaletteButton>() ==
				    colorPaletteButton)
				{
					// Child 0 is the base palette, so child i maps to settings entry i - 1. The
					// entry at child 2 removes settings entry 1.
					Settings.Instance.colorPalettes.RemoveAt(i - 1);
					Destroy(colorPaletteButton.gameObject);
					return;
				}
			}
		}

		private void Update()
		{
			if (InputManager.getKeyDown("PipetteTool") && UIWindowsController.Instance.isForemost(GetComponentInParent<UIWindowFrame>()))
			{
				onStartColorPicker();
			}

			if (UIUtility.isMouseOverUIElement())
				return;

			if (colorPickerTool != null && GameController.Instance.isActiveMouseTool(colorPickerTool))
			{
				colorPickerTool.tick();
			}
		}
		
		private void onColorsPicked(Color[] paletteColors)
		{
			paletteButton.updateColors(paletteColors);
			// After the picked colors replace the palette, the picker display is refreshed to show
			// the selected slot.
			setCurrentColor(paletteButton[paletteButton.selectedIndex]);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			GameController.Instance.removeMouseTool(colorPickerTool);
		}
	}
}
