/*
 * Hides the banned-players tab unless the local player's own state marks it as host, and sets the
 * window frame's title to the current room's name once the window is attached to its frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class MultiplayerOverviewWindow : UIWindow
    {
        [SerializeField] private Button bannedPlayersTabButton;

        protected override void Awake()
        {
            base.Awake();

            // A missing controller, multiplayer controller or own state counts as not host, so the
            // tab is hidden in those cases too.
            if (CommandController.Instance?.multiplayerController?.ownState == null || !CommandController.Instance.multiplayerController.ownState.isHost)
            {
                this.bannedPlayersTabButton.gameObject.SetActive(false);
            }
        }

        public override void onAttachedToWindowFrame(UIWindowFrame windowFrame)
        {
            base.onAttachedToWindowFrame(windowFrame);

            windowFrame.setTitle(CommandController.Instance.multiplayerController.networkClient.getCurrentRoom().getName());
        }
    }
}
