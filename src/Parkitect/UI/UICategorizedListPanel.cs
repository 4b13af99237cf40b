/*
 * Extends UIListPanel with a category tree built from slash-separated tags returned by a
 * caller-supplied extractor, plus a filter that keeps only entries in the selected category or
 * below it. addEntry grows the tree and per-node counts and marks it dirty. updateView rebuilds
 * the toggle entries only when the tree is dirty, sorted by localized name, and selects the first
 * root if nothing is selected. When categoriesContentPanel is set, setCategoryTagsExtractor must
 * be called before entries are added. Category filtering is skipped while the word filter holds
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class UICategorizedListPanel : UIListPanel
	{
		/// <summary>
		/// entryName is one path segment and subPath is the full path down to it. entriesCount is
		/// raised once per matching tag, so an entry tagged "A/B" and "A/C" counts twice under "A".
		/// </summary>
		private class CategoryHierarchyEntry
		{
			public string entryName;
			public string subPath;
			public int entriesCount;

			public CategoryTagEntry categoryTagEntry;

			public List<CategoryHierarchyEntry> subEntries = new List<CategoryHierarchyEntry>();
		}

		public delegate IEnumerable<string> CategoryTagsExtractor(object obj);

		[SerializeField]
		private CategoryTagEntry categoryEntryGO;

		[SerializeField]
		private RectTransform categoriesContentPanel;

		private List<CategoryHierarchyEntry> categoryHierarchy = new List<CategoryHierarchyEntry>();
		/// <summary>
		/// Maps every path to its node, used for deduplication and lookups. categoryHierarchy holds
		/// only the roots.
		/// </summary>
		private Dictionary<string, CategoryHierarchyEntry> categorySubPathHierarchyEntryAssoc = new Dictionary<string, CategoryHierarchyEntry>();

		private string currentlySelectedCategoryPath;
		private ToggleGroup categoriesToggleGroup;
		private CategoryTagsExtractor categoryTagsExtractor;

		private bool requiresCategoriesUpdate;
		/// <summary>
		/// Shared by reference with every tag entry created.
		/// </summary>
		private List<string> collapsedCategoriesList;

		#region Methods

		protected override void Awake()
		{
			base.Awake();

			// A ToggleGroup is used only when a categories panel exists, so just one category
			// toggle can be on.
			if (categoriesContentPanel != null) {
				this.categoriesToggleGroup = this.GetComponent<ToggleGroup>();

				if (this.categoriesToggleGroup == null) {
					this.categoriesToggleGroup = this.gameObject.AddComponent<ToggleGroup>();
				}
			}

			addFilterMethod(filterByCategory);
		}

		override protected void updateView()
		{
			// update categories if applicable
			if (requiresCategoriesUpdate && categoriesContentPanel != null) {
				// Destroy all existing child entries
				foreach (RectTransform child in categoriesContentPanel) {
					// Unity defers Destroy to the end of the frame, so the old children linger
					// until then.
					Destroy(child.gameObject);
				}
				// Create new child entries
				int i = 0;
				foreach (CategoryHierarchyEntry entry in categoryHierarchy.OrderBy(item => I18N.GetString(item.entryName))) {
					CategoryTagEntry tagEntry = addCategoryTagEntry(entry, null);

					// The first root in sorted order is selected only when nothing is selected
					// yet. An existing selection is restored inside addCategoryTagEntry.
					if (string.IsNullOrEmpty(this.currentlySelectedCategoryPath) && i == 0) {
						tagEntry.toggle.isOn = true;
						this.setCurrentlySelectedCategoryPath(entry.subPath);
					}

					i++;
				}

				this.requiresCategoriesUpdate = false;
			}

			base.updateView();
		}

		private CategoryTagEntry addCategoryTagEntry(CategoryHierarchyEntry categoryHierarchyEntry, CategoryTagEntry parent)
		{
			var tagEntry = GameObject.Instantiate(this.categoryEntryGO);

			categoryHierarchyEntry.categoryTagEntry = tagEntry;

			tagEntry.nameText.text = I18N.GetParticularString("BuildableObject", categoryHierarchyEntry.entryName) + " (" + categoryHierarchyEntry.entriesCount + ")";
			tagEntry.toggle.group = this.categoriesToggleGroup;
			tagEntry.entryPath = categoryHierarchyEntry.subPath;
			tagEntry.collapsedEntries = collapsedCategoriesList;

			// Reacts only to a toggle turning on; the toggle group turns the others off.
			tagEntry.toggle.onValueChanged.AddListener(selected => {
				if(selected) {
					this.setCurrentlySelectedCategoryPath(tagEntry.entryPath);
					ScriptableSingleton<SoundAssetManager>.Instance.uiTab.play2D();
				}
			});

			if (parent == null) {
				tagEntry.rectTransform.SetParent(categoriesContentPanel, false);
			} else {
				parent.addSubEntry(tagEntry);
			}

			// Children are added depth-first under their parent, sorted with the same
			// "BuildableObject" context used for their labels.
			foreach (CategoryHierarchyEntry entry in categoryHierarchyEntry.subEntries.OrderBy(item => I18N.GetParticularString("BuildableObject", item.entryName)))
				this.addCategoryTagEntry(entry, tagEntry);

			// Re-checks the toggle of the selected path after each rebuild.
			if (categoryHierarchyEntry.subPath == currentlySelectedCategoryPath) {
				tagEntry.toggle.isOn = true;
			}

			return tagEntry;
		}

		public void setCollapsedCategoriesList(List<string> collapsedCategoriesList) {
			this.collapsedCategoriesList = collapsedCategoriesList;
		}

		public void setCurrentlySelectedCategoryPath(string categoryPath)
		{
			// Repeating the current path does nothing, including no filter refresh.
			if (currentlySelectedCategoryPath == categoryPath)
				return;

			currentlySelectedCategoryPath = categoryPath;

			CategoryHierarchyEntry hierarchyEntry = null;
			categorySubPathHierarchyEntryAssoc.TryGetValue(categoryPath, out hierarchyEntry);

			if(hierarchyEntry != null && hierarchyEntry.categoryTagEntry != null) {
				hierarchyEntry.categoryTagEntry.toggle.isOn = true;
			}

			// Clears the first filter box under the root, because search text would otherwise
			// disable category filtering (see filterByCategory).
			var searchhBox = transform.root.GetComponentInChildren<UIFilterBox>();
			if (searchhBox != null)
				searchhBox.clear();

			setFiltersDirty();
		}

		public void setCategoryTagsExtractor(CategoryTagsExtractor categoryTagsExtractor)
		{
			this.categoryTagsExtractor = categoryTagsExtractor;
		}

		public override void clear()
		{
			base.clear();

			this.categoryHierarchy.Clear();
			this.categorySubPathHierarchyEntryAssoc.Clear();
			// The tree is emptied but the selected path is kept, so it is reselected if its
			// category reappears.
			this.requiresCategoriesUpdate = true;
		}

		public override void addEntry(System.Object entry)
		{
			base.addEntry(entry);

			if (categoriesContentPanel != null)
			{
				foreach (var categoryTag in categoryTagsExtractor(entry))
				{
					// For example, "Rides/Coasters" visits "Rides" and then "Rides/Coasters". Each
					// node is created once and its count is raised once per tag.
					var categories = categoryTag.Split('/');

					StringBuilder subPath = new StringBuilder();

					string parentPath = null;
					for (int i = 0; i < categories.Length; i++)
					{
						if (subPath.Length > 0)
						{
							subPath.Append('/');
						}
						subPath.Append(categories[i]);

						string currCategorySubPath = subPath.ToString();
						if (!categorySubPathHierarchyEntryAssoc.ContainsKey(currCategorySubPath))
						{
							var hierarchyEntry = new CategoryHierarchyEntry();
							hierarchyEntry.entryName = categories[i];
							hierarchyEntry.subPath = currCategorySubPath;

							categorySubPathHierarchyEntryAssoc.Add(currCategorySubPath, hierarchyEntry);
							// The parent always exists, because shorter prefixes are handled first
							// in this loop.
							if (parentPath == null)
							{
								// this one is a root of the hierarchy
								this.categoryHierarchy.Add(hierarchyEntry);
							}
							else
							{
								// this entry has a parent
								categorySubPathHierarchyEntryAssoc[parentPath].subEntries.Add(hierarchyEntry);
							}

							this.requiresCategoriesUpdate = true;
						}

						categorySubPathHierarchyEntryAssoc[currCategorySubPath].entriesCount++;

						parentPath = currCategorySubPath;
					}
				}
			}
		}

		public override void refresh()
		{
			base.refresh();

			this.requiresCategoriesUpdate = true;
		}

		private void filterByCategory(List<System.Object> entries)
		{
			// While the search box has text, the search spans every category.
			if ((activeWordFilter) != null && !string.IsNullOrEmpty(activeWordFilter.filterString))
				return;

			CategoryHierarchyEntry hierarchyEntry = null;
			string currSubPathCategoryTag = null;
			if (currentlySelectedCategoryPath != null && categorySubPathHierarchyEntryAssoc.ContainsKey(currentlySelectedCategoryPath))
			{
				hierarchyEntry = categorySubPathHierarchyEntryAssoc[currentlySelectedCategoryPath];
				// The trailing slash makes "Rides" match "Rides/Coasters" but not "RidesExtra".
				currSubPathCategoryTag = hierarchyEntry.subPath + "/";
			}

			// Don't filter by category as the currently selected category doesn't exist
			if (hierarchyEntry == null)
				return;

			var itemsCount = entries.Count;
			// Walks backwards so RemoveAt never shifts items not yet visited. Entries with no tags
			// are removed.
			for (int i = itemsCount-1; i >= 0; i--)
			{
				bool removeObject = true;

				foreach (var objectCategoryTag in categoryTagsExtractor(entries[i]))
				{
					if (objectCategoryTag == currentlySelectedCategoryPath || objectCategoryTag.StartsWith(currSubPathCategoryTag))
					{
						removeObject = false;
						break;
					}
				}

				if (removeObject)
				{
					entries.RemoveAt(i);
				}
			}
		}
		#endregion Methods
	}
}
