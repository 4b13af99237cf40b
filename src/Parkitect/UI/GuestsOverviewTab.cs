/*
 * Keeps a list panel of the guests in the park, using the shared people comparer and filter and no
 * sort choice or per-entry view action. Each enable clears the panel and re-adds every guest from
 * the park. While enabled it adds entries for guests entering the park and removes them for guests
 * leaving it, and it unsubscribes on disable unless the game is quitting.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class GuestsOverviewTab : MonoBehaviour
    {
        [SerializeField]
        private Transform contentPanel;

        private UIListPanel guestListPanel;

        private void Awake()
        {
            guestListPanel = contentPanel.GetComponent<UIListPanel>();
            guestListPanel.setEntryUIGO(ScriptableSingleton<UIAssetManager>.Instance.guestEntryGO);
            guestListPanel.setSortMethod(UIListPanelDelegates.SortPeople);
            guestListPanel.setFilterWordsExtractor(UIListPanelDelegates.FilterWordsSerializedMonoBehaviour);
        }

        private void OnEnable()
        {
            updateGuestList();

            EventManager.Instance.OnGuestEnteredPark += addGuestEntry;
            EventManager.Instance.OnGuestLeftPark += onGuestRemoved;
        }

        private void OnDisable()
        {
            if (GameController.Instance.isQuittingGame)
                return;

            EventManager.Instance.OnGuestEnteredPark -= addGuestEntry;
            EventManager.Instance.OnGuestLeftPark -= onGuestRemoved;
        }

        private void updateGuestList()
        {
            // Clearing first means each enable starts from an empty panel rather than adding
            // guests on top of the previous entries.
            guestListPanel.clear();

            foreach (var guest in GameController.Instance.park.getGuests())
            {
                addGuestEntry(guest);
            }
        }

        private void addGuestEntry(Guest guest)
        {
            guestListPanel.addEntry(guest);
        }

        private void onGuestRemoved(Guest guest)
        {
            guestListPanel.removeEntry(guest);
        }
    }
}
