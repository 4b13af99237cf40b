using Parkitect.UI;
using TMPro;
using UnityEngine;

/// <summary>
/// Asks a player inside a running park whether to follow an invitation into a multiplayer
/// room. Accepting leaves the park; the join runs from the title screen.
/// </summary>
public class JoinGameRequestWindow : UIWindow
{
	[SerializeField] private TextMeshProUGUI textComponent;

	private string regionConnectionString;
	private string roomConnectionString;

	/// <summary>
	/// The open request window, or a new one; there is never more than one.
	/// </summary>
	public static JoinGameRequestWindow Instance =>
		UIWindowsController.Instance.spawnWindowFromPrefab<JoinGameRequestWindow>(ScriptableSingleton<UIAssetManager>.Instance.joinGameRequestWindowGO, "JoinGameRequestWindow");

	public void show(string roomName, string inviterName, string regionConnectionString, string roomConnectionString)
	{
		this.regionConnectionString = regionConnectionString;
		this.roomConnectionString = roomConnectionString;
		textComponent.text = string.IsNullOrEmpty(inviterName)
			? I18N.GetString("Join the multiplayer game \"{0}\"? Your park will be closed.", roomName)
			: I18N.GetString("{0} invited you to the multiplayer game \"{1}\". Join? Your park will be closed.", inviterName, roomName);
		windowFrame.centerToScreen();
	}

	public void accept()
	{
		triggerJoinGame(regionConnectionString, roomConnectionString);
		windowFrame.close();
		GameController.Instance.quitToCampaignMap();
	}

	public void decline()
	{
		windowFrame.close();
	}

	/// <summary>
	/// Stores the room to join for the title screen's menu, which joins it when it starts. If
	/// that menu is up already, the join starts at once.
	/// </summary>
	public static void triggerJoinGame(string regionConnectionString, string roomConnectionString)
	{
		GameSessionManager session = GameSessionManager.Instance;
		session.triggerInvitationToMultiplayerGame = true;
		session.regionConnectionString = regionConnectionString;
		session.roomConnectionString = roomConnectionString;

		if (GameController.Instance == null && CampaignMapController.Instance != null && CampaignMapController.Instance.splashMenu != null)
			CampaignMapController.Instance.splashMenu.connectToInvitedGame();
	}
}
