/*
 * Keeps a list panel of player entries in step with the multiplayer controller's player states.
 * Awake subscribes to the creation and removal events, then adds the states that already exist, so
 * the list covers both current and later players. OnDestroy undoes the subscriptions only while
 * still in multiplayer mode. The invite button appears only when Steam is initialized or a Discord
 * manager exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class MultiplayerPlayersTab : UIBehaviour
    {
        [SerializeField] private UIListPanel playerList;
        [SerializeField] private Button inviteFriendsButton;

        protected override void Awake()
        {
            base.Awake();

            this.playerList.setEntryUIGO(ScriptableSingleton<UIAssetManager>.Instance.playerEntryGO);

            // The events handle later joins and leaves; the loop below fills in the players
            // present when the tab wakes.
            CommandController.Instance.multiplayerController.OnPlayerStateCreated += this.addNetworkState;
            CommandController.Instance.multiplayerController.OnPlayerStateRemoved += this.removeNetworkState;

            foreach (var networkState in CommandController.Instance.multiplayerController.getNetworkStates())
            {
                this.addNetworkState(networkState);
            }

            this.inviteFriendsButton.gameObject.SetActive(SteamManager.Initialized || DiscordManager.Instance != null);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Outside multiplayer mode the method returns before touching multiplayerController,
            // so its events are only dereferenced while in that mode.
            if (!CommandController.Instance.isInMultiplayerMode())
                return;

            CommandController.Instance.multiplayerController.OnPlayerStateCreated -= this.addNetworkState;
            CommandController.Instance.multiplayerController.OnPlayerStateRemoved -= this.removeNetworkState;
        }

        private void addNetworkState(NetworkState networkState)
        {
            this.playerList.addEntry(networkState);
        }

        private void removeNetworkState(NetworkState networkState)
        {
            this.playerList.removeEntry(networkState);
        }

        public void onInviteFriends()
        {
            UIWindowsController.Instance.spawnWindowFromPrefab<InviteFriendsWindow>(ScriptableSingleton<UIAssetManager>.Instance.inviteFriendsWindowGO, null);
        }
    }
}
