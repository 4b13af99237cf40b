/*
 * Keeps a list panel of the park's shops up to date and lets the player choose its order among
 * alphabetical, last month's profit, total profit and satisfaction. Awake wires the panel's entry
 * prefab, comparer, filter-word extractor and per-entry view action, fills the dropdown and
 * restores the saved index from Settings. Every enable rebuilds the list from the park and
 * subscribes to shop add and remove events, and disable unsubscribes unless the game is quitting.
 * A dropdown change stores the index and refreshes the panel, which sorts with sortShops and
 * pushes the sort into each entry through setEntrySort.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    public class ShopsOverviewTab : MonoBehaviour
    {
        [SerializeField]
        private Transform contentPanel;

        [SerializeField]
        private TMP_Dropdown sortDropdown;

        private UIListPanel shopListPanel;
        
        /// <summary>
        /// Cast from the dropdown index, so the four options added in Awake must stay in the enum's
        /// numeric order.
        /// </summary>
        private ShopListEntry.Sort sort;

        private void Awake()
        {
            shopListPanel = contentPanel.GetComponent<UIListPanel>();
            shopListPanel.setEntryUIGO(ScriptableSingleton<UIAssetManager>.Instance.shopListEntryGO);
            shopListPanel.setSortMethod(sortShops);
            shopListPanel.setFilterWordsExtractor(UIListPanelDelegates.FilterWordsCustomizableNameObject);
            shopListPanel.setUpdateViewAction(setEntrySort);

            sortDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Alphabetical")));
            sortDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Profit last month")));
            sortDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Total Profit")));
            sortDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Satisfaction")));
            sortDropdown.RefreshShownValue();
            sortDropdown.value = Settings.Instance.shopSortOrder;
        }

        private void OnEnable()
        {
            // Rebuilding on every enable picks up shops added or removed while the tab was
            // disabled and not listening.
            updateShopsList();

            EventManager.Instance.OnShopAdded += addShopEntry;
            EventManager.Instance.OnShopRemoved += onShopRemoved;
        }

        private void OnDisable()
        {
            if (GameController.Instance.isQuittingGame)
                return;

            EventManager.Instance.OnShopAdded -= addShopEntry;
            EventManager.Instance.OnShopRemoved -= onShopRemoved;
        }

        private void updateShopsList()
        {
            // Clearing first means each rebuild starts empty rather than adding every shop again
            // on top of the existing entries.
            shopListPanel.clear();

            foreach (var shop in GameController.Instance.park.getShops())
            {
                addShopEntry(shop);
            }
        }

        private void addShopEntry(Shop shop)
        {
            shopListPanel.addEntry(shop);
        }

        private void onShopRemoved(Shop shop)
        {
            shopListPanel.removeEntry(shop);
        }

        /// <summary>
        /// Both buttons queue a single ShopOpenCloseAllCommand through the command controller
        /// instead of changing the shops here.
        /// </summary>
        public void closeAll()
        {
            CommandController.Instance.addCommand(new ShopOpenCloseAllCommand(false));
        }

        public void openAll()
        {
            CommandController.Instance.addCommand(new ShopOpenCloseAllCommand(true));
        }

        /// <summary>
        /// Stored in Settings so Awake restores the same order next time; refresh re-sorts with the
        /// new value.
        /// </summary>
        public void onSortChanged(int index)
        {
            Settings.Instance.shopSortOrder = index;
            sort = (ShopListEntry.Sort) index;
            shopListPanel.refresh();
        }

        private void setEntrySort(IUIListPanelEntry entryUI)
        {
            (entryUI as ShopListEntry).setSort(sort);
        }
        
        /// <summary>
        /// Non-Shop arguments sort last. Numeric orders compare y against x, so they run highest
        /// first: with satisfaction 0.4 for x and 0.9 for y, 0.9.CompareTo(0.4) is 1 and x goes
        /// after y.
        /// </summary>
        public int sortShops(object x, object y)
        {
            Shop shopX = x as Shop;
            if (shopX == null)
            {
                return 1;
            }
            Shop shopY = y as Shop;
            if (shopY == null)
            {
                return -1;
            }
            
            if (sort == ShopListEntry.Sort.PROFIT_LAST_MONTH)
            {
                return shopY.getProfitLastMonth().CompareTo(shopX.getProfitLastMonth());
            }
            if (sort == ShopListEntry.Sort.PROFIT_TOTAL)
            {
                return shopY.getTotalProfit().CompareTo(shopX.getTotalProfit());
            }
            if (sort == ShopListEntry.Sort.SATISFACTION)
            {
                return shopY.getSatisfactionRate().CompareTo(shopX.getSatisfactionRate());
            }

            // Used for the alphabetical option and for any sort value that matches none of the
            // cases above; this order is ascending.
            return shopX.getCustomizedName().CompareTo(shopY.getCustomizedName());
        }
    }
}
