/*
 * Shows the rooms reported by the multiplayer network client in a filterable list sorted by name,
 * and keeps it in step while the component is enabled. OnEnable loads the current rooms and
 * subscribes to room added, room removed and region connect/disconnect events. Losing the region
 * clears the list behind a loading panel, and reconnecting reloads it. Three toggles, stored in
 * Settings, decide whether public, password-protected and full rooms are listed. Each room added
 * is checked against the lobby window's pending invite and joined automatically when its
 * connection string matches.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class MultiplayerLobbyJoinTab : MonoBehaviour
    {
        [SerializeField] private UIListPanel roomList;

        [SerializeField] private MultiplayerRoomEntry roomEntryGO;

        [SerializeField] private RectTransform loadingPanel;

        [SerializeField] private Toggle publicRoomsFilterToggle;

        [SerializeField] private Toggle privateRoomsFilterToggle;

        [SerializeField] private Toggle fullRoomsFilterToggle;

        private MultiplayerLobbyWindow lobbyWindow;

        void Awake()
        {
            // The lobby window is looked up on a parent object and is needed by addEntryForRoom
            // for the invite check.
            lobbyWindow = gameObject.GetComponentInParent<MultiplayerLobbyWindow>();

            // The toggles start from the saved settings. The equality checks in the public and
            // private change handlers make any call that only repeats a stored value return early.
            publicRoomsFilterToggle.isOn = Settings.Instance.multiplayerFilterPublicRooms;
            privateRoomsFilterToggle.isOn = Settings.Instance.multiplayerFilterPrivateRooms;
            fullRoomsFilterToggle.isOn = Settings.Instance.multiplayerFilterFullRooms;

            roomList.setEntryUIGO(roomEntryGO);
            roomList.setFilterWordsExtractor(FilterWordsAbstractNetworkRoom);
            roomList.setSortMethod(SortAbstractNetworkRoom);
            roomList.addFilterMethod(filterRooms);
        }

        void OnEnable()
        {
            addExistingRooms();
            CommandController.Instance.multiplayerController.networkClient.onRoomAdded += this.addRoom;
            CommandController.Instance.multiplayerController.networkClient.onRoomRemoved += roomList.removeEntry;
            CommandController.Instance.multiplayerController.networkClient.onConnectedToRegion += this.onConnectedToRegion;
            CommandController.Instance.multiplayerController.networkClient.onDisconnectedFromRegion +=
                this.onDisconnectedFromRegion;
        }

        void OnDisable()
        {
            if (!CommandController.Instance.isInMultiplayerMode()) return;

            hideLoadingUI();
            
            CommandController.Instance.multiplayerController.networkClient.onRoomAdded -= this.addRoom;
            CommandController.Instance.multiplayerController.networkClient.onRoomRemoved -= roomList.removeEntry;
            CommandController.Instance.multiplayerController.networkClient.onConnectedToRegion -=
                this.onConnectedToRegion;
            CommandController.Instance.multiplayerController.networkClient.onDisconnectedFromRegion -=
                this.onDisconnectedFromRegion;
        }


        private void addRoom(AbstractNetworkClient.AbstractNetworkRoom room)
        {
            // The room may already be listed by addExistingRooms, so only unknown rooms are added;
            // this avoids a duplicate entry and a second auto-join.
            if (!roomList.contains(room))
            {
                addEntryForRoom(room);
            }
        }


        private void filterRooms(List<object> entries)
        {
            // Iterates backwards so that RemoveAt does not shift entries still to be checked.
            // Example: a passwordless room holding 8 of 8 players is kept only if both public
            // rooms and full rooms are enabled.
            for (int i = entries.Count - 1; i >= 0; i--)
            {
                AbstractNetworkClient.AbstractNetworkRoom room = (AbstractNetworkClient.AbstractNetworkRoom) entries[i];
                if (!room.hasPassword() && !Settings.Instance.multiplayerFilterPublicRooms)
                {
                    entries.RemoveAt(i);
                }
                else if (room.hasPassword() && !Settings.Instance.multiplayerFilterPrivateRooms)
                {
                    entries.RemoveAt(i);
                }
                else if (room.getPlayerCount() >= room.getMaxPlayerCount() &&
                         !Settings.Instance.multiplayerFilterFullRooms)
                {
                    entries.RemoveAt(i);
                }
            }
        }

        public void changeFilterPublicRooms(bool enabled)
        {
            // Nothing happens when the toggle already matches the stored setting.
            if (enabled == Settings.Instance.multiplayerFilterPublicRooms) return;

            Settings.Instance.multiplayerFilterPublicRooms = enabled;

            // Public and private can never both be off: switching public off while private is off
            // turns the private toggle back on.
            if (!enabled && !Settings.Instance.multiplayerFilterPrivateRooms)
            {
                privateRoomsFilterToggle.isOn = !enabled;
            }

            roomList.refresh();
        }

        public void changeFilterPrivateRooms(bool enabled)
        {
            if (enabled == Settings.Instance.multiplayerFilterPrivateRooms) return;

            Settings.Instance.multiplayerFilterPrivateRooms = enabled;

            // This mirrors changeFilterPublicRooms, so switching private off while public is off
            // turns public back on.
            if (!enabled && !Settings.Instance.multiplayerFilterPublicRooms)
            {
                publicRoomsFilterToggle.isOn = !enabled;
            }

            roomList.refresh();
        }

        public void changeFilterFullRooms(bool enabled)
        {
            Settings.Instance.multiplayerFilterFullRooms = enabled;
            // refresh reruns filterRooms, which reads the updated setting.
            roomList.refresh();
        }

        /// <summary>
        /// Both loading helpers clear the list, so rooms from a lost region never stay visible.
        /// onConnectedToRegion refills the list after hiding the panel.
        /// </summary>
        private void showLoadingUI()
        {
            loadingPanel.gameObject.SetActive(true);
            roomList.clear();
        }

        private void hideLoadingUI()
        {
            loadingPanel.gameObject.SetActive(false);
            roomList.clear();
        }

        private void onDisconnectedFromRegion()
        {
            showLoadingUI();
        }

        private void onConnectedToRegion()
        {
            hideLoadingUI();

            addExistingRooms();
        }

        private void addExistingRooms()
        {
            // Rebuilds from scratch using the client's current rooms. Each room passes through
            // addEntryForRoom, so an invited room that already exists is joined here too.
            roomList.clear();

            foreach (AbstractNetworkClient.AbstractNetworkRoom room in CommandController.Instance.multiplayerController
                .networkClient.getRooms())
            {
                addEntryForRoom(room);
            }
        }

        private void addEntryForRoom(AbstractNetworkClient.AbstractNetworkRoom room)
        {
            roomList.addEntry(room);

            // Auto-join happens only when the window was opened for an invite and the room's
            // connection string equals the one stored in GameSessionManager.
            if (lobbyWindow.joinInvitedGame &&
                room.getConnectionString() == GameSessionManager.Instance.roomConnectionString)
            {
                lobbyWindow.joinRoom(room);
            }
        }

        /// <summary>
        /// Only the room name is offered as filter text, so a search matches room names alone.
        /// </summary>
        public static IEnumerable<string> FilterWordsAbstractNetworkRoom(object obj)
        {
            yield return (obj as AbstractNetworkClient.AbstractNetworkRoom).getName();
        }

        /// <summary>
        /// Objects that are not rooms sort after rooms. Rooms are ordered by name using string
        /// CompareTo, for example "Beta" before "Zoo".
        /// </summary>
        public static int SortAbstractNetworkRoom(object x, object y)
        {
            AbstractNetworkClient.AbstractNetworkRoom xr = x as AbstractNetworkClient.AbstractNetworkRoom;
            if (xr == null) return 1;

            AbstractNetworkClient.AbstractNetworkRoom yr = y as AbstractNetworkClient.AbstractNetworkRoom;
            if (yr == null) return -1;

            return xr.getName().CompareTo(yr.getName());
        }
    }
}
