/*
 * Base for builder tabs that list buildable objects in a categorized panel and start a builder for
 * the item clicked. The list is rebuilt lazily: refresh only sets a flag, and LateUpdate clears
 * the panel and calls the subclass's addItems at most once per frame. One builder is active at a
 * time. Starting a new one destroys the old one, and disabling the tab stops it. When
 * minimizeWithActiveBuilder is set, a coroutine minimizes the enclosing window frame while the
 * builder is the active mouse tool, unless a color picker is open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Parkitect.UI
{
	public abstract class BuilderTab : UIBehaviour
	{
		[SerializeField]
		protected UICategorizedListPanel builderListPanel;

		[BuildableObjectCategoryTagProperty]
		public string categoryTag;

		public UIItemEntry builderItemEntryGO;
		
		protected Builder builder;

		/// <summary>
		/// Read in Start and OnEnable, so a subclass must set it before those run for minimizing to
		/// take effect.
		/// </summary>
		protected bool minimizeWithActiveBuilder;
		private UIWindowFrame windowFrame;
		private Coroutine checkMinimizeCoroutine;

		protected abstract void addItems();

		/// <summary>
		/// Set by refresh and cleared by LateUpdate after the rebuild, so several refresh calls in
		/// one frame cause only one rebuild.
		/// </summary>
		private bool requiresRefresh = false;

		/// <summary>
		/// Counts open color pickers. Every push needs a matching pop, because any non-zero count
		/// keeps the window from minimizing.
		/// </summary>
		private int colorPickersOpened;

		/// <summary>
		/// Configures the list panel before any entries are added. Entries are filtered by words,
		/// grouped by their one category tag, and sorted as buildable objects.
		/// </summary>
		protected override void Awake()
		{
			builderListPanel.setEntryUIGO(builderItemEntryGO);
			builderListPanel.setFilterWordsExtractor(UIListPanelDelegates.FilterWordsSerializedMonoBehaviour);
			builderListPanel.setUpdateViewAction(new Action<IUIListPanelEntry>(this.updateEntry));
			builderListPanel.setCategoryTagsExtractor(new UICategorizedListPanel.CategoryTagsExtractor(this.categoryTagsExtractor));
			builderListPanel.setCollapsedCategoriesList(getCollapsedCategoriesList());
			builderListPanel.setSortMethod(UIListPanelDelegates.SortBuildableObjects);
		}

		protected override void Start()
		{
			base.Start();
			if (this.minimizeWithActiveBuilder)
			{
				this.windowFrame = this.GetComponentInParent<UIWindowFrame>();
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			refresh();
			if (this.minimizeWithActiveBuilder)
			{
				this.checkMinimizeCoroutine = base.StartCoroutine(this.checkMinimize());
			}
		}

		private IEnumerator checkMinimize()
		{
			// On the first enable, OnEnable runs before Start sets windowFrame, so the loop waits
			// frames until the frame is known.
			while (this.windowFrame == null)
			{
				yield return null;
			}
			while (true)
			{
				if (this.shouldBeMinimized())
				{
					// A hovered window stays open even when it should be minimized, so the user
					// can still reach it.
					if (!this.windowFrame.hovered)
					{
						this.windowFrame.minimize();
					}
				}
				else
				{
					this.windowFrame.unMinimize(false);
				}
				yield return null;
			}
		}

		public void navigateTo(BuildableObject buildableObject)
		{
			var categoryTag = buildableObject.getCategoryTag();

			builderListPanel.setCurrentlySelectedCategoryPath(categoryTag);

			foreach (var entry in builderListPanel.getEntries())
			{
				// Entries are matched by reference name, not by instance. The first match is
				// scrolled to after its category is selected.
				if ((entry as BuildableObject).getReferenceName() == buildableObject.getReferenceName())
				{
					builderListPanel.scrollToEntry(entry);
					break;
				}
			}
		}

		private IEnumerable<string> categoryTagsExtractor(object obj)
		{
			yield return (obj as BuildableObject).getCategoryTag();
		}

		private void updateEntry(IUIListPanelEntry entryUI)
		{
			UIItemEntry itemEntry = (UIItemEntry)entryUI;
			// Entry views can be reused for other items, so old click listeners are removed before
			// the current item's listener is added.
			itemEntry.button.onClick.RemoveAllListeners();
			itemEntry.button.onClick.AddListener(delegate()
			{
				this.onSelectedItem(itemEntry);
			});
		}

		private void LateUpdate()
		{
			if (requiresRefresh)
			{
				removeAllItems();
				this.addItems();
				requiresRefresh = false;
			}
		}

		public void refresh()
		{
			requiresRefresh = true;
		}

		protected virtual void addItem(BuildableObject item)
		{
			// Items reporting themselves unavailable never reach the panel.
			if (!item.isAvailable())
			{
				return;
			}

			builderListPanel.addEntry(item);
		}

		protected void removeAllItems()
		{
			builderListPanel.clear();
		}

		protected virtual List<string> getCollapsedCategoriesList()
		{
			return null;
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			// While the game is quitting, the builder and coroutine are left alone.
			if (GameController.Instance.isQuittingGame)
			{
				return;
			}

			this.stopBuilder();
			if (this.checkMinimizeCoroutine != null)
			{
				base.StopCoroutine(this.checkMinimizeCoroutine);
				this.checkMinimizeCoroutine = null;
			}
		}

		public void stopBuilder()
		{
			if (this.builder != null)
			{
				UnityEngine.Object.Destroy(this.builder.gameObject);
			}
			this.builder = null;
		}

		protected virtual void onSelectedItem(UIItemEntry itemEntry)
		{
			this.startBuilderFor(itemEntry.item);
			ScriptableSingleton<SoundAssetManager>.Instance.uiSelect.play2D();
		}

		public Builder startBuilderFor(SerializedMonoBehaviour itemPrefab)
		{
			// The previous builder is destroyed first, so only one builder at a time is subscribed
			// to this tab's callbacks.
			this.stopBuilder();
			this.builder = this.getBuilderInstanceFor(itemPrefab);
			this.builder.OnBuildTriggered += this.onBuildTriggered;
			this.builder.OnCancelled += this.onCancelledBuild;
			return this.builder;
		}

		protected virtual void onBuildTriggered()
		{
		}

		protected virtual void onCancelledBuild()
		{
		}

		protected virtual Builder getBuilderInstanceFor(SerializedMonoBehaviour item)
		{
			return (item as BuildableObject).instantiateBuilder();
		}

		public void updateCustomColors(SerializedMonoBehaviour item, Color[] colors)
		{
			// A builder for a different object, or none at all, is replaced by a new builder for
			// this item before the colors are applied. The same holds for size below.
			if (this.builder == null || this.builder.builtObjectGO != item)
			{
				this.startBuilderFor(item);
			}
			this.builder.setColors(colors);
		}

		public void updateObjectSize(SerializedMonoBehaviour item, float size)
		{
			if (this.builder == null || this.builder.builtObjectGO != item)
			{
				this.startBuilderFor(item);
			}
			this.builder.setSize(size);
		}

		public void pushColorPickerOpened() {
			++colorPickersOpened;
		}

		public void popColorPickerOpened() {
			--colorPickersOpened;
		}

		protected virtual bool shouldBeMinimized() {
			return colorPickersOpened == 0 && GameController.Instance.isActiveMouseTool(builder);
		}
	}
}
