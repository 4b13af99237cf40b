/*
 * Forms one node of a collapsible category tree. Each entry has a selection toggle, an expand
 * toggle with an arrow, and child entries parented under its own rect transform. Expanded state is
 * mirrored into the shared collapsedEntries list by entryPath, so collapse choices can outlast
 * rebuilding the tree. Indentation grows 12 units per hierarchy level.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class CategoryTagEntry : MonoBehaviour
	{
		public TextMeshProUGUI nameText;
		
		public Toggle toggle;
		
		public Toggle expandToggle;
		
		public Image expandArrow;
		
		[SerializeField]
		private HorizontalLayoutGroup labelLayoutGroup;
		
		/// <summary>
		/// Direct children only. Deeper levels are reached through each child's own list.
		/// </summary>
		private List<CategoryTagEntry> subCategoryTagEntries = new List<CategoryTagEntry>();
		
		private bool isAddingSubEntry;
		
		public RectTransform rectTransform { get; private set; }
		
		private int hierarchyLevel;
		
		public CategoryTagEntry parent;
		
		public string entryPath { get; set; }

		private bool isExpanded = true;
		
		public List<string> collapsedEntries { get; set; }

		private void Awake()
		{
			rectTransform = GetComponent<RectTransform>();
			expandToggle.gameObject.SetActive(false);
			// Leaves start at 8 units of padding, and entries with children get less so that the
			// arrow fits.
			labelLayoutGroup.padding.left = 8;
			
			toggle.onValueChanged.AddListener(delegate(bool selected)
			{
				// Selecting a child expands its parent, so a selected entry is never hidden inside
				// a collapsed parent.
				if (parent != null && selected)
				{
					parent.toggleExpand(true);
				}
			});
		}

		public void addSubEntry(CategoryTagEntry categoryTagEntry)
		{
			// An entry is expanded unless its path is in the collapsed list. With no list, every
			// entry starts expanded.
			var isExpanded = collapsedEntries == null || !collapsedEntries.Contains(entryPath);
			
			isAddingSubEntry = true;
			expandToggle.gameObject.SetActive(true);
			// For example, a level 1 parent gets 8 + 12 - 4 = 16 units and its level 2 child gets
			// 8 + 24 = 32.
			labelLayoutGroup.padding.left = 8 + 12 * hierarchyLevel - 4;
			
			expandToggle.isOn = isExpanded;
			this.isExpanded = isExpanded;
			
			// New children start hidden when this entry is collapsed.
			categoryTagEntry.gameObject.SetActive(isExpanded);
			categoryTagEntry.rectTransform.SetParent(rectTransform,false);
			
			categoryTagEntry.parent = this;
			categoryTagEntry.hierarchyLevel = hierarchyLevel + 1;
			categoryTagEntry.labelLayoutGroup.padding.left = 8 + 12 * categoryTagEntry.hierarchyLevel;
		
			subCategoryTagEntries.Add(categoryTagEntry);
			isAddingSubEntry = false;
		}

		public void toggleExpand(bool toggle)
		{
			// Returning early when the state is unchanged also ends any loop between this method
			// and the expand toggle's value.
			if (isExpanded == toggle)
			{
				return;
			}
			if (this.collapsedEntries != null)
			{
				if (toggle)
				{
					this.collapsedEntries.Remove(this.entryPath); 
				}
				else if (!this.collapsedEntries.Contains(this.entryPath))
				{
					this.collapsedEntries.Add(this.entryPath);
				}
			}			
			
			isExpanded = toggle;
			// While a sub-entry is added the expand toggle is not written back, because addSubEntry
			// sets expandToggle itself. The selection toggle is left as it is.
			if (!isAddingSubEntry)
			{
				expandToggle.isOn = toggle;
			}
			
			var localEulerAngles = this.expandArrow.rectTransform.localEulerAngles;
			// The arrow points down (0 degrees) when expanded and is turned 90 degrees when
			// collapsed.
			localEulerAngles.z = isExpanded ? 0 : 90;
			this.expandArrow.rectTransform.localEulerAngles = localEulerAngles;
			foreach (var subCategoryTagEntry in subCategoryTagEntries)
			{
				subCategoryTagEntry.gameObject.SetActive(toggle);

				// Holding left Alt passes the same state down, so the whole subtree opens or
				// closes at once.
				if (Input.GetKey(KeyCode.LeftAlt))
				{
					subCategoryTagEntry.toggleExpand(toggle);
				}
			}
		}
	}
}
