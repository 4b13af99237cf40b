/*
 * Window menu button that is shown only in multiplayer mode and displays how many network player
 * states exist. It reapplies visibility on each game mode change. While in multiplayer, it
 * refreshes the count whenever a player state is created or removed.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
	public class UIMenuWindowButtonMultiplayerOnly : UIMenuWindowButton
	{
		[SerializeField] private TextMeshProUGUI playerCountText;
		
		protected override void Awake()
		{
			base.Awake();
			this.updateVisibility();
			
			CommandController.Instance.onGameModeChanged += onGameModeChanged;
			this.updatePlayerCountUI();
		}

		private void OnDestroy()
		{
			CommandController.Instance.onGameModeChanged -= onGameModeChanged;
			
			// Player-state handlers are only attached while in multiplayer mode, so they are only
			// detached under the same condition.
			if (CommandController.Instance.isInMultiplayerMode())
			{
				CommandController.Instance.multiplayerController.OnPlayerStateCreated -= onPlayerStateCreatedOrRemoved;
				CommandController.Instance.multiplayerController.OnPlayerStateRemoved -= onPlayerStateCreatedOrRemoved;
			}
		}

		void onGameModeChanged(CommandController.GameMode gameMode)
		{
			this.updateVisibility();
		}

		void updateVisibility()
		{
			this.gameObject.SetActive(CommandController.Instance.isInMultiplayerMode());

			if (CommandController.Instance.isInMultiplayerMode())
			{
				CommandController.Instance.multiplayerController.OnPlayerStateCreated += onPlayerStateCreatedOrRemoved;
				CommandController.Instance.multiplayerController.OnPlayerStateRemoved += onPlayerStateCreatedOrRemoved;
			}
		}
		
		void onPlayerStateCreatedOrRemoved(NetworkState state)
		{
			updatePlayerCountUI();
		}
		
		void updatePlayerCountUI()
		{
			if (!CommandController.Instance.isInMultiplayerMode())
				return;
			
			// The label shows the size of the list from getNetworkStates; with three states it
			// reads "3".
			this.playerCountText.text = CommandController.Instance.multiplayerController.getNetworkStates().Count.ToString();
		}
	}
}
