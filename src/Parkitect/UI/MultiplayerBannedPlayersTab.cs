/*
 * Keeps a list panel of banned players in step with the park. Awake fills the panel from the park
 * settings' banned players and subscribes to ban and unban events, which add or remove the
 * matching entry. OnDestroy removes both handlers, so the shared event manager keeps no references
 * to a destroyed tab.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
    public class MultiplayerBannedPlayersTab : UIBehaviour
    {
        [SerializeField] private UIListPanel playerList;

        protected override void Awake()
        {
            base.Awake();

            playerList.setEntryUIGO(UIAssetManager.Instance.bannedPlayerEntryGO);

            InternalEventManager.Instance.OnPlayerBanned += this.addBannedPlayer;
            InternalEventManager.Instance.OnPlayerUnbanned += this.removeBannedPlayer;

            foreach (BannedPlayer bannedPlayer in GameController.Instance.park.settings.bannedPlayers)
            {
                addBannedPlayer(bannedPlayer);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            InternalEventManager.Instance.OnPlayerBanned -= this.addBannedPlayer;
            InternalEventManager.Instance.OnPlayerUnbanned -= this.removeBannedPlayer;
        }

        private void addBannedPlayer(BannedPlayer bannedPlayer)
        {
            playerList.addEntry(bannedPlayer);
        }

        private void removeBannedPlayer(BannedPlayer bannedPlayer)
        {
            playerList.removeEntry(bannedPlayer);
        }
    }
}
