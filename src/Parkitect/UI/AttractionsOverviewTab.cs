/*
 * Keeps a list panel of the park's attractions up to date and lets the player choose its order.
 * Awake gives the panel its entry prefab, comparer, per-entry view action and filter-word
 * extractor, then fills the sort dropdown and restores the saved index from Settings. Every enable
 * rebuilds the list from the park and subscribes to attraction add and remove events, and disable
 * unsubscribes. A dropdown change stores the index in Settings and in the shared sort field, then
 * refreshes the panel, which reads that field both in sortAttractions and when setEntrySort pushes
 * it into each entry.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    public class AttractionsOverviewTab : MonoBehaviour
    {
        [SerializeField]
        private Transform contentPanel;

        [SerializeField]
        private TMP_Dropdown sortDropdown;

        private UIListPanel attractionListPanel;
        
        /// <summary>
        /// Current ordering, read by both the comparer and setEntrySort. It is cast straight from
        /// the dropdown index, so the order of the options added in Awake must match the enum's
        /// numeric values.
        /// </summary>
        private AttractionListEntry.Sort sort;

        private void Awake()
        {
            attractionListPanel = contentPanel.GetComponent<UIListPanel>();
            attractionListPanel.setEntryUIGO(ScriptableSingleton<UIAssetManager>.Instance.attractionListEntryGO);
            attractionListPanel.setSortMethod(sortAttractions);
            attractionListPanel.setUpdateViewAction(setEntrySort);
            attractionListPanel.setFilterWordsExtractor(UIListPanelDelegates.FilterWordsCustomizableNameObject);
  
            // Options have to exist before value is assigned below, and RefreshShownValue updates
            // the caption for the current index.
            sortDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Alphabetical")));
            sortDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Profit last month")));
            sortDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Total Profit")));
            sortDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Satisfaction")));
            sortDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Excitement")));
            sortDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Intensity")));
            sortDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Nausea")));
            sortDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Safety")));
            sortDropdown.RefreshShownValue();
            sortDropdown.value = Settings.Instance.attractionSortOrder;
        }

        private void OnEnable()
        {
            // Rebuilding on every enable picks up attractions added or removed while the tab was
            // disabled and not listening to events.
            updateAttractionList();

            EventManager.Instance.OnAttractionAdded += addAttractionEntry;
            EventManager.Instance.OnAttractionRemoved += onAttractionRemoved;
        }

        private void OnDisable()
        {
            // While the game is quitting the handlers are left attached and the method returns
            // before touching EventManager.
            if (GameController.Instance.isQuittingGame)
                return;

            EventManager.Instance.OnAttractionAdded -= addAttractionEntry;
            EventManager.Instance.OnAttractionRemoved -= onAttractionRemoved;
        }

        private void updateAttractionList()
        {
            // Clearing first means each rebuild starts from an empty panel rather than adding the
            // park's attractions on top of existing entries.
            attractionListPanel.clear();

            foreach (var peep in GameController.Instance.park.getAttractions())
            {
                addAttractionEntry(peep);
            }
        }

        private void addAttractionEntry(Attraction attraction)
        {
            attractionListPanel.addEntry(attraction);
        }

        private void onAttractionRemoved(Attraction attraction)
        {
            attractionListPanel.removeEntry(attraction);
        }

        public void closeAll()
        {
            CommandController.Instance.addCommand(new AttractionOpenCloseAllCommand(false));
        }

        public void openAll()
        {
            CommandController.Instance.addCommand(new AttractionOpenCloseAllCommand(true));
        }

        /// <summary>
        /// Saving the index to Settings is what lets Awake restore the same order next time, and
        /// refresh re-sorts with the new value.
        /// </summary>
        public void onSortChanged(int index)
        {
            Settings.Instance.attractionSortOrder = index;
            sort = (AttractionListEntry.Sort) index;
            attractionListPanel.refresh();
        }

        private void setEntrySort(IUIListPanelEntry entryUI)
        {
            (entryUI as AttractionListEntry).setSort(sort);
        }
        
        /// <summary>
        /// A non-Attraction x sorts after y, and otherwise a non-Attraction y sorts after x.
        /// Numeric orders compare y against x, so they run highest first: with profits 100 for x
        /// and 300 for y, 300.CompareTo(100) is 1 and x is placed after y. Only the name order is
        /// ascending.
        /// </summary>
        public int sortAttractions(object x, object y)
        {
            Attraction attractionX = x as Attraction;
            if (attractionX == null)
            {
                return 1;
            }
            Attraction attractionY = y as Attraction;
            if (attractionY == null)
            {
                return -1;
            }
            
            if (sort == AttractionListEntry.Sort.PROFIT_LAST_MONTH)
            {
                return attractionY.getProfitLastMonth().CompareTo(attractionX.getProfitLastMonth());
            }
            if (sort == AttractionListEntry.Sort.PROFIT_TOTAL)
            {
                return attractionY.getTotalProfit().CompareTo(attractionX.getTotalProfit());
            }
            if (sort == AttractionListEntry.Sort.SATISFACTION)
            {
                return attractionY.getSatisfactionRate().CompareTo(attractionX.getSatisfactionRate());
            }
            if (sort == AttractionListEntry.Sort.EXCITEMENT)
            {
                return attractionY.getExcitementRatingForUI().CompareTo(attractionX.getExcitementRatingForUI());
            }
            if (sort == AttractionListEntry.Sort.INTENSITY)
            {
                return attractionY.getIntensityRatingForUI().CompareTo(attractionX.getIntensityRatingForUI());
            }
            if (sort == AttractionListEntry.Sort.NAUSEA)
            {
                return attractionY.getNauseaRatingForUI().CompareTo(attractionX.getNauseaRatingForUI());
            }
            if (sort == AttractionListEntry.Sort.SAFETY)
            {
                return attractionY.getSafety().CompareTo(attractionX.getSafety());
            }

            // Reached for the alphabetical option and for any sort value that matches none of the
            // cases above.
            return attractionX.getCustomizedName().CompareTo(attractionY.getCustomizedName());
        }
    }
}
