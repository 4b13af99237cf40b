/*
 * List row for one multiplayer participant, showing the name in the player's color and the
 * round-trip time in milliseconds. The time refreshes through the RTT change event, which
 * setObject subscribes to and unbind releases. The actions panel appears only for a host and never
 * on the host's own row. A ban is confirmed in a bubble and then sent as a command for the next
 * network tick.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
  public class PlayerEntry : UIListPanelEntry<NetworkState>
  {
    [SerializeField]
    private TMP_Text playerNameText;
    [SerializeField]
    private TMP_Text pingText;
    [SerializeField]
    private RectTransform actionsPanel;

    public override void setObject(NetworkState networkState)
    {
      base.setObject(networkState);
      networkState.OnRTTChanged += new NetworkState.OnRTTChangedHandler(updatePingUI);
      playerNameText.text = networkState.playerName;
      playerNameText.color = (Color) networkState.color;
      actionsPanel.gameObject.SetActive(CommandController.Instance.multiplayerController.ownState.isHost && networkState != CommandController.Instance.multiplayerController.ownState);
      updatePingUI();
    }

    protected override void unbind()
    {
      base.unbind();
      getObject().OnRTTChanged -= new NetworkState.OnRTTChangedHandler(updatePingUI);
    }

    private void updatePingUI() => pingText.text = getObject().getRTT().ToString() + "ms";

    /// <summary>
    /// Points the camera at the world object of this player's cursor.
    /// </summary>
    public void onFollowClicked() => GameController.Instance.cameraController.lockOnto(getObject().cursorData.cursor.worldObject);

    public void ban(RectTransform buttonRectTransform) => ConfirmationBubble.launch(buttonRectTransform, () => CommandController.Instance.addCommand(new BanCommand(getObject().player, CommandController.Instance.networkTickCount() + 1)));
  }
}
