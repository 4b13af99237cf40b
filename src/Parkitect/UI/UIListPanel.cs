using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    /// <summary>
    /// A list of objects shown through a small pool of rows. The objects pass the word filter and
    /// the filter methods and are then sorted; a layout list on the same object (such as
    /// GridLayoutGroupList) places the pooled rows and binds each one to an object through
    /// setEntryToContent, so only the visible part of a long list has rows.
    /// </summary>
    public class UIListPanel : MonoBehaviour, IFilterable
    {
        public delegate void FilterMethod(List<object> entries);

        /// <summary>
        /// Index into the filtered entries that the layout scrolls to, -1 for none. The layout
        /// resets it once it has scrolled.
        /// </summary>
        [NonSerialized] public int scrollToEntryIndex = -1;

        protected WordFilter activeWordFilter;

        public event Action OnVisibleContentChanged;

        private IUIListPanelEntry entryUIGO;
        private readonly List<object> entries = new List<object>();
        private readonly List<object> filteredEntries = new List<object>();
        private readonly List<IUIListPanelEntry> entryUIs = new List<IUIListPanelEntry>();
        private readonly List<object> boundObjects = new List<object>();
        private readonly List<int> boundIndices = new List<int>();
        private readonly List<FilterMethod> filterMethods = new List<FilterMethod>();
        private Comparison<object> sortMethod;
        private Func<object, IEnumerable<string>> filterWordsExtractor;
        private Action<IUIListPanelEntry> updateViewAction;
        private Action onAfterUpdate;
        private bool dirty = true;
        private bool visibleContentChanged;

        protected virtual void Awake()
        {
        }

        private void LateUpdate()
        {
            if (dirty)
                updateView();

            if (visibleContentChanged)
            {
                visibleContentChanged = false;
                OnVisibleContentChanged?.Invoke();
            }
        }

        public void setEntryUIGO(IUIListPanelEntry entryUIGO)
        {
            this.entryUIGO = entryUIGO;
        }

        public void setSortMethod(Comparison<object> sortMethod)
        {
            this.sortMethod = sortMethod;
            setFiltersDirty();
        }

        public void setFilterWordsExtractor(Func<object, IEnumerable<string>> filterWordsExtractor)
        {
            this.filterWordsExtractor = filterWordsExtractor;
            setFiltersDirty();
        }

        /// <summary>
        /// Called for a row each time it is bound, so the caller can set it up beyond setObject.
        /// </summary>
        public void setUpdateViewAction(Action<IUIListPanelEntry> updateViewAction)
        {
            this.updateViewAction = updateViewAction;
        }

        /// <summary>
        /// Called at the end of each update of the list.
        /// </summary>
        public void setOnAfterUpdateHandler(Action onAfterUpdate)
        {
            this.onAfterUpdate = onAfterUpdate;
        }

        public void addFilterMethod(FilterMethod filterMethod)
        {
            filterMethods.Add(filterMethod);
            setFiltersDirty();
        }

        public void removeFilterMethod(FilterMethod filterMethod)
        {
            filterMethods.Remove(filterMethod);
            setFiltersDirty();
        }

        public void filter(WordFilter filter)
        {
            activeWordFilter = filter;
            setFiltersDirty();
        }

        public void setFiltersDirty()
        {
            dirty = true;
        }

        public virtual void addEntry(object entry)
        {
            entries.Add(entry);
            setFiltersDirty();
        }

        public void removeEntry(object entry)
        {
            if (entries.Remove(entry))
                setFiltersDirty();
        }

        public virtual void clear()
        {
            entries.Clear();
            setFiltersDirty();
        }

        /// <summary>
        /// Filters and sorts again and binds every row anew, for when the shown values changed.
        /// </summary>
        public virtual void refresh()
        {
            for (int i = 0; i < boundIndices.Count; i++)
                boundIndices[i] = -1;
            setFiltersDirty();
        }

        public List<object> getEntries()
        {
            return entries;
        }

        public bool contains(object entry)
        {
            return entries.Contains(entry);
        }

        public void scrollToEntry(object entry)
        {
            if (dirty)
                updateView();
            scrollToEntryIndex = filteredEntries.IndexOf(entry);
            LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
        }

        /// <summary>
        /// Number of entries left after filtering.
        /// </summary>
        public int getEntryCount()
        {
            return filteredEntries.Count;
        }

        public List<IUIListPanelEntry> getListPanelEntries()
        {
            return entryUIs;
        }

        public List<IUIListPanelEntry> getEntryUIs()
        {
            return entryUIs;
        }

        public IUIListPanelEntry getEntryUI(int index)
        {
            return entryUIs[index];
        }

        /// <summary>
        /// Index into the filtered entries that the row shows, -1 if it shows none.
        /// </summary>
        public int getBoundEntryIndex(IUIListPanelEntry entryUI)
        {
            int index = entryUIs.IndexOf(entryUI);
            return index < 0 ? -1 : boundIndices[index];
        }

        /// <summary>
        /// Binds pool row entryUIIndex to filtered entry entryIndex, adding rows to the pool as
        /// needed. A row past the last entry is left bound to nothing.
        /// </summary>
        public void setEntryToContent(int entryUIIndex, int entryIndex)
        {
            while (entryUIs.Count <= entryUIIndex)
            {
                IUIListPanelEntry entryUI = Instantiate(entryUIGO.gameObject, transform, false).GetComponent<IUIListPanelEntry>();
                entryUI.setListPanel(this);
                entryUIs.Add(entryUI);
                boundObjects.Add(null);
                boundIndices.Add(-1);
            }

            if (entryIndex >= filteredEntries.Count)
            {
                if (boundIndices[entryUIIndex] != -1)
                    visibleContentChanged = true;
                boundIndices[entryUIIndex] = -1;
                return;
            }

            object entry = filteredEntries[entryIndex];
            if (boundIndices[entryUIIndex] == entryIndex && boundObjects[entryUIIndex] == entry)
                return;

            boundIndices[entryUIIndex] = entryIndex;
            boundObjects[entryUIIndex] = entry;
            entryUIs[entryUIIndex].setObject(entry);
            updateViewAction?.Invoke(entryUIs[entryUIIndex]);
            visibleContentChanged = true;
        }

        /// <summary>
        /// Filters and sorts the entries, then has the layout place and bind the rows.
        /// </summary>
        protected virtual void updateView()
        {
            dirty = false;
            filteredEntries.Clear();
            filteredEntries.AddRange(entries);

            string filterString = activeWordFilter?.filterString;
            if (filterWordsExtractor != null && !string.IsNullOrEmpty(filterString))
            {
                filteredEntries.RemoveAll(entry => !matchesWords(entry, filterString));
            }

            foreach (FilterMethod filterMethod in filterMethods)
                filterMethod(filteredEntries);

            if (sortMethod != null)
                filteredEntries.Sort(sortMethod);

            LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
            visibleContentChanged = true;
            onAfterUpdate?.Invoke();
        }

        private bool matchesWords(object entry, string filterString)
        {
            foreach (string word in filterWordsExtractor(entry))
            {
                if (word != null && word.IndexOf(filterString, StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            }

            return false;
        }
    }
}
