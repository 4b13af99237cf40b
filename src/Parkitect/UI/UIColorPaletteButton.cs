/*
 * A row of four colour swatches plus a delete button. Awake removes placeholder children and
 * builds one clickable swatch per slot, all black. A click records the slot as selected and raises
 * OnSelectedColorChanged. Colours set later are forced opaque. Delete asks for confirmation
 * through ConfirmationBubble, then raises OnDeleteConfirmed with this button, leaving removal to
 * the subscriber.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class UIColorPaletteButton: MonoBehaviour {
		public delegate void OnSelectedColorChangedHandler(int selectedColorIndex);
		public delegate void OnDeleteConfirmedHandler(UIColorPaletteButton colorPaletteButton);

		public event OnSelectedColorChangedHandler OnSelectedColorChanged;
		public event OnDeleteConfirmedHandler OnDeleteConfirmed;

		public Color[] colors { get; private set; }
		public int selectedColorIndex { get; private set; }

		public GameObject colorEntryGO;
		public RectTransform colorEntriesParent;
		public RectTransform deleteButton;

		private List<GameObject> colorEntries = new List<GameObject>();

		private void Awake()
		{
			this.colors = new Color[4];
			for(int i=0;i<colors.Length;i++) {
				colors[i] = Color.black;
			}

			foreach(Transform child in this.colorEntriesParent) {
				// Unity defers Destroy, but colorEntries tracks only the new swatches, so slot
				// indices stay aligned.
				GameObject.Destroy(child.gameObject);
			}
			colorEntries.Clear();

			for(int i=0;i<colors.Length;i++) {
				this.addColorEntry(i);
			}
		}

		public void setColorSlots(Color[] colors) {
			// Copies up to the shorter length. For example, passing two colours leaves slots 2 and
			// 3 unchanged.
			for(int i = 0; i < this.colors.Length && i < colors.Length; i++) {
				this.setColor(colors[i], i);
			}
		}

		private void addColorEntry(int colorIndex)
		{
			var entry = GameObject.Instantiate(this.colorEntryGO);
			entry.GetComponent<RectTransform>().SetParent(this.colorEntriesParent, false);

			var button = entry.GetComponent<Button>();
			var color = this.colors[colorIndex];
			color.a = 1;

			entry.GetComponent<Image>().color = color;
            button.onClick.AddListener(() => {
				// Each swatch captures its own slot index.
				this.selectedColorIndex = colorIndex;

				if(this.OnSelectedColorChanged != null) {
					this.OnSelectedColorChanged(colorIndex);
				}
			});

			this.colorEntries.Add(entry);
		}

		public void setColor(Color color, int colorIndex) {
			// Out-of-range indices are ignored without error.
			if(colorIndex < 0 || colorIndex >= this.colors.Length)
				return;

			color.a = 1;
			this.colors[colorIndex] = color;
			// colorEntries lines up with slots because Awake adds swatches in slot order.
			this.colorEntries[colorIndex].GetComponent<Image>().color = color;
		}

		public void setSelectedColorIndex(int selectedColorIndex) {
			if(selectedColorIndex < 0 || selectedColorIndex >= this.colors.Length)
				return;

			// Unlike a swatch click, this raises no OnSelectedColorChanged event.
			this.selectedColorIndex = selectedColorIndex;
		}

		public void onDeleteButtonClicked()
		{
			ConfirmationBubble.launch(this.deleteButton, onDeleteConfirmed);
		}

		private void onDeleteConfirmed()
		{
			if(this.OnDeleteConfirmed != null)
				this.OnDeleteConfirmed(this);
		}
	}
}
