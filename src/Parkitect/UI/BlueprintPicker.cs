/*
 * Lists blueprint files as toggle entries, keeps at most one selected through a shared toggle
 * group, and shows a preview of the selected file. loadFilteredBy builds the entries and wires
 * each toggle and double-click back into this class. Selection changes go through
 * onSelectedBlueprintEntry, which raises OnSelectionChanged and then swaps the preview texture.
 * The picker owns one loaded texture at a time, in loadedTexture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class BlueprintPicker : MonoBehaviour
	{
		public delegate void OnDoubleClickedHandler(BlueprintEntry blueprintEntry);
		/// <summary>
		/// Raised with the entry that was double-clicked, so hosting windows can treat a
		/// double-click as confirming that file.
		/// </summary>
		public event OnDoubleClickedHandler OnDoubleClicked;

		public delegate void OnSelectionChangedHandler(BlueprintEntry selectedBlueprintEntry);
		
		public event OnSelectionChangedHandler OnSelectionChanged;

		[SerializeField]
		private RectTransform contentPanel;
		
		[SerializeField]
		private ToggleGroup toggleGroup;

		[SerializeField]
		private RawImage blueprintIcon;

		/// <summary>
		/// Holds every entry created by loadFilteredBy, and setSelectedSavegameEntry searches it.
		/// </summary>
		private List<BlueprintEntry> blueprintEntries = new List<BlueprintEntry>();

		/// <summary>
		/// The preview texture this picker created. It is kept so it can be destroyed before the
		/// next one replaces it.
		/// </summary>
		private Texture2D loadedTexture;

		public void loadFilteredBy(string referenceName)
		{
			int index = 0;


			IList<BlueprintFile> list;
			// A null or empty name lists every blueprint. Otherwise only those the manager returns
			// for that reference name are listed.
			if (string.IsNullOrEmpty(referenceName))
			{
				list = BlueprintManager.Instance.getAllBlueprints();
			}
			else
			{
				list = BlueprintManager.Instance.getBlueprintsFor(referenceName);
			}
			
			// Sorting by path gives a stable order, so the first entry is the alphabetically first
			// file.
			foreach (BlueprintFile file in list.OrderBy(file => file.path))
			{
				var blueprintEntry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.blueprintEntryGO);
				blueprintEntry.Initialize(file.path, file);

				blueprintEntries.Add(blueprintEntry);
				
				blueprintEntry.transform.SetParent(contentPanel,false);
				blueprintEntry.toggle.group = toggleGroup;
				
				if (index == 0)
				{
					blueprintEntry.toggle.isOn = true;
				}

				// Only the toggle that turns on reacts, so turning another one off in the group
				// does not run the selection logic twice.
				blueprintEntry.toggle.onValueChanged.AddListener(delegate(bool selected)
				{
					if(selected)
					{
						onSelectedBlueprintEntry();
					}
				});

				blueprintEntry.OnDoubleClicked += delegate
				{
					if (OnDoubleClicked != null)
					{
						OnDoubleClicked(blueprintEntry);
					}
				};
				
				index++;
			}

			// After building the list, the first toggle under the content panel is forced on and
			// the selection handler runs directly, so the preview and OnSelectionChanged are up to
			// date even if the toggle's value did not change.
			Toggle firstToggle = contentPanel.GetComponentInChildren<Toggle>();
			
			if (firstToggle != null)
			{
				firstToggle.isOn = true;
				onSelectedBlueprintEntry();
			}
		}

		private void onSelectedBlueprintEntry()
		{
			BlueprintEntry blueprintEntry = getSelectedBlueprintEntry();
			
			if (OnSelectionChanged != null)
			{
				OnSelectionChanged(blueprintEntry);
			}

			// Destroying the previous texture before loading the next stops each selection from
			// leaving another texture in memory.
			if (loadedTexture != null)
			{
				Destroy(loadedTexture);
			}
			Texture2D texture = loadPNG(blueprintEntry.filePath);
			loadedTexture = texture;
			// A file with no image on disk gives a null texture, and the shared no-image texture
			// is shown in its place.
			if (texture != null)
			{
				blueprintIcon.texture = texture;
			}
			else
			{
				blueprintIcon.texture = ScriptableSingleton<UIAssetManager>.Instance.noImageTexture;
			}
		}

		public void setSelectedSavegameEntry(string filePath)
		{
			if (filePath == null)
				return;
			
			foreach (BlueprintEntry entry in blueprintEntries)
			{
				// Both paths are made absolute and compared without case, so relative and absolute
				// spellings of the same file match. Only the first match is selected.
				if (String.Equals(System.IO.Path.GetFullPath(entry.filePath),System.IO.Path.GetFullPath(filePath),StringComparison.OrdinalIgnoreCase))
				{
					entry.toggle.isOn = true;
					return;
				}
			}
		}

		public BlueprintEntry getSelectedBlueprintEntry()
		{
			// With no toggle on there is no selection, and null is returned instead of querying
			// the active toggle.
			if (!toggleGroup.AnyTogglesOn())
			{
				return null;
			}

			return toggleGroup.GetActive().GetComponent<BlueprintEntry>();
		}

		private Texture2D loadPNG(string filePath)
		{
			Texture2D tex = null;
			if (File.Exists(filePath))
			{
				byte[] fileData = File.ReadAllBytes(filePath);
				// The 2x2 size is only a starting size. LoadImage replaces it with the size of the
				// decoded image.
				tex = new Texture2D(2, 2, TextureFormat.ARGB32,false);
				tex.LoadImage(fileData);
			}
			return tex;
		}
	}
}
