/*
 * Shows a row of clickable color slots, one instantiated per palette entry, and tracks which slot
 * is selected. setPalette sizes the colors array and calls reloadEntries, which adds or destroys
 * slot objects to match and wires each toggle or button to set selectedIndex. The indexer and
 * updateColors change single colors, repaint the slot at full opacity and raise OnColorChanged.
 * Setting selectedIndex raises OnColorSelected and, when launchColorPicker is set, opens a
 * ColorPickerWindow: its edits come back through updateColors, and colors edited here are pushed
 * to its palette button. setPalette has to run before the indexer setter, selectedIndex or
 * updateColors are used, since they read colors without a null check.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Parkitect.UI
{
	public class ColorPickerButton : MonoBehaviour
	{
		[SerializeField]
		private ColorPickerButtonSlot colorEntryGO;

		[SerializeField]
		public bool launchColorPicker;

		/// <summary>
		/// Reading out of range returns default(Color), transparent black, but writing is not
		/// range-checked. A write only acts when the value differs; the stored color keeps its
		/// alpha, while the slot image gets a copy with alpha forced to 1, and then OnColorChanged
		/// fires.
		/// </summary>
		public Color this[int index] {
			get{
				if(index >= 0 && index < this.colors.Length){
					return this.colors[index];
				}

				return default(Color);
			}
			set {
				if(this.colors[index] != value){
					this.colors[index] = value;

					value.a = 1f;
					this.colorEntries[index].GetComponent<Image>().color = value;
					this.onColorChanged(index);
				}
			}
		}

		public int length {
			get{
				return this.colors != null ? this.colors.Length : 0;
			}
		}

		public int selectedIndex
		{
			get
			{
				return this.__selectedIndex;
			}
			set
			{
				// With 4 colors a value of 7 becomes 3 and -2 becomes 0. OnColorSelected fires on
				// every assignment, even an unchanged one, and OnSelectedColorChanged only when
				// the index differs.
				value = Mathf.Clamp(value, 0, this.colors.Length - 1);
				var changed = this.__selectedIndex != value;
				this.__selectedIndex = value;
				this.onColorSelected(value);

				// make sure we have a toggle on the selected color slot
				var toggle = this.colorEntries[value].GetComponent<Toggle>();
				// Turning the toggle on runs the listener added in reloadEntries, which assigns
				// the same index again; by then isOn is true and the index is unchanged, so that
				// inner call goes no further.
				if (toggle != null && toggle.isOn == false)
				{
					toggle.isOn = true;
				}

				if (changed)
				{
					this.onSelectedColorChanged(value);
				}
			}
		}

		public delegate void ColorChangeHandler(int selectedColorIndex);
		public delegate void ColorPickerHandler();

		public event ColorChangeHandler OnSelectedColorChanged;
		public event ColorChangeHandler OnColorChanged;
		public event ColorChangeHandler OnColorSelected;
		public event ColorPickerHandler OnColorPickerOpened;
		public event ColorPickerHandler OnColorPickerClosed;

		private void onColorPickerOpened()
		{
			if (this.OnColorPickerOpened != null) this.OnColorPickerOpened();
		}

		private void onColorPickerClosed()
		{
			if (this.OnColorPickerClosed != null) this.OnColorPickerClosed();
		}
		
		private void onColorSelected(int index)
		{
			if (this.OnColorSelected != null) this.OnColorSelected(index);

			// Any open picker is closed first, then a new one opens on the current colors and
			// selection; closing it clears the window reference before OnColorPickerClosed is
			// raised.
			if (launchColorPicker)
			{
				ColorPickerWindow.closeOpenInstance();
				this.window = ColorPickerWindow.launch(this.getColors(), this.selectedIndex);
				this.window.OnColorsChanged += (newColors) => this.updateColors(newColors);
				this.window.onClose += () =>
				{
					this.window = null;
					this.onColorPickerClosed();
				};
				this.onColorPickerOpened();
			}
		}

		private void onSelectedColorChanged(int index)
		{
			if (this.OnSelectedColorChanged != null) this.OnSelectedColorChanged(index);
		}

		/// <summary>
		/// Drops every OnColorChanged subscriber at once.
		/// </summary>
		public void resetOnColorChanged()
		{
			this.OnColorChanged = null;
		}

		private void onColorChanged(int index)
		{
			if (this.OnColorChanged != null) this.OnColorChanged(index);

			// Keeps an open picker's palette in step with edits made here, such as drag-and-drop
			// between slots.
			if (this.window != null)
			{
				window.paletteButton.updateColors(this.colors);
			}
		}

		private ToggleGroup group;

		private readonly List<ColorPickerButtonSlot> colorEntries = new List<ColorPickerButtonSlot>();
		private Color[] colors;
		private int __selectedIndex;
		private ColorPickerWindow window;

		void Awake()
		{
			this.group = this.GetComponent<ToggleGroup>();

			// button could have changed via editor, we need to remove the old slots that were serialized
			if (this.colorEntries.Count == 0)
			{
				foreach (Transform child in this.transform)
				{
					GameObject.Destroy(child.gameObject);
				}
			}
		}

		void OnDisable()
		{
			if (this.window != null)
			{
				// The reference is cleared here directly rather than waiting on the window's
				// onClose handler.
				this.window.windowFrame.close();
				this.window = null;
			}
		}

		/// <summary>
		/// Copies colors to target array.
		/// Make sure targetArray has the same size as this.colors.
		/// </summary>
		public void copyColorsTo(Color[] targetArray)
		{
			// Only as many entries as both arrays hold are copied, so a shorter target gets a
			// prefix and a longer one keeps its tail.
			if (targetArray == null || targetArray.Length == 0)
				return;

			System.Array.Copy(this.colors, targetArray, Mathf.Min(this.colors.Length, targetArray.Length));
		}

		public Color[] getColors()
		{
			// Returns the live array, not a copy, so changes made through it bypass the slot
			// images and the change events.
			return this.colors;
		}

		/// <summary>
		/// resets the palette
		/// value.Length may not be equal to colorCount!
		/// </summary>
		/// <param name="colorCount">if not positive then value.Length will be used</param>
		public void setPalette(Color[] value, int colorCount = -1)
		{
			if (colorCount <= 0)
				colorCount = value.Length;

			// The array is only reallocated and blackened when the length changes; otherwise
			// colors beyond value.Length survive. Example: a new array with colorCount 5 and a
			// 3-color value holds the three values, then two blacks. No change events are raised.
			if (this.colors == null || colorCount != this.colors.Length)
			{
				this.colors = new Color[colorCount];
				for (int i = 0; i < this.colors.Length; i++)
				{
					this.colors[i] = Color.black;
				}
			}

			var newValueLength = Mathf.Min(value.Length, colorCount);
			for (int i = 0; i < newValueLength; i++)
			{
				this.colors[i] = value[i];
			}
			
			this.reloadEntries();
		}

		/// <summary>
		/// value.Length may be different
		/// </summary>
		public void updateColors(Color[] value)
		{
			var minLength = Mathf.Min(this.colors.Length, value.Length);
			// Changes are recorded and every color assigned before any event fires, so handlers
			// see the complete new palette; entries beyond the shorter array are ignored.
			var changed = new bool[minLength];
			for (int i = 0; i < minLength; i++)
			{
				changed[i] = this.colors[i] != value[i];
				this.colors[i] = value[i];
			}

			for (int i = 0; i < minLength; i++)
			{
				if (changed[i])
				{
					this.applyColorToEntry(i);
					this.onColorChanged(i);
				}
			}
		}

		private void reloadEntries()
		{
			if (this.colors == null)
			{
				// With no palette every slot is destroyed.
				foreach (var slot in this.colorEntries)
				{
					GameObject.Destroy(slot.gameObject);
				}
				this.colorEntries.Clear();

				return;
			}

			// Surplus slots are trimmed from the end and missing ones appended, so existing slots
			// keep their objects and listeners.
			for (int i = this.colorEntries.Count - 1; i >= this.colors.Length; i--)
			{
				GameObject.Destroy(this.colorEntries[i].gameObject);
				this.colorEntries.RemoveAt(i);
			}

			for (int i = this.colorEntries.Count; i < this.colors.Length; i++)
			{
				// Copied so each listener captures its own index instead of the shared loop
				// variable.
				var indexForListener = i;

				var colorEntry = GameObject.Instantiate(this.colorEntryGO);
				colorEntry.index = i;
				colorEntry.GetComponent<RectTransform>().SetParent(this.transform, false);

				// With a ToggleGroup, selection happens when a toggle turns on; without one the
				// slot must carry a Button.
				var toggle = this.group == null ? null : colorEntry.GetComponent<Toggle>();
				if (this.group != null && toggle != null)
				{
					toggle.group = this.group;
					toggle.onValueChanged.AddListener(delegate(bool selected)
					{
						if (selected)
						{
							this.selectedIndex = indexForListener;
						}
					});
				}
				else
				{
					// normal button isn't assigned to a group (tool tip), no toggling
					colorEntry.GetComponent<Button>().onClick.AddListener(delegate ()
					{
						this.selectedIndex = indexForListener;
					});
				}

				this.colorEntries.Add(colorEntry);
			}

			// Every slot is repainted, reused ones included, because the colors may have changed.
			for (int i = 0; i < this.colors.Length; i++)
			{
				this.applyColorToEntry(i);
			}
		}

		private void applyColorToEntry(int index)
		{
			var colorEntryImage = this.colorEntries[index].GetComponent<Image>();
			var color = this.colors[index];
			// Alpha is forced to 1 only on the displayed copy.
			color.a = 1f;
			colorEntryImage.color = color;
		}
	}
}
