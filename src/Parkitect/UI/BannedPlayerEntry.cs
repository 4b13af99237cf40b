/*
 * Shows one banned player's name in a list row and, once a confirmation bubble anchored on the
 * pressed button is accepted, queues a command that lifts the ban.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
	public class BannedPlayerEntry : UIListPanelEntry<BannedPlayer>
	{
		[SerializeField] private TMP_Text playerNameText;

		public override void setObject(BannedPlayer bannedPlayer)
		{
			base.setObject(bannedPlayer);
			playerNameText.text = bannedPlayer.name;
		}
		
		public void unban(RectTransform buttonRectTransform)
		{
			ConfirmationBubble.launch(buttonRectTransform, delegate()
			{
				// The ban is lifted by the player's identifier hash, not by the shown name.
				CommandController.Instance.addCommand(new UnbanCommand(getObject().playerIdentifierHash));
			});
		}
	}
}
